/*
 * A music visualizer that advances a slowly wandering camera orientation and a set of scene
 * objects from VisualizationData, then renders them in two passes. Update starts a new Rotation
 * every 2500 ms in a free slot, multiplies every slot's step into one accumulated camera matrix
 * and hands it to the objects before updating them. On its first Draw it fills two cube maps with
 * a texture, then each frame Pass1 renders background, grid and spine into a half-size offscreen
 * surface and Pass2 composites that surface through Amber or copies it to the screen. LoadContent
 * must run before Update and Draw, which use the objects it creates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Abi_2_Library.Media;

using Abi_2_Library.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Abi_2_Library;
using Abi_2_Library.Visualizer;
using Abi_2.Visualizer.Bone.Objects;

namespace Abi_2.Visualizer.Bone
{
    public class BoneVisualizer : Abi_2.Stage.Visualizer
    {
        /// <summary>
        /// Face edge of the lower-resolution cube map; canvasCube1024 is the alternative chosen by
        /// the HighResoReflect flags.
        /// </summary>
        private const int MapSize = 256;

        private ContentManager content;

        private VisualizationData visualizationdata;

        private SpriteBatch spriteBatch;
        private Random random;
        /// <summary>
        /// Makes DrawFirst run exactly once, on the first Draw call.
        /// </summary>
        private bool isDrawFirst = true;

        private Objects.BackGround backGround;
        private Objects.Grid grid;
        private InstanceSpiralBase spiralMain;
        private Spine spine;
        private Wave wave;
        private Amber amber;

        private Texture2D material;
        private RenderSurface canvasFrame;
        private RenderSurfaceCube canvasCube;
        private RenderSurfaceCube canvasCube1024;
        private VisualizerDebugConsole debugConsole;

        private Vector3 camAt = new Vector3(0, 0, 0);

        /// <summary>
        /// Never reset: each Update multiplies further rotation into it, so it holds the running
        /// camera orientation shared with the objects.
        /// </summary>
        private Matrix cameraPositionMatrix = Matrix.Identity;

        private Vector3[] rotShaft = {new Vector3(0,1,0), new Vector3(0, 1, 0), new Vector3(0, 1, 0) };

        /// <summary>
        /// Starting at the threshold makes the very first Update start a rotation at once.
        /// </summary>
        float shaftUpdateTime = 2500f;

        /// <summary>
        /// Three slots; a slot counts as free while its RotSpeed is 0.
        /// </summary>
        private Rotation[] rotations;

        private BoneVisualizerParam visualizerParam;

        public override Color WireColor
        {
            get
            {
                // Before LoadContent creates visualizerParam, WireColor reads as White and
                // MgfLevel as 0.
                if (visualizerParam != null)
                {
                    return visualizerParam.WireColor;
                }
                return Color.White;
            }
        }

        public override float MgfLevel
        {
            get
            {
                if (visualizerParam != null)
                {
                    return visualizerParam.MGFLevel;
                }
                return 0f;
            }
        }







        /// <summary>ライトポジション（ライトポジションマトリクスによって回転される）</summary>
        private Matrix LightPositionMatrix;

        /// <summary>ライトポジション</summary>
        private Vector3 LightPosition;

        private bool enableFilter;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="game">ゲーム</param>
        public BoneVisualizer(Game game)
            : base(game)
        {
            Viewport GraphicsDeviceViewport = base.Game.GraphicsDevice.Viewport;

            random = new Random();

            // All three slots start idle with RotSpeed 0.
            rotations = new Rotation[3];
            for (int i = 0; i < rotations.Length; i++)
            {
                rotations[i] = new Rotation();
            }

            // With angle 0 the matrix is identity, so LightPosition is (0, 0, 1000); Update passes
            // it to Amber each frame.
            LightPositionMatrix = Matrix.CreateFromAxisAngle(Vector3.Up, 0f);
            LightPosition = Vector3.Transform(new Vector3(0, 0, 1000), LightPositionMatrix);
        }

        /// <summary>
        /// 描画リソースを読み込む
        /// </summary>
        protected override void LoadContent()
        {
            content = new ContentManager(Game.Services, Game.Content.RootDirectory);
            // The raw parameter records are wrapped in BoneVisualizerParam, which every object and
            // the WireColor and MgfLevel properties read.
            VisualizerParam visualizerParam2 = content.Load<VisualizerParam>("Visualizer/Bone/Param/VisualizerParam");
            visualizerParam = new BoneVisualizerParam(visualizerParam2);

            // Half the back buffer in each dimension, e.g. 1280x720 gives 640x360; unlike the cube
            // surfaces it has a depth-stencil buffer.
            canvasFrame = new RenderSurface(
                GraphicsDevice,
                Game.GraphicsDevice.PresentationParameters.BackBufferWidth / 2,
                Game.GraphicsDevice.PresentationParameters.BackBufferHeight / 2,
                SurfaceFormat.Color,
                DepthFormat.Depth24Stencil8, 1);

            canvasCube = new RenderSurfaceCube(
                GraphicsDevice,
                MapSize,
                SurfaceFormat.Color, // DepthFormat.Depth24Stencil8 をわけないとエラーがでる。
                DepthFormat.Unknown, 0);

            canvasCube1024 = new RenderSurfaceCube(GraphicsDevice,
                1024,
                SurfaceFormat.Color, // DepthFormat.Depth24Stencil8 をわけないとエラーがでる。
                DepthFormat.Unknown,
                0);

            spriteBatch = new SpriteBatch(Game.GraphicsDevice);

            // This texture fills the cube faces, feeds backGround.DrawFirst and becomes the grid's
            // material in Pass1.
            material = content.Load<Texture2D>("Visualizer/Bone/Texture/test_bg01"); // テスト用のテクスチャを読み込む
            

            // Every object gets the shared content manager, so its assets are unloaded when
            // Dispose unloads content.
            backGround = new Objects.BackGround(Game, visualizerParam);
            backGround.LoadContent(content);

            grid = new Objects.Grid(Game, visualizerParam);
            grid.InitiaizeObject(content);

            spiralMain = new InstanceSpiralMain(Game, content, visualizerParam, visualizerParam.LineCount, visualizerParam.LineSphereCount, "Visualizer/Bone/Model/test_sphere");

            spine = new Spine(Game, visualizerParam, content);
            spine.InitializeObject();

            wave = new Wave(Game);
            wave.InitializeObject(content);

            amber = new Amber(Game, visualizerParam);
            amber.InitializeObject(content);

            debugConsole = new VisualizerDebugConsole(Game, visualizerParam);
        }

        /// <summary>
        /// 描画リソースを開放する。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Objects go first, then textures and surfaces, and the content manager last, so
            // Unload runs after everything that loaded through it is released; nulling each field
            // makes a repeated Dispose skip it.
            if (debugConsole != null)
            {
                debugConsole.Dispose();
                debugConsole = null;
            }

            if (amber != null )
            {
                amber.Dispose();
                amber = null;
            }

            if (wave != null )
            {
                wave.Dispose();
                wave = null;
            }

            if (spine != null )
            {
                spine.Dispose();
                spine = null;
            }
            if (spiralMain != null )
            {
                spiralMain.Dispose();
                spiralMain = null;
            }
            
            if (grid != null )
            {
                grid.Dispose();
                grid = null;
            }

            if (backGround != null )
            {
                backGround.Dispose();
                backGround = null;
            }

            if (material != null)
            {
                material.Dispose();
                material = null;
            }

            if (spriteBatch != null )
            {
                spriteBatch.Dispose();
                spriteBatch = null;
            }
            if (canvasCube1024 != null)
            {
                canvasCube1024.Dispose();
                canvasCube1024 = null;
            }

            if (canvasCube != null )
            {
                canvasCube.Dispose();
                canvasCube = null;
            }

            if (canvasFrame != null )
            {
                canvasFrame.Dispose();
                canvasFrame = null;
            }

            if ( content != null )
            {
                content.Unload();
                content.Dispose();
                content = null;
            }


            base.Dispose(disposing);
        }

        /// <summary>
        /// 更新処理を行う
        /// </summary>
        public override void Update(GameTime gameTime, VisualizationData visualizationdata)
        {
            // While the Guide is shown nothing advances, and the data stored by the last Update
            // stays in use by Draw.
            if (Guide.IsVisible)
            {
                return;
            }

            // Pass1 and Pass2 read this stored copy rather than the argument passed to Draw.
            this.visualizationdata = visualizationdata;

            // Subtracting 2500 keeps the remainder, e.g. 2510 becomes 10, so the interval does not
            // drift with frame time.
            shaftUpdateTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (shaftUpdateTime >= 2500f)
            {
                shaftUpdateTime -= 2500f;

                // Each component lies in [-0.5, 0.5) before normalizing, giving a random unit
                // axis.
                Vector3 shaft = new Vector3((float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f);
                shaft.Normalize();
                // rotSpeed is the starting AddRotSpeed per millisecond, and brake (-5E-9) lowers
                // AddRotSpeed by that amount per millisecond.
                float rotSpeed = 7.5E-6f;
                float brake = -5E-6f * 1E-3f;
                // Only the first idle slot is started; if all three are busy, this interval's axis
                // is dropped.
                for (int i = 0; i < rotations.Length; i++)
                {
                    if (rotations[i].RotSpeed == 0)
                    {
                        rotations[i].Initialize(shaft, rotSpeed, brake);
                        break;
                    }
                }
            }

            // Idle slots contribute a zero-angle, identity rotation; the angle applied is RotSpeed
            // per Update call, not scaled by elapsed time.
            for (int i = 0; i < rotations.Length; i++)
            {
                rotations[i].Update(gameTime);
                cameraPositionMatrix *= Matrix.CreateFromQuaternion(Quaternion.CreateFromAxisAngle(rotations[i].Shaft, rotations[i].RotSpeed));
            }

            // ビジュアライザに行列を格納
            backGround.CameraPositionMatrix = cameraPositionMatrix;
            spiralMain.CameraPositionMatrix = cameraPositionMatrix;
            spine.CameraPositionMatrix = cameraPositionMatrix;
            amber.CameraPositionMatrix = cameraPositionMatrix;
            amber.LightPosition = LightPosition;

            // Objects update after receiving this frame's camera matrix and light position.
            backGround.Update(gameTime);
            grid.Update(gameTime, visualizationdata);
            spiralMain.Update(gameTime, visualizationdata);
            spine.Update(gameTime, visualizationdata);
            wave.Update(gameTime, visualizationdata);
            amber.Update(gameTime, visualizationdata);
        }

        /// <summary>
        /// 描画処理を行う
        /// </summary>
        public override void Draw(GameTime gameTime, VisualizationData visualizationdata)
        {
            if (this.isDrawFirst)
            {
                this.isDrawFirst = false;
                DrawFirst();
            }

            // Pass1 must come first because Pass2 reads canvasFrame's texture.
            Pass1(gameTime);
            Pass2(gameTime);
        }

        private void DrawFirst()
        {
            // Both cube maps get the same 1276x700 region of the texture on all six faces.
            CubeMapFace[] faceSequence = { CubeMapFace.PositiveX, CubeMapFace.PositiveY, CubeMapFace.PositiveZ, CubeMapFace.NegativeX, CubeMapFace.NegativeY, CubeMapFace.NegativeZ };

            // 物凄い適当なので双眼鏡で見る見たいに投影される。
            foreach (CubeMapFace faceNo in faceSequence)
            {
                canvasCube.Begin(faceNo);
                spriteBatch.Begin();
                spriteBatch.Draw(material,
                    new Rectangle(0, 0, base.GraphicsDevice.Viewport.Width, base.GraphicsDevice.Viewport.Height),
                    new Rectangle(0, 0, 1276, 700),
                    Color.White);
                spriteBatch.End();

                canvasCube.End();
                base.GraphicsDevice.Clear(Color.Black);

                canvasCube1024.Begin(faceNo);
                spriteBatch.Begin();
                spriteBatch.Draw(material,
                    new Rectangle(0, 0, base.GraphicsDevice.Viewport.Width, base.GraphicsDevice.Viewport.Height),
                    new Rectangle(0, 0, 1276, 700),
                    Color.White);
                spriteBatch.End();

                canvasCube1024.End();
                base.GraphicsDevice.Clear(Color.Black);
            }
            // After the cube maps are filled, the background and Amber do their one-time setup.
            backGround.DrawFirst(spriteBatch, material);
            amber.DrawFirst();
        }

        private void Pass1(GameTime gameTime)
        {
            canvasFrame.Begin();
            // ClearOptions.Target clears only the colour, so the depth and stencil arguments have
            // no effect here.
            base.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);

            this.backGround.Draw(gameTime);

            // Grid and spine are optional per parameters; the spine reflects the 1024 cube when
            // HighResoReflect is set, otherwise the 256 one.
            if (visualizerParam.GridParam.GridEnable)
            {
                this.grid.Material = this.material;
                this.grid.Draw(gameTime, this.visualizationdata);
            }

            if (visualizerParam.SpineParam.EnableSpine)
            {
                if (visualizerParam.SpineParam.HighResoReflect)
                {
                    this.spine.CubeTexture = this.canvasCube1024.GetTexture();
                }
                else
                {
                    this.spine.CubeTexture = this.canvasCube.GetTexture();
                }
                this.spine.Draw(gameTime, this.visualizationdata);
            }

            // After End, GetTexture yields this frame for Pass2.
            canvasFrame.End();

        }

        private void Pass2(GameTime gameTime)
        {
            // Wave is drawn first because Amber reads its normal texture later in this pass.
            wave.Draw(gameTime, visualizationdata);

            base.GraphicsDevice.Clear(new Color(0, 0, 0, 1));

            // With the effect on, Amber combines wave normals, a cube reflection, the Pass1 frame
            // as refraction and the background's source texture; otherwise the half-size frame is
            // drawn unscaled at the origin.
            if (visualizerParam.AmberParam.Effect)
            {
                amber.WaveMap = wave.GetNormalTexture();
                if (visualizerParam.AmberParam.HighResoReflect)
                {
                    amber.ReflectTexture = canvasCube1024.GetTexture();
                }
                else
                {
                    amber.ReflectTexture = canvasCube.GetTexture();
                }
                amber.RefractTexture = canvasFrame.GetTexture();
                amber.BgSrcTexture = backGround.GetSourceTexture();
                amber.EnableFilter = enableFilter;

                amber.Draw(gameTime, visualizationdata);
            }
            else
            {
                spriteBatch.Begin();
                spriteBatch.Draw(canvasFrame.GetTexture(), new Vector2(0, 0), Color.White);
                spriteBatch.End();
            }

        }

        /// <summary>
        /// Factory that returns the visualizer as the base Visualizer type.
        /// </summary>
        public static Abi_2.Stage.Visualizer CreateVisualizer(Game game)
        {
            return new BoneVisualizer(game);
        }

        /// <summary>
        /// カメラの回転情報を管理する
        /// </summary>
        private class Rotation
        {
            /// <summary>
            /// Shaft is the axis, RotSpeed the angle applied per Update, AddRotSpeed its change per
            /// millisecond and Brake the change of AddRotSpeed per millisecond.
            /// </summary>
            public Vector3 Shaft;
            public float RotSpeed;
            public float AddRotSpeed;
            public float Brake;

            public Rotation()
            {
                RotSpeed = 0f;
                AddRotSpeed = 0f;
            }

            /// <summary>
            /// Restarts the slot from rest, with RotSpeed 0 and the given acceleration.
            /// </summary>
            public void Initialize(Vector3 shaft, float addRotSpeed, float brake)
            {
                Shaft = shaft;
                RotSpeed = 0f;
                AddRotSpeed = addRotSpeed;
                Brake = brake;
            }

            /// <summary>
            /// With 16.67 ms frames from Initialize, AddRotSpeed drops to about 7.42E-6 and
            /// RotSpeed rises to about 1.24E-4; AddRotSpeed reaches zero near 1500 ms, where
            /// RotSpeed peaks near 0.0056, and RotSpeed falls back through zero near 3000 ms.
            /// </summary>
            public void Update(GameTime gameTime)
            {
                AddRotSpeed += Brake * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                float newRotSpeed = RotSpeed + AddRotSpeed * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                // This tests the previous RotSpeed: once it has gone negative, its product with
                // the negative Brake is positive, so the slot resets to idle one frame after that
                // negative step was applied.
                if (RotSpeed * Brake > 0)
                {
                    RotSpeed = 0;
                    AddRotSpeed = 0;
                    Brake = 0;
                }
                else
                {
                    RotSpeed = newRotSpeed;
                }
            }
        }


    }
}
