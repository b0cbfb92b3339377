/*
 * Laser visualizer stage that keeps a fixed pool of 1000 laser spots and fills it with randomly
 * chosen spot scripts on two timers. It also steers and rolls the camera from averages of the
 * audio samples. Update moves the camera, drifts the smoke offsets, spawns scripts, and compacts
 * dead spots out of the live range. Draw renders the lasers into rsScene, then runs a bloom,
 * bright, bloom chain. Its output goes into a ping-pong blur pair, is composited with Perlin-noise
 * smoke into frameBackBuffer, and is finally scaled to the screen. LoadContent must run before
 * Update or Draw, since both use what it creates.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Abi_2.Stage;
using Abi_2.Visualizer.Laser.Objects;
using Abi_2.Effects;

namespace Abi_2.Visualizer.Laser
{
    public class LaserVisualizer : Stage.Visualizer
    {
        /// <summary>
        /// Pool size for laserSpots. Spots at indices below aliveSpotNum are live, and the rest
        /// wait to be reused.
        /// </summary>
        private const int MaxLaserSpotNum = 1000;
        /// <summary>
        /// Size of the scene and back-buffer surfaces. The bloom, bright and blur surfaces use a
        /// quarter of the viewport instead.
        /// </summary>
        private const int BackBufferWidth = 640;
        private const int BackBufferHeight = 360;

        private Random rand;
        private ContentManager content;
        private LaserVisualizerParam visualizerParam;
        private SpriteBatch spriteBatch;
        private Matrix world;
        private Matrix view;
        private Matrix projection;
        private Vector3 cameraPos;
        private Vector3 lookAt;
        private Vector3 cameraDir;

        private LaserManager laserManager = null;
        private LaserSpotScriptManager scriptManager;
        private LaserSpot[] laserSpots;
        private int aliveSpotNum;

        /// <summary>
        /// Each line-timer tick picks one of these uniformly with rand. circleTypes serves the
        /// circle timer the same way.
        /// </summary>
        private static LaserSpotScript.Type[] lineTypes = { LaserSpotScript.Type.NormalLine, LaserSpotScript.Type.RandomLine, LaserSpotScript.Type.Star };
        private static LaserSpotScript.Type[] circleTypes = { LaserSpotScript.Type.Curtain, LaserSpotScript.Type.FrontCircle, LaserSpotScript.Type.Test2, LaserSpotScript.Type.Test3, LaserSpotScript.Type.Valley };

        /// <summary>
        /// The line timer runs at 250 and the circle timer at 3000, so line scripts spawn twelve
        /// times as often.
        /// </summary>
        private Abi_2_Library.Utility.Timer addLineSpotTimer;
        private Abi_2_Library.Utility.Timer addCircleSpotTimer;

        private delegate void DisposeFunc();

        #region エフェクト関連
        private Abi_2_Library.Graphics.RenderSurface rsScene;
        private Bloom bloom1, bloom2;
        private Bright bright;
        private Abi_2_Library.Graphics.RenderSurface[] rsBlurs;
        private Effect effect;
        private FillRectPrimitive fillPrim;
        private Noise noise;
        private float smokeBlendRad;
        private Vector2 smokeOfs;
        private Vector2 addSmokeOfs;

        /// <summary>
        /// Either 0 or 1. This is the blur surface written this frame, and the other one holds the
        /// previous frame's result.
        /// </summary>
        private int blurIndex;

        /// <summary>
        /// Angle of the camera's up vector in the XY plane. Changing it rolls the view.
        /// </summary>
        private float upRadian;
        private float upRotSpeed;
        private Vector3 movSpeed;

        private Abi_2_Library.Graphics.RenderSurface backBuffer;
        private Abi_2_Library.Graphics.RenderSurface frameBackBuffer;
        private ScaleUp scaleUp;
        #endregion

        /// <summary>
        /// Falls back to white until LoadContent has loaded the parameters.
        /// </summary>
        public override Color WireColor
        {
            get
            {
                if (visualizerParam != null)
                {
                    return visualizerParam.WireColor;
                }
                else
                {
                    return Color.White;
                }
            }
        }

        /// <summary>
        /// Reports 0 until the parameters are loaded.
        /// </summary>
        public override float MgfLevel
        {
            get
            {
                if (visualizerParam != null)
                {
                    return visualizerParam.MGFLevel;
                }
                else
                {
                    return 0.0f;
                }
            }
        }

        /// <summary>
        /// The noise texture is generated once, on the first Draw call.
        /// </summary>
        private bool drawFirst = true;

        public LaserVisualizer(Game game)
            : base(game)
        {
            // Starts 250 units along +z looking at the origin. Update moves both points by the
            // same step every frame.
            cameraPos = new Vector3(0.0f, 0.0f, 250f);
            lookAt = new Vector3(0.0f, 0.0f, 0.0f);

            addLineSpotTimer = new Abi_2_Library.Utility.Timer(250.0f);
            addLineSpotTimer.Start();

            addCircleSpotTimer = new Abi_2_Library.Utility.Timer(3000.0f);
            addCircleSpotTimer.Start();

            rand = new Random();
        }

        protected override void LoadContent()
        {
            // ContentManagerを構築
            content = new ContentManager(Game.Services, Game.Content.RootDirectory);
            Abi_2_Library.Visualizer.VisualizerParam rawparam = content.Load<Abi_2_Library.Visualizer.VisualizerParam>("Visualizer/Laser/Param/VisualizerParam");
            visualizerParam = new LaserVisualizerParam(rawparam);
            spriteBatch = new SpriteBatch(GraphicsDevice);

            laserManager = new LaserManager(this.Game);
            laserManager.LoadContent(content);

            scriptManager = new LaserSpotScriptManager(visualizerParam);

            // Every spot is preallocated with 16 points, so AddScript can fill existing spots from
            // aliveSpotNum upward.
            laserSpots = new LaserSpot[MaxLaserSpotNum];
            for (int i = 0; i < MaxLaserSpotNum; i++)
            {
                laserSpots[i] = new LaserSpot();
                for (int j = 0; j < 16; j++)
                {
                    laserSpots[i].AddPoint(new LaserPoint());
                }
            }

            rsScene = new Abi_2_Library.Graphics.RenderSurface(GraphicsDevice, BackBufferWidth, BackBufferHeight);
            // Quarter-resolution surface. For example, a 1280x720 viewport gives 320x180.
            bloom1 = new Bloom(this.Game, GraphicsDevice.Viewport.Width / 4, GraphicsDevice.Viewport.Height / 4);
            bloom1.SampleCount = 5;
            bloom1.BloomCount = 2;
            bloom1.SampleRangeScale = 0.001f;
            bloom2 = new Bloom(this.Game, GraphicsDevice.Viewport.Width / 4, GraphicsDevice.Viewport.Height / 4);
            bloom2.SampleCount = 5;
            bloom2.BloomCount = 2;
            bloom2.SampleRangeScale = 0.005f;
            bright = new Bright(this.Game, false, GraphicsDevice.Viewport.Width / 4, GraphicsDevice.Viewport.Height / 4);
            bright.OriginalBrightScale = 15.0f;
            bright.MinBright = new Vector3(0.0f, 0.0f, 0.0f);

            rsBlurs = new Abi_2_Library.Graphics.RenderSurface[2];
            for (int i = 0; i < 2; i++)
            {
                rsBlurs[i] = new Abi_2_Library.Graphics.RenderSurface(GraphicsDevice, GraphicsDevice.Viewport.Width / 4, GraphicsDevice.Viewport.Height / 4);
            }

            effect = content.Load<Effect>("Visualizer/Laser/Fx/Laser");
            // The single rectangle through which both the Blur and Scene effect techniques are
            // drawn.
            fillPrim = new FillRectPrimitive(this.Game, 1);
            fillPrim.SetVertexData(-1.0f, -1.0f, 1.0f, 1.0f, 0.0f, 0.0f, 1.0f, 1.0f, Color.White);
            noise = new Noise(this.Game, rand);
            noise.Algorithm = Noise.ALGORITHM.Perlin;
            // Perlin noise with a 1024 map. It supplies the smoke textures passed to the Scene
            // technique.
            noise.MapSize = 1024;
            noise.LoadContent(content);

            backBuffer = new Abi_2_Library.Graphics.RenderSurface(GraphicsDevice, BackBufferWidth, BackBufferHeight);
            frameBackBuffer = new Abi_2_Library.Graphics.RenderSurface(GraphicsDevice, BackBufferWidth, BackBufferHeight);
            scaleUp = new ScaleUp(this.Game);
        }

        /// <summary>
        /// Releases resources roughly in reverse creation order. The null checks let this run
        /// before LoadContent or more than once. The content manager is unloaded last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (scaleUp != null)
            {
                scaleUp.Dispose();
                scaleUp = null;
            }
            if (frameBackBuffer != null)
            {
                frameBackBuffer.Dispose();
                frameBackBuffer = null;
            }
            if (backBuffer != null)
            {
                backBuffer.Dispose();
                backBuffer = null;
            }
            if (noise != null)
            {
                noise.Dispose();
                noise = null;
            }
            if (fillPrim != null)
            {
                fillPrim.Dispose();
                fillPrim = null;
            }
            if (effect != null)
            {
                effect.Dispose();
                effect = null;
            }
            if (rsBlurs != null)
            {
                for (int i = 0; i < rsBlurs.Length; i++)
                {
                    if (rsBlurs[i] != null)
                    {
                        rsBlurs[i].Dispose();
                        rsBlurs[i] = null;
                    }
                }
            }
            if (bright != null)
            {
                bright.Dispose();
                bright = null;
            }
            if (bloom2 != null)
            {
                bloom2.Dispose();
                bloom2 = null;
            }
            if (bloom1 != null)
            {
                bloom1.Dispose();
                bloom1 = null;
            }
            if (rsScene != null)
            {
                rsScene.Dispose();
                rsScene = null;
            }
            if (laserManager != null)
            {
                laserManager.Dispose();
                laserManager = null;
            }
            if (spriteBatch != null)
            {
                spriteBatch.Dispose();
                spriteBatch = null;
            }
            if (content != null)
            {
                content.Unload();
                content.Dispose();
                content = null;
            }
        }

        public override void Update(GameTime gameTime, Abi_2_Library.Media.VisualizationData visualizationdata)
        {
            // While the Guide is shown, all camera, smoke and spawn state stays frozen.
            if (Guide.IsVisible)
            {
                return;
            }
            //・カメラ関連
            Vector3 cameraPos = new Vector3(0.0f, 0.0f, 0.5f);
            // The local cameraPos is a per-frame step that starts at (0, 0, 0.5). movSpeed.X is
            // driven by the first half of the samples and movSpeed.Y by the second half. Each is
            // clamped to ±0.1 and then decayed 0.001 toward zero. For example, an accumulated 0.15
            // becomes 0.1 and then 0.099.
            movSpeed.X += Abi_2_Library.Visualizer.VisualizationDataAnalyzer.Average(
                visualizationdata.Samples,
                0,
                visualizationdata.Samples.Count / 2) * 1.0f;
            movSpeed.Y += Abi_2_Library.Visualizer.VisualizationDataAnalyzer.Average(
                visualizationdata.Samples,
                visualizationdata.Samples.Count / 2,
                visualizationdata.Samples.Count / 2) * 1.0f;
            movSpeed.X = Math.Min(0.1f, Math.Max(-0.1f, movSpeed.X));
            movSpeed.Y = Math.Min(0.1f, Math.Max(-0.1f, movSpeed.Y));
            movSpeed.X -= Math.Sign(movSpeed.X) * 0.001f;
            movSpeed.Y -= Math.Sign(movSpeed.Y) * 0.001f;
            cameraPos += movSpeed;

            // The roll speed follows the average of all samples, clamped to ±0.001 and decayed by
            // 0.00001. If the decay pushes a nonzero speed across zero it snaps to 0. For example,
            // 0.000005 with no input would become -0.000005, so it is set to 0 instead.
            float oldUpRotSpeed = upRotSpeed;
            upRotSpeed += Abi_2_Library.Visualizer.VisualizationDataAnalyzer.Average(
                visualizationdata.Samples,
                0,
                visualizationdata.Samples.Count) * 0.01f;
            upRotSpeed = Math.Min(0.001f, Math.Max(-0.001f, upRotSpeed));
            upRotSpeed -= Math.Sign(upRotSpeed) * 0.00001f;
            if ((oldUpRotSpeed != 0.0f) && Math.Sign(oldUpRotSpeed) != Math.Sign(upRotSpeed))
            {
                upRotSpeed = 0.0f;
            }
            upRadian += upRotSpeed;

            // The blend angle advances five times faster while |sin| exceeds 0.25. The smoke
            // blend, computed as |sin| * 0.3 in Draw, therefore lingers near zero.
            if (Math.Abs(Math.Sin(smokeBlendRad)) > 0.25)
            {
                smokeBlendRad += 0.005f;
            }
            else
            {
                smokeBlendRad += 0.001f;
            }

            // X uses the first half of the samples weighted 0.005. Y uses the second half weighted
            // 0.001.
            Vector2 addSmalOfs = new Vector2(
                Abi_2_Library.Visualizer.VisualizationDataAnalyzer.Average(
                    visualizationdata.Samples, 0, visualizationdata.Samples.Count / 2) * 0.005f,
                Abi_2_Library.Visualizer.VisualizationDataAnalyzer.Average(
                    visualizationdata.Samples, visualizationdata.Samples.Count / 2, visualizationdata.Samples.Count / 2) * 0.001f
                );
            addSmokeOfs += addSmalOfs;
            // The smoke velocity decays by 0.995 each frame and is clamped to ±0.0001 per
            // component.
            addSmokeOfs *= 0.995f;
            addSmokeOfs = Vector2.Max(new Vector2(-0.0001f), Vector2.Min(new Vector2(0.0001f), addSmokeOfs));
            // Adding 1 before % 1 keeps the offset in [0, 1) when the step is negative. For
            // example, 0.00005 - 0.0001 + 1 gives 0.99995.
            smokeOfs.X = (smokeOfs.X + addSmokeOfs.X + 1.0f) % 1.0f;
            smokeOfs.Y = (smokeOfs.Y + addSmokeOfs.Y + 1.0f) % 1.0f;

            // Camera and target move by the same step, so their difference stays (0, 0, -250) up
            // to rounding and cameraDir stays about (0, 0, -1).
            this.cameraPos += cameraPos;
            lookAt += cameraPos;
            cameraDir = lookAt - this.cameraPos;
            cameraDir.Normalize();
            world = Matrix.Identity;
            // The up vector (sin, cos, 0) rolls the view by upRadian around the viewing axis.
            view = Matrix.CreateLookAt(this.cameraPos, lookAt, new Vector3((float)Math.Sin(upRadian), (float)Math.Cos(upRadian), 0.0f));
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(30.0f),
                Game.GraphicsDevice.Viewport.AspectRatio,
                0.1f, 1000f);

            // On each tick a random line script is added into the pool starting at aliveSpotNum.
            // The count AddScript returns grows the live range.
            if (addLineSpotTimer.Tick(gameTime))
            {
                addLineSpotTimer.ResetOver();
                if (aliveSpotNum < MaxLaserSpotNum)
                {
                    aliveSpotNum += scriptManager.AddScript(lineTypes[rand.Next(lineTypes.Length)], laserSpots, aliveSpotNum, laserManager, lookAt, cameraDir);
                }
            }
            if (addCircleSpotTimer.Tick(gameTime))
            {
                addCircleSpotTimer.ResetOver();
                if (aliveSpotNum < MaxLaserSpotNum)
                {
                    aliveSpotNum += scriptManager.AddScript(circleTypes[rand.Next(circleTypes.Length)], laserSpots, aliveSpotNum, laserManager, lookAt, cameraDir);
                }
            }
            scriptManager.Update(gameTime);
            // A spot whose Update returns false is swapped with the last live spot and the count
            // shrinks. This keeps live spots at the front while the dead object stays in the array
            // for reuse.
            for (int i = 0; i < aliveSpotNum; i++)
            {
                if (!laserSpots[i].Update(gameTime))
                {
                    if (i < aliveSpotNum - 1)
                    {
                        LaserSpot tmp = laserSpots[i];
                        laserSpots[i] = laserSpots[aliveSpotNum - 1];
                        laserSpots[aliveSpotNum - 1] = tmp;
                    }
                    aliveSpotNum--;
                }
            }
            laserManager.Update(gameTime);
        }

        public override void Draw(GameTime gameTime, Abi_2_Library.Media.VisualizationData visualizationdata)
        {
            if (drawFirst)
            {
                drawFirst = false;
                noise.GenerateTexture();
            }

            // The laser scene is drawn into the 640x360 rsScene, cleared to the parameter
            // background colour.
            rsScene.Begin();
            GraphicsDevice.Clear(ClearOptions.Target, visualizerParam.BgColor, 0.0f, 0);
            laserManager.World = world;
            laserManager.View = view;
            laserManager.Projection = projection;
            laserManager.CameraPos = cameraPos;
            laserManager.CameraDir = cameraDir;
            laserManager.Draw(gameTime);
            rsScene.End();

            // ブルーム
            bloom1.BeginScreen();
            // bloom1 blurs the scene with a small sample range (0.001). bright then scales it by
            // 15 and bloom2 blurs the result with a wider range (0.005).
            bloom1.DrawScreen(rsScene.GetTexture(), new Vector2(0.005f, 0.005f));
            bloom1.EndScreen();

            bright.BeginScreen();
            bright.DrawScreen(bloom1.GetTexture());
            bright.EndScreen();

            bloom2.BeginScreen();
            bloom2.DrawScreen(bright.GetTexture(), new Vector2(0.005f, 0.005f));
            bloom2.EndScreen();

            // The Blur technique combines this frame's bloom with the previous frame's blur
            // surface. The result goes into rsBlurs[blurIndex], so glow carries over between
            // frames.
            effect.Parameters["BlurTexture0"].SetValue(bloom2.GetTexture());
            effect.Parameters["BlurTexture1"].SetValue(rsBlurs[1 - blurIndex].GetTexture());
            rsBlurs[blurIndex].Begin();
            GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0.0f, 0);
            fillPrim.Draw(effect, effect.Techniques["Blur"], 0);
            rsBlurs[blurIndex].End();

            // The Scene technique composites the scene, the accumulated bloom and two smoke
            // textures. The smoke is shifted by smokeOfs and weighted by |sin(smokeBlendRad)| *
            // 0.3.
            frameBackBuffer.Begin();
            GraphicsDevice.Clear(Color.Black);
            effect.Parameters["SmokeOfs"].SetValue(smokeOfs);
            effect.Parameters["SmokeBlend"].SetValue(Math.Abs((float)Math.Sin(smokeBlendRad) * 0.3f));
            effect.Parameters["BloomTexture"].SetValue(rsBlurs[blurIndex].GetTexture());
            effect.Parameters["SceneTexture"].SetValue(rsScene.GetTexture());
            effect.Parameters["SmokeTexture0"].SetValue(noise.GetTexture());
            effect.Parameters["SmokeTexture1"].SetValue(noise.PermTexture2D);
            fillPrim.Draw(effect, effect.Techniques["Scene"], 0);
            frameBackBuffer.End();

            // The composited 640x360 frame is drawn to the current target through scaleUp, with
            // filtering turned off.
            GraphicsDevice.Clear(Color.Black);
            scaleUp.EnableFilter = false;
            scaleUp.Texture = frameBackBuffer.GetTexture();
            scaleUp.Draw();
            // The swap must come after both blur-surface uses above, so next frame reads this
            // frame's result as the previous one.
            blurIndex = 1 - blurIndex;
        }

        /// <summary>
        /// Factory that returns a new, not yet loaded LaserVisualizer for the given game.
        /// </summary>
        public static Stage.Visualizer CreateVisualizer(Game game)
        {
            return new LaserVisualizer(game);
        }
    }
}
