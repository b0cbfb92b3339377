/*
 * Renders an audio-driven scene. Update turns the average of the visualization samples into a
 * slowly varying rotation angle and maps that angle onto a Bézier curve to place the camera. It
 * then advances the alpha-channel, ring, curtain, vine and spore objects and rebuilds the
 * matrices, which Draw uses, so Update must run first. Draw renders the alpha-channel pass into a
 * 640×360 two-float surface, then rings, spores, curtain and vine into a 960×540 surface, and
 * finally draws that surface to the screen through ScaleUp. The curtain samples the alpha surface,
 * which is why that pass comes first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using Abi_2.Stage;
using Abi_2.Visualizer.Butterfly.Objects;
using Abi_2_Library.Graphics;
using Abi_2_Library.Media;
using Abi_2_Library.Utility;
using Abi_2_Library.Visualizer;
using Abi_2.Effects;

namespace Abi_2.Visualizer.Butterfly
{
    public class ButterflyVisualizer : Stage.Visualizer
    {
        /// <summary>
        /// Lower limit for the main camera's Y in AddCameraOffset; Update also uses it as the
        /// projection's field of view in degrees.
        /// </summary>
        private const float MinCameraY = 30.0f;
        /// <summary>
        /// Lower limit for the vine camera's Y, which also starts at this height.
        /// </summary>
        private const float MinCameraY_Vine = 26.0f;
        private const int BackBufferW = 960;
        private const int BackBufferH = 540;
        /// <summary>
        /// The alpha-channel pass renders at two-thirds of the 960×540 back buffer size.
        /// </summary>
        private const int AlphaBackBufferW = 640;
        private const int AlphaBackBufferH = 360;

        private Random rand;
        private ContentManager content;

        private VisualizerDebugConsole debubConsole;
        private ButterflyVisualizerParam visualizerParam;
        private SpriteBatch spriteBatch;

        private RingManager ringManager;
        private CurtainManager curtainManager;

        private bool drawAlphaChannel = true;
        private bool drawVine = true;
        private bool drawSpore = true;
        private bool drawRing = true;
        private bool drawCurtain = true;

        private Matrix matWorld = new Matrix();
        private Matrix matView = new Matrix();
        private Matrix matVineView = new Matrix();
        private Matrix matCurtainView = new Matrix();
        private Matrix matProjection = new Matrix();

        private Texture2D texMaterial;
        private RenderSurface alphaBackBuffer;

        private AlphaChannel alphaChannel;
        private VineManager vine;
        private SporeManager sporeManager;

        /// <summary>
        /// Scroll offset accumulated by AddCameraOffset2 and scaled down by ScrollReduction on each
        /// Update.
        /// </summary>
        private Vector2 addOfs;

        /// <summary>
        /// Kept in [0, 2π) by Update; values below π use the first half of the camera curve, and
        /// the rest use the mirrored half.
        /// </summary>
        private float scrnRotRadian = 0.0f;
        private Timer scrnRotTimer;
        /// <summary>
        /// Per-frame angle steps: index 0 holds the previous target and index 1 the newest; Update
        /// eases from one to the other over each timer period.
        /// </summary>
        private float[] addScrnRotRadian = new float[2];

        /// <summary>
        /// Bézier control points for the camera sweep; only X and Y are non-zero, so the camera's
        /// depth comes from the Z of 100 added in Update.
        /// </summary>
        private Vector3[] ScrRotControlPoss = new Vector3[]{
                new Vector3(0.0f , 1.25f, 0.0f),
                new Vector3(1.5f , 1.5f, 0.0f),
                new Vector3(2.0f , 2.0f, 0.0f),
                new Vector3(1.0f , 0.0f, 0.0f),
                new Vector3(2.0f , -2.0f, 0.0f),
                new Vector3(1.5f , -1.5f, 0.0f),
                new Vector3(0.0f , -1.25f, 0.0f),
        };

        private Vector3 camPos;
        private Vector3 lookAt;
        /// <summary>
        /// Multiplied component-wise with the curve point; for example, curve point (0, 1.25, 0)
        /// gives camPos (0, -12.5, 100) and lookAt (0, 37.5, 0).
        /// </summary>
        private Vector3 camPosOfs = new Vector3(-10.0f, -10.0f, 0.0f);
        private Vector3 lookAtOfs = new Vector3(37.5f, 30.0f, 0.0f);

        private Vector3 camPosVine = new Vector3(0.0f, MinCameraY_Vine, 100.0f);
        private Vector3 lookAtVine = new Vector3(0.0f, MinCameraY_Vine, 0.0f);

        private RenderSurface backBuffer;
        private ScaleUp scaleUp;

        public ButterflyVisualizer(Game game) : base(game)
        {
            scrnRotTimer = new Timer(10000);
            scrnRotTimer.Start();
        }

        protected override void LoadContent()
        {
            this.rand = new Random();
            // A private ContentManager on the game's root directory lets Dispose unload only this
            // visualizer's assets.
            this.content = new ContentManager(Game.Services, Game.Content.RootDirectory);

            VisualizerParam param = content.Load<VisualizerParam>("Visualizer/Butterfly/Param/VisualizerParam");
            visualizerParam = new ButterflyVisualizerParam(param);

            debubConsole = new VisualizerDebugConsole(Game, visualizerParam);
            spriteBatch = new SpriteBatch(GraphicsDevice);

            texMaterial = content.Load<Texture2D>("Visualizer/Butterfly/Texture/flower");

            ringManager = new RingManager(Game, visualizerParam);
            ringManager.LoadContent(content);

            curtainManager = new CurtainManager(Game, visualizerParam);
            curtainManager.LoadContent(content);

            alphaChannel = new AlphaChannel(Game, visualizerParam);
            alphaChannel.LoadContent(content);

            vine = new VineManager(Game, visualizerParam);

            sporeManager = new SporeManager(Game, visualizerParam);
            sporeManager.LoadContent(content);

            // SurfaceFormat.Vector2 stores two floats per pixel; the curtain later samples this
            // surface as a texture.
            alphaBackBuffer = new RenderSurface(
                GraphicsDevice, AlphaBackBufferW, AlphaBackBufferH, SurfaceFormat.Vector2);

            backBuffer = new RenderSurface(GraphicsDevice, BackBufferW, BackBufferH);

            scaleUp = new ScaleUp(Game);
        }

        protected override void Dispose(bool disposing)
        {
            // Each resource is disposed and set to null, so a repeated call skips whatever was
            // already released; the content manager is unloaded last.
            if (scaleUp != null)
            {
                scaleUp.Dispose();
                scaleUp = null;
            }

            if (backBuffer != null)
            {
                backBuffer.Dispose();
                backBuffer = null;
            }

            if (alphaBackBuffer != null)
            {
                alphaBackBuffer.Dispose();
                alphaBackBuffer = null;
            }

            if (sporeManager != null)
            {
                sporeManager.Dispose();
                sporeManager = null;
            }

            if (vine != null)
            {
                vine.Dispose();
                vine = null;
            }

            if (alphaChannel != null)
            {
                alphaChannel.Dispose();
                alphaChannel = null;
            }

            if (curtainManager != null)
            {
                curtainManager.Dispose();
                curtainManager = null;
            }

            if (ringManager != null)
            {
                ringManager.Dispose();
                ringManager = null;
            }

            if (texMaterial != null)
            {
                texMaterial.Dispose();
                texMaterial = null;
            }

            if (spriteBatch != null)
            {
                spriteBatch.Dispose();
                spriteBatch = null;
            }

            if (debubConsole != null)
            {
                debubConsole.Dispose();
                debubConsole = null;
            }

            if (content != null)
            {
                content.Unload();
                content.Dispose();
                content = null;
            }
        }

        /// <summary>
        /// Moves the main camera by half the offset and the vine camera by the full offset,
        /// clamping Y from below; for example, camPos.Y of 30 with y of -4 stays at 30.
        /// </summary>
        private void AddCameraOffset(float x , float y)
        {
            camPos.X += x * 0.5f;
            camPosVine.X += x;
            lookAt.X += x * 0.5f;
            lookAtVine.X += x;

            camPos.Y = Math.Max(MinCameraY , camPos.Y + y * 0.5f);
            camPosVine.Y = Math.Max(MinCameraY_Vine , camPosVine.Y + y);
            lookAt.Y = Math.Max(MinCameraY , lookAt.Y + y * 0.5f);
            lookAtVine.Y = Math.Max(MinCameraY_Vine , lookAtVine.Y + y);
        }

        private void AddCameraOffset2(float x , float y)
        {
            addOfs += new Vector2(x, y);
            // Clamps each axis's magnitude to MaxScrollSpeed while keeping its sign; for example,
            // with a limit of 2, an X of -3 becomes -2.
            addOfs.X = Math.Sign(addOfs.X) * Math.Min(visualizerParam.MaxScrollSpeed, Math.Abs(addOfs.X));
            addOfs.Y = Math.Sign(addOfs.Y) * Math.Min(visualizerParam.MaxScrollSpeed, Math.Abs(addOfs.Y));
        }

        public override void Update(GameTime gameTime, Abi_2_Library.Media.VisualizationData visualizationdata)
        {
            // Nothing advances while the Guide overlay is visible.
            if (Guide.IsVisible)
            {
                return;
            }
            
            float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            GamePadState gamePadState = GamePad.GetState(PlayerIndex.One);
            KeyboardState keyboardState = Keyboard.GetState();

            // vis data process
            if (scrnRotTimer.Tick(gameTime))
            {
                addScrnRotRadian[0] = addScrnRotRadian[1];
                // The new step is the average sample times 0.001 times this frame's milliseconds;
                // for example, an average of 0.5 over a 16 ms frame gives 0.008 radians per frame.
                addScrnRotRadian[1] = VisualizationDataAnalyzer
                    .Average(visualizationdata.Samples, 0, visualizationdata.Samples.Count) * 0.001f * time;
                scrnRotTimer.ResetOver();
            }

            // The sine of the timer's progress, scaled to 0 to π/2, eases from the old step to the
            // new one, changing fastest at the start and flattening toward the end.
            scrnRotRadian += MathHelper.Lerp(addScrnRotRadian[0], addScrnRotRadian[1] , (float)Math.Sin((Math.PI * 0.5f) * (scrnRotTimer.NowTime / scrnRotTimer.EndTime)));
            // Adding 2π before the modulo keeps a negative angle, down to -2π, in range, because
            // C# % keeps the sign of its left operand.
            scrnRotRadian = (scrnRotRadian + (float)Math.PI * 2.0f) % ((float)Math.PI * 2.0f);

            float phase = 0.0f;
            float nowRadian = 0.0f;

            // Each half-turn maps to phase 0..1 along the curve. The second half negates the
            // point, so it runs from (0,-1.25,0) back to (0,1.25,0). Because a Bézier curve passes
            // through its end control points, the two halves join at both ends.
            if (scrnRotRadian < (float)Math.PI)
            {
                phase = scrnRotRadian / (float)Math.PI;
                nowRadian = 1.0f;
            }
            else
            {
                phase = (scrnRotRadian - (float)Math.PI) / (float)Math.PI;
                nowRadian = -1.0f;
            }

            Vector3 scrnRotVec = Bezier.GetBezier(phase, ScrRotControlPoss, ScrRotControlPoss.Length) * nowRadian;
            camPos = (scrnRotVec * camPosOfs) + new Vector3(0.0f, 0.0f, 100.0f);
            lookAt = scrnRotVec * lookAtOfs;

            alphaChannel.Update(gameTime);
            ringManager.Update(gameTime);
            curtainManager.Update(gameTime);

            vine.CenterRadian = scrnRotRadian;
            vine.Update(gameTime);

            sporeManager.Update(gameTime);

            // The offset shrinks geometrically each frame; with a reduction of 0.9, an offset of 2
            // becomes 1.8 on the next frame.
            addOfs *= visualizerParam.ScrollReduction;         

            matWorld = Matrix.Identity;
            matView = Matrix.CreateLookAt(camPos, lookAt, Vector3.Up);
            matVineView = Matrix.CreateLookAt(camPosVine , lookAtVine , Vector3.Up);
            matCurtainView = Matrix.CreateLookAt(Vector3.Lerp(new Vector3(0, MinCameraY, 100), camPos, 0.95f), Vector3.Lerp(new Vector3(0, MinCameraY, 0), lookAt, 0.95f), Vector3.Up);
            matProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(MinCameraY),
                GraphicsDevice.Viewport.AspectRatio, 1.0f, 1000.0f);
        }

        public override void Draw(GameTime gameTime, Abi_2_Library.Media.VisualizationData visualizationdata)
        {
            if (drawAlphaChannel)
            {
                alphaBackBuffer.Begin();
                // Only the colour target is cleared, to fully transparent black.
                GraphicsDevice.Clear(ClearOptions.Target, new Color(0, 0, 0, 0), 0.0f, 0);

                Vector3 cameraDir = lookAt - camPos;
                cameraDir.Normalize();

                this.alphaChannel.World = matWorld;
                this.alphaChannel.View = matView;
                this.alphaChannel.Projection = matProjection;
                this.alphaChannel.CameraDir = cameraDir;
                this.alphaChannel.Material = this.texMaterial;

                this.alphaChannel.Draw(gameTime);

                alphaBackBuffer.End();
            }

            backBuffer.Begin();
            GraphicsDevice.Clear(visualizerParam.DefaultParam.BackGround);

            if (drawRing)
            {
                this.ringManager.World = matWorld;
                this.ringManager.View = matView;
                this.ringManager.Projection = matProjection;

                this.ringManager.Draw(gameTime);
            }

            if (drawSpore)
            {
                Vector3 cameraDir = lookAt - camPos;
                cameraDir.Normalize();

                this.sporeManager.World = matWorld;
                this.sporeManager.View = matView;
                this.sporeManager.Projection = matProjection;
                this.sporeManager.CameraDir = cameraDir;
                this.sporeManager.Material = texMaterial;

                this.sporeManager.Draw(gameTime);
            }

            if (drawCurtain)
            {
                curtainManager.World = matWorld;
                curtainManager.View = matView;
                curtainManager.Projection = matProjection;
                // If drawAlphaChannel is false, this texture holds whatever was last rendered into
                // the alpha surface.
                curtainManager.AlphaChannel = alphaBackBuffer.GetTexture();

                this.curtainManager.Draw(gameTime);
            }

            if (drawVine)
            {
                Vector3 cameraDir = lookAt - camPos;
                cameraDir.Normalize();

                this.vine.World = matWorld;
                this.vine.View = matView;
                this.vine.Projection = matProjection;
                this.vine.CameraDir = cameraDir;
                this.vine.Material = texMaterial;

                this.vine.Draw(gameTime);
            }

            backBuffer.End();

            // The screen is cleared after the back buffer is released, and the 960×540 image is
            // then drawn with filtering switched off.
            GraphicsDevice.Clear(Color.Black);
 
            scaleUp.Texture = backBuffer.GetTexture();
            scaleUp.EnableFilter = false;
            scaleUp.Draw();
        }

        public static Stage.Visualizer CreateVisualizer(Game game)
        {
            return new ButterflyVisualizer(game);
        }

        public override Color WireColor
        {
            get
            {
                // Returns a fallback until LoadContent has created the parameters.
                return this.visualizerParam == null ? Color.White : this.visualizerParam.WireColor;
            }
        }

        public override float MgfLevel
        {
            get
            {
                return this.visualizerParam == null ? 0.0f : this.visualizerParam.MGFLevel;
            }
        }
    }
}
