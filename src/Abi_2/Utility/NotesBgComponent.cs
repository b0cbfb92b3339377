/*
 * Draws an animated background made of four layers: a full-screen vertical gradation, a faint mask
 * of far notes, optional 3D wave strips, and near notes on top. Update advances the timers and
 * picks a new random wave impulse on each addWaveTimer tick. It also takes the gradation's lower
 * color from nearNotesManager and rebuilds the camera matrices. Draw runs one height-map step on
 * two ping-pong render surfaces through the NotesBg effect, derives a normal map from the new
 * heights, and then renders the layers in a fixed order. LoadContent must run before the first
 * Update or Draw, since both use the objects it creates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Abi_2.Effects;
using Abi_2_Library.Graphics;
using Abi_2_Library.Utility;

namespace Abi_2.Utility
{
    class NotesBgComponent : DrawableGameComponent
    {
        /// <summary>
        /// Height and normal maps are square render surfaces with this many pixels per side;
        /// HightMapSize is also passed to the height-map shader.
        /// </summary>
        const int HightMapSize = 256;
        const int NormalMapSize = 256;
        /// <summary>
        /// Number of wave strips, each divided into WaveDivNum segments across WaveLayerWidth in x
        /// and WaveLayerHight in y.
        /// </summary>
        const int WaveLayerNum = 5;
        const float WaveLayerWidth = 205f;
        const float WaveLayerHight = 27f;
        const float WaveAlpha = 0.125f;
        const int WaveDivNum = 200;
        /// <summary>
        /// Passed to the height-map technique on every simulation step.
        /// </summary>
        const float Spring = 0.05f;
        const int GradationNum = 8;
        /// <summary>
        /// Durations for the two phases WatchWave alternates between: a long wait at full scale,
        /// then a short phase in which waveScale changes.
        /// </summary>
        const float WaitScaleWaitTime = 30000f;
        const float WaitScalingWaitTime = 500f;
        /// <summary>
        /// Period of addWaveTimer; each tick picks a new impulse position, radius and velocity.
        /// </summary>
        const float AddWaveTime = 1000f;

        /// <summary>
        /// When false, Update skips all animation, but Draw still renders with the last state.
        /// </summary>
        public bool UpdateEnable { get; set;}

        Random rand;
        ContentManager content;
        SpriteBatch spriteBatch;

        Effect effBackGround;
        EffectTechnique effTecHightMap;
        EffectTechnique effTecNormalMap;
        EffectTechnique effTecGradation;
        EffectTechnique effTecWave;
        EffectParameter effPrmHightMapTexture;
        EffectParameter effPrmNormalMapTexture;
        EffectParameter effPrmSpring;
        EffectParameter effPrmAddWavePos;
        EffectParameter effPrmAddWaveRad;
        EffectParameter effPrmAddWaveVelocity;
        EffectParameter effPrmHightMapSize;
        EffectParameter effPrmNormalMapSize;
        EffectParameter effPrmWorld;
        EffectParameter effPrmView;
        EffectParameter effPrmProjection;
        EffectParameter effPrmWaveScale;

        /// <summary>
        /// Two height maps used as ping-pong buffers: one is read as the previous state while the
        /// other is written.
        /// </summary>
        RenderSurface[] rsHightMap = new RenderSurface[2];
        RenderSurface rsNormalMap;
        /// <summary>
        /// Receives the far notes each frame; it is drawn translucently over the gradation and
        /// handed to nearNotesManager as InvMask.
        /// </summary>
        RenderSurface rsInvMask;

        Matrix world;
        Matrix view;
        Matrix proj;

        FillRectPrimitive fillRectPrim;
        CustomSimplePrimitive<VertexPositionColor> gradationPrim;
        CustomSimplePrimitive<VertexPositionTexture>[] layerWavePrim;

        NotesManager nearNotesManager;
        NotesManager farNotesManager;

        Texture2D texMenu;
        /// <summary>
        /// Index into rsHightMap of the surface written in the current Draw; it advances after each
        /// Draw.
        /// </summary>
        int activeHighMap = 0;
        Vector2 addWavePos = Vector2.Zero;
        /// <summary>
        /// Makes the first Draw clear both height maps and the normal map before the simulation
        /// reads them.
        /// </summary>
        bool drawFirst = true;
        Timer addWaveTimer;
        /// <summary>
        /// Current impulse fed to the height-map shader; the velocity decays each Update until the
        /// next tick replaces it.
        /// </summary>
        float addWaveRad = 0f;
        float addWaveVelocity = 0f;
        /// <summary>
        /// Angle in radians, passed to the wave shader as an X rotation and kept in [0, 2π).
        /// </summary>
        float reflectRotate = 0f;

        Color bgCol;

        bool enableWave;
        float excludeSize;

        Vector3 camEye = new Vector3(0f, 0f, 180f);
        Vector3 camAt = new Vector3(0f, 0f, 0f);

        Timer waveScaleWaitTimer;
        Timer waveScalingTimer;
        /// <summary>
        /// Multiplier passed to the height-map shader; it stays 1 except during the scaling phase
        /// of WatchWave.
        /// </summary>
        float waveScale = 1f;
        float waveUpper;

        /// <summary>
        /// enableWave decides whether wave strips are built and drawn; excludeSize goes unchanged
        /// to both notes managers.
        /// </summary>
        public NotesBgComponent(Game game, bool enableWave, float excludeSize)
            : base(game)
        {
            this.enableWave = enableWave;
            this.excludeSize = excludeSize;
            this.UpdateEnable = true;
        }

        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            rand = new Random();
            // A separate ContentManager, so UnloadContent can release the effect and menu texture
            // loaded here with its own Unload.
            content = new ContentManager(Game.Services, Game.Content.RootDirectory);
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Technique and parameter lookups by name; the effect file must declare each of these
            // names.
            effBackGround = content.Load<Effect>("Utility/NotesBg");
            effTecHightMap = effBackGround.Techniques["HightMap"];
            effTecNormalMap = effBackGround.Techniques["NormalMap"];
            effTecGradation = effBackGround.Techniques["Gradation"];
            effTecWave = effBackGround.Techniques["Wave"];
            effPrmHightMapTexture = effBackGround.Parameters["HightMapTexture"];
            effPrmNormalMapTexture = effBackGround.Parameters["NormalMapTexture"];
            effPrmSpring = effBackGround.Parameters["Spring"];
            effPrmAddWavePos = effBackGround.Parameters["AddWavePos"];
            effPrmAddWaveRad = effBackGround.Parameters["AddWaveRad"];
            effPrmAddWaveVelocity = effBackGround.Parameters["AddWaveVelocity"];
            effPrmHightMapSize = effBackGround.Parameters["HightMapSize"];
            effPrmNormalMapSize = effBackGround.Parameters["NormalMapSize"];
            effPrmWorld = effBackGround.Parameters["World"];
            effPrmView = effBackGround.Parameters["View"];
            effPrmProjection = effBackGround.Parameters["Projection"];
            effPrmWaveScale = effBackGround.Parameters["WaveScale"];

            // Full-screen quad from -1 to 1 with UVs from 0 to 1, used for the height-map and
            // normal-map passes.
            fillRectPrim = new FillRectPrimitive(Game, 1);
            fillRectPrim.SetVertexData(-1, -1, 1, 1, 0, 0, 1, 1, Color.White);

            // Nine rows of two vertices, from y=1 at the top to y=-1 at the bottom, drawn as a
            // triangle strip of 16 triangles.
            gradationPrim = new CustomSimplePrimitive<VertexPositionColor>(Game, 3,
                VertexPositionColor.VertexElements, VertexPositionColor.SizeInBytes, 9 * 2);
            for (int i = 0; i < 9; i++)
            {
                float z = MathHelper.Lerp(1f, -1f, (float)i / 8f);
                gradationPrim.VertexData[i*2] = new VertexPositionColor(new Vector3(-1, z, 0), Color.White);
                gradationPrim.VertexData[i*2+1] = new VertexPositionColor(new Vector3(1, z, 0), Color.White);
            }
            // Starting colors only; Update replaces the lower color each frame with the one
            // returned by nearNotesManager.
            SetGradationColor(Color.White, new Color(255, 192, 192, 255));
            gradationPrim.SetData();
            
            if (enableWave)
            {
                // Each layer is a strip of 201 column pairs: a bottom vertex at y=-WaveLayerHight
                // with zero UV, and a top vertex at y=0 that carries the sampling coordinate.
                layerWavePrim = new CustomSimplePrimitive<VertexPositionTexture>[WaveLayerNum];
                for (int i = 0; i < WaveLayerNum; i++)
                {
                    layerWavePrim[i] = new CustomSimplePrimitive<VertexPositionTexture>(Game, 1,
                        VertexPositionTexture.VertexElements, VertexPositionTexture.SizeInBytes, (WaveDivNum+1) * 2);
                    // Layers sit at z = -1, -0.5, 0, 0.5, 1 for i = 0..4, and layer i gets the
                    // coordinate (i+1)/7, e.g. 1/7 for layer 0 and 5/7 for layer 4.
                    float z = MathHelper.Lerp(-1f, 1f, (float)i / (WaveLayerNum - 1));
                    float uvU = (float)(i + 1) / (WaveLayerNum + 2);
                    for (int j = 0; j < (WaveDivNum+1); j++)
                    {
                        float t = (float)j / WaveDivNum;
                        // Across a strip, x runs from -102.5 to 102.5 while the other coordinate
                        // runs from 0.35 to 0.6, so each strip covers only that band of texture
                        // space.
                        float x = MathHelper.Lerp(-WaveLayerWidth / 2f, WaveLayerWidth / 2f, t);
                        float uvV = MathHelper.Lerp(0.35f, 0.6f, t);
                        layerWavePrim[i].VertexData[j * 2] = new VertexPositionTexture(
                            new Vector3(x, -WaveLayerHight, z), new Vector2(0, 0));
                        layerWavePrim[i].VertexData[j * 2 + 1] = new VertexPositionTexture(
                            new Vector3(x, 0, z), new Vector2(uvV, uvU));
                    }
                    layerWavePrim[i].SetData();
                }
            }

            // Near notes are larger (2 to 50), half transparent and use the inverse mask; far
            // notes are small (5 to 10), opaque, and are drawn into the mask surface.
            nearNotesManager = new NotesManager(Game, excludeSize);
            nearNotesManager.MinSize = 2f;
            nearNotesManager.MaxSize = 50f;
            nearNotesManager.InvEnable = true;
            nearNotesManager.Alpha = 0.5f;
            farNotesManager = new NotesManager(Game, excludeSize);
            farNotesManager.MinSize = 5f;
            farNotesManager.MaxSize = 10f;
            farNotesManager.InvEnable = false;
            farNotesManager.AppearTime = 100f;
            farNotesManager.Alpha = 1f;
            rsHightMap = new RenderSurface[2];
            for (int i = 0; i < rsHightMap.Length; i++)
            {
                rsHightMap[i] = new RenderSurface(GraphicsDevice, 
                    HightMapSize, HightMapSize, SurfaceFormat.Color);
            }
            rsNormalMap = new RenderSurface(GraphicsDevice, NormalMapSize, NormalMapSize, SurfaceFormat.Color);
            // The mask surface has a fixed 1280x720 size and is later drawn at the origin without
            // scaling.
            rsInvMask = new RenderSurface(GraphicsDevice, 1280, 720);

            texMenu = content.Load<Texture2D>("UI/menu");

            // addWaveTimer runs from the start; of the two wave-scale timers only the wait timer
            // is started, so WatchWave begins in its waiting phase.
            addWaveTimer = new Timer(AddWaveTime);
            addWaveTimer.Start();

            waveScaleWaitTimer = new Timer(WaitScaleWaitTime);
            waveScaleWaitTimer.Start();
            waveScalingTimer = new Timer(WaitScalingWaitTime);

            base.LoadContent();
        }

        /// <summary>
        /// Releases what LoadContent created and nulls each field, so a repeated call skips what is
        /// already gone; Update and Draw need LoadContent to run again afterwards.
        /// </summary>
        protected override void UnloadContent()
        {
            if (texMenu != null)
            {
                texMenu.Dispose();
                texMenu = null;
            }
            if (rsInvMask != null)
            {
                rsInvMask.Dispose();
                rsInvMask = null;
            }
            if (rsNormalMap != null)
            {
                rsNormalMap.Dispose();
                rsNormalMap = null;
            }
            if (rsHightMap != null)
            {
                for (int i = 0; i < rsHightMap.Length; i++)
                {
                    if (rsHightMap[i] != null)
                    {
                        rsHightMap[i].Dispose();
                        rsHightMap[i] = null;
                    }
                }
                rsHightMap = null;
            }
            if (farNotesManager != null)
            {
                farNotesManager.Dispose();
                farNotesManager = null;
            }
            if (nearNotesManager != null)
            {
                nearNotesManager.Dispose();
                nearNotesManager = null;
            }
            if (layerWavePrim != null)
            {
                for (int i = 0; i < layerWavePrim.Length; i++)
                {
                    if (layerWavePrim[i] != null)
                    {
                        layerWavePrim[i].Dispose();
                        layerWavePrim[i] = null;
                    }
                }
                layerWavePrim = null;
            }
            if (gradationPrim != null)
            {
                gradationPrim.Dispose();
                gradationPrim = null;
            }
            if (fillRectPrim != null)
            {
                fillRectPrim.Dispose();
                fillRectPrim = null;
            }
            if (effBackGround != null)
            {
                effBackGround.Dispose();
                effBackGround = null;
            }
            if (spriteBatch != null)
            {
                spriteBatch.Dispose();
                spriteBatch = null;
            }
            if (content != null)
            {
                // Unload releases the assets this manager loaded before the manager itself is
                // disposed.
                content.Unload();
                content.Dispose();
                content = null;
            }
            base.UnloadContent();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public override void Update(GameTime gameTime)
        {
            // While paused, no timer advances, the impulse stays as it is, and the matrices keep
            // their last values.
            if (!UpdateEnable)
            {
                base.Update(gameTime);
                return;
            }
            
            WatchWave(gameTime);

            // The decay is per update: after 100 updates without a tick the velocity is about
            // 0.99^100 ≈ 0.37 of its starting value.
            addWaveVelocity *= 0.99f;
            if (addWaveTimer.Tick(gameTime))
            {
                // Position is in [0,1) on both axes, radius in [0.010, 0.013] and velocity in
                // [-0.0125, 0.0125], so an impulse can have either sign.
                addWavePos = new Vector2((float)rand.NextDouble(), (float)rand.NextDouble());
                addWaveRad = MathHelper.Lerp(0.010f, 0.013f, (float)rand.NextDouble());
                addWaveVelocity = MathHelper.Lerp(-0.0125f, 0.0125f, (float)rand.NextDouble());
                addWaveTimer.ResetOver();
            }

            farNotesManager.Update(gameTime);
            // Only the near manager's Update returns a color; it becomes bgCol, which sets the
            // bottom of the gradation here and tints the waves in DrawWave.
            bgCol = nearNotesManager.Update(gameTime);
            SetGradationColor(Color.White, bgCol);

            // Rebuilt each Update; the aspect ratio comes from the current viewport, so a viewport
            // change takes effect on the next Update.
            world = Matrix.CreateTranslation(0, -30f, 0f);
            view = Matrix.CreateLookAt(camEye, camAt, Vector3.UnitY);
            proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(35), GraphicsDevice.Viewport.AspectRatio, 1f, 10000f);

            GamePadState gpState = GamePad.GetState(PlayerIndex.One);
            // Triggers range from 0 to 1, so each Update turns by up to 0.1 radians; adding 2π
            // before the modulo keeps a negative result in range, e.g. -0.05 becomes about 6.233.
            reflectRotate += gpState.Triggers.Right * 0.1f;
            reflectRotate -= gpState.Triggers.Left * 0.1f;
            reflectRotate = (reflectRotate + MathHelper.TwoPi) % MathHelper.TwoPi;


            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // The order matters: simulate, build the mask, clear and draw the gradation, overlay
            // the mask at 25% alpha, draw waves and near notes, then swap the height-map index.
            if (drawFirst)
            {
                drawFirst = false;
                DrawFirst();
            }
            // The simulation steps once per Draw, not per Update, so the wave speed follows the
            // frame rate.
            bool moved = DrawWaveMove();

            //マスクを作成
            rsInvMask.Begin(true);
            GraphicsDevice.Clear(new Color(0, 0, 0, 0));
            farNotesManager.Draw(gameTime);
            // Far notes appear only through this mask, never directly on the back buffer.
            rsInvMask.End(true);

            GraphicsDevice.Clear(Color.White);

            //グラデーションで背景描画
            gradationPrim.SetData();
            // Uploads again the vertex colors that SetGradationColor changed in Update; 18
            // vertices give 16 strip triangles.
            gradationPrim.Draw(effBackGround, effTecGradation, 0,
                PrimitiveType.TriangleStrip, 18 - 2);

            //マスクの半透明描画
            spriteBatch.Begin();
            spriteBatch.Draw(rsInvMask.GetTexture(), Vector2.Zero,
                new Color(1f,1f,1f,0.25f));
            spriteBatch.End();

            //波の描画
            if (enableWave)
            {
                DrawWave();
            }

            //音ぷりを描画
            nearNotesManager.InvMask = rsInvMask.GetTexture();
            nearNotesManager.Draw(gameTime);

            if (moved)
            {
                // With two surfaces this toggles between 0 and 1, so the map just written becomes
                // the previous state in the next Draw.
                activeHighMap = (activeHighMap + 1) % rsHightMap.Length;
            }


            //デプス描かないとだめ?
            GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1f, 0);
            base.Draw(gameTime);
        }

        /// <summary>
        /// c1 fills rows 0 and 1, then rows 2 to 8 blend linearly toward c2; row 5, for example,
        /// gets t = 3/6 = 0.5. Both vertices of a row share one color, so the gradient is vertical
        /// only.
        /// </summary>
        void SetGradationColor(Color c1, Color c2)
        {
            Vector4 colVec4 = c1.ToVector4();
            Vector4 colVec4Sp = c2.ToVector4();
            int spNum = 2;
            for (int i = 0; i < spNum; i++)
            {
                gradationPrim.VertexData[i * 2].Color = new Color(colVec4);
                gradationPrim.VertexData[i * 2 + 1].Color = new Color(colVec4);
            }
            for (int i = spNum; i < 9; i++)
            {
                Vector4 v4 = Vector4.Lerp(colVec4, colVec4Sp, (float)(i - spNum) / (8 - spNum));
                gradationPrim.VertexData[i * 2].Color = new Color(v4);
                gradationPrim.VertexData[i * 2 + 1].Color = new Color(v4);
            }
        }

        /// <summary>
        /// Alternates two phases: while the wait timer runs, waveScale is left at 1; when it ticks,
        /// the scaling timer starts for WaitScalingWaitTime, and when that ticks, a new wait
        /// begins.
        /// </summary>
        void WatchWave(GameTime gameTime)
        {
            if (waveScaleWaitTimer.CheckEnable())
            {
                if (waveScaleWaitTimer.Tick(gameTime))
                {
                    // Reset receives the other timer's OverEndTime as its first argument, chaining
                    // each phase from where the previous one ended.
                    waveScalingTimer.Reset(waveScaleWaitTimer.OverEndTime, WaitScalingWaitTime);
                    waveScalingTimer.Start();
                    waveScaleWaitTimer.Clear();
                }
            }
            else if(waveScalingTimer.CheckEnable())
            {
                // rem is the remaining fraction of the scaling phase, and waveScale = Lerp(1,
                // 0.95, rem): rem=1 gives 0.95, rem=0.5 gives 0.975 and rem=0 gives 1.
                float rem = (waveScalingTimer.EndTime - waveScalingTimer.NowTime) / waveScalingTimer.EndTime;
                waveScale = MathHelper.Lerp(1f, 0.95f, rem);
                if (waveScalingTimer.Tick(gameTime))
                {
                    waveScaleWaitTimer.Reset(waveScalingTimer.OverEndTime, WaitScaleWaitTime);
                    waveScaleWaitTimer.Start();
                    waveScalingTimer.Clear();
                    // The scale returns to exactly 1 when the scaling phase ends.
                    waveScale = 1f;
                }
            }
        }

        /// <summary>
        /// Clears both height maps and the normal map to transparent black, so the first simulation
        /// step reads a zeroed state.
        /// </summary>
        void DrawFirst()
        {
            for (int i = 0; i < rsHightMap.Length; i++)
            {
                rsHightMap[i].Begin(true);
                GraphicsDevice.Clear(ClearOptions.Target, new Color(0, 0, 0, 0), 0f, 0);
                rsHightMap[i].End(true);
            }
            rsNormalMap.Begin(true);
            GraphicsDevice.Clear(ClearOptions.Target, new Color(0, 0, 0, 0), 0f, 0);
            rsNormalMap.End(true);
        }

        /// <summary>
        /// One simulation step: renders the height-map technique into the active surface while
        /// sampling the previous one, then renders the normal-map technique from the new heights
        /// into rsNormalMap. It always returns true, so Draw advances activeHighMap every frame.
        /// </summary>
        bool DrawWaveMove()
        {
            // With two surfaces, activeHighMap 0 gives pastIndex 1 and 1 gives 0; adding Length
            // first keeps the operand of the modulo from going negative.
            int pastIndex = (activeHighMap - 1 + rsHightMap.Length) % rsHightMap.Length;

            rsHightMap[activeHighMap].Begin(true);
            effPrmHightMapTexture.SetValue(rsHightMap[pastIndex].GetTexture());
            effPrmSpring.SetValue(Spring);
            effPrmAddWavePos.SetValue(addWavePos);
            effPrmAddWaveRad.SetValue(addWaveRad);
            effPrmAddWaveVelocity.SetValue(addWaveVelocity);
            effPrmHightMapSize.SetValue(HightMapSize);
            effPrmWaveScale.SetValue(waveScale);
            fillRectPrim.Draw(effBackGround, effTecHightMap);
            rsHightMap[activeHighMap].End(true);

            rsNormalMap.Begin(true);
            // The same texture parameter is reused, now pointing at the map just written.
            effPrmHightMapTexture.SetValue(rsHightMap[activeHighMap].GetTexture());
            fillRectPrim.Draw(effBackGround, effTecNormalMap);
            rsNormalMap.End(true);

            return true;
        }

        /// <summary>
        /// Uses the matrices from the latest Update and the textures from this frame's
        /// DrawWaveMove, so it must follow both.
        /// </summary>
        void DrawWave()
        {
            effPrmWorld.SetValue(this.world);
            effPrmView.SetValue(this.view);
            effPrmProjection.SetValue(this.proj);
            effPrmHightMapTexture.SetValue(rsHightMap[activeHighMap].GetTexture());
            effPrmNormalMapTexture.SetValue(rsNormalMap.GetTexture());
            // The wave color is bgCol moved 35% toward white, e.g. a channel of 0.75 becomes 0.75
            // + 0.35 × 0.25 = 0.8375; its alpha is 0.5.
            Vector3 waveColor = Vector3.Lerp(bgCol.ToVector3(), Vector3.One, 0.35f);
            effBackGround.Parameters["WView"].SetValue(world * view);
            effBackGround.Parameters["CamEye"].SetValue(camEye);
            effBackGround.Parameters["ViewCamEye"].SetValue(Vector3.Transform(camEye, world * view));
            effBackGround.Parameters["ReflectRotate"].SetValue(Matrix.CreateRotationX(reflectRotate));
            effBackGround.Parameters["WaveColor"].SetValue(new Vector4(waveColor, 0.5f));
            effBackGround.Parameters["WaveUpper"].SetValue(waveUpper);
            // Draws the layers in index order, from z=-1 to z=1, the last nearest the camera at
            // z=180; each strip is 402 vertices, or 400 triangles.
            for (int i = 0; i < layerWavePrim.Length; i++)
            {
                layerWavePrim[i].Draw(effBackGround, effBackGround.Techniques["LayerWave"], 0, 
                    PrimitiveType.TriangleStrip, (WaveDivNum+1) * 2 - 2);
            }
        }
    }
}
