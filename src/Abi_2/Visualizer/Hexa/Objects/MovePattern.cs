/*
 * Moves one light across a hex grid, one cell per timed step. The pattern can be straight, zigzag,
 * a fill around a point or a randomly turning line, and the light stops when a cell fails the
 * Hexagons position check. Update accumulates elapsed time, runs the step for the current pattern
 * and, after every ChangeToCount steps, calls ChangePattern. ChangePattern either draws a random
 * change from percentage tables or defers to a reserved entry. Initialize applies the head of a
 * 32-entry reservation queue and records the base direction and cell that the zigzag and fill
 * steps work from. Directions are six values, shifted to 0–5 for arithmetic and back by adding 1.
 */
using System;
using Microsoft.Xna.Framework;

namespace Abi_2.Visualizer.Hexa.Objects
{
    /// <summary>
    /// 光の移動パターン
    /// </summary>
    public class MovePattern
    {
        /// <summary>
        /// パターンの変化
        /// </summary>
        public enum CHANGE
        {
            /// <summary>
            /// 変化なし
            /// </summary>
            CHANGE_NONE,
            /// <summary>
            /// 左右分断
            /// </summary>
            CHANGE_BRANCH_LR,
            /// <summary>
            /// 前左分断
            /// </summary>
            CHANGE_BRANCH_LL,
            /// <summary>
            /// y字分断
            /// </summary>
            CHANGE_BRANCH_Y,
            /// <summary>
            /// x字分断
            /// </summary>
            CHANGE_BRANCH_X,
            /// <summary>
            /// 周囲塗潰し
            /// </summary>
            CHANGE_FILL,
            /// <summary>
            /// 停止
            /// </summary>
            CHANGE_STOP,
            /// <summary>
            /// 数
            /// </summary>
            CHANGE_MAX,
        }

        /// <summary>
        /// パターン
        /// </summary>
        public enum PATTERN
        {
            /// <summary>
            /// 移動なし
            /// </summary>
            PATTERN_NONE,
            /// <summary>
            /// 移動停止
            /// </summary>
            PATTERN_STOP,
            /// <summary>
            /// 直線
            /// </summary>
            PATTERN_STRAIGHT,
            /// <summary>
            /// ジグザグ
            /// </summary>
            PATTERN_ZIGZAG,
            /// <summary>
            /// 塗り潰し
            /// </summary>
            PATTERN_FILL,
            /// <summary>
            /// 長い
            /// </summary>
            PATTERN_LONG,
        }

        /// <summary>
        /// パターンの変化比率[%]
        /// </summary>
        private static int[] changeRatios  = { 0, 30, 30, 15, 10, 10, 5 };
        /// <summary>
        /// パターン比率[%]
        /// </summary>
        private static int[] patternForwardRatio  = { 0, 0, 40, 30, 0, 30 };

       
        /// <summary>
        /// MovePatternクラスのインスタンスを初期化します
        /// </summary>
        /// <param name="rand"></param>
        public MovePattern(Random rand)
        {
            // Initialize and AddReserveMovePatternInfo treat an entry whose Pattern is
            // PATTERN_NONE as empty.
            reserveMovePtnInfos = new MovePatternInfo[MaxReserveMovePatternInfo];
            for(int i = 0; i < reserveMovePtnInfos.Length; i++)
            {
                reserveMovePtnInfos[i] = new MovePatternInfo();
            }

            // Pattern keeps its default PATTERN_NONE, so the light does not move until a pattern
            // is set; with UpdateTime left at 0, any frame with elapsed time would step.
            ChangeToCount = 3;
            Change = CHANGE.CHANGE_NONE;
            this.rand = rand; 
        }


