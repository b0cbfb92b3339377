/*
 * Models one game panel that a player's cursor can catch and that can join other panels into a
 * group placed on a shared grid. The first panel caught becomes the group's root and owns the 5x5
 * SepTable. A panel joins through CheckLink, then ContactTest, SetLinkAngle and SetLinkPoint,
 * which write it into the root's grid. UpdateSepTable then caps the group at a 3-wide band using a
 * shared dummy, and UpdatePosition lays every member out by angle and depth around the root. Each
 * Update runs the panel's UV highlight and effect timer; the root also moves a released group away
 * and erases it. Static methods score, count, recolor or erase a group by scanning the root's grid
 * for real panels and full 2x2 squares.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Abi_2_Library.Stage;

namespace Abi_2.Stage
{
    public class SEP
    {
        #region constant
        const float sepsize = 0.5f;			///	パネルの奥行き
        const float sepangle = 22.5f;		///	パネルの回転角
        const int linkframe = 1;			///	パネルをつなげる時の距離
        /// <summary>
        /// The band a group may span on each grid axis before UpdateSepTable plugs the remaining
        /// lines; CatchPanel also uses SepTableWidth - 1 = 2 as the root's cell, the exact middle
        /// of the 5x5 grid.
        /// </summary>
        const int SepTableWidth = 3;		///	SEPTableの幅
        /// <summary>
        /// ReleasePanel copies this into moveoffset, and the root adds it to position on every
        /// uncaught Update, so a released group of two or more recedes 0.125 per call.
        /// </summary>
        const float selfmove = 0.125f;		///	解放移動速度
        /// <summary>
        /// Counted in Update calls, not milliseconds, because UVAnimeCount drops by one per Update.
        /// </summary>
        private const int PanelEffectCount = 100;///パネルに表示するエフェクトの実行時間
        #endregion

        #region field
        public int ID;						///	パネルのID
        public float position;				///	パネルの奥行き座標
        public float angle;					///	パネルの回転角
        private Stage stage;				/// ステージの参照
        public StageColorType ColorType;	///	色
        public Color color;					///	色
        public int boneindex;				///	パネルの移動先ボーン番号
        /// <summary>
        /// -1 means the panel is in no group: the constructor sets it, and every static group
        /// method returns early on it. CatchPanel replaces it with a fresh number, and SetLinkPoint
        /// copies the target's number.
        /// </summary>
        public int GroupID;					///	結合後のグループ番号
        public int linkcounter = -1;		/// リンク時の表記を切り替える
        public SEP linkCandidate;			///	繋げれそうなパネルへの参照
        public bool IsCatch
        {
            get;
            set;
        }									///	持っている状態

        public bool isEnable;				///	有効
        public float speedoffset;			///	移動速度（未使用）
        public bool isGroupRoot;			///	親パネルかどうか
        public GamePlayerInfo CatchPlayer;	///	所有しているプレイヤー
        public CursorStick StickType;		///	所有しているプレイヤーの種類
        /// <summary>
        /// The root points to itself. The static score, count, erase and color methods read the
        /// grid through target.Seproot, so any member can be passed to them. The field stays null
        /// until the panel is caught or linked.
        /// </summary>
        private SEP Seproot;				///	親組織パネルへの参照
        /// <summary>
        /// Zero from the constructor until ReleasePanel. Catching again does not clear it, but
        /// setting IsCatch stops the movement in Update.
        /// </summary>
        private float moveoffset;           ///  解放時の移動速度
        /// <summary>
        /// True only for the single shared placeholder that fills plugged grid cells.
        /// </summary>
        public bool IsDummy
        {
            get { return this == dummy; }
        }
        public bool IsEffect;
        private int UVAnimeCount;            //UVのアニメーションさせる時間
        /// <summary>
        /// Only the root's grid describes the group. The first index is the angle column (x) and
        /// the second is the depth row (y); non-root panels keep their own unused grid.
        /// </summary>
        public SEP[][] SepTable;            ///	パネルを結合した時のパネル配置データ
        public int tableX;                  ///	SepTableでの配置
        public int tableY;                  ///	SepTableでの配置
                                            /// 
        //UVエフェクト関係
        public Vector2 UVOffset = new Vector2(0.0f,0.0f);
        public Vector2 UVOffset2 = new Vector2(0.6f,0.6f);
        public Vector2 UVOffset1_2 = new Vector2(-0.4f,-0.4f);
        public Vector2 UVOffset2_2 = new Vector2(1.0f, 1.0f);
        /// <summary>
        /// Slot 0 moves UVOffset2.X and UVOffset2_2.X down, slot 1 moves UVOffset.X and
        /// UVOffset1_2.X up, and slots 2 and 3 do the same on Y. The second vector of each pair
        /// moves twice as far per Update.
        /// </summary>
        private bool[] isUVAnime = new bool[4];     //パネルエフェクトで動かすかどうか

        /// <summary>
        /// Every scan treats this like null when counting panels. SetLinkPoint accepts only null
        /// cells, so a cell holding the dummy can never receive a panel.
        /// </summary>
        private static SEP dummy;				///	穴あけ用
        private bool[] tablecheckX;			///	SepTableでの終端検索で使用
        private bool[] tablecheckY;			///	SepTableでの終端検索で使用
        /// <summary>
        /// Milliseconds left before a full square whose top-left corner is this panel can trigger
        /// SetSSEffect again; Update subtracts the elapsed game time.
        /// </summary>
        private int effecttimer;            ///	パネルエフェクトエリアの再表示までの時間
        /// <summary>
        /// Both counters are static and shared by every panel on the stage.
        /// </summary>
        private static int currentID;       ///	次に割り当てるパネルID
        private static int currentGroupID;  ///	次に割り当てるグループ番号
        #endregion

        #region private
        /*!
         * @enum SEPAngleType
         * @brief SEPの回転角を保持する（未使用）
         */
        private enum SEPAngleType
        {
            Back,
            Right,
            Front,
            Left,
        }

        /*!
         * @struct SerchInfo
         * @brief パネルのらせん検索で使用（未使用）
         */
        private struct SerchInfo
        {
            public int X;
            public int Y;
            public SerchInfo(int x, int y)
            {
                X = x;
                Y = y;
            }
        }

        /*!
         * @enum linkangle
         * @brief パネル結合時の角度
         */
        private enum linkangle
        {
            None,
            Same,
            Back,
            Right,
            Front,
            Left,
        }
        #endregion

        /*!
         * @fn static SEP()
         * @brief 静的コンストラクタ
         */
	    static SEP()
	    {
		    currentID = 0;
		    currentGroupID = 0;
            Reset();
            // The dummy draws ID 0 from the counter reset just above, so until Reset is called
            // again the first real panel receives ID 1.
            dummy = new SEP(new SepDefinition(),null);
	    }

        /*!
         * @fn SEP(SepDefinition sepdef)
         * @brief コンストラクタ
         * @param ステージデータからのパネルデータ
         */
        public SEP(SepDefinition sepdef,Stage stage)
        {
            // The stage reference is kept for the network, audio, effect and score data used by
            // the linking and erasing code.
            this.position = sepdef.position;
            this.angle = sepdef.angle;
            this.stage = stage;

            // Every listed color uses alpha 0x80+0x34 = 180. A type not in the switch keeps the
            // default Color value.
            ColorType = sepdef.color;

            //色の設定
            switch (sepdef.color)
            {
                case StageColorType.Red:
                    this.color = new Color(0x7F, 0, 0, 0x80+0x34);
                    break;
                case StageColorType.Green:
                    this.color = new Color(0, 0x7F, 0, 0x80+0x34);
                    break;
                case StageColorType.Blue:
                    this.color = new Color(0, 0, 0x7F, 0x80+0x34);
                    break;
                case StageColorType.Yellow:
                    this.color = new Color(0x7F, 0x7F, 0, 0x80 + 0x34);
                    break;
                case StageColorType.Player:
                    this.color = new Color(0, 0, 0, 0x80 + 0x34);
                    break;
                case StageColorType.Enemy:
                    this.color = new Color(0x7F, 0x7F, 0x7F, 0x80 + 0x34);
                    break;
                default:
                    break;
            }
		    // GroupID -1 leaves the new panel ungrouped until CatchPanel or SetLinkPoint assigns
		    // one.
		    ID = currentID++;
            GroupID = -1;
            moveoffset = 0;
            IsCatch = false;

            //パネル配置テーブルの作成
            int TableSizeX = 5;
            int TableSizeY = 5;
            // A 5x5 grid lets a group grow two cells in any direction from the centre (2,2) before
            // UpdateSepTable plugs unused lines; tablecheckX and tablecheckY are scratch flags
            // sized to match it.
            SepTable = new SEP[TableSizeX][];
            for(int i = 0; i < SepTable.Length; i++)
            {
                SepTable[i] = new SEP[TableSizeY];
            }
            tablecheckX = new bool[TableSizeX];
            tablecheckY = new bool[TableSizeY];
        }
        #region 静的メソッド
        /*!
         * @fn static void Reset()
         * @brief 静的フィールドの初期化
         */
        public static void Reset()
        {
            // After this call, new IDs and group numbers restart at 0 and can repeat values that
            // existing panels still hold.
            currentID = 0;
            currentGroupID = 0;
        }
        #endregion

        #region 非静的メソッド
        /*!
         * @fn void CatchPanel(CursorStick stick,GamePlayerInfo player)
         * @brief パネルのカーソル所有
         * @param カーソルの状態、プレイヤー情報
         */
	    public void CatchPanel(CursorStick stick,GamePlayerInfo player)
        {
            // Only an ungrouped panel starts a group: it becomes its own root, takes the next
            // group number and sits in the centre cell. Catching a panel already in a group only
            // sets IsCatch below, so its root, player and stick stay the same.
            if (GroupID == -1)//グループ紐付けしていなかったら
            {
                //カーソル情報の更新
                StickType = stick;
                CatchPlayer = player;
                GroupID = currentGroupID++;
                isGroupRoot = true;
                Seproot = this;

                int center = SepTableWidth - 1;
                SepTable[center][center] = this;
                tableX = center;
                tableY = center;

                //振動
                if (stick == CursorStick.Left)
                {
                    // The left stick vibrates at 0.1 and the other stick at 0.3, both with the
                    // same 200 argument.
                    player.SetVibration(stick, 0.1f, 200);
                }
                else
                {
                    player.SetVibration(stick, 0.3f, 200);
                }

                //オンライン状態であるならば
                if (stage.Network != null)
                {
                    // Online, the panel's ID goes out through SendEracePanel and the catching
                    // player's CatchSepCount rises by one. SetLinkPoint does the same for each
                    // linked panel, so the count tracks panels that entered that player's groups.
                    stage.Network.SendEracePanel(ID);
                    if (CatchPlayer != null)
                    {
                        CatchPlayer.CatchSepCount++;
                    }
                }
            }
            // Set on both paths, so grabbing any member of an existing group marks that member as
            // held.
            IsCatch = true;
        }

        /*!
         * @fn void ReleasePanel()
         * @brief パネルのカーソル解除
         */
	    public void ReleasePanel()
	    {
		    // Update then moves the root forward by moveoffset while it is uncaught and has at
		    // least two panels. It erases the group once the root passes 12 units beyond the
		    // camera's Z.
		    IsCatch = false;
            moveoffset = selfmove;
	    }

        /*!
         * @brief 親パネルの取得
         * @return 親パネルへの参照
         */
        public SEP GetRoot()
        {
            // Null for a panel that has never been caught or linked.
            return Seproot;
        }

        /*!
         * @fn void CheckLink(SEP[] targetlist)
         * @brief リンクしない可能性があるパネル集団からリンク可能なパネルを探す
         * @param 探したいパネル集団
         */
        public void CheckLink(SEP[] targetlist)
        {
            // Targets are tried in array order, and the first successful link ends the scan. A
            // target that ContactTest accepts but whose neighbouring cell is taken or off the grid
            // does not stop the loop. Targets that already have a linkCandidate are also passed
            // over.
            for(int i=0;i<targetlist.Length;i++)
            {
                SEP target = targetlist[i];
                //自分自身である or nullである or 無効状態である or グループ未所属であるならば 無視
                if (target == this || target == null || target.isEnable == false || target.GroupID == -1 || target.linkCandidate != null)
                    continue;
                //繋げられる候補なら
                linkangle result = ContactTest(target);
                if (result != linkangle.None)
                {
                    if (SetLinkAngle(target, result))
                    {
                        break;
                    }
                }
            }
        }

        /*!
         * @fn bool SetLinkAngle(SEP target,linkangle angle)
         * @brief リンクする角度をもとにパネルを引っ付ける
         * @param ターゲットのパネル、角度
         * @return セットに成功したかどうか
         */
        private bool SetLinkAngle(SEP target, linkangle angle)
        {
            // A grouped target is expected to have a root; a missing one raises
            // InvalidOperationException instead of failing deeper in SetLinkPoint.
            if (target.Seproot == null)
                throw new InvalidOperationException("Seprootがnullになっています。");
            bool result = false;
            int x = target.tableX;
            int y = target.tableY;
            // The offsets match UpdatePosition's layout. For example, Right puts this panel one
            // column lower (x - 1, an angle 22.5 smaller), and Back puts it one row higher (y + 1,
            // a depth 0.5 smaller), relative to the target's cell (x, y).
            switch (angle)
            {
                case linkangle.Back:
                    result = SetLinkPoint(target, target.Seproot, x, y + 1);
                    break;
                case linkangle.Right:
                    result = SetLinkPoint(target, target.Seproot, x - 1, y);
                    break;
                case linkangle.Front:
                    result = SetLinkPoint(target, target.Seproot, x, y - 1);
                    break;
                case linkangle.Left:
                    result = SetLinkPoint(target, target.Seproot, x + 1, y);
                    break;
                default:
                    break;
            }
            return result;
        }

        /*!
         * @fn bool SetLinkPoint(SEP target, SEP root,int x,int y)
         * @brief 実際にパネルをつなげる関数
         * @param ターゲットのパネル、組織のルートになっているパネル、組織配列でのサーチ位置
         * @return セットの成功かどうか
         */
        private bool SetLinkPoint(SEP target, SEP root,int x,int y)
        {
            //配列で範囲外はじく
            if (x < 0 || y < 0 || x >= root.SepTable.Length || y >= root.SepTable.Length)
            {
                // Both axes are checked against root.SepTable.Length, which holds because the grid
                // is square. A target on the grid's edge therefore cannot gain a neighbour beyond
                // it.
                return false;
            }

            //該当する配列が空であるならば
            if (root.SepTable[x][y] == null)
            {
                //組織情報の登録
                target.Seproot.SepTable[x][y] = this;
                // This runs only after the cell was confirmed empty, so each panel is reported and
                // counted once, when it enters the group.
                if (stage.Network != null)
                {
                    //サーバ側に情報を伝える
                    this.stage.Network.SendEracePanel(this.ID);
                    if (target.Seproot.CatchPlayer != null)
                    {
                        target.Seproot.CatchPlayer.CatchSepCount++;
                    }
                }
                
                // Copying GroupID and Seproot from the target makes every member share one root
                // grid. tableX and tableY record the cell so that later links can use this panel
                // as their target.
                GroupID = target.GroupID;
                Seproot = target.Seproot;

                tableX = x;
                tableY = y;

                // Linking vibrates the root player's stick at 0.2 (left) or 0.4 (other), stronger
                // than a catch.
                if (root.CatchPlayer != null)
                {
                    if (root.StickType == CursorStick.Left)
                    {
                        root.CatchPlayer.SetVibration(root.StickType, 0.2f, 300);
                    }
                    else
                    {
                        root.CatchPlayer.SetVibration(root.StickType, 0.4f, 300);
                    }
                }
                // Starts the UV highlight on this panel and on each real panel directly beside it
                // in the grid.
                SetPanelEffect(target.Seproot.SepTable,x,y);
                stage.AudioManager.PlaySE("Common", "SE_35_Touch2");

                //リンク後の更新
                this.Seproot.UpdateSepTable();
                this.Seproot.UpdatePosition();
                
                return true;
            }
            return false;
        }

        /*!
         * @fn linkangle ContactTest(SEP target)
         * @brief パネルを繋げられるかどうかのチェック
         * @param ターゲットのパネル
         * @return リンクする角度
         */
        private linkangle ContactTest(SEP target)
        {
            //パネルの乖離を数字で表す
            float distance = target.position - position;
            // A positive distance means the target lies deeper (larger position) than this panel.
            float abs = Math.Abs(distance);

            //パネルの回転角度を全て0～360にする
            float angle1 = angle % 360;
            float angle2 = target.angle % 360;
            //0と360のときだけ値が大きくなるので0と359の変換
            //結合しそうになかったら一定の数だけ角度を変化させる
            float absAngle = Math.Abs(angle1 - angle2);
            // A difference of 337.5 or more means the two angles sit on either side of the 0/360
            // seam, so both are shifted 22.5 before the modulo. For example, 350 and 5 differ by
            // 345 and become 12.5 and 27.5, a true gap of 15.
            if (absAngle >= 360.0f - sepangle)
            {
                angle1 = (angle + sepangle) % 360;
                angle2 = (target.angle + sepangle) % 360;
            }

            //角度の乖離を数字で表す
            float absoffset = angle2 - angle1;
            // The panels are linked only if the angle gap is at most 22.5 and the depth gap at
            // most 0.5. A gap under 11.25 counts as the same column, decided by depth; a larger
            // gap counts as a side neighbour.
            float result = Math.Abs(absoffset);
            if (result <= sepangle)//角度差がパネルの回転角より小さく
                                   //パネルの乖離がパネルの奥行き以下の時だけ
                if (abs <= sepsize)
                {
                    if (result < (sepangle /2))
                    {
                        // Depths within 0.1 of each other are neither in front nor behind, so
                        // overlapping panels in one column return None.
                        if (distance > 0.1f)
                        {
                            return linkangle.Back;
                        }
                        else if (distance < -0.1f)
                        {
                            return linkangle.Front;
                        }
                    }
                    else
                    {
                        // For example, this angle 0 and target 20 gives absoffset 20, so Right.
                        // SetLinkAngle then puts this panel one column left of the target.
                        if (absoffset < 0)
                        {
                            return linkangle.Left;
                        }
                        else if (absoffset > 0)
                        {
                            return linkangle.Right;
                        }
                    }
                }
            return linkangle.None;
        }

        /*!
         * @fn void Update(SepNode sepnode, GameTime gametime)
         * @brief パネルの更新
         * @param パネルノード、ゲーム時間
         */
        public void Update(SepNode sepnode, GameTime gametime)
        {
            // Stays 0 when no camera is set, so the erase limit in this Update becomes a position
            // of 12.
            float cameranear = 0;
            //UVエフェクトの更新処理
            if (UVAnimeCount > 0)
            {
                // While UVAnimeCount is positive, each call shifts the flagged offsets by 0.01 and
                // 0.02. Over the 100 calls set by SetPanelEffect, that is 1.0 and 2.0 in total.
                if (isUVAnime[0])
                {
                    UVOffset2.X -= 0.01f;
                    UVOffset2_2.X -= 0.02f;
                }
                if (isUVAnime[1])
                {
                    UVOffset.X += 0.01f;
                    UVOffset1_2.X += 0.02f;
                }
                if (isUVAnime[2])
                {
                    UVOffset2.Y -= 0.01f;
                    UVOffset2_2.Y -= 0.02f;
                }
                if (isUVAnime[3])
                {
                    UVOffset.Y += 0.01f;
                    UVOffset1_2.Y += 0.02f;
                }
                UVAnimeCount--;
            }
            else
            {
                // After the animation ends, the offsets are restored to the field initialisers'
                // values every call.
                UVOffset = new Vector2(0.0f, 0.0f);
                UVOffset2 = new Vector2(0.6f,0.6f);
                UVOffset1_2 = new Vector2(-0.4f,-0.4f);
                UVOffset2_2 = new Vector2(1.0f, 1.0f);
            }

            if (sepnode.SceneGraphManager.CurrentCamera != null)
            {
                //カメラのいるポジションの取得
                cameranear = sepnode.SceneGraphManager.CurrentCamera.Position.Position.Z;
            }

            if(effecttimer > 0)
            {
                // Every panel counts its own timer down here, not only roots, because SetSSEffect
                // sets the timer on the top-left panel of each square.
                effecttimer -= (int)gametime.ElapsedGameTime.TotalMilliseconds;
            }

            // Only the root moves and lays out the group; other members get position, angle and
            // boneindex from the root's UpdatePosition.
            if (isGroupRoot == true)
            {
                //持たれていない かつ 結合しているパネルが2つ以上なら
                if (IsCatch == false && CheckGroupSepCount(this) >= 2)
                {
                    //移動
                    position += moveoffset;

                    //パネルが現在位置するボーンの更新
                    boneindex = (int)(position/ sepsize);
                    if (position > cameranear + 12)
                    {
                        EraseGroup(this, true);
                    }
                }
                else if(IsCatch)
                {
                    SetSSEffect(this, sepnode);
                }
                // The grid is trimmed and members laid out every frame even when the root did not
                // move, so members follow the root as it moves.
                UpdateSepTable();
                UpdatePosition();
            }
        }

        /*!
         * @fn void UpdateSepTable()
         * @brief 最大ホール数が3*3のパネル配置テーブル更新
         */
        private void UpdateSepTable()
        {
            // sizeX counts distinct second-index rows that hold a real panel, and sizeY counts
            // distinct first-index columns. tablecheckX and tablecheckY flag which lines are
            // occupied.
            int sizeX = 0;
            int sizeY = 0;
            //ダミーの参照サーチ 個数数える tablecheckを使い回してる
            for (int i = 0; i < SepTable[0].Length; i++)
            {
                tablecheckX[i] = false;
                for (int j = 0; j < SepTable.Length; j++)
                {
                    //空でなかったら
                    if (SepTable[j][i] != null && SepTable[j][i] != dummy)
                    {
                        tablecheckX[i] = true;
                        sizeX++;
                        break;
                    }
                }
            }
            for (int i = 0; i < SepTable.Length; i++)
            {
                tablecheckY[i] = false;
                for (int j = 0; j < SepTable[0].Length; j++)
                {
                    //空でなかったら
                    if (SepTable[i][j] != null && SepTable[i][j] != dummy)
                    {
                        tablecheckY[i] = true;
                        sizeY++;
                        break;
                    }
                }
            }

            //3*3の配置にする
            for (int i = 0; i < SepTable.Length; i++)
            {
                for (int j = 0; j < SepTable.Length; j++)
                {
                    if (SepTable[j][i] == null)
                    {
                        // When three lines on an axis are used, every empty cell in an unused line
                        // of that axis becomes the dummy. For example, panels in rows 1, 2 and 3
                        // give sizeX 3, so rows 0 and 4 are plugged, and SetLinkPoint can never
                        // fill them.
                        if ((tablecheckX[i] == false && sizeX >= SepTableWidth) || (tablecheckY[j] == false && sizeY >= SepTableWidth))
                        {
                            SepTable[j][i] = dummy;
                        }
                    }
                }
            }
        }

        /*!
         * @fn void UpdatePosition()
         * @brief パネル配置テーブルをもとに位置を更新
         */
        private void UpdatePosition()
        {
            // Column i gets angle = root angle + (i - 2) x 22.5, and row j gets position = root
            // position + (2 - j) x 0.5. For example, cell (3,1) is at angle + 22.5 and position +
            // 0.5. The centre cell matches the root, which is skipped.
            float tempangle = angle - (SepTable.Length/2) * sepangle;
            for (int i = 0; i < SepTable.Length; i++)
            {
                float temppos = position + ((SepTable.Length / 2) * sepsize);
                for (int j = 0; j < SepTable[i].Length; j++)
                {
                    SEP temp = SepTable[i][j];
                    if (temp != null && temp != dummy && temp != this)
                    {
                        temp.position = temppos;
                        temp.angle = tempangle;
                        temp.boneindex = boneindex;
                    }
                    temppos -= sepsize;
                }
                tempangle += sepangle;
            }
        }

        //指定したパネルが持っているグループの正方形の数を調べる
        //実質スコアの計算に使用
        /*!
         * @fn static int CheckGroupScore(SEP target)
         * @brief スコアの計算
         * @param 計算したい組織のルートパネル
         * @return 計算した結果
         */
        public static int CheckGroupScore(SEP target)
        {
            // Counts the fully filled 2x2 squares in the grid. A full 3x3 group gives 4, an L of
            // three panels gives 0, and overlapping squares are each counted.
            if (target.GroupID == -1 || target.isEnable == false)
                return 0;
            int result = 0;
            SEP[][] table = target.Seproot.SepTable;
            for (int i = 0; i < table.Length - 1; i++)
            {
                for (int j = 0; j < table[i].Length - 1; j++)
                {
                    if (      (table[i][j] != null && table[i][j] != dummy)
                           && (table[i + 1][j] != null && table[i + 1][j] != dummy)
                           && (table[i][j + 1] != null && table[i][j + 1] != dummy)
                           && (table[i + 1][j + 1] != null && table[i + 1][j + 1] != dummy))
                    {
                        result++;
                    }
                }
            }
            return result;
        }

        /*!
         * @fn static int CheckGroupSepCount(SEP target)
         * @brief 指定したパネルが持っているグループのパネルの数を調べる
         * @param 計算したい組織のルートパネル
         * @return 計算した結果
         */
        public static int CheckGroupSepCount(SEP target)
        {
            // Counts only real panels. Update uses this to start moving a released group only when
            // it holds two or more.
            if (target.GroupID == -1 || target.isEnable == false)
                return 0;
            int result = 0;
            SEP[][] table = target.Seproot.SepTable;
            for (int i = 0; i < table.Length; i++)
            {
                for (int j = 0; j < table[i].Length; j++)
                {
                    if (table[i][j] != null && table[i][j] != dummy)
                    {
                        result++;
                    }
                }
            }
            return result;
        }

        /*!
         * @fn pubic static int CheckGroupScore(SEP target, StageColorType scoreColor,
         *                           out int phrase, out int sssize, out SSColor colorresult,
         *                           out bool Yellowss, out bool isUnique)
         * @brief スコア(フレーズ数も)の計算
         * @param 計算したい組織のルートパネル、得点の色
         * @param out() フレーズ数、パネルエフェクトエリア数、パネルに関係する色の数、黄パネルが含まれているかどうか、特定条件を満たしているか
         * @return 計算した結果
         */
        public static int CheckGroupScore(SEP target,StageColorType scoreColor,
                                          out int phrase,out int sssize, out SSColor colorresult,
                                          out bool Yellowss, out bool isUnique)
        {
            // The out values are set before the early return, so an ungrouped or disabled target
            // reports zero everywhere.
            isUnique = false;
            Yellowss = false;
            colorresult = new SSColor();
            phrase = 0;
            sssize = 0;
            if (target.GroupID == -1 || target.isEnable == false)
                return 0;
            int result = 0;
            int singlephrase = 0;
            SEP[][] table = target.Seproot.SepTable;
            //とりあえず色の情報を集める
            for (int i = 0; i < table.Length; i++)
            {
                // Red, yellow, green and blue members are tallied into colorresult; Player, Enemy
                // and other types are not counted.
                for (int j = 0; j < table[i].Length; j++)
                {
                    if (table[i][j] != null && table[i][j] != dummy)
                    {
                        switch (table[i][j].ColorType)
                        {
                            case StageColorType.Red:
                                colorresult.Red++;
                                break;
                            case StageColorType.Yellow:
                                colorresult.Yellow++;
                                break;
                            case StageColorType.Green:
                                colorresult.Green++;
                                break;
                            case StageColorType.Blue:
                                colorresult.Blue++;
                                break;
                        }
                    }
                }
            }

            //2*2 走査 パネルの数が非0で+、SSサイズを計測
            for (int i = 0; i < table.Length - 1; i++)
            {
                for (int j = 0; j < table[i].Length - 1; j++)
                {
                    if (      (table[i][j] != null && table[i][j] != dummy)
                           && (table[i + 1][j] != null && table[i + 1][j] != dummy)
                           && (table[i][j + 1] != null && table[i][j + 1] != dummy)
                           && (table[i + 1][j + 1] != null && table[i + 1][j + 1] != dummy))
                    {
                        // Each full square adds its own CheckSSScore points and phrases. Yellowss
                        // becomes true if any square was all yellow.
                        bool tempYellowss = false;
                        sssize++;
                        result += CheckSSScore(target.stage, table, i, j,scoreColor, out singlephrase, out tempYellowss);
                        phrase += singlephrase;
                        if(!Yellowss)
                            Yellowss = tempYellowss;
                    }
                }
            }

            //SSの大きさが0だった場合ユニーククエストの確認
            if (sssize == 0)
            {
                result = 0;
                // With no square at all, the grid is checked for a 3x3 ring: eight occupied cells
                // around an empty centre. Each such ring adds 500 points and 6 phrases and sets
                // isUnique.
                for (int i = 0; i < table.Length - 2; i++)
                {
                    for (int j = 0; j < table[i].Length - 2; j++)
                    {
                        //3*3走査 パネルが特定条件かどうかの確認
                        if (    (table[i][j] != null && table[i][j] != dummy) //左上   空白しかなければよい
                               &&(table[i + 1][j] != null && table[i + 1][j] != dummy)//下 空白しかなければよい
                               && (table[i + 2][j] != null && table[i + 2][j] != dummy)//左下 反転して使用　空白しかなければよい
                               && (table[i][j + 1] != null && table[i][j + 1] != dummy))//右　空白しかなければよい
                        {
                            if ((table[i + 1][j + 1] == null || table[i + 1][j + 1] == dummy)//真ん中必ず空白
                                 && (table[i + 2][j + 1] != null && table[i + 2][j + 1] != dummy) //真右
                                 && (table[i][j + 2] != null && table[i][j + 2] != dummy)//左上
                                 && (table[i + 1][j + 2] != null && table[i + 1][j + 2] != dummy)//上
                                 && (table[i + 2][j + 2] != null && table[i + 2][j + 2] != dummy))//右上
                            {
                                result += 500;
                                phrase += 6;
                                isUnique = true;
                            }
                        }
                    }
                }
            }
            else if (sssize > 1)
            {
                //連鎖倍率を考慮してる
                result *= target.stage.CommonData.chainscoretable[sssize - 1];
                // With two or more squares, both totals are multiplied by the chain tables at
                // index sssize - 1; for example, 3 squares use entry 2. A single square is left
                // unscaled.
                phrase *= target.stage.CommonData.chainphrasetable[sssize - 1];
            }
            return result;
        }

        /*!
         * @fn void SetSSEffect(SEP target, SepNode node)
         * @brief パネルエフェクトエリアの色のチェック
         * @param 組織のルートパネル、視覚化のためのクラス
         */
        public void SetSSEffect(SEP target, SepNode node)
        {
            // Reads the grid through Seproot, so any member can be passed as target.
            SEP[][] table = target.Seproot.SepTable;
            int counter = 0;
            //2*2 走査 パネルの数が非0で、
            for (int i = 0; i < table.Length - 1; i++)
            {
                for (int j = 0; j < table[i].Length - 1; j++)
                {
                    //表示待ち時間が残っているエリアは除く
                    if ((table[i][j] != null && table[i][j] != dummy)
                        && (table[i + 1][j] != null && table[i + 1][j] != dummy)
                        && (table[i][j + 1] != null && table[i][j + 1] != dummy)
                        && (table[i + 1][j + 1] != null && table[i + 1][j + 1] != dummy)
                        && (table[i][j].effecttimer <= 0))
                    {
                        // The 12000 ms cooldown on the square's top-left panel keeps a held group
                        // from re-triggering that square until Update has counted it down.
                        table[i][j].effecttimer = 12000;
                        // Each triggered square in this pass gets the next counter value (0, 2000,
                        // 4000, ...), so the squares' effects are staggered in scan order.
                        node.SetEffect(table[i][j], counter, 2000);
                        counter += 2000;
                        // Each triggered square vibrates the holder's stick at 0.4 (left) or 0.6
                        // (other), the strongest feedback in this class.
                        if (target.Seproot.CatchPlayer != null)
                        {
                            if (target.Seproot.StickType == CursorStick.Left)
                            {
                                target.Seproot.CatchPlayer.SetVibration(target.Seproot.StickType, 0.4f, 400);
                            }
                            else
                            {
                                target.Seproot.CatchPlayer.SetVibration(target.Seproot.StickType, 0.6f, 400);
                            }
                        }
                    }
                }
            }
        }

        /*!
         * @fn static int CheckSSScore(Stage stage,SEP[][] table,int startx,int starty,StageColorType scoreColor,out int phrase,out bool Yellowss)
         * @brief パネルエフェクトエリアのスコア・フレーズ数を計算
         * @param ステージクラスの参照、組織の配列、パネルエフェクトエリアの角の位置、得点の色
         * @param out() フレーズ数、黄パネルが含まれているかどうか
         * @return 計算した結果
         */
        static int CheckSSScore(Stage stage,SEP[][] table,int startx,int starty
                                        ,StageColorType scoreColor,out int phrase,out bool Yellowss)
        {
            Yellowss = false;
            int result = 0;
            int resultphrase = 0;

            //SSエリア内のパネルの色集計
            int[] colorcheck = new int[4];
            for (int i = startx; i < (startx + 2); i++)
            {
                for (int j = starty; j < (starty + 2); j++)
                {
                    // The color type's integer value is used directly as the index into the
                    // four-slot tally, for the four square cells starting at (startx, starty).
                    colorcheck[(int)table[i][j].ColorType]++;
                }
            }

            //色の数の集計
            if(colorcheck[0] == 1 && colorcheck[1] == 1 && colorcheck[2] == 1 && colorcheck[3] == 1)
            {
                //赤黄緑青全て含まれていたら
                result = result + stage.CommonData.Mismatchbonus;
                // A square holding exactly one each of the four colors gets the mismatch bonus and
                // phrases instead of the per-color tables.
                resultphrase = stage.CommonData.Mismatchphrasebonus;
            }
            else
            {
                for (int i = 0; i < colorcheck.Length; i++)
                {
                    //色の数が存在するなら
                    if (colorcheck[i] > 0)
                    {
                        // Each color present scores by its count n from the tables at n - 1. For
                        // example, 3 red and 1 blue score colorscoretable[2] + colorscoretable[0];
                        // if red is the score color, the red part is multiplied by
                        // matchcolorbonustable[2].
                        int temp = stage.CommonData.colorscoretable[colorcheck[i] - 1];
                        int tempphrase = stage.CommonData.phraseTable[colorcheck[i] - 1];
                        //色が得点の色と同じだったら
                        if (i == (int)scoreColor)
                        {
                            //得点の色に＋の得点を加える
                            temp = (int)(temp * stage.CommonData.matchcolorbonustable[colorcheck[i] - 1]);
                            tempphrase = tempphrase * stage.CommonData.matchphrasebonus;
                        }
                        result = result + temp;
                        // Points add up across colors, but the phrase count takes the largest
                        // single color's value.
                        resultphrase = Math.Max(resultphrase, tempphrase);
                    }
                }
            }

            //同色エリアでのアイテム取得チェック
            GamePlayerInfo info = table[startx][starty].GetRoot().CatchPlayer;
            // Online only: a square of four panels of one color gives the root's player the item
            // (ItemType)(color + 1), but only if that player holds no item (Invalid).
            if (stage.Network != null && info != null)
            {
                for (int i = 0; i < colorcheck.Length; i++)
                {
                    if (colorcheck[i] == 4)
                    {
                        if (info.Item == ItemType.Invalid)
                        {
                            info.Item = (ItemType)(i + 1);
                            stage.Network.SendItemGet(info.Item);
                        }
                    }
                }
            }

            //黄ss チェック
            if (colorcheck[(int)StageColorType.Yellow] == 4)
            {
                // Only a full yellow square sets this flag; CheckGroupScore then combines the
                // flags from all squares.
                Yellowss = true;
            }

            phrase = resultphrase;
            return result;
        }
        #endregion

        #region 静的メソッド
        /*!
         * @fn public static int EraseGroup(SEP target, bool isEffect)
         * @brief 該当するパネルの組織を削除し、結果の組織数を返す
         * @param 計算したい組織のルートパネル、エフェクトを出すかどうか
         * @return 組織数
         */
        public static int EraseGroup(SEP target, bool isEffect)
        {
            // count tracks only panels that got an explosion effect and indexes the sound table;
            // result is the number of panels disabled and is returned.
            int count = 0;
            int result = 0;
            //グループ紐付けされていないか、有効じゃない状態なら
            if (target.GroupID == -1 || target.isEnable == false)
                return result;

            // Reads the grid through Seproot, so erasing through any member disables the whole
            // group.
            SEP[][] sep = target.Seproot.SepTable;

            for (int i = 0; i < sep.Length; i++)
            {
                for (int j = 0; j < sep[i].Length; j++)
                {
                    //ダミーでなければ
                    if (sep[i][j] != null && sep[i][j] != dummy)
                    {
                        sep[i][j].isEnable = false;
                        result++;

                        //ステージオブジェクトが参照されているなら
                        if(target.stage != null)
                        {
                            //パネルの座標計算とエフェクトの座標計算
                            Vector3 vector = new Vector3(0.0f, 1.0f, sep[i][j].position);
                            // The effect's point is (0, 1, position) rotated about Z by the
                            // panel's angle, which places it at radius 1 around the Z axis at the
                            // panel's depth.
                            Matrix matrix = Matrix.CreateRotationZ(MathHelper.ToRadians(sep[i][j].angle));
                            vector = Vector3.Transform(vector, matrix);
                            
                            //エフェクトを出す場合だったら
                            if (isEffect == true)
                            {
                                count++;
                                //エフェクトの生成
                                target.stage.SpriteEffectManager.SetEffect(vector, 0.0f, 0.1f, "EnemyExplode");
                            }
                        }
                    }
                }
            }

            //エフェクト出す場合だったら
            if (isEffect == true && count > 0)
            {
                // The root's player gains one PerCussionScore per erased group, not per panel.
                if (target.CatchPlayer != null)
                {
                    target.CatchPlayer.PerCussionScore++;
                }
                // The sound is chosen by stage ID - 1 and the number of exploded panels - 1. For
                // example, five panels on stage 2 read entry [1][4], and an empty entry plays
                // nothing.
                if (String.IsNullOrEmpty(target.stage.CommonData.YellowSEPSE[target.stage.StageData.ID - 1][count - 1]) == false)
                {
                    target.stage.AudioManager.PlaySE("Common", target.stage.CommonData.YellowSEPSE[target.stage.StageData.ID - 1][count - 1]);
                }
            }
            
            // The target is disabled even if it is not in the grid it read. Later calls on it
            // return early.
            target.isEnable = false;
            return result;
        }

        /*!
         * @fn static void ChangeGroupColor(SEP target, Color color)
         * @brief 組織のパネルの色を変化させる
         * @param 変化させたい組織のルートパネル、色
         */
        public static void ChangeGroupColor(SEP target, Color color)
        {
            // Sets the given color on every real panel in the grid; ColorType is left unchanged,
            // so scoring still uses the original colors.
            if (target.GroupID == -1 || target.isEnable == false)
                return;
            SEP[][] table = target.Seproot.SepTable;
            for (int i = 0; i < table.Length; i++)
            {
                for (int j = 0; j < table[i].Length; j++)
                {
                    if (table[i][j] != null && table[i][j] != dummy)
                    {
                        table[i][j].color = color;
                    }
                }
            }
        }
        #endregion

        #region 非静的メソッド
        /*!
         * @fn void SetPanelEffect
         * @brief パネル配置テーブルから、パネルエフェクトを行うパネルを探し渡す
         * @param パネル配置テーブル、結合したパネルのX座標、Y座標
         */
        private void SetPanelEffect(SEP[][] SepTable,int X,int Y)
        {
            // The Top neighbour is at Y - 1 and the Bottom at Y + 1; bounds checks leave off-grid
            // neighbours null.
            SEP Right = null, Left = null, Top = null, Bottom = null;

            if (X > 0)
            {
                Left = SepTable[X - 1][Y];
            }
            if (X < SepTable.Length - 1)
            {
                Right = SepTable[X + 1][Y];
            }
            if (Y > 0)
            {
                Top = SepTable[X][Y - 1];
            }
            if (Y < SepTable[X].Length - 1)
            {
                Bottom = SepTable[X][Y + 1];
            }

            bool isRight = false;
            bool isLeft = false;
            bool isTop = false;
            bool isBottom = false;
            // A neighbour to the right gets slot 1, one to the left slot 0, the one above slot 3
            // and the one below slot 2. Dummy and empty cells are skipped.
            if (Right != null && Right != dummy)
            {
                Right.SetPanelEffect(false, true, false, false);
                isRight = true;
            }
            if (Left != null && Left != dummy)
            {
                Left.SetPanelEffect(true, false, false, false);
                isLeft = true;
            }
            if (Top != null && Top != dummy)
            {
                Top.SetPanelEffect(false, false, false, true);
                isTop = true;
            }
            if (Bottom != null && Bottom != dummy)
            {
                Bottom.SetPanelEffect(false, false, true, false);
                isBottom = true;
            }

            // The new panel's own slots 0 to 3 are set from the presence of right, left, top and
            // bottom neighbours, in that order.
            SetPanelEffect(isRight, isLeft, isTop, isBottom);
        }

        /*!
         * @fn SetPanelEffect(bool l,bool r,bool t, bool b)
         * @brief UVEffectのアニメーション有効無効
         * @param 左、右、上、下で有効かどうか
         */
        private void SetPanelEffect(bool l, bool r, bool t, bool b)
        {
            UVOffset = new Vector2(0.0f, 0.0f);
            UVOffset2 = new Vector2(0.6f, 0.6f);
            UVOffset1_2 = new Vector2(-0.4f, -0.4f);
            UVOffset2_2 = new Vector2(1.0f, 1.0f);
            // Resetting the offsets and giving UVAnimeCount 100 restarts the animation from the
            // start, even if a previous one was still running.
            isUVAnime[0] = l;
            isUVAnime[1] = r;
            isUVAnime[2] = t;
            isUVAnime[3] = b;
            if ((l && r != false) ||(t && b != false))
            {
                UVAnimeCount = PanelEffectCount;
            }
            else
            {
                UVAnimeCount = PanelEffectCount;
            }
        }
        #endregion
    }
}
