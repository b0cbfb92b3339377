/*
 * Drives up to four on-screen cursors from gamepad sticks and triggers, draws them, and uses them
 * to pick and drag SEP objects placed along a chain of bone matrices in 3D. Update runs a timed
 * intro that slides cursors in from off-screen and then enables control; Reset rewinds that timer.
 * UpdateNode, called per scene node, reads each enabled cursor's input, then either hit-tests the
 * SEP list with a ray cast from the cursor or, while a SEP is held, searches bone positions and
 * angles for where the ray meets the path. That search is split across four MultiCoreTest workers
 * queued on a ThreadPool taken from the game services in LoadContent. SetControllerInfo and Reset
 * need LoadContent to have filled CursorList and the screen size first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Hound.Utility;
using Abi_2_Library;
using Hound.Graphics.SceneGraph;

namespace Abi_2.Credit
{
    /// <summary>
    /// Acts both as a drawable component (Update/Draw) and as a scene-node controller (UpdateNode),
    /// sharing the cursor array and the intro timer between the two roles.
    /// </summary>
    public class CursorController : HierarchicalDrawableComponent, IController
    {
        /// <summary>
        /// One worker's slice of the drag search: fields are filled by MoveSepTest before queuing,
        /// and after Update runs, isresult and resultsep carry the first hit found in the bone
        /// range start..end.
        /// </summary>
        private class MultiCoreTest
        {
            public Matrix[] bonematrixlist;
            /// <summary>
            /// Serves only as a holder for the hit's position and angle; MoveSepTest copies those
            /// two values onto the dragged SEP.
            /// </summary>
            public SEP resultsep = new SEP(new Abi_2_Library.Credit.CreditSepDefinition(), null);
            public int start;
            public int end;
            public Ray ray;
            public bool isresult;
            /// <summary>
            /// Z value for the current bone; it is set before queuing and advanced by intervall per
            /// bone inside Update, so after a run it has moved past the scanned slice.
            /// </summary>
            public float zpos;
            public UpdateFunction update;
            public MultiCoreTest()
            {
                // Built once so the same delegate instance is queued on every MoveSepTest call.
                update = new UpdateFunction(Update);
            }
            public void Update(GameTime gametime)
            {
                // Cleared first so a run that finds nothing does not leave the previous frame's
                // hit standing.
                isresult = false;
                for (int i = start; i < end; i++)
                {
                    // The angle sweep restarts at 0 for each bone, so the search order is bone by
                    // bone, all 128 angles per bone.
                    float anglez = 0;
                    const int anglediv = 128;
                    for (int j = 0; j < anglediv; j++)
                    {
                        Matrix transform = Matrix.Identity;
                        // ConvertHankei turns the degree value into radians for Math.Cos and
                        // Math.Sin; with 128 steps of angleinterval the sweep covers 0 up to
                        // 357.1875 degrees.
                        float angle = anglez * CursorController.ConvertHankei;
                        float cos = (float)Math.Cos(angle);
                        float sin = (float)Math.Sin(angle);
                        transform.M11 = cos;
                        transform.M12 = sin;
                        transform.M21 = -sin;
                        transform.M22 = cos;
                        Matrix bonematrix = Matrix.Identity;
                        // Rows 2 to 4 of transform times the bone matrix are expanded by hand; row
                        // 1 is skipped because the point transformed below has X = 0, so M11..M14
                        // are never read.
                        bonematrix.M21 = transform.M21 * bonematrixlist[i].M11 + transform.M22 * bonematrixlist[i].M21 + transform.M23 * bonematrixlist[i].M31 + transform.M24 * bonematrixlist[i].M41;
                        bonematrix.M22 = transform.M21 * bonematrixlist[i].M12 + transform.M22 * bonematrixlist[i].M22 + transform.M23 * bonematrixlist[i].M32 + transform.M24 * bonematrixlist[i].M42;
                        bonematrix.M23 = transform.M21 * bonematrixlist[i].M13 + transform.M22 * bonematrixlist[i].M23 + transform.M23 * bonematrixlist[i].M33 + transform.M24 * bonematrixlist[i].M43;
                        bonematrix.M31 = transform.M31 * bonematrixlist[i].M11 + transform.M32 * bonematrixlist[i].M21 + transform.M33 * bonematrixlist[i].M31 + transform.M34 * bonematrixlist[i].M41;
                        bonematrix.M32 = transform.M31 * bonematrixlist[i].M12 + transform.M32 * bonematrixlist[i].M22 + transform.M33 * bonematrixlist[i].M32 + transform.M34 * bonematrixlist[i].M42;
                        bonematrix.M33 = transform.M31 * bonematrixlist[i].M13 + transform.M32 * bonematrixlist[i].M23 + transform.M33 * bonematrixlist[i].M33 + transform.M34 * bonematrixlist[i].M43;
                        bonematrix.M41 = transform.M41 * bonematrixlist[i].M11 + transform.M42 * bonematrixlist[i].M21 + transform.M43 * bonematrixlist[i].M31 + transform.M44 * bonematrixlist[i].M41;
                        bonematrix.M42 = transform.M41 * bonematrixlist[i].M12 + transform.M42 * bonematrixlist[i].M22 + transform.M43 * bonematrixlist[i].M32 + transform.M44 * bonematrixlist[i].M42;
                        bonematrix.M43 = transform.M41 * bonematrixlist[i].M13 + transform.M42 * bonematrixlist[i].M23 + transform.M43 * bonematrixlist[i].M33 + transform.M44 * bonematrixlist[i].M43;

                        // Transforms the point (0, 1.5, zpos) by the combined matrix and subtracts
                        // the ray origin, giving the vector from the ray start to the candidate
                        // point.
                        float tmpx = 1.5f * bonematrix.M21 + zpos * bonematrix.M31 + bonematrix.M41 - ray.Position.X;
                        float tmpy = 1.5f * bonematrix.M22 + zpos * bonematrix.M32 + bonematrix.M42 - ray.Position.Y;
                        float tmpz = 1.5f * bonematrix.M23 + zpos * bonematrix.M33 + bonematrix.M43 - ray.Position.Z;

                        // Squared length, compared against the squared radius so no square root is
                        // needed.
                        float length = tmpx * tmpx + tmpy * tmpy + tmpz * tmpz;
                        const float sphere = 0.5f * 0.5f;
                        // Origin already inside the 0.5-radius sphere counts as a hit without
                        // checking direction.
                        if (length <= sphere)
                        {
                            resultsep.position = zpos;
                            resultsep.angle = anglez;
                            isresult = true;
                            return;
                        }

                        // Projection of the offset onto the ray direction; this relies on
                        // ray.Direction being normalized, which MoveSepTest does.
                        float pro = tmpx * ray.Direction.X + tmpy * ray.Direction.Y + tmpz * ray.Direction.Z;
                        // A negative projection means the point lies behind the ray start, so it
                        // is skipped.
                        if (pro >= 0)
                        {
                            // Squared perpendicular distance from the point to the ray
                            // (Pythagoras). Example: offset (0.3, 0, 10) with direction (0, 0, 1)
                            // gives length 100.09, pro 10, dlength 0.09, which is within 0.25, so
                            // it is a hit.
                            float dlength = (length) - (pro * pro);
                            if (dlength <= sphere)
                            {
                                resultsep.position = zpos;
                                resultsep.angle = anglez;
                                isresult = true;
                                return;
                            }
                        }
                        anglez += angleinterval;
                    }
                    zpos += intervall;
                }
            }
        }
        /// <summary>
        /// Number of cursor slots; DrawCursor picks sprite rows by slot index 0-1 versus 2-3.
        /// </summary>
        private const int maxcursor = 4;
        /// <summary>
        /// Degree step of the angle sweep, 2.8125 degrees per step.
        /// </summary>
        private const float angleinterval = 360.0f / 128;
        /// <summary>
        /// Z step that MultiCoreTest advances per bone index and that MoveSepTest uses to offset
        /// each worker's starting zpos.
        /// </summary>
        private const float intervall = 0.5f;
        private Stage stage;
        private Texture2D CursorTexture;
        private SpriteBatch Spritebatch;
        private CursorInfo[] CursorList;
        /// <summary>
        /// Stops Update and UpdateNode but not Draw, so paused cursors stay visible and frozen.
        /// </summary>
        public bool IsPause
        {
            get;
            set;
        }

        private Abi_2_Library.Stage.FieldCreationParameters paramater;

        /// <summary>
        /// The four workers are reused every frame; their fields are overwritten before each queue.
        /// </summary>
        private MultiCoreTest t1 = new MultiCoreTest();
        private MultiCoreTest t2 = new MultiCoreTest();
        private MultiCoreTest t3 = new MultiCoreTest();
        private MultiCoreTest t4 = new MultiCoreTest();
        private GameTime time = new GameTime();
        private ThreadPool pool;
        public CursorController(Game game, Stage stage)
            : base(game)
        {
            IsPause = false;
            this.stage = stage;
            // Field parameters are read once here and used for the bone spacing in both hit tests.
            this.paramater = stage.StageData.FieldParameters;
        }
        private ContentManager content;
        /// <summary>
        /// Degree-to-radian factor used by the nested workers, which can read this private
        /// constant.
        /// </summary>
        const float ConvertHankei = 0.01745329f;
        protected override void LoadContent()
        {
            // A private ContentManager lets UnloadContent release this component's assets without
            // touching the game's shared content.
            content = new ContentManager(Game.Services);
            content.RootDirectory = Game.Content.RootDirectory;
            CursorTexture = content.Load<Texture2D>("image/interface");
            Spritebatch = new SpriteBatch(GraphicsDevice);

            // Viewport size is cached here; clamping, start positions and the intro slide all
            // depend on it, so they need LoadContent to have run.
            screenwidth = GraphicsDevice.Viewport.Width;
            screenheight = GraphicsDevice.Viewport.Height;

            // Every slot gets a default CursorInfo, so the null checks elsewhere only matter if
            // SetControllerInfo is given entries differently.
            CursorList = new CursorInfo[maxcursor];
            for (int i = 0; i < maxcursor; i++)
            {
                CursorList[i] = new CursorInfo();
            }

            // MoveSepTest queues work on this pool every drag frame, so a missing service is
            // reported at load time instead of later.
            pool = Game.Services.GetService(typeof(ThreadPool)) as ThreadPool;
            if (pool == null)
            {
                throw new InvalidOperationException("スレッドプールがサービスに登録されていません");
            }
            base.LoadContent();
        }
        protected override void UnloadContent()
        {
            if (CursorTexture != null) CursorTexture.Dispose();
            if (Spritebatch != null) Spritebatch.Dispose();
            if (content != null)
            {
                content.Unload();
                content.Dispose();
                content = null;
            }
            base.UnloadContent();
        }
        /// <summary>
        /// Sends every cursor back off-screen (30 px beyond the left or right edge, by side) and
        /// zeroes the intro timer, so Update replays the slide-in and control stays off until it
        /// passes 7000 ms again.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < maxcursor; i++)
            {
                if (CursorList[i] == null) continue;
                switch (CursorList[i].Range)
                {
                    case CursorRange.Left:
                    case CursorRange.LeftUp:
                    case CursorRange.LeftButtom:
                        CursorList[i].Position.X = -30;
                        break;
                    case CursorRange.Right:
                    case CursorRange.RightUp:
                    case CursorRange.RightButtom:
                        CursorList[i].Position.X = screenwidth + 30;
                        break;
                }
            }
            cursormovetime = 0;
            isControlle = false;
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        int screenwidth;
        int screenheight;
        int cursormovetime;
        bool isControlle;
        /// <summary>
        /// 更新
        /// </summary>
        public void UpdateNode(SceneGraphNode target, GameTime gameTime)
        {
            // Before the intro finishes, or while paused, cursors take no input and no picking
            // happens.
            if (isControlle == false || IsPause == true) return;
            SepNode nd = target as SepNode;
            if (nd == null)
            { //ノードのキャストに失敗
                throw new InvalidOperationException("SepNode以外のノードにコントローラーが関連付けられています");
            }
            for (int i = 0; i < maxcursor; i++)
            {
                if (CursorList[i] == null) continue;
                if (!CursorList[i].isEnable) continue;
                // Input and clamping are applied before the hit test so the ray uses this frame's
                // cursor position.
                UpdateCursorInfo(CursorList[i], gameTime, nd.SepTempList);
                if (CursorList[i].CatchSEP != null)
                {
                    //セパを直接カーソルの移動に合わせる
                    MoveSepTest(CursorList[i], CursorList[i].CatchSEP, target.SceneGraphManager.CurrentCamera);
                }
                else
                {
                    // Only a cursor that holds nothing tests for a new SEP; once one is caught,
                    // later frames drag it instead.
                    CheckSepIntersect(CursorList[i], nd.SepTempList, target.SceneGraphManager.CurrentCamera);
                } 
            }
        }
        /// <summary>
        /// Reads the stick and trigger for the cursor's player, handles letting go of a held SEP,
        /// moves and rotates the cursor, then clamps it to its half of the screen.
        /// </summary>
        private void UpdateCursorInfo(CursorInfo info, GameTime gameTime, SEP[] sepllist)
        {//カーソル情報の更新
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            // A held SEP that became disabled is released first so the cursor does not keep
            // dragging it.
            if (info.CatchSEP != null && info.CatchSEP.isEnable == false)
            {
                info.CatchSEP.ReleasePanel();
                info.CatchSEP = null;
            }
            // isPush is recomputed each frame from the trigger on the same side as the cursor's
            // stick; any pressure above zero counts as pressed.
            info.isPush = false;
            Vector2 move = Vector2.Zero;
            if (info.Stick == CursorStick.Left)
            {
                move = GamePad.GetState(info.Player).ThumbSticks.Left;
                if (GamePad.GetState(info.Player).Triggers.Left > 0)
                {
                    info.isPush = true;
                }
            }
            else if (info.Stick == CursorStick.Right)
            {
                move = GamePad.GetState(info.Player).ThumbSticks.Right;
                if (GamePad.GetState(info.Player).Triggers.Right > 0)
                {
                    info.isPush = true;
                }
            }
            if (info.isPush == false)
            {
                if (info.CatchSEP != null)
                {
                    // On release, a group scoring 0 is turned black and erased before the panel is
                    // let go; black SEPs are also refused by CheckSepIntersect.
                    if (SEP.CheckGroupScore(info.CatchSEP) == 0)
                    {
                        SEP.ChangeGroupColor(info.CatchSEP, Color.Black);
                        SEP.EraseGroup(info.CatchSEP, true);
                    }
                    info.CatchSEP.ReleasePanel();
                }
                info.CatchSEP = null;
            }
            // Screen Y grows downward while stick Y is positive upward, hence the subtraction;
            // vertical speed is 6.5 px per frame at full tilt against 3.5 horizontally.
            info.Position.X += move.X * 3.5f;
            info.Position.Y -= move.Y * 6.5f;
            // While pressing, horizontal stick motion also turns the cursor five times faster (0.5
            // against 0.1 per unit).
            if (info.isPush)
            {
                 info.Angle += move.X * 0.5f;
            }
            else
            {
                info.Angle += move.X * 0.1f;
            }
            // Left-side cursors stay in [0.15w, w/2] and right-side ones in [w/2, 0.85w]; for a
            // width of 1280 that is 192-640 and 640-1088.
            switch (info.Range)
            {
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
            // Vertical clamp is shared by both sides: for a height of 720, Y stays in 108-612.
            if (info.Position.Y < screenheight * 0.15f)
            {
                info.Position.Y = screenheight * 0.15f;
            }
            else if (info.Position.Y > screenheight * 0.85f)
            {
                info.Position.Y = screenheight * 0.85f;
            }
        }
        /// <summary>
        /// カーソルの回転角取得
        /// </summary>
        /// <param name="x">カーソルのポジションX</param>
        /// <param name="y">カーソルのポジションY</param>
        public float GetCursorAngle(float x, float y)
        {
            // Angle of (x, y) measured from the +Y axis via acos, so (1, 1) gives 45 and (1, 0)
            // gives 90; x = y = 0 divides by zero, which MoveSepTest avoids by nudging x.
            float cos = ((float)Math.Acos(y / Math.Sqrt(x * x + y * y)));
            cos = MathHelper.ToDegrees(cos);
            // acos only spans 0-180, so negative X is mirrored: (-1, 1) gives 315 and (-1, 0)
            // gives 270.
            if (x < 0) cos = 360 - cos;
            // Rounds half up to a whole degree, e.g. 44.5 becomes 45 and 44.4 becomes 44.
            float resultangle = (float)Math.Floor(cos);
            if(cos - resultangle >= 0.5)
                resultangle += 1;
            return resultangle;
        }
        public override void Update(GameTime gameTime)
        {
            if (IsPause == true) return;
            // Between 5000 and 6000 ms of accumulated time the cursors slide in; after 7000 ms
            // control is switched on, and between 6000 and 7000 nothing moves.
            if (cursormovetime > 5000 && cursormovetime < 6000)
            {//カーソルを規定の位置に移動させる
                // Speed is chosen so the 30 px off-screen plus a quarter screen is covered in 500
                // ms. Example: width 1280 gives 350 / 500 = 0.7 px per ms, so a 16 ms frame moves
                // int(11.2) = 11 px.
                int move = (int)((screenwidth / 4f + 30f) / 500f * (float)gameTime.ElapsedGameTime.TotalMilliseconds);
                for (int i = 0; i < maxcursor; i++)
                {
                    if (CursorList[i] == null) continue;
                    if (!CursorList[i].isEnable) continue;
                    switch (CursorList[i].Range)
                    {
                        case CursorRange.Left:
                        case CursorRange.LeftUp:
                        case CursorRange.LeftButtom:
                            CursorList[i].Position.X += move;
                            // Left cursors stop at the quarter-width mark and right cursors at
                            // three quarters, each centred in its own half.
                            if (CursorList[i].Position.X > screenwidth / 4)
                            {
                                CursorList[i].Position.X = screenwidth / 4;
                            }
                            break;
                        case CursorRange.Right:
                        case CursorRange.RightUp:
                        case CursorRange.RightButtom:
                            CursorList[i].Position.X -= move;
                            if (CursorList[i].Position.X < screenwidth / 2 + screenwidth / 4)
                            {
                                CursorList[i].Position.X = screenwidth / 2 + screenwidth / 4;
                            }
                            break;
                    }
                }
            }
            else if (cursormovetime > 7000)
            {//カーソルを有効
                isControlle = true;
            }
            // Timer keeps growing after control is enabled; only Reset sets it back to 0.
            cursormovetime += gameTime.ElapsedGameTime.Milliseconds;
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // A single Begin/End pair draws all enabled cursors in slot order.
            Spritebatch.Begin();
            for (int i = 0; i < maxcursor; i++)
            {
                if (CursorList[i] == null) continue;
                if (!CursorList[i].isEnable) continue;
                DrawCursor(i, CursorList[i], gameTime);
            }
            Spritebatch.End();
            base.Draw(gameTime);
        }
        /// <summary>
        /// カーソルの描画
        /// </summary>
        /// <param name="index">1P or 2P</param>
        /// <param name="info">カーソルの詳細データ</param>
        /// <param name="gameTime">ゲームタイム</param>
        private void DrawCursor(int index, CursorInfo info, GameTime gameTime)
        {
            // Sprite sheet cells are 64x64: the X column chooses released (0) or pressed (64), the
            // Y row chooses slots 0-1 (0) or 2-3 (64).
            Rectangle rect;
            // Origin at the cell centre so the cursor rotates about its middle and Position marks
            // that centre.
            Vector2 offset = new Vector2(32, 32);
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
            Spritebatch.Draw(CursorTexture, info.Position, new Rectangle?(rect), Color.White, info.Angle, offset, 1, SpriteEffects.None, 0);
        }
        /// <summary>
        /// カーソルの詳細情報の登録
        /// </summary>
        /// <param name="index">1P or 2P</param>
        /// <param name="info">カーソルの詳細データ</param>
        public void SetControllerInfo(int index, CursorInfo info)
        {
            if (info == null) throw new ArgumentNullException("info");
            // Out-of-range indexes are ignored silently, while a null info throws.
            if (index < 0 || index > maxcursor - 1) return;
            CursorList[index] = info;
            CursorList[index].isEnable = true;
            // Start heights by range: for a height of 720, Left sits at 360, LeftUp at 180 and
            // LeftButtom at 540; X starts 30 px off the matching edge so the intro slide brings it
            // in.
            int halfheight = screenheight / 2;
            int rangeextendheight = halfheight / 2;
            switch (info.Range)
            {
                case CursorRange.Left:
                    CursorList[index].Position = new Vector2(-30, halfheight);
                    break;
                case CursorRange.LeftUp:
                    CursorList[index].Position = new Vector2(-30, rangeextendheight);
                    break;
                case CursorRange.LeftButtom:
                    CursorList[index].Position = new Vector2(-30, halfheight + rangeextendheight);
                    break;
                case CursorRange.Right:
                    CursorList[index].Position = new Vector2(screenwidth + 30, halfheight);
                    break;
                case CursorRange.RightUp:
                    CursorList[index].Position = new Vector2(screenwidth + 30, rangeextendheight);
                    break;
                case CursorRange.RightButtom:
                    CursorList[index].Position = new Vector2(screenwidth + 30, halfheight + rangeextendheight);
                    break;
            }
        }

        /// <summary>
        /// Casts a ray from the cursor and catches the first SEP in list order whose 0.5-radius
        /// sphere it hits while facing the SEP; returns false in every case.
        /// </summary>
        private bool CheckSepIntersect(CursorInfo cursor, SEP[] sepllist, SceneGraphCamera camera)
        {//レイが表示物に当たってるか
            if (cursor == null) throw new ArgumentNullException("cursor");
            if (sepllist == null) throw new ArgumentNullException("sepllist");
            if (camera == null) throw new ArgumentNullException("camera");
            Viewport viewport = GraphicsDevice.Viewport;
            // A second projection with its near plane at three quarters of the far distance
            // unprojects the same screen point deeper along the same view line; the difference of
            // the two points gives the ray direction.
            float pre = camera.FarPlaneDistance / 4 * 3;
            Matrix projection2 = Matrix.CreatePerspectiveFieldOfView(camera.FieldOfView, camera.AspectRatio, pre, pre + 1000f);
            Matrix world = Matrix.Identity;
            Vector3 source1 = viewport.Unproject(new Vector3(cursor.Position, 0), camera.Projection, camera.View, world);
            Vector3 source2 = viewport.Unproject(new Vector3(cursor.Position, 0), projection2, camera.View, world);
            Vector3 direction = source2 - source1;
            direction.Normalize();
            Ray ray = new Ray(source1, direction);
            for (int i = 0; i < sepllist.Length; i++)
            {
                if (sepllist[i] == null) continue;
                Vector3 seppos = new Vector3(0, 1, sepllist[i].position);
                Matrix rotation = Matrix.CreateRotationZ(MathHelper.ToRadians(sepllist[i].angle));
                // World distance per bone. Example: BoneInterval 3 and RingInterval 2 give 8, so a
                // SEP at position 20 uses bone index 2.
                float boneinterval = (paramater.BoneInterval + 1) * paramater.RingInterval;
                int boneindex = (int)(sepllist[i].position / boneinterval);
                // Negative positions are clamped to the first bone.
                if (boneindex < 0) boneindex = 0;
                // Rotation about Z by the SEP's angle is applied before the bone matrix, matching
                // the order used by the drag search.
                Matrix bonematrix = rotation * stage.BoneMatrixList[boneindex];
                seppos = Vector3.Transform(seppos, bonematrix);
                BoundingSphere sphere = new BoundingSphere(seppos, 0.5f);
                Vector3 normal = new Vector3(0, -1, 0);
                normal = Vector3.Transform(normal, bonematrix);
                normal.Normalize();
                Plane plane = new Plane(normal, 1);
                // A negative dot product means the ray runs against the transformed (0, -1, 0)
                // normal, which filters out SEPs hit from the wrong side.
                float dot = plane.DotNormal(direction);
                if (ray.Intersects(sphere).HasValue && dot < 0)
                {
                    // Catching needs the trigger pressed, a non-black colour and GroupID -1;
                    // otherwise the hit still ends the loop without catching anything.
                    if (cursor.isPush && sepllist[i].color != Color.Black && sepllist[i].GroupID == -1)
                    {
                        sepllist[i].CatchPanel(cursor.Stick, cursor.Playerinfo);
                        cursor.CatchSEP = sepllist[i];
                    }
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the bone and angle where the cursor ray meets the path so the held SEP follows the
        /// cursor; the workers' hits are checked in t1-to-t4 order, and with no hit the angle comes
        /// from the cursor's screen position instead.
        /// </summary>
        private bool MoveSepTest(CursorInfo cursor, SEP sep, SceneGraphCamera camera)
        {
            Viewport viewport = GraphicsDevice.Viewport;
            // Here the second near plane is the far plane itself, unlike CheckSepIntersect, but it
            // only serves to build the direction.
            Matrix projection2 = Matrix.CreatePerspectiveFieldOfView(camera.FieldOfView, camera.AspectRatio, camera.FarPlaneDistance, camera.FarPlaneDistance + 1000f);
            Matrix world = Matrix.Identity;
            Vector3 source1 = viewport.Unproject(new Vector3(cursor.Position, 0), camera.Projection, camera.View, world);
            Vector3 source2 = viewport.Unproject(new Vector3(cursor.Position, 0), projection2, camera.View, world);
            Vector3 direction = source2 - source1;
            direction.Normalize();
            Ray ray = new Ray(source1, direction);
            float boneinterval = (paramater.BoneInterval + 1) * paramater.RingInterval;
            // Bone range runs from the first bone after the camera's Z to the bone at camera Z
            // plus far distance, both clamped to 0.
            int start = (int)(camera.Position.Position.Z / boneinterval) + 1;
            int end = (int)((camera.Position.Position.Z + camera.FarPlaneDistance) / boneinterval);
            if (start < 0) start = 0;
            if (end < 0) end = 0; 
            int cycle = end - start;
            // Only three quarters of that range is split among the workers. Example: start 10, end
            // 30 gives cycle 15, section 3 and amari 3, so t1 scans 10-13, t2 13-16, t3 16-19 and
            // t4 19-25.
            cycle = cycle / 4 * 3;
            // Once there are more than 4 bones, the range is split into four sections and the
            // remainder is added to t4's end. Smaller ranges go to t1 alone.
            if (cycle > 4)
            {
                int section = cycle / 4;
                int amari = cycle % 4;
                t1.bonematrixlist = stage.BoneMatrixList;
                t1.start = start;
                t1.end = start + section;
                t1.ray = ray;
                // Each worker's zpos begins half an interval past the camera and moves on by
                // intervall times section per slice, so Z stays continuous across the four
                // workers.
                t1.zpos = camera.Position.Position.Z + intervall;
                start = t1.start + section;
                end = t1.end + section;
                t2.bonematrixlist = stage.BoneMatrixList;
                t2.start = start;
                t2.end = end;
                t2.ray = ray;
                t2.zpos = t1.zpos + intervall * section;
                start = t2.start + section;
                end = t2.end + section;
                t3.bonematrixlist = stage.BoneMatrixList;
                t3.start = start;
                t3.end = end;
                t3.ray = ray;
                t3.zpos = t2.zpos + intervall * section;
                start = t3.start + section;
                end = t3.end + section + amari;
                t4.bonematrixlist = stage.BoneMatrixList;
                t4.start = start;
                t4.end = end;
                t4.ray = ray;
                t4.zpos = t3.zpos + intervall * section;
                pool.AddQueue(t1.update);
                pool.AddQueue(t2.update);
                pool.AddQueue(t3.update);
                pool.AddQueue(t4.update);
            }
            else
            {
                // For small ranges t1 covers the whole start..end range on its own.
                t1.bonematrixlist = stage.BoneMatrixList;
                
                t1.start = start;
                t1.end = end;
                t1.ray = ray;
                t1.zpos = camera.Position.Position.Z + intervall;
                // The unused workers' flags are cleared so stale hits from an earlier frame are
                // not picked up below.
                t2.isresult = false;
                t3.isresult = false;
                t4.isresult = false;
                pool.AddQueue(t1.update);
            }
            // The result flags are read right after this call, so the hits must be filled in by
            // then.
            pool.Start(time, true);
            // Earlier workers cover bones nearer the camera, so the first worker with a hit takes
            // priority.
            if (t1.isresult == true)
            {
                sep.position = t1.resultsep.position;
                sep.angle = t1.resultsep.angle;
            }
            else if (t2.isresult == true)
            {
                sep.position = t2.resultsep.position;
                sep.angle = t2.resultsep.angle;
            }
            else if (t3.isresult == true)
            {
                sep.position = t3.resultsep.position;
                sep.angle = t3.resultsep.angle;
            }
            else if (t4.isresult == true)
            {
                sep.position = t4.resultsep.position;
                sep.angle = t4.resultsep.angle;
            }
            else
            {
                Viewport vp = GraphicsDevice.Viewport;
                float width = vp.Width;
                float height = GraphicsDevice.Viewport.Height;
                // Offset from screen centre with Y flipped to point up, matching GetCursorAngle's
                // convention.
                float x = cursor.Position.X - width / 2;
                float y = -(cursor.Position.Y - height / 2);
                // Nudging x avoids the zero-length vector that GetCursorAngle cannot handle.
                if (x == 0 && y == 0) x = 1;
                sep.angle = GetCursorAngle(x, y);
                // With no hit, the SEP is placed at t4's zpos as left by its last run.
                sep.position = t4.zpos;
            }
            return false;
        }
    }
}