        /// <summary>
        /// 初期化を行います
        /// </summary>
        public void Initialize()
        {
            // Only a reserved entry overrides the current settings; with an empty head, the
            // current pattern, direction and timing are kept and only the base values below are
            // reset.
            if(reserveMovePtnInfos[0].Pattern != PATTERN.PATTERN_NONE)
            {
                // A reserved STOP ends movement and returns before the queue shifts, so that entry
                // stays at the head.
                if(reserveMovePtnInfos[0].Pattern == PATTERN.PATTERN_STOP)
                {
                    Pattern = PATTERN.PATTERN_NONE;
                    return;
                }

                Pattern = reserveMovePtnInfos[0].Pattern;
                // DIRECTION_NN, which AddReserveMovePatternInfo writes, keeps the current
                // direction; likewise a negative ChangeToCount and a non-positive UpdateTime keep
                // the current values.
                if(reserveMovePtnInfos[0].Direction != Hexagons.DIRECTION.DIRECTION_NN)
                {
                    Direction = reserveMovePtnInfos[0].Direction;
                }
                if (reserveMovePtnInfos[0].ChangeToCount >= 0)
                {
                    ChangeToCount = reserveMovePtnInfos[0].ChangeToCount ; 
                }

                if (reserveMovePtnInfos[0].UpdateTime > 0)
                {
                    UpdateTime = reserveMovePtnInfos[0].UpdateTime; 
                }

                // Shifts the queue left by one. The last slot then gets a new, free entry.
                for (int p = 0; p < reserveMovePtnInfos.Length - 1; p++)
                {
                    reserveMovePtnInfos[p] = reserveMovePtnInfos[p + 1];
                }
                reserveMovePtnInfos[reserveMovePtnInfos.Length - 1] = new MovePatternInfo();
            }

            // Captured after any reserved direction is applied, because the zigzag turns and the
            // fill ring are computed from this base direction and cell.
            DirectionBase = Direction; 
            changeRestDisp = 0; 

            baseX = X;
            baseY = Y;

            count = 0;
            switch (Pattern)
            {
                case PATTERN.PATTERN_FILL:
                    // A fill never reaches ChangePattern, because Update counts toward a change
                    // only while ChangeToCount is above 0; the fill ends itself after six cells.
                    ChangeToCount = 0;
                    break;
            }
        }

        /// <summary>
        /// クリアを行います
        /// </summary>
        public void Clear()
        {
            // Only the pattern and timer are reset; the position, direction and reservation queue
            // are kept.
            Pattern    = PATTERN.PATTERN_NONE; 
            UpdateTick = 0;
        }

        /// <summary>
        /// 更新を行います
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="hexagons"></param>
        /// <returns>更新したとき</returns>
        public bool Update(GameTime gameTime, Hexagons hexagons)
        {
            if (Pattern == PATTERN.PATTERN_NONE)
            {
                return false; 
            }

            UpdateTick += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // At most one step per call: with UpdateTime 100 and 16 ms frames, the seventh frame
            // (112 ms) steps and carries 12 ms forward.
            if (UpdateTick > UpdateTime)
            {
                UpdateTick -= UpdateTime;

                switch (Pattern)
                {
                    case PATTERN.PATTERN_STRAIGHT:
                        UpdateStraight(hexagons); 
                        break;
                    case PATTERN.PATTERN_ZIGZAG:
                        UpdateZigzag(hexagons);
                        break;
                    case PATTERN.PATTERN_FILL:
                        UpdateFill(hexagons);
                        break;
                    case PATTERN.PATTERN_LONG:
                        UpdateLong(hexagons);
                        break;
                    case PATTERN.PATTERN_STOP:
                        // The step that set STOP still made Update return true; this following
                        // timed step turns it into NONE and returns false.
                        Pattern = PATTERN.PATTERN_NONE; 
                        return false;
                }

                // changeRestDisp counts steps since the last change, so with ChangeToCount 3,
                // ChangePattern runs after every third step.
                if (ChangeToCount > 0)
                { 
                    // パターンチェンジまでの残り時間を処理
                    changeRestDisp++;
                    if (changeRestDisp >= ChangeToCount)
                    {
                        changeRestDisp = 0;
                        ChangePattern(hexagons); 
                    }
                }
                return true; 
            }

            return false; 
        }

        /// <summary>
        /// 直線を更新します 
        /// </summary>
        /// <param name="hexagons"></param>
        public void UpdateStraight(Hexagons hexagons)
        {
            int x;
            int y;
            // Moves first and checks afterwards, so a stopped straight light stays on the cell
            // that failed the check.
            Hexagons.ConvMapPosition(X, Y, Direction, out x, out y);
            X = x; Y = y; 
            if (hexagons.DispMapPositionValuation(X, Y) == false)
            {
                Pattern = PATTERN.PATTERN_STOP; 
            }
        }
        /// <summary>
        /// ジグザグに移動します 
        /// </summary>
        /// <param name="hexagons"></param>
        public void UpdateZigzag(Hexagons hexagons)
        {
            count++;

            int newDir = (int)Direction - 1;
            int baseDir = (int)DirectionBase - 1;
            // Turn offsets from the base repeat every six steps; with count starting at 1 they are
            // +1, 0, -1, -1, 0, +1 (+5 is -1 modulo 6), so base direction 1 gives 2, 1, 6, 6, 1,
            // 2.
            switch (count % 6)
            {
                case 0: newDir = baseDir + 1; break; 
                case 1: newDir = baseDir + 1; break; 
                case 2: newDir = baseDir; break;
                case 3: newDir = baseDir + 5; break; 
                case 4: newDir = baseDir + 5; break; 
                case 5: newDir = baseDir; break; 
            }
            Direction = (Hexagons.DIRECTION)(newDir % 6 + 1); 

            int x, y; 
            Hexagons.ConvMapPosition(X, Y, Direction, out x, out y);
            // The target is checked before moving, so a stopped zigzag keeps its last valid cell.
            if (hexagons.DispMapPositionValuation(x, y))
            {
                X = x; Y = y;
            }
            else
            {
                Pattern = PATTERN.PATTERN_STOP; 
            }
        }

