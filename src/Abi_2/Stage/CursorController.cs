/*
 * Drives up to four on-screen cursors, each tied to one gamepad stick and trigger, which players
 * use to grab panels (SEP) on the stage and drag them along the field. Update plays an entry
 * animation that slides the cursors in from offscreen and then unlocks control. UpdateNode takes a
 * SepNode, reads input for each enabled cursor, and then does one of two things: it hit-tests the
 * cursor's lane against free SEPs, or, while an SEP is held, it searches the bone chain for where
 * that SEP should sit. That search is split across up to four reusable MultiCoreTest workers
 * queued on a ThreadPool service. LoadContent must run before Reset, SetControllerInfo or Draw,
 * because it creates the cursor array and records the viewport size those rely on.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Hound.Graphics.SceneGraph;
using Abi_2_Library.Stage;
using Hound.Utility;

namespace Abi_2.Stage
{
    /// <summary>
    /// カーソルコントローラー
    /// </summary>
    public class CursorController : HierarchicalDrawableComponent,IController
    {
        /// <summary>
        /// Number of cursor slots. Every loop over CursorList runs to this count, and
        /// SetControllerInfo ignores indices at or above it.
        /// </summary>
        const int maxcursor = 4;
        /// <summary>
        /// Pixels a cursor moves per update at full stick deflection, horizontally and vertically.
        /// UpdateCursorInfo uses half these values while player 1's Red item is in use during a
        /// network game.
        /// </summary>
        const float moveoffsetX = 3.5f;
        const float moveoffsetY = 6.5f;

        //ステージ
        private Stage stage;

        //カーソル画像
        private Texture2D CursorTexture;

        //スプライトバッチ
        private SpriteBatch Spritebatch;

        //カーソル情報
        private CursorInfo[] CursorList;

        //フィールドのパラメーター
        FieldCreationParameters paramater;

        /// <summary>
        /// Taken from Game.Services in LoadContent, which throws if it is missing. MoveSepTest
        /// queues the MultiCoreTest jobs on it and starts them.
        /// </summary>
        ThreadPool pool;//スレッドプール

        /// <summary>
        /// ポーズ中かどうか
        /// </summary>
        public bool IsPause { get; set; }

        /// <summary>
        /// コンテントマネージャー
        /// </summary>
        private ContentManager content;

        /// <summary>
        /// Viewport size captured in LoadContent. Reset, SetControllerInfo and the clamps in
        /// UpdateCursorInfo all derive positions from these, so they are zero until content is
        /// loaded.
        /// </summary>
        private int screenwidth;
        private int screenheight;

        //カーソル入場までの時間
        private int cursormovetime = 0;

        /// <summary>
        /// Becomes true once the entry timer passes 7000 ms in Update. UpdateNode ignores all input
        /// until then, and Reset clears it again.
        /// </summary>
        private bool isControlle = false;

        /// <summary>
        /// Four worker objects reused on every MoveSepTest call. Each scans its own slice of bone
        /// indices and keeps its hit in resultsep, and the results are read in order from t1 to t4.
        /// </summary>
        MultiCoreTest t1 = new MultiCoreTest();
        MultiCoreTest t2 = new MultiCoreTest();
        MultiCoreTest t3 = new MultiCoreTest();
        MultiCoreTest t4 = new MultiCoreTest();

        /// <summary>
        /// Handed to pool.Start in MoveSepTest; the workers' Update never reads its argument.
        /// </summary>
        GameTime time = new GameTime();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="game">ゲームオブジェクト</param>
        public CursorController(Game game,Stage stage)
            : base(game)
        {
            // Cursors start unpaused. The field parameters are cached because every bone index
            // lookup divides an SEP or camera depth by the segment length derived from them.
            IsPause = false;
            this.stage = stage;
            this.paramater = stage.StageData.FieldParameters;
        }

        /// <summary>
        /// コンテンツの読み込み
        /// </summary>
        protected override void LoadContent()
        {
            // A private ContentManager on the game's content root, so UnloadContent can unload and
            // dispose just this component's assets.
            content = new ContentManager(Game.Services);
            content.RootDirectory = Game.Content.RootDirectory;

            //カーソル
            CursorTexture = content.Load<Texture2D>("image/interface");

            //スプライトバッチ
            Spritebatch = new SpriteBatch(GraphicsDevice);

            screenwidth = GraphicsDevice.Viewport.Width;
            screenheight = GraphicsDevice.Viewport.Height;

            // Every slot gets a CursorInfo here so that Reset can write to all four without null
            // checks.
            CursorList = new CursorInfo[maxcursor];
            for (int i = 0; i < maxcursor; i++)
            {
                CursorList[i] = new CursorInfo();
            }

            // MoveSepTest needs the pool, so a missing service fails at load time rather than on
            // the first drag.
            pool = Game.Services.GetService(typeof(ThreadPool)) as ThreadPool;

            if(pool == null)
            {
                throw new InvalidOperationException("スレッドプールがサービスに登録されていません");
            }

            base.LoadContent();
        }

        /// <summary>
        /// コンテンツのアンロード
        /// </summary>
        protected override void UnloadContent()
        {
            if(CursorTexture != null)
            {
                CursorTexture.Dispose();
            }
            if (Spritebatch != null)
            {
                Spritebatch.Dispose();
            }

            if(content != null)
            {
                content.Unload();
                content.Dispose();
                content = null;
            }

            base.UnloadContent();
        }

        /// <summary>
        /// コントローラーの初期化
        /// </summary>
        public void Reset()
        {
            // Puts every slot 30 px beyond the screen edge of its lane, at a quarter, half or
            // three quarters of the height. With a 720 px screen, LeftUp starts at (-30, 180) and
            // RightButtom at (width + 30, 540). Angle, push state and the caught SEP reference are
            // cleared, but Range and isEnable are kept.
            for (int i = 0; i < maxcursor; i++)
            {
                int halfwidth = screenwidth / 2;
                int quarterwidth = halfwidth / 2;

                int halfheight = screenheight/2;
                int quaterheight = halfheight / 2;

                CursorList[i].Angle = 0.0f;

                CursorList[i].isPush = false;

                CursorList[i].sepindex = -1;
                CursorList[i].CatchSEP = null;

                switch (CursorList[i].Range)
                {
                    case CursorRange.LeftUp:
                        CursorList[i].Position = new Vector2(-30,quaterheight);
                        break;
                    case CursorRange.LeftButtom:
                        CursorList[i].Position = new Vector2(-30, halfheight+quaterheight);
                        break;
                    case CursorRange.Left:
                        CursorList[i].Position = new Vector2(-30,halfheight);
                        break;
                    case CursorRange.RightUp:
                        CursorList[i].Position = new Vector2(screenwidth+30, quaterheight);
                        break;
                    case CursorRange.RightButtom:
                        CursorList[i].Position = new Vector2(screenwidth + 30, halfheight + quaterheight);
                        break;
                    case CursorRange.Right:
                        CursorList[i].Position = new Vector2(screenwidth + 30,halfheight);
                        break;
                }
                
            }

            // Restarting the timer and dropping control replays the slide-in animation in Update
            // before input is read again.
            cursormovetime = 0;
            isControlle = false;
        }

        /// <summary>
        /// ゲームの終了
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// ノードの更新
        /// </summary>
        /// <param name="target">ノード</param>
        /// <param name="gameTime">ゲームタイム</param>
        public void UpdateNode(SceneGraphNode target, GameTime gameTime)
        {
            // Input is processed only after the entry animation and while not paused. The target
            // is treated as a SepNode because its SepTempList supplies the panels to test.
            if (isControlle && !IsPause)
            {
                var septarget = (SepNode)target;
                if(septarget == null)
                {
                    throw new InvalidOperationException("SepNode以外のノードにコントローラーが関連付けられています");
                }

                //カーソル操作
                for (int i = 0; i < maxcursor; i++)
                {
                    if (CursorList[i] != null && CursorList[i].isEnable)
                    {
                        // Reading input first lets a trigger release drop the held SEP before the
                        // branch below chooses between dragging and hit-testing.
                        UpdateCursorInfo(CursorList[i], gameTime, septarget.SepTempList);

                        if (CursorList[i].CatchSEP != null)
                        {
                            // A cursor holding an SEP drags it along its ray; otherwise it looks
                            // for a free SEP under itself to catch.
                            MoveSepTest(CursorList[i], CursorList[i].CatchSEP,target.SceneGraphManager.CurrentCamera);
                        }
                        else
                        {
                            CheckSepIntersect(CursorList[i], septarget.SepTempList, target.SceneGraphManager.CurrentCamera);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// カーソル情報の更新
        /// </summary>
        /// <param name="info">カーソル情報</param>
        /// <param name="gameTime">ゲームタイム</param>
        private void UpdateCursorInfo(CursorInfo info, GameTime gameTime,SEP[] sepllist)
        {
            // Refreshes one cursor from its player's gamepad. It releases a held SEP that has been
            // disabled, sets isPush from the trigger on the same side as the assigned stick, and
            // drops the hold when that trigger is up. It then moves, spins and clamps the cursor.
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            if(info.CatchSEP != null)
            {
                if(!info.CatchSEP.isEnable)
                {
                    info.CatchSEP.ReleasePanel();
                    info.CatchSEP = null;
                }
            }
            

            // isPush is recomputed on every call, so a held SEP survives only while the trigger
            // stays down. Any trigger value above zero counts as pressed.
            info.isPush = false;
            Vector2 power = Vector2.Zero;

            if (info.Stick == CursorStick.Left)
            {
                GamePadState state = GamePad.GetState(info.Player);
                GamePadThumbSticks pad = state.ThumbSticks;
                power = pad.Left;

                GamePadState ltstate = GamePad.GetState(info.Player);
                GamePadTriggers trigger = ltstate.Triggers;
                if (trigger.Left > 0)
                {
                    info.isPush = true;
                }
            }
            else if (info.Stick == CursorStick.Right)
            {
                GamePadState state = GamePad.GetState(info.Player);
                GamePadThumbSticks pad = state.ThumbSticks;
                power = pad.Right;

                GamePadState rtstate = GamePad.GetState(info.Player);
                GamePadTriggers trigger = rtstate.Triggers;
                if (trigger.Right > 0)
                {
                    info.isPush = true;
                }
            }

            //決定ボタンが押されていなければ
            if (!info.isPush)
            {
                if (info.CatchSEP != null)
                {
                    // On release, a held SEP whose group has fewer than two members is turned
                    // black and its group erased before the panel is let go. Larger groups are
                    // only released.
                    int count = SEP.CheckGroupSepCount(info.CatchSEP);

                    if(count < 2)
                    {
                        SEP.ChangeGroupColor(info.CatchSEP, Color.Black);
                        SEP.EraseGroup(info.CatchSEP, true);
                    }
                    
                    info.CatchSEP.ReleasePanel();
                }
                info.CatchSEP = null;
            }

            // During a network game, while player 1 has the Red item active, the cursor moves at
            // half speed: 1.75 and 3.25 instead of 3.5 and 6.5 per update at full deflection.
            if ((stage.Network != null) && (stage.PlayerList[1] != null) && stage.PlayerList[1].Item == ItemType.Red 
                && stage.PlayerList[1].IsUseItem)
            {
                // Stick Y is subtracted because stick up is positive while screen Y grows
                // downward.
                info.Position.X += power.X*1.75f;
                info.Position.Y -= power.Y*3.25f;
            }
            else
            {
                info.Position.X += power.X * moveoffsetX;
                info.Position.Y -= power.Y * moveoffsetY;
            }

            //角度を回す
            if (info.isPush)
            {
                // The stick's X axis also spins the cursor, five times faster while the trigger is
                // held: 0.5 versus 0.1 per unit of deflection per update.
                info.Angle += power.X * 0.5f;
            }
            else
            {
                info.Angle += power.X * 0.1f;
            }


            //レーンごとに可動制限をかける
            switch (info.Range)
            {
                // Left lanes are clamped to 15 % to 50 % of the screen width and right lanes to 50
                // % to 85 %. On a 1280 px screen that is 192 to 640 and 640 to 1088.
                case CursorRange.Left:
                case CursorRange.LeftUp:
                case CursorRange.LeftButtom:
                    if (info.Position.X < screenwidth * 0.15f)
                    {
                        info.Position.X = screenwidth * 0.15f;
                    }
                    else if (info.Position.X > screenwidth / 2)
                    {
                        info.Position.X = screenwidth / 2;
                    }

                    break;
                case CursorRange.Right:
                case CursorRange.RightUp:
                case CursorRange.RightButtom:
                    if (info.Position.X < screenwidth / 2)
                    {
                        info.Position.X = screenwidth / 2;
                    }
                    else if (info.Position.X > screenwidth * 0.85f)
                    {
                        info.Position.X = screenwidth * 0.85f;
                    }

                    break;
            }

            // Every lane shares the same vertical band, 15 % to 85 % of the screen height.
            if (info.Position.Y < screenheight * 0.15f)
            {
                info.Position.Y = screenheight * 0.15f;
            }
            else if (info.Position.Y > screenheight *0.85f)
            {
                info.Position.Y = screenheight * 0.85f;
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="gameTime">ゲームタイム</param>
        public override void Update(GameTime gameTime)
        {
            // Pausing freezes both the entry animation and its timer.
            if (IsPause)
            {
                return;
            }
            
            //カーソルを画面外から移動させる
            if (cursormovetime > 5000 && cursormovetime<6000)
            {
                // Slides cursors in during the 5000 to 6000 ms window. The speed covers the 30 px
                // offscreen margin plus a quarter screen in 500 ms. At width 1280 that is (320 +
                // 30) / 500 = 0.7 px per ms, so a 16.67 ms frame moves 11 px after truncation.
                // Left cursors stop at a quarter of the width and right cursors at three quarters.
                int movex = (int)(((screenwidth / 4.0f)+30.0f) / 500.0f * (float)gameTime.ElapsedGameTime.TotalMilliseconds);
                for (int i = 0; i < maxcursor; i++)
                {
                    if (CursorList[i] != null && CursorList[i].isEnable)
                    {
                        switch (CursorList[i].Range)
                        {
                            case CursorRange.Left:
                            case CursorRange.LeftUp:
                            case CursorRange.LeftButtom:
                                CursorList[i].Position.X += movex;
                                if (CursorList[i].Position.X > screenwidth / 4)
                                {
                                    CursorList[i].Position.X = screenwidth / 4;
                                }
                                break;
                            case CursorRange.Right:
                            case CursorRange.RightUp:
                            case CursorRange.RightButtom:
                                CursorList[i].Position.X -= movex;
                                if (CursorList[i].Position.X < (screenwidth / 2) + (screenwidth / 4))
                                {
                                    CursorList[i].Position.X = (screenwidth / 2) + (screenwidth / 4);
                                }
                                break;
                        }

                    }
                }
            }
            else if(cursormovetime > 7000)
            {
                // Between 6000 and 7000 ms nothing moves; after 7000 ms UpdateNode starts
                // accepting input.
                isControlle = true;
            }

            // Accumulates elapsed milliseconds and keeps counting after control starts, so the
            // slide-in window is not reached again until Reset sets it back to zero.
            cursormovetime += gameTime.ElapsedGameTime.Milliseconds;

            base.Update(gameTime);
        }

        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="gameTime">ゲームタイム</param>
        public override void Draw(GameTime gameTime)
        {
            //カーソルの描画
            Spritebatch.Begin();

            // Slots that are empty or not enabled are skipped, and all cursors share one Begin/End
            // batch.
            for (int i = 0; i < maxcursor; i++)
            {
                if (CursorList[i] != null && CursorList[i].isEnable)
                {
                    DrawCursor(i, CursorList[i], gameTime);
                }
            }
            Spritebatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// カーソルの描画
        /// </summary>
        /// <param name="index">カーソルのインデックス</param>
        /// <param name="info">カーソル情報</param>
        /// <param name="gameTime">ゲームタイム</param>
        private void DrawCursor(int index, CursorInfo info, GameTime gameTime)
        {
            // The sheet is cut into 64 x 64 cells. The left column is the idle cursor and the
            // right column the pressed one, with row 0 used for cursors 0 and 1 and row 64 for
            // cursors 2 and 3. The origin (32, 32) places the cell centre at Position and rotates
            // it by Angle around that centre.
            Rectangle rect;
            Vector2 center = new Vector2(32, 32);

            //押し込んでいるか
            if (info.isPush)
            {
                if (index == 0 || index == 1)
                {
                    rect = new Rectangle(64, 0, 64, 64);
                }
                else
                {
                    rect = new Rectangle(64, 64, 64, 64);
                }
            }
            else
            {
                if (index == 0 || index == 1)
                {
                    rect = new Rectangle(0, 0, 64, 64);
                }
                else
                {
                    rect = new Rectangle(0, 64, 64, 64);
                }
            }

            switch (info.Range)
            {
                case CursorRange.Left:
                case CursorRange.LeftUp:
                case CursorRange.LeftButtom:
                    MathHelper.ToRadians(90.0f);
                    break;
                case CursorRange.Right:
                case CursorRange.RightUp:
                case CursorRange.RightButtom:
                    MathHelper.ToRadians(-90.0f);
                    break;
            }

            //描画
            Spritebatch.Draw(CursorTexture, info.Position, rect, Color.White, info.Angle, center, 1.0f, SpriteEffects.None, 0);
        }

        /// <summary>
        /// カーソル情報の設定
        /// </summary>
        /// <param name="index">カーソルのインデックス番</param>
        /// <param name="info">カーソルの情報</param>
        public void SetControllerInfo(int index, CursorInfo info)
        {
            // Installs the given CursorInfo in a slot, enables it and parks it offscreen for its
            // lane, using the same positions as Reset. A null info throws, while an index outside
            // 0 to 3 is silently ignored. LoadContent must have run first, since this uses
            // CursorList and the stored screen size.
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            if (index < 0 || index > maxcursor - 1)
            {
                return;
            }

            CursorList[index] = info;
            CursorList[index].isEnable = true;

            int halfwidth = screenwidth / 2;
            int quarterwidth = halfwidth / 2;

            int halfheight = screenheight / 2;
            int quaterheight = halfheight / 2;

            switch (info.Range)
            {
                case CursorRange.LeftUp:
                    CursorList[index].Position = new Vector2(-30, quaterheight);
                    break;
                case CursorRange.LeftButtom:
                    CursorList[index].Position = new Vector2(-30, halfheight + quaterheight);
                    break;
                case CursorRange.Left:
                    CursorList[index].Position = new Vector2(-30, halfheight);
                    break;
                case CursorRange.RightUp:
                    CursorList[index].Position = new Vector2(screenwidth + 30, quaterheight);
                    break;
                case CursorRange.RightButtom:
                    CursorList[index].Position = new Vector2(screenwidth + 30, halfheight + quaterheight);
                    break;
                case CursorRange.Right:
                    CursorList[index].Position = new Vector2(screenwidth + 30, halfheight);
                    break;
                // For a Range outside the six lanes, the slot stays enabled with whatever position
                // the caller gave.
                default:
                    return;
            }
        }

        #region カーソルの当たり判定

        /// <summary>
        /// カーソルのレーンのSEPの当たり判定
        /// </summary>
        /// <param name="cursor">カーソル情報</param>
        /// <param name="sepllist">テンポラリのSEPリスト</param>
        private bool CheckSepIntersect(CursorInfo cursor,SEP[] sepllist,SceneGraphCamera camera)
        {
            // Builds a pick ray through the cursor and stops at the first SEP in the list whose
            // sphere it hits while meeting the panel from the side its normal faces. That SEP is
            // caught only if the trigger is down, the SEP is not black and it has no group. The
            // method returns false in every case.
            if(cursor == null)
            {
                throw new ArgumentNullException("cursor");
            }

            if(sepllist == null)
            {
                throw new ArgumentNullException("sepllist");
            }

            if(camera == null)
            {
                throw new ArgumentNullException("camera");
            }


            Viewport viewport = GraphicsDevice.Viewport;

            // The second projection puts its near plane at three quarters of the camera's far
            // distance. Unprojecting the same screen point at depth 0 through it therefore gives a
            // point far along the view line, and the ray runs from the camera's near point toward
            // it.
            float far = (camera.FarPlaneDistance / 4) * 3;//より手前を

            Matrix projection = Matrix.CreatePerspectiveFieldOfView(camera.FieldOfView, camera.AspectRatio, far, far+1000);
            Matrix world = Matrix.Identity;

            Vector3 near = viewport.Unproject(new Vector3(cursor.Position, 0.0f), camera.Projection, camera.View, world);
            Vector3 far2 = viewport.Unproject(new Vector3(cursor.Position, 0.0f), projection, camera.View, world);

            Vector3 direction = far2 - near;
            direction.Normalize();

            Ray ray = new Ray(near, direction);

            for (int i = 0; i < sepllist.Length; i++)
            {
                if (sepllist[i] != null)
                {
                    Vector3 sep_position = new Vector3(0.0f, 1.0f, sepllist[i].position);
                    Matrix tempworld = Matrix.CreateRotationZ(MathHelper.ToRadians(sepllist[i].angle));

                    // Bone index is the SEP depth divided by the length of one bone segment,
                    // (BoneInterval + 1) × RingInterval. With BoneInterval 3 and RingInterval 2, a
                    // depth of 20 maps to bone 2 (20 / 8, truncated). Negative depths clamp to
                    // bone 0.
                    float length = (paramater.BoneInterval + 1) * paramater.RingInterval;
                    int index = (int)(sepllist[i].position / length);
                    if(index < 0)
                    {
                        index = 0;
                    }

                    // The SEP sits at (0, 1, depth), rotated about Z by its angle and then carried
                    // by its bone's matrix. A sphere of radius 0.5 around the result is the hit
                    // volume.
                    Matrix trans = tempworld * stage.BoneMatrixList[index];

                    sep_position = Vector3.Transform(sep_position, trans);
                    BoundingSphere sphere = new BoundingSphere(sep_position, 0.5f);

                    // The panel's -Y normal goes through the same transform. A negative dot
                    // product with the ray direction means the ray runs against the normal, so
                    // panels seen from behind are skipped.
                    Vector3 normal = new Vector3(0.0f, -1.0f, 0.0f);
                    normal = Vector3.Transform(normal, trans);
                    normal.Normalize();

                    Plane plane = new Plane(normal, 1.0f);
                    float cos = plane.DotNormal(direction);

                    if (ray.Intersects(sphere) != null && cos < 0)
                    {
                        if (cursor.isPush && (sepllist[i].color != Color.Black) && (sepllist[i].GroupID == -1))
                        {
                            sepllist[i].CatchPanel(cursor.Stick,cursor.Playerinfo);
                            cursor.CatchSEP = sepllist[i];
                        }
                        // The loop ends at the first hit, caught or not, so a black or grouped SEP
                        // earlier in the list shadows any later SEP on the same ray.
                        break;
                    }
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// SEPの移動
        /// </summary>
        /// <param name="cursor">カーソル</param>
        /// <param name="sep">移動させるSEP</param>
        /// <returns>移動成功</returns>
        private bool MoveSepTest(CursorInfo cursor, SEP sep, SceneGraphCamera camera)
        {
            // Moves the held SEP to where the cursor's ray meets the ring of SEP positions. The
            // ray is built as in CheckSepIntersect, but its far point comes from the camera's own
            // far distance. The MultiCoreTest workers search bones from just past the camera
            // toward the far plane, and the nearest hit wins. With no hit, the SEP takes the
            // cursor's screen angle instead. The method returns false in every case.
            Viewport viewport = GraphicsDevice.Viewport;

            Matrix projection = Matrix.CreatePerspectiveFieldOfView(camera.FieldOfView, camera.AspectRatio, camera.FarPlaneDistance, camera.FarPlaneDistance + 1000);
            Matrix world = Matrix.Identity;

            Vector3 near = viewport.Unproject(new Vector3(cursor.Position, 0.0f), camera.Projection, camera.View, world);
            Vector3 far = viewport.Unproject(new Vector3(cursor.Position, 0.0f), projection, camera.View, world);

            Vector3 direction = far - near;
            direction.Normalize();

            Ray ray = new Ray(near, direction);

            float length = (paramater.BoneInterval + 1) * paramater.RingInterval;
            // Bone indices run from the one after the camera's bone to the one containing the far
            // plane, each clamped to 0. Only the nearer three quarters of that span is tested.
            int index = (int)(camera.Position.Position.Z / length)+1;//カメラの前のパネルはコリジョンがない
            int targetindex = (int)((camera.Position.Position.Z + camera.FarPlaneDistance) / length);//見えているアウトまでをテストに

            if(index < 0)
            {
                index = 0;
            }

            if(targetindex < 0)
            {
                targetindex = 0;
            }

            int range = targetindex - index;

            // Example: index 2 and targetindex 26 give a span of 24, trimmed to 18, so set = 4 and
            // remain = 2. The workers get bones 2–6, 6–10, 10–14 and 14–20, with end exclusive and
            // the remainder added to the last slice.
            range = (range / 4) * 3;

            //テストが4つ必要ならば
            //マルチコア補正
            if (range > 4)
            {
                int set = range / 4;
                int remain = range % 4;

                t1.bonematrixlist = stage.BoneMatrixList;
                t1.start = index;
                t1.end = index + set;
                t1.ray = ray;
                t1.zpos = camera.Position.Position.Z + 0.5f;

                index = t1.start + set;
                targetindex = t1.end + set;
                t2.bonematrixlist = stage.BoneMatrixList;
                t2.start = index;
                t2.end = targetindex;
                t2.ray = ray;
                // Each worker's starting depth is 0.5 past the camera plus 0.5 per bone before its
                // slice, matching the 0.5 a worker adds after each bone it scans.
                t2.zpos = t1.zpos + (0.5f*set);

                index = t2.start + set;
                targetindex = t2.end+set;
                t3.bonematrixlist = stage.BoneMatrixList;
                t3.start = index;
                t3.end = targetindex;
                t3.ray = ray;
                t3.zpos = t2.zpos + (0.5f * set);

                index = t3.start + set;
                targetindex = t3.end + set + remain;
                t4.bonematrixlist = stage.BoneMatrixList;
                t4.start = index;
                t4.end = targetindex;
                t4.ray = ray;
                t4.zpos = t3.zpos + (0.5f * set);

                pool.AddQueue(t1.update);
                pool.AddQueue(t2.update);
                pool.AddQueue(t3.update);
                pool.AddQueue(t4.update);
            }
            else
            {
                t1.bonematrixlist = stage.BoneMatrixList;
                t1.start = index;
                t1.end = targetindex;
                t1.ray = ray;
                t1.zpos = camera.Position.Position.Z + 0.5f;

                // With a single job, the other workers still hold results from their last run.
                // Their flags are cleared so the checks below cannot read stale hits; t1 clears
                // its own flag when it runs.
                t2.isresult = false;
                t3.isresult = false;
                t4.isresult = false;

                pool.AddQueue(t1.update);
            }

            // The isresult checks that follow assume the queued jobs have finished by the time
            // Start returns.
            pool.Start(time,true);

            // Nearer slices are checked first, so the hit closest to the camera wins.
            if (t1.isresult)
            {
                sep.position = t1.resultsep.position;
                sep.angle = t1.resultsep.angle;
            }
            else if (t2.isresult)
            {
                sep.position = t2.resultsep.position;
                sep.angle = t2.resultsep.angle;
            }
            else if (t3.isresult)
            {
                sep.position = t3.resultsep.position;
                sep.angle = t3.resultsep.angle;
            }
            else if (t4.isresult)
            {
                sep.position = t4.resultsep.position;
                sep.angle = t4.resultsep.angle;
            }
            else
            {
                // With no hit, the angle comes from the cursor's offset from the screen centre,
                // with Y flipped so up is positive. A cursor exactly at the centre is nudged to x
                // = 1 so the vector is never zero length.
                float center_width;
                float center_height;
                float px, py;

                Viewport vp = GraphicsDevice.Viewport;
                center_width = vp.Width;
                center_height = GraphicsDevice.Viewport.Height;

                px = cursor.Position.X - center_width / 2.0f;
                py = -(cursor.Position.Y - center_height / 2.0f);
                if (px == 0 && py == 0)
                {
                    px = 1;
                }
                sep.angle = GetCursorAngle(px, py);

                // The depth is the value t4.zpos holds at this point.
                sep.position = t4.zpos;
            }

            return false;
        }

        /// <summary>
        /// カーソルがどの角度をさしているのか
        /// 引数＞０で時計回りに回転した物として計算
        /// </summary>
        /// <param name="x">カーソルのX軸</param>
        /// <param name="y">カーソルのY軸</param>
        /// <returns>角度</returns>
        public float GetCursorAngle(float x, float y)
        {
            // Acos of y over the vector length gives the angle from the +Y axis, 0 to 180 degrees,
            // the same on both sides. Mirroring negative x to 360 minus that angle makes it run
            // clockwise from up around the full circle. For example, (1, 0) gives 90, (0, -1)
            // gives 180 and (-1, 0) gives 270.
            float angle = (float)System.Math.Acos(y / System.Math.Sqrt(x * x + y * y));//内積と外積の関係から、内積を式に変換して角度を求める
            angle = MathHelper.ToDegrees(angle);//ラジアンから角度へ

            //時計回りにX軸ならそのまま時計回り。XやY軸がマイナスなら
            //変換する
            if (x < 0)
            {
                angle = 360.0f - angle;
            }

            // Rounds half up to a whole degree: 44.5 becomes 45 and 44.49 becomes 44.
            float output = (float)System.Math.Floor(angle);

            //四捨歯入
            if (angle - output >= 0.5f)
            {
                output += 1.0f;
            }

            return output;
        }

        /// <summary>
        /// マルチコアテストクラス
        /// </summary>
        class MultiCoreTest
        {
            /// <summary>
            /// One worker's inputs and outputs. Inputs are a bone matrix array, a half-open index
            /// range [start, end), the pick ray and the depth of the first bone. On a hit it sets a
            /// flag and copies the depth and angle into resultsep.
            /// </summary>
            public Matrix[] bonematrixlist;
            public int start;
            public int end;
            public Ray ray;
            public bool isresult = false;
            public float zpos = 0f;
            public SEP resultsep = new SEP(new SepDefinition(), null);

            public UpdateFunction update;

            public MultiCoreTest()
            {
                // The delegate is created once so the same instance can be queued on the pool on
                // every call.
                update = new UpdateFunction(Update);
            }

            /// <summary>
            /// For each bone in its range, it tries 128 angles 2.8125 degrees apart, one full turn.
            /// At each angle it tests the ray against a sphere of radius 0.5 centred on (0, 1.5,
            /// zpos), rotated by that angle and carried by the bone's matrix. It returns on the
            /// first hit, so the result is the lowest bone index, then the lowest angle, in its
            /// range.
            /// </summary>
            public void Update(GameTime gametime)
            {
                isresult = false;

                for (int i = start; i < end; i++)
                {
                    float angle = 0;

                    for (int j = 0; j < 128; j++)
                    {
                        Matrix tempworld = Matrix.Identity;
                        // Multiplying by 0.01745329 turns the degree angle into radians for Cos
                        // and Sin; the matrix is a rotation about Z.
                        float a = angle * 0.01745329f;
                        float cos = (float)System.Math.Cos(a);
                        float sin = (float)System.Math.Sin(a);
                        tempworld.M11 = cos;
                        tempworld.M12 = sin;
                        tempworld.M21 = -sin;
                        tempworld.M22 = cos;

                        // Rows 2 to 4 of the rotation times the bone matrix are written out by
                        // hand. Row 1 is never needed because the local point has X = 0.
                        Matrix trans = Matrix.Identity;
                        trans.M21 = (tempworld.M21 * bonematrixlist[i].M11) + (tempworld.M22 * bonematrixlist[i].M21) + (tempworld.M23 * bonematrixlist[i].M31) + (tempworld.M24 * bonematrixlist[i].M41);
                        trans.M22 = (tempworld.M21 * bonematrixlist[i].M12) + (tempworld.M22 * bonematrixlist[i].M22) + (tempworld.M23 * bonematrixlist[i].M32) + (tempworld.M24 * bonematrixlist[i].M42);
                        trans.M23 = (tempworld.M21 * bonematrixlist[i].M13) + (tempworld.M22 * bonematrixlist[i].M23) + (tempworld.M23 * bonematrixlist[i].M33) + (tempworld.M24 * bonematrixlist[i].M43);
                        trans.M31 = (tempworld.M31 * bonematrixlist[i].M11) + (tempworld.M32 * bonematrixlist[i].M21) + (tempworld.M33 * bonematrixlist[i].M31) + (tempworld.M34 * bonematrixlist[i].M41);
                        trans.M32 = (tempworld.M31 * bonematrixlist[i].M12) + (tempworld.M32 * bonematrixlist[i].M22) + (tempworld.M33 * bonematrixlist[i].M32) + (tempworld.M34 * bonematrixlist[i].M42);
                        trans.M33 = (tempworld.M31 * bonematrixlist[i].M13) + (tempworld.M32 * bonematrixlist[i].M23) + (tempworld.M33 * bonematrixlist[i].M33) + (tempworld.M34 * bonematrixlist[i].M43);
                        trans.M41 = (tempworld.M41 * bonematrixlist[i].M11) + (tempworld.M42 * bonematrixlist[i].M21) + (tempworld.M43 * bonematrixlist[i].M31) + (tempworld.M44 * bonematrixlist[i].M41);
                        trans.M42 = (tempworld.M41 * bonematrixlist[i].M12) + (tempworld.M42 * bonematrixlist[i].M22) + (tempworld.M43 * bonematrixlist[i].M32) + (tempworld.M44 * bonematrixlist[i].M42);
                        trans.M43 = (tempworld.M41 * bonematrixlist[i].M13) + (tempworld.M42 * bonematrixlist[i].M23) + (tempworld.M43 * bonematrixlist[i].M33) + (tempworld.M44 * bonematrixlist[i].M43);


                        //訂正後
                        float xout = (1.5f * trans.M21) + (zpos * trans.M31) + trans.M41 - ray.Position.X;
                        float yout = (1.5f * trans.M22) + (zpos * trans.M32) + trans.M42 - ray.Position.Y;
                        float zout = (1.5f * trans.M23) + (zpos * trans.M33) + trans.M43 - ray.Position.Z;

                        // The offset from the ray origin to the sphere centre is the point (0,
                        // 1.5, zpos) transformed by those rows. Its squared length is compared
                        // with the squared radius, 0.25.
                        float length = (xout * xout) + (yout * yout) + (zout * zout);
                        float radius2 = 0.25f;
                        // A ray origin inside the sphere counts as a hit straight away.
                        if (length <= radius2)
                        {
                            resultsep.position = zpos;
                            resultsep.angle = angle;
                            isresult = true;
                            return;
                        }
                        else
                        {
                            // Otherwise the centre must lie ahead of the origin, with a
                            // non-negative projection on the unit direction. Its squared distance
                            // from the ray, the squared length minus the squared projection, must
                            // also be within 0.25.
                            float dot = xout * ray.Direction.X + yout * ray.Direction.Y + zout * ray.Direction.Z;
                            if (dot >= 0)
                            {
                                float length2 = length - dot * dot;
                                if (length2 <= radius2)
                                {
                                    resultsep.position = zpos;
                                    resultsep.angle = angle;
                                    isresult = true;
                                    return;
                                }
                            }
                        }
                        angle += 2.8125f;
                    }

                    // Each bone step advances the tested depth by 0.5, so zpos tracks the bone
                    // being scanned.
                    zpos += 0.5f;

                }

            }
        }
    }
}
