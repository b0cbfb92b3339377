/*
 * Drives a two-dimensional grid of SolarSystemObject instances through timed animation scripts.
 * Each script method is a state machine: Empty sets up parents, axis and timers; Play animates
 * each frame; some scripts then Wait; End holds until every object is back at rest, when FinScript
 * returns to Empty and promotes the queued script. PlayScript starts a script at once when idle or
 * queues it in a single slot. Update dispatches LineV, LineH and LineHV, while the Arc and
 * RandomLink methods advance only when called directly. Objects refer to one another through
 * ParentIndex values in row-major order, v * hCnt + h.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using Abi_2_Library.Graphics;
using Abi_2_Library.Utility;
using Abi_2.PlayGame;
using Hound.Graphics;

namespace Abi_2.Visualizer.MirrorBall.Objects
{
    /// <summary>
    /// ソーラーシステムの動作スクリプトを制御するクラス
    /// </summary>
    class SolarSystemScript
    {
        //-----------------------------------------------------------
        // スクリプト定義
        //-----------------------------------------------------------
        public enum Script
        {
            /// <summary>
            /// None means no script is running.
            /// </summary>
            None,
            LineV,
            LineH,
            LineHV,
            Max,
        }

        //-----------------------------------------------------------
        // シーン状態定義
        //-----------------------------------------------------------
        enum State
        {
            /// <summary>
            /// Empty is both the idle state and the entry state, in which a script does its
            /// one-time setup.
            /// </summary>
            Empty,
            Play,
            Wait,
            End,
        }

        //-----------------------------------------------------------
        // 定数宣言
        //-----------------------------------------------------------
        const float LINEV_SCALE = 500.0f;
        /// <summary>
        /// LineV timing on playTimer's scale: LINEV_SCALE is the grow-in time and LINEV_ROT is each
        /// column's turn time, with columns starting LINEV_ROT / 5 = 100 apart.
        /// </summary>
        const float LINEV_ROT = 500.0f;

        const float LINEHV_SCALE = 500.0f;
        const float LINEHV_ROT = 500.0f;
        Random rand;

        //-----------------------------------------------------------
        // 変数宣言
        //-----------------------------------------------------------
        SolarSystemObject[,] objects;
        /// <summary>
        /// Rows (first array dimension) and columns (second), cached in the constructor.
        /// </summary>
        int vCnt;
        int hCnt;
        Script nowScript;
        /// <summary>
        /// Single-slot queue: a script requested while another runs waits here until FinScript.
        /// </summary>
        Script nextScript;
        State state;
        /// <summary>
        /// Corner pattern, 0 to 3, chosen by Update_LineHV.
        /// </summary>
        int ptn;

        Timer playTimer;
        Timer waitTimer;
        Timer endTimer;

        /// <summary>
        /// ワールド行列
        /// </summary>
        public Matrix World { get; set; }
        /// <summary>
        /// カメラ位置
        /// </summary>
        public Vector3 CameraEye { get; set; }

        /// <summary>
        /// コンストラクタ
        /// <param name="objects">MirrorBallオブジェクト</param>
        /// </summary>
        public SolarSystemScript(SolarSystemObject[,] objects)
        {
            rand = new Random();
            this.objects = objects;
            vCnt = objects.GetLength(0);
            hCnt = objects.GetLength(1);

            playTimer = new Timer();
            waitTimer = new Timer();
            endTimer = new Timer();
        }

        /// <summary>
        /// スクリプトのアップデート
        /// </summary>
        public bool Update(GameTime gameTime)
        {
            switch (nowScript)
            {
            case Script.LineV:      Update_LineV(gameTime);     break;
            case Script.LineH:      Update_LineH(gameTime);     break;
            case Script.LineHV:      Update_LineHV(gameTime);     break;
            }

            //動作判断
            if (state == State.Empty && nowScript == Script.None)
            {
                // Idle only here. A finished script with nothing queued reaches this point,
                // because FinScript sets state to Empty and nowScript to None.
                return false;
            }

            return true;
        }

        /// <summary>
        /// スクリプト更新：弧横一列
        /// </summary>
        public void Update_ArcH(GameTime gameTime)
        {
            switch (state)
            {
            case State.Empty:
                {
                    //基準親を横中心に設定
                    for (int v = 0; v < vCnt; v++)
                    {
                        for (int h = 0; h < hCnt; h++)
                        {
                            // Columns left of the middle pair chain to their right neighbour, the
                            // middle pair become roots, and the rest chain to their left
                            // neighbour. With hCnt = 6, columns 0 and 1 point right, 2 and 3 are
                            // roots, and 4 and 5 point left; roots keep their existing RotSpeed.
                            if (h < hCnt / 2 - 1)
                            {
                                objects[v, h].ParentIndex = v * hCnt + (h + 1);
                                objects[v, h].RotSpeed = 0.0001f;
                            }
                            else if (h < hCnt / 2 + 1)
                            {
                                objects[v, h].ParentIndex = -1;
                            }
                            else
                            {
                                objects[v, h].ParentIndex = v * hCnt + (h - 1);
                                objects[v, h].RotSpeed = 0.0001f;
                            }
                        }
                    }
                    //再生タイマー
                    playTimer.Reset(0.0f, 500.0f * 10);
                    // Both timers are reset and started here, but waitTimer is ticked only after
                    // the Play phase has ended.
                    playTimer.Start();
                    waitTimer.Reset(0.0f, 500.0f * 10);
                    waitTimer.Start();

                    state = State.Play;
                }
                break;
            case State.Play:
                if (playTimer.Tick(gameTime))
                {
                    state = State.Wait;
                    // Every object is stopped when play time runs out and flattened with Plane
                    // when the wait expires. End then holds until every object passes IsClear.
                    Stop();
                }
                break;
            case State.Wait:
                if (waitTimer.Tick(gameTime))
                {
                    state = State.End;
                    Plane();
                }
                break;
            case State.End:
                if (IsAllClear())
                {
                    FinScript();
                }
                break;
            }
        }

        /// <summary>
        /// スクリプト更新：弧縦一列
        /// </summary>
        public void Update_ArcV(GameTime gameTime)
        {
            switch (state)
            {
            case State.Empty:
                {
                    //基準親を縦中心に設定
                    for (int v = 0; v < vCnt; v++)
                    {
                        for (int h = 0; h < hCnt; h++)
                        {
                            // Same split as Update_ArcH, but along rows: rows above the middle
                            // pair point one row down, the middle pair are roots, and rows below
                            // point one row up.
                            if (v < vCnt / 2 - 1)
                            {
                                objects[v, h].ParentIndex = (v + 1) * hCnt + h;
                                objects[v, h].RotSpeed = 0.0001f;
                            }
                            else if (v < vCnt / 2 + 1)
                            {
                                objects[v, h].ParentIndex = -1;
                            }
                            else
                            {
                                objects[v, h].ParentIndex = (v - 1) * hCnt + h;
                                objects[v, h].RotSpeed = 0.0001f;
                            }
                        }
                    }
                    //再生タイマー
                    playTimer.Reset(0.0f, 500.0f * 10);
                    playTimer.Start();
                    waitTimer.Reset(0.0f, 500.0f * 10);
                    waitTimer.Start();

                    state = State.Play;
                }
                break;
            case State.Play:
                if (playTimer.Tick(gameTime))
                {
                    state = State.Wait;
                    Stop();
                }
                break;
            case State.Wait:
                if (waitTimer.Tick(gameTime))
                {
                    state = State.End;
                    Plane();
                }
                break;
            case State.End:
                if (IsAllClear())
                {
                    FinScript();
                }
                break;
            }
        }

        /// <summary>
        /// ランダムリンク
        /// </summary>
        public void Update_RandomLink(GameTime gameTime)
        {
            switch (state)
            {
                case State.Empty:
                    {
                        state = State.Play;

                        // Play lasts a random 10000 to 19999, and the first link comes after 250
                        // to 499.
                        playTimer.Reset(0.0f, rand.Next(10000, 500 * 40));
                        playTimer.Start();
                        waitTimer.Reset(0.0f, rand.Next(250, 500));
                        waitTimer.Start();
                    }
                    break;

                case State.Play:
                    if (playTimer.Tick(gameTime))
                    {
                        // Play ends without Stop or Plane and moves straight to End, which then
                        // waits until every object passes IsClear.
                        state = State.End;
                        return;
                    }

                    //リンクを貼る
                    if (waitTimer.Tick(gameTime))
                    {
                        // rand.Next(100, 100) always returns 100, because Next returns minValue
                        // when both bounds are equal.
                        waitTimer.Reset(0, rand.Next(100, 100));

                        // Up to five random cells are tried per link, and the first one that
                        // succeeds returns.
                        for (int i = 0; i < 5; i++)
                        {
                            int v = rand.Next(vCnt);
                            int h = rand.Next(hCnt);
                            if (IsClear(v, h))
                            {
                                // With t fixed at 3, nextV = v and nextH = h + 1. The neighbour
                                // checked is always the one to the right, so a cell in the last
                                // column is never chosen.
                                int t = 3;
                                int nextV = v + (t < 2 ? t * 2 - 1 : 0);
                                int nextH = h + (t >= 2 ? (t - 2) * 2 - 1 : 0);
                                if (nextV >= 0 && nextV < vCnt && nextH >= 0 && nextH < hCnt)
                                {
                                    if (objects[nextV, nextH].ParentIndex == -1)
                                    {
                                        // The chosen cell spins about the Y axis and gets its own
                                        // stop and plane timers of 1000 and 2500.
                                        objects[v, h].BaseAxis = new Vector3(0, 1, 0);
                                        objects[v, h].RotSpeed = 0.01f;
                                        objects[v, h].SetAutoStopTimer(500.0f * 2);
                                        objects[v, h].SetAutoPlaneTimer(500.0f * 5);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    break;

                case State.End:
                    if (IsAllClear())
                    {
                        FinScript();
                    }
                    break;
            }
        }

        /// <summary>
        /// スクリプトアップデート：ライン縦
        /// </summary>
        public void Update_LineV(GameTime gameTime)
        {
            switch (state)
            {
            case State.Empty:
                {
                    state = State.Play;

                    // Total play time is 500 + 100 * hCnt + 500; with hCnt = 8 that is 1800.
                    playTimer.Reset(0.0f, LINEV_SCALE + (LINEV_ROT / 5) * hCnt + LINEV_SCALE);
                    playTimer.Start();

                    // The spin axis is taken from World and CameraEye at this moment, so both must
                    // be set before the script starts.
                    SetBaseAxis(GetAxis());
                }
                break;

            case State.Play:
                if (playTimer.Tick(gameTime))
                {
                    state = State.End;
                    Plane();
                    return;
                }

                // All objects grow from scale 1.0 to 1.1 over the first 500, then hold at 1.1.
                OffsetScale(1.0f, 1.1f, Math.Min(LINEV_SCALE, playTimer.NowTime) / LINEV_SCALE);

                // Number of columns started so far; before 500 it is zero or negative and no
                // column turns. At NowTime = 800 step is 3, so columns 0, 1 and 2 have times 300,
                // 200 and 100 and angles 0.6, 0.4 and 0.2 of π/4.
                int step = (int)((playTimer.NowTime - LINEV_SCALE) / (LINEV_ROT / 5));
                for (int h = Math.Min(hCnt, step), i = 0; i < h; i++)
                {
                    float time = Math.Max(0, playTimer.NowTime - i * (LINEV_ROT / 5) - LINEV_SCALE );
                        time = Math.Min(LINEV_ROT, time);
                    for (int v = 0; v < vCnt; v++)
                    {
                        // Every object in column i gets the same angle, which holds at π/4 once
                        // that column's 500 has passed.
                        objects[v, i].RotRadian = MathHelper.Lerp(0.0f, MathHelper.PiOver4, time / LINEV_ROT);
                    }
                }
                break;

            case State.End:
                if (IsAllClear())
                {
                    FinScript();
                }
                break;
            }
        }

        /// <summary>
        /// スクリプトアップデート：ライン横
        /// </summary>
        public void Update_LineH(GameTime gameTime)
        {
            switch (state)
            {
            case State.Empty:
                {
                    state = State.Play;

                    // Same schedule as Update_LineV with rows in place of columns: 500 + 100 *
                    // vCnt + 500.
                    playTimer.Reset(0.0f, 500 + (500 / 5) * vCnt + 500);
                    playTimer.Start();

                    SetBaseAxis(GetAxis());
                }
                break;

            case State.Play:
                if (playTimer.Tick(gameTime))
                {
                    state = State.End;
                    Plane();
                    return;
                }

                OffsetScale(1.0f, 1.1f, Math.Min(500, playTimer.NowTime) / 500);

                int step = (int)((playTimer.NowTime - 500) / (500 / 5));
                for (int v = Math.Min(vCnt, step), i = 0; i < v; i++)
                {
                    float time = Math.Max(0, playTimer.NowTime - i * (500 / 5) - 500);
                          time = Math.Min(500, time);
                    for (int h = 0; h < hCnt; h++)
                    {
                        // Row i turns as a whole, starting 100 after row i - 1.
                        objects[i, h].RotRadian = MathHelper.Lerp(0.0f, MathHelper.PiOver4, time / 500);
                    }
                }
                break;

            case State.End:
                if (IsAllClear())
                {
                    FinScript();
                }
                break;
            }
        }

        /// <summary>
        /// スクリプトアップデート：ライン横縦
        /// </summary>
        public void Update_LineHV(GameTime gameTime)
        {
            switch (state)
            {
            case State.Empty:
                {
                    state = State.Play;

                    //長いほうの列合わせ
                    playTimer.Reset(0.0f, 500 + (500 / 5) * hCnt * 2 + 500);
                    playTimer.Start();

                    SetBaseAxis(GetAxis());
                    // Pattern 0 starts the wave at row 0, column 0; 1 mirrors rows, 2 mirrors
                    // columns and 3 mirrors both, so each pattern starts from a different corner.
                    ptn = rand.Next(4);
                }
                break;

            case State.Play:
                if (playTimer.Tick(gameTime))
                {
                    state = State.End;
                    Plane();
                    return;
                }

                OffsetScale(1.0f, 1.1f, Math.Min(500, playTimer.NowTime) / 500);
                {
                    float time = Math.Max(0, playTimer.NowTime - 500);
                    int step = (int)(time / (500 / 5));

                    // After the first 500, a new diagonal i starts every 100, up to hCnt * 2
                    // diagonals.
                    int h = Math.Min(hCnt * 2, step);

                    for (int i = 0; i < h; i++)
                    {
                        float t = Math.Max(0, time - i * (500 / 5));
                              t = Math.Min(500, t);
                    
                        // Diagonal i holds the cells whose row + column = i; i = 2 gives (0,2),
                        // (1,1) and (2,0) before mirroring. The bounds check below skips cells
                        // outside the grid.
                        for (int j = 0; j <= i; j++)
                        {
                            int rv = j;
                            int rh = i - j;
                            switch (ptn)
                            {
                            case 1: rv = vCnt - 1 - rv; break;
                            case 2: rh = hCnt - 1 - rh; break;
                            case 3: rh = hCnt - 1 - rh; rv = vCnt - 1 - rv; break;
                            }

                            if (rv < vCnt && rv >= 0 && rh < hCnt && rh >= 0)
                            {
                                // Here each object turns a full 2π over 500, not the π/4 used by
                                // the single-line scripts.
                                objects[rv, rh].RotRadian = MathHelper.Lerp(0.0f, MathHelper.TwoPi, t / 500);
                            }
                        }
                    }
                }
                break;

            case State.End:
                if (IsAllClear())
                {
                    FinScript();
                }
                break;
            }
        }

        /// <summary>
        /// スクリプトの再生
        /// </summary>
        public void PlayScript(Script script)
        {
            // When idle, the script becomes current at once and does its setup on the next Update;
            // otherwise it replaces whatever was queued.
            if (nowScript == Script.None)
            {
                nowScript = script;
                return;
            }

            nextScript = script;
        }

        /// <summary>
        /// 平面
        /// </summary>
        void Plane()
        {
            // Sends Plane to every object. The Line scripts call it when play ends, and the Arc
            // scripts when the wait ends.
            for (int v = 0; v < vCnt; v++)
            {
                for (int h = 0; h < hCnt; h++)
                {
                    objects[v, h].Plane();
                }
            }
        }

        /// <summary>
        ///　停止
        /// </summary>
        void Stop()
        {
            // Called by the Arc scripts when play time ends.
            for (int v = 0; v < vCnt; v++)
            {
                for (int h = 0; h < hCnt; h++)
                {
                    objects[v, h].Stop();
                }
            }
        }

        /// <summary>
        /// 親クリア
        /// </summary>
        void ClearParent()
        {
            // Makes every object a root, which is one of the three IsClear conditions.
            for (int v = 0; v < vCnt; v++)
            {
                for (int h = 0; h < hCnt; h++)
                {
                    objects[v, h].ParentIndex = -1;
                }
            }
        }

        bool IsClear(int v, int h)
        {
            // At rest means no parent, zero rotation and an offset scale of exactly 1. The
            // comparisons are exact, so a value that only approaches 0 or 1 keeps the object from
            // being clear.
            if(objects[v, h].ParentIndex != -1 ||
               objects[v, h].RotRadian != 0.0f ||
               objects[v, h].OffsetScale != 1.0f)
            {
                return false;
            }
            return true;
        }

        bool IsAllClear()
        {
            // Returns at the first object not at rest; each script's End phase waits until this
            // returns true.
            for (int v = 0; v < vCnt; v++)
            {
                for (int h = 0; h < hCnt; h++)
                {
                    if (IsClear(v, h) == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// シーン終了
        /// </summary>
        void FinScript()
        {
            //状態を初期化
            state = State.Empty;
            // Promotes the queued script. With nothing queued, nowScript becomes None and Update
            // then reports idle.
            nowScript = nextScript;
            nextScript = Script.None;
        }

        void OffsetScale(float start, float end, float amount)
        {
            // Every object gets the same interpolated scale; amount 0.5 between 1.0 and 1.1 gives
            // 1.05.
            float v = MathHelper.Lerp(start, end, amount);
            for (int h = 0; h < vCnt; h++)
            {
                for (int i = 0; i < hCnt; i++)
                {
                    objects[h, i].OffsetScale = v;
                }
            }
        }

        void SetBaseAxis(Vector3 axis)
        {
            for (int v = 0; v < vCnt; v++)
            {
                for (int h = 0; h < hCnt; h++)
                {
                    objects[v, h].BaseAxis = axis;
                }
            }
        }

        Vector3 GetAxis()
        {
            // up is the world's local Z direction, found by transforming the Z unit vector and the
            // origin and subtracting one from the other to remove translation.
            Vector3 up = Vector3.Normalize(Vector3.Transform(Vector3.UnitZ, World) - Vector3.Transform(Vector3.Zero, World));
            // dir points from the camera toward the world origin.
            Vector3 dir = Vector3.Normalize(Vector3.Transform(Vector3.Zero, World) - CameraEye);
            // The cross product is perpendicular to both vectors and has length equal to the sine
            // of the angle between them; it is returned without normalising.
            Vector3 axis = Vector3.Cross(dir, up);
            // When dir lies along the local Z axis the product is zero, so a random axis in the XY
            // plane with components in [-1, 1) is used instead.
            if (axis.Length() == 0.0f)
            {
                axis.X = (((float)rand.NextDouble() - 0.5f) * 2);
                axis.Y = (((float)rand.NextDouble() - 0.5f) * 2);
            }
            return axis;
        }
    }
}