        /// <summary>
        /// 塗潰し移動を更新します
        /// </summary>
        /// <param name="hexagons"></param>
        public void UpdateFill(Hexagons hexagons)
        {
            int newDir = (int)DirectionBase - 1;
            // Each step jumps to a neighbour of the base cell, walking the directions backwards:
            // base direction 1 gives 1, 6, 5, 4, 3, 2 for count 0 to 5.
            Hexagons.DIRECTION d = (Hexagons.DIRECTION)((6 - count + newDir) % 6 + 1);
            Hexagons.ConvMapPosition(baseX, baseY, d, out X, out Y); 
            
            count++;
            if (hexagons.DispMapPositionValuation(X, Y) == false || count == 6)
            {
                Pattern = PATTERN.PATTERN_STOP;
            }
        }

        /// <summary>
        /// 長い直線
        /// </summary>
        /// <param name="hexagons"></param>
        public void UpdateLong(Hexagons hexagons)
        {
            int newDir = (int)Direction - 1;
            // Next(-1, 2) yields -1, 0 or 1, a random turn of at most one direction; adding 6
            // keeps the sum non-negative, so direction 1 turning -1 becomes 6.
            Direction =  (Hexagons.DIRECTION)((newDir + rand.Next(-1, 2) + 6) % 6 + 1);
            Hexagons.ConvMapPosition(X, Y, Direction, out X, out Y);
            if (hexagons.DispMapPositionValuation(X, Y) == false)
            {
                Pattern = PATTERN.PATTERN_STOP;
            }
        }

        /// <summary>
        /// パターンを変化させます
        /// </summary>
        /// <param name="hexagons"></param>
        private void ChangePattern(Hexagons hexagons)
        {
            // A reserved entry at the head skips the random change, and Initialize below applies
            // that entry instead.
            if (reserveMovePtnInfos[0].Pattern == PATTERN.PATTERN_NONE)
            {
                // 3 or 4 steps until the next change, since the upper bound is exclusive.
                ChangeToCount = rand.Next(3, 5);

                // Subtracts percentages from a value in 0–99 until it goes negative; the table
                // sums to 100, giving LR 30, LL 30, Y 15, X 10, FILL 10, STOP 5 and NONE 0. For
                // 62: minus 0, 30 and 30 leaves 2, and minus 15 goes negative, so the result is
                // CHANGE_BRANCH_Y.
                int value = rand.Next(100);
                for (int i = 0; i < changeRatios.Length; i++)
                {
                    value -= changeRatios[i];
                    if (value < 0)
                    {
                        Change = (CHANGE)i;
                        break;
                    }
                }

                // Offsets are taken from DirectionBase, +1 for the next direction and +5 for the
                // previous one; the Y and X splits ask Hexagons to start more lights from the
                // current cell, each with its own random forward pattern.
                switch (Change)
                {
                    case CHANGE.CHANGE_BRANCH_LR:
                        Pattern = GetForwardPattern();
                        Direction = (Hexagons.DIRECTION)(((int)DirectionBase - 1 + 5) % 6 + 1); 
                        break;
                    case CHANGE.CHANGE_BRANCH_LL:
                        Pattern   = GetForwardPattern();
                        Direction = (Hexagons.DIRECTION)(((int)DirectionBase - 1 + 1) % 6 + 1); 
                        break;
                    case CHANGE.CHANGE_BRANCH_Y:
                        Pattern   = GetForwardPattern();
                        Direction = (Hexagons.DIRECTION)(((int)DirectionBase - 1 + 1) % 6 + 1);
                        Hexagons.DIRECTION newDir = (Hexagons.DIRECTION)(((int)DirectionBase - 1 + 5) % 6 + 1); 
                        hexagons.AddMovePattern(X, Y, GetForwardPattern(), newDir);
                        break;
                    case CHANGE.CHANGE_BRANCH_X:
                        Pattern = GetForwardPattern();
                        Direction = (Hexagons.DIRECTION)(((int)DirectionBase - 1 + 1) % 6 + 1);
                        newDir = (Hexagons.DIRECTION)(((int)DirectionBase - 1 + 5) % 6 + 1);
                        hexagons.AddMovePattern(X, Y, GetForwardPattern(), newDir);
                        newDir = (Hexagons.DIRECTION)(((int)DirectionBase - 1 + 2) % 6 + 1);
                        hexagons.AddMovePattern(X, Y, GetForwardPattern(), newDir);
                        newDir = (Hexagons.DIRECTION)(((int)DirectionBase - 1 + 4) % 6 + 1);
                        hexagons.AddMovePattern(X, Y, GetForwardPattern(), newDir);
                        newDir = (Hexagons.DIRECTION)(((int)DirectionBase - 1 + 5) % 6 + 1);
                        hexagons.AddMovePattern(X, Y, GetForwardPattern(), newDir);
                        break;
                    case CHANGE.CHANGE_FILL:
                        Pattern = PATTERN.PATTERN_FILL;
                        break;
                    case CHANGE.CHANGE_STOP:
                        Pattern = PATTERN.PATTERN_STOP;
                        break;
                }
            }
            
            // Runs after every change, so the new direction becomes DirectionBase and the current
            // cell becomes the base.
            Initialize();
        }

        /// <summary>
        /// Fills the first empty slot and returns it so the caller can set further fields; when all
        /// 32 are taken, the last entry is returned unchanged, and writing to it alters that
        /// reservation.
        /// </summary>
        public MovePatternInfo AddReserveMovePatternInfo(PATTERN pattern)
        {
            for (int p = 0; p < reserveMovePtnInfos.Length; p++)
            {
                if (reserveMovePtnInfos[p].Pattern == PATTERN.PATTERN_NONE)
                {
                    reserveMovePtnInfos[p].Pattern = pattern;
                    reserveMovePtnInfos[p].Direction = Hexagons.DIRECTION.DIRECTION_NN;
                    return reserveMovePtnInfos[p];
                }
            }

            return reserveMovePtnInfos[reserveMovePtnInfos.Length - 1]; 
        }

        /// <summary>
        /// 光の移動パターンを取得します
        /// </summary>
        /// <returns></returns>
        private PATTERN GetForwardPattern()
        {
            // Uses the same subtraction scheme over STRAIGHT 40, ZIGZAG 30 and LONG 30, which sum
            // to 100, so every value in 0–99 returns one of these three.
            int value = rand.Next(100);
            for (int i = 0; i < patternForwardRatio.Length; i++)
            {
                value -= patternForwardRatio[i];
                if (value < 0)
                {
                    return (PATTERN)i;
                }
            }

            return PATTERN.PATTERN_NONE; 
        }

        public const int MaxReserveMovePatternInfo = 32; 
        /// <summary>
        /// X方向
        /// </summary>
        public int X;
        /// <summary>
        /// Y方向
        /// </summary>
        public int Y;
        /// <summary>
        /// パターン
        /// </summary>
        public PATTERN Pattern;
        /// <summary>
        /// 方向
        /// </summary>
        public Hexagons.DIRECTION Direction;
        /// <summary>
        /// 更新時間
        /// </summary>
        public float UpdateTick;
        /// <summary>
        /// 次の更新するときの時間
        /// </summary>
        public float UpdateTime;
        /// <summary>
        /// 変化ﾊﾟﾀｰﾝ
        /// </summary>
        public CHANGE  Change;

        /// <summary>
        /// ﾊﾟﾀｰﾝが変わるときまでのカウント
        /// </summary>
        public int     ChangeToCount;

        /// <summary>
        /// 移動の基本方向
        /// </summary>
        public Hexagons.DIRECTION DirectionBase;

        /// <summary>
        /// カウント
        /// </summary>
        private int    count;
        /// <summary>
        /// 残りの表示カウント
        /// </summary>
        private int    changeRestDisp;
        /// <summary>
        /// 初期位置 X
        /// </summary>
        private int    baseX;
        /// <summary>
        /// 初期位置 Y
        /// </summary>
        private int    baseY;
        /// <summary>
        /// 予約移動ﾊﾟﾀｰﾝ情報
        /// </summary>
        private MovePatternInfo[] reserveMovePtnInfos;
        private Random rand; 
    }
}
