/*
 * Renders a gear scene for a music visualizer: instanced gear models grouped on axes, a board that
 * turns and turns back, and pendulum sprites, all shadowed through a LiSPSM shadow map.
 * LoadContent creates the resources and registers most of the disposable ones in a callback list
 * that Dispose runs in order. Update moves the camera and light, rotates the axes, rebuilds the
 * gear-meshing links, steps the board's timer cycle and updates the pendulums. Draw then fills
 * per-type instance arrays, runs a shadow pass and a lit pass into a 960x540 surface, and
 * stretches that surface to 1280x720. Draw relies on the matrices and positions that Update sets,
 * so Update must run first.
 */
using System;
using System.Collections.Generic;
using Abi_2.Visualizer.Gear;
using Abi_2.Visualizer.Gear.Objects;
using Abi_2.Stage;
using Abi_2.Effects;
using Abi_2_Library;
using Abi_2_Library.Graphics;
using Abi_2_Library.Media;
using Abi_2_Library.Utility;
using Abi_2_Library.Visualizer;
using Abi_2_Library.InstancedModelProcessor;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Hound.Utility;

namespace Abi_2.Visualizer.Gear
{
    /// <summary>
    /// Gear scene visualizer; the static CreateVisualizer at the end builds an instance for a given
    /// Game.
    /// </summary>
    public class GearVisualizer : Stage.Visualizer
    {
        /// <summary>
        /// Width and height of the square LiSPSM shadow map, which gives a shadow texel offset of
        /// 1/512 in DrawModel.
        /// </summary>
        private const int ShadowMapSize = 512;
        /// <summary>
        /// Length of the board's idle phase, passed to Timer; the same Timer units apply to the two
        /// phase lengths below.
        /// </summary>
        private const float BoardWaitTime = 600.0f;
        /// <summary>
        /// Length of the board's turning phase; also reused as the line re-roll delay in
        /// milliseconds in the constructor.
        /// </summary>
        private const float BoardRotTime = 100.0f;
        private const float BoardRotRevTime = 50.0f;
        /// <summary>
        /// Radians added to boardRotRad on each Update of the turning phase, so the board turns in
        /// the negative direction.
        /// </summary>
        private const float BoardRotSpeed = -0.01f;
        /// <summary>
        /// Radians added on each Update of the turn-back phase; Update also adds it to lineScroll.
        /// </summary>
        private const float BoardRotRevSpeed = 0.002f;
        /// <summary>
        /// Size of the off-screen scene surface; Draw stretches it to 1280x720, a scale of 4/3.
        /// </summary>
        private const int SceneBackBufferWidth = 960;
        private const int SceneBackBufferHeight = 540;
        private const int FrameBackBufferWidth = 640;
        private const int FrameBackBufferHeight = 360;

        /// <summary>
        /// Parameterless teardown callback; each disposable resource's Dispose is stored as one of
        /// these.
        /// </summary>
        private delegate void DisposeFunc();

        public override Color WireColor
        {
            get { return default(Color); }
        }

        public override float MgfLevel
        {
            get { return 0.5f; }
        }

        /// <summary>
        /// Index i must match GEARTYPE value i, because CreateGears, Draw and DrawModel cast
        /// between the enum and indices into models, vertexBuffer and vertices.
        /// </summary>
        private static string[] mdlResFname = new string[]
        {
            "Visualizer/Gear/Model/gear_a",
            "Visualizer/Gear/Model/gear_a_2",
            "Visualizer/Gear/Model/gear_b",
            "Visualizer/Gear/Model/gear_b_2",
            "Visualizer/Gear/Model/gear_b_3",
            "Visualizer/Gear/Model/gear_c",
            "Visualizer/Gear/Model/gear_d"
        };

        /// <summary>
        /// Owned by this visualizer, so Unload in Dispose releases only the assets it loaded.
        /// </summary>
        private ContentManager content;

        private VisualizationData visualizationdata;

        private SpriteBatch spriteBatch;

        private Random rand;

        /// <summary>
        /// Filled in creation order by LoadContent and run in the same order by Dispose.
        /// </summary>
        private List<DisposeFunc> disposeList;

        private VisualizerDebugConsole debugConsole;

        private GearVisualizerParam visualizerParam;

        // Draw
        private Matrix world;
        private Matrix view;
        private Matrix projection;
        private Vector3 cameraPos;
        /// <summary>
        /// Stays identity in this class, so UpdateCamera always places the eye at (0,0,135).
        /// </summary>
        private Matrix camera = Matrix.Identity;
        private Vector3 lightPos;
        private InstancedModel[] models;
        private Model boardMdl;
        // PositionでGearを分別して一つのListに格納する
        // positionStartIndex:positionの開始インデックス
        private WritableVertexBuffer[] vertexBuffer;
        /// <summary>
        /// Per-type instance data, each array sized exactly to the number of gears of that type.
        /// </summary>
        private InstanceGearVertex[][] vertices;
        /// <summary>
        /// Per-type write cursors. Draw resets them to zero and passes them by ref while axes write
        /// into vertices.
        /// </summary>
        private int[] verticesIndeces = new int[7];
        private Effect effect;
        private Objects.Canvas canvas;
        private ToonPaint toonPaint;
        /// <summary>
        /// Random UV offset into the canvas texture, sent to the shaders as TexCanvasUV_Ofs.
        /// </summary>
        private Vector2 lineSampleOfs;
        /// <summary>
        /// Milliseconds built up toward the next re-roll of lineSampleOfs.
        /// </summary>
        private float lineUpdateTime;
        private float lineUpdateDelay;

        //Gear
        private List<GearAxis> gearAxiss;
        private Effect effLens;
        private Texture2D texDepth;
        private Texture2D texNormal;
        private Texture2D texGlass;
        private SimplePrimitive smpPrim;
        private RenderSurface rsDepthMap;
        /// <summary>
        /// Starts at -0.5 and grows by BoardRotRevSpeed on each Update.
        /// </summary>
        private float lineScroll;
        /// <summary>
        /// Cube render target with 1024-pixel faces, filled once by DrawFirst and bound as
        /// ReflectMapTexture in lit passes.
        /// </summary>
        private RenderSurfaceCube rscGearReflect;

        /// <summary>
        /// True until the first Draw, which runs DrawFirst and clears it.
        /// </summary>
        private bool drawFirst;

        private RenderSurface sceneBackBuffer;
        private RenderSurface frameBackBuffer;
        private ScaleUp scaleUp;
        private LiSPSM lispsm;
        private Effect effectInstance;

        // Board
        private Timer boardWaitTimer;
        private Timer boardRotTimer;
        private Timer boardRotRevTimer;
        /// <summary>
        /// Board spin angle about its local Z, changed only by the board phases in Update.
        /// </summary>
        private float boardRotRad = 0.0f;

        // Pendulum
        private Texture2D pendulumTex;
        private Pendulum[] pendulum = null;

        /// <summary>
        /// Light angle in radians, kept in [0, 2π) by UpdateLight.
        /// </summary>
        private float lightRad = 0.0f;

        public GearVisualizer(Microsoft.Xna.Framework.Game game) : base(game)
        {
            // Because Update compares this with elapsed milliseconds, the canvas offset is
            // re-rolled every 100 ms.
            this.lineUpdateDelay = BoardRotTime;
            this.lineUpdateTime = 0.0f;
            this.lineScroll = -0.5f;
            this.drawFirst = true;

            // Created here and not in LoadContent, so Dispose can iterate it even if content was
            // never loaded.
            this.disposeList = new List<DisposeFunc>();
        }

        protected override void LoadContent()
        {
            // コンテンツ管理者
            content = new ContentManager(Game.Services, Game.Content.RootDirectory);
            
            // パラメータ
            VisualizerParam param = content.Load<VisualizerParam>("Visualizer/Gear/Param/VisualizerParam");
            // Wraps the loaded parameters; its GearParam and PendulumParam drive gear and pendulum
            // creation below.
            visualizerParam = new GearVisualizerParam(param);

            rand = new Random();

            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            // Each resource is registered right after it is created, so teardown follows creation
            // order.
            disposeList.Add(spriteBatch.Dispose);

            debugConsole = new VisualizerDebugConsole(Game, visualizerParam);
            disposeList.Add(debugConsole.Dispose);

            // モデル読み込み
            models = new InstancedModel[7];
            for (int i = 0; i < models.Length; ++i)
            {
                models[i] = content.Load<InstancedModel>(mdlResFname[i]);
                // Hardware instancing with the InstanceGearVertex layout; DrawModel supplies
                // per-instance data on vertex stream 1.
                models[i].SetInstancingTechnique(InstancingTechnique.Hardware, InstanceGearVertex.VertexElements);
            }

            // Not in disposeList; it is freed through content.Unload in Dispose.
            boardMdl = content.Load<Model>("Visualizer/Gear/Model/board");

            // シェーダ読み込み
            effect = content.Load<Effect>("Visualizer/Gear/Fx/RenderCanvasToon/RenderCanvasToon");
            disposeList.Add(effect.Dispose);

            // キャンバス作成
            canvas = new Objects.Canvas(Game);
            canvas.LoadContent(content);
            disposeList.Add(canvas.Dispose);

            // ToonMap作成
            toonPaint = new ToonPaint(Game);
            toonPaint.LoadContent();
            // Builds a three-step toon ramp of 86-pixel bands at x 0-85, 86-171 and 172-257: grey
            // 128, grey 192 and white, committed by PaintApply.
            toonPaint.Paint(new Microsoft.Xna.Framework.Rectangle(0, 0, 86, 256), new Microsoft.Xna.Framework.Graphics.Color(128, 128, 128));
            toonPaint.Paint(new Microsoft.Xna.Framework.Rectangle(86, 0, 86, 256), new Microsoft.Xna.Framework.Graphics.Color(192, 192, 192));
            toonPaint.Paint(new Microsoft.Xna.Framework.Rectangle(172, 0, 86, 256), new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255));
            toonPaint.PaintApply();
            disposeList.Add(toonPaint.Dispose);

            #region Gear

            // Needs visualizerParam to be loaded already, since it takes the gear axes from it and
            // sizes the buffers per type.
            CreateGears();

            // Lens
            effLens = content.Load<Effect>("Visualizer/Gear/Fx/Lens");
            disposeList.Add(effLens.Dispose);
            // テクスチャ
            texDepth  = content.Load<Texture2D>("Visualizer/Gear/Texture/depth" );
            disposeList.Add(texDepth.Dispose);
            texNormal = content.Load<Texture2D>("Visualizer/Gear/Texture/normal");
            disposeList.Add(texNormal.Dispose);
            texGlass  = content.Load<Texture2D>("Visualizer/Gear/Texture/glass" );
            disposeList.Add(texGlass.Dispose);
            // プリミティブ
            smpPrim = new SimplePrimitive(Game);
            disposeList.Add(smpPrim.Dispose);
            // 深度情報(レンダーターゲット)
            rsDepthMap = new RenderSurface(this.GraphicsDevice, texDepth.Width, texDepth.Height, SurfaceFormat.Single);
            disposeList.Add(rsDepthMap.Dispose);
            // 鏡面情報(レンダーターゲット)
            rscGearReflect = new RenderSurfaceCube(this.GraphicsDevice, 1024, SurfaceFormat.Color, DepthFormat.Depth16);
            disposeList.Add(rscGearReflect.Dispose);
            // シーンバックバッファ
            sceneBackBuffer = new RenderSurface(this.GraphicsDevice, SceneBackBufferWidth, SceneBackBufferHeight, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            disposeList.Add(sceneBackBuffer.Dispose);
            // フレームバックバッファ
            frameBackBuffer = new RenderSurface(this.GraphicsDevice, FrameBackBufferWidth, FrameBackBufferHeight);
            disposeList.Add(frameBackBuffer.Dispose);
            // 拡縮器
            scaleUp = new ScaleUp(Game);
            scaleUp.SampleScale = 0.0333f;
            disposeList.Add(scaleUp.Dispose);
            // LiSPSM
            lispsm = new LiSPSM(GraphicsDevice, ShadowMapSize, ShadowMapSize);
            // Scene bounds of ±2000 model units used by LiSPSM to fit the light frustum.
            lispsm.SetAABB(new Vector3(-2000, -2000, -2000), new Vector3(2000, 2000, 2000));
            // Depth-bias settings, passed to the gear and board shaders as fGradient and fOffset.
            lispsm.fGradient = 0.001f;
            lispsm.fOffset   = -0.002f;
            // Effect for the board only, used by the Model overload of DrawModel with its Board
            // technique.
            effectInstance = content.Load<Effect>("Visualizer/Gear/Fx/InstancedModel");

            // Board
            this.boardWaitTimer = new Timer(BoardWaitTime);
            this.boardWaitTimer.Start();

            this.boardRotTimer = new Timer();
            this.boardRotRevTimer = new Timer();

            #endregion

            #region Load Pendulum
            // 振り子情報取得
            PendulumParam pp = this.visualizerParam.PendulumParam;

            // テクスチャ読み込み
            pendulumTex = content.Load<Texture2D>("Visualizer/Gear/Texture/pendulum");

            // 振り子を生成
            pendulum = new Pendulum[pp.PendulumInfos.Count];
            for (int i = 0; i < pendulum.Length; ++i)
            {
                PendulumParam.PendulumInfo pi = pp.PendulumInfos[i];
                pendulum[i] = new Pendulum(pi.Position, pi.Radius, pi.Speed);
            }
            #endregion
        }

        /// <summary>
        /// Allocates the per-type instance storage. For example, three gear positions of type 2
        /// spread over any axes give vertices[2] a length of 3 and a buffer of 3*SizeInBytes bytes.
        /// Types with no gears keep null entries.
        /// </summary>
        private void CreateGears()
        {
            vertexBuffer = new WritableVertexBuffer[7];
            vertices = new InstanceGearVertex[7][];
            this.gearAxiss = this.visualizerParam.GearParam.GearAxiss;

            for (int i = 0; i < 7; ++i)
            {
                int count = this.CountGear((GEARTYPE)i);
                if (count > 0)
                {
                    vertexBuffer[i] = new WritableVertexBuffer(this.GraphicsDevice, InstanceGearVertex.SizeInBytes * count, 4);
                    vertices[i] = new InstanceGearVertex[count];
                }
            }
        }

        /// <summary>
        /// Gear の数を数える
        /// </summary>
        /// <param name="type">Gear の種類 </param>
        /// <returns>数</returns>
        private int CountGear(GEARTYPE type)
        {
            int cnt = 0;
            // Counts matching positions on every axis, so its cost is the total number of gear
            // positions.
            for (int i = 0; i < this.gearAxiss.Count; ++i)
            {
                List<GearPosition> gps = this.gearAxiss[i].GearPositions;
                for (int j = 0; j < gps.Count; ++j)
                {
                    if (gps[j].GearType == type)
                    {
                        ++cnt;
                    }
                }
            }
            return (cnt);
        }

        /// <summary>
        /// Runs the registered callbacks first, then disposes the shadow map, then unloads and
        /// disposes the content manager. The null checks let these two steps run when LoadContent
        /// never created them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // リソース開放処理コールバック
            foreach (DisposeFunc func in disposeList)
            {
                func();
            }

            if (lispsm != null)
            {
                lispsm.Dispose();
                lispsm = null;
            }

            // コンテンツ管理者を破棄
            if (content != null)
            {
                // Unload releases every asset loaded through this manager, including the loaded
                // ones that callbacks already disposed.
                content.Unload();
                content.Dispose();
                content = null;
            }

            base.Dispose(disposing);
        }

        public override void Update(GameTime gameTime, VisualizationData visualizationdata)
        {
            this.visualizationdata = visualizationdata;

            // Camera and light are set before the LiSPSM fit and matrices below, which read
            // cameraPos and lightPos.
            UpdateCamera();

            UpdateLight();

            lineUpdateTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // The loop subtracts the delay instead of resetting, so time carries over. For
            // example, 250 ms with a 100 ms delay runs twice, re-rolls twice and leaves 50 ms.
            while (lineUpdateTime > lineUpdateDelay)
            {
                lineUpdateTime -= lineUpdateDelay;
                lineSampleOfs = new Vector2((float)rand.NextDouble(), (float)rand.NextDouble());
            }

            for (int i = 0; i < this.gearAxiss.Count; ++i)
            {
                gearAxiss[i].Update(gameTime);
            }

            // Links are rebuilt each frame: all are cleared, then propagation starts from axis 1.
            this.ClearChainGears();
            this.UpdateChainGear(1);
            // Axis 0 is rotated through its Rotate property, while axis 1 uses AddRotate.
            this.gearAxiss[0].Rotate -= 0.01f;
            this.gearAxiss[1].AddRotate(0.01f);
            this.lineScroll += BoardRotRevSpeed;

            // Fits the shadow frustum to a camera looking at the origin with Y up; the light
            // direction points from lightPos toward the origin.
            lispsm.Update(cameraPos, new Vector3(0,0,0), new Vector3(0,1,0), Vector3.Normalize(-lightPos));

            // Uniform 0.04 scale on every model; the board's -2000 Z offset, for example, ends at
            // -80 in world space.
            world = Matrix.CreateScale(0.04f);
            view = Matrix.CreateLookAt(cameraPos, new Vector3(0, 0, 0), new Vector3(0, 1, 0));
            // Near and far planes come from LiSPSM so that the view projection matches the shadow
            // fit.
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(60), GraphicsDevice.Viewport.AspectRatio, lispsm.CameraNear, lispsm.CameraFar);

            // Three-phase cycle: idle, then turning, then turning back, then idle again. A running
            // idle timer takes priority; otherwise the turning timer is checked, and failing that
            // the turn-back phase is assumed.
            if (this.boardWaitTimer.CheckEnable())
            {
                if (this.boardWaitTimer.Tick(gameTime))
                {
                    this.boardWaitTimer.Clear();
                    this.boardRotTimer.Reset(0.0f, BoardRotTime);
                    this.boardRotTimer.Start();
                }
            }
            else
            {
                if (this.boardRotTimer.CheckEnable())
                {
                    if (this.boardRotTimer.Tick(gameTime))
                    {
                        this.boardRotTimer.Clear();
                        this.boardRotRevTimer.Reset(0.0f, BoardRotRevTime);
                        this.boardRotRevTimer.Start();
                    }
                    else
                    {
                        // Adds rotation only on Updates where the timer has not finished, so the
                        // total depends on how many Updates the phase spans.
                        this.boardRotRad += BoardRotSpeed;
                    }
                }
                else
                {
                    // This branch ticks the turn-back timer without checking it, since the idle
                    // and turning phases always start the next timer when they finish.
                    if (this.boardRotRevTimer.Tick(gameTime))
                    {
                        this.boardRotRevTimer.Clear();
                        this.boardWaitTimer.Reset(0.0f, BoardWaitTime);
                        this.boardWaitTimer.Start();
                    }
                    else
                    {
                        this.boardRotRad += BoardRotRevSpeed;
                    }
                }
            }


            // 振り子更新
            for (int i = 0; i < pendulum.Length; ++i)
            {
                pendulum[i].Update(gameTime);
            }
        }

        public void UpdateCamera()
        {
            // With camera at identity this gives (0,0,135): the eye sits on +Z looking at the
            // origin.
            cameraPos = Vector3.Transform(new Vector3(0, 0, 1), camera) * 135.0f;
        }

        public void UpdateLight()
        {
            // Adding 2π before the modulo keeps the angle non-negative: 0 becomes 2π-0.001, not
            // -0.001.
            lightRad = (lightRad - 0.001f + MathHelper.TwoPi) % MathHelper.TwoPi;
            // X and Y trace a circle, and Z stays at sin45°≈0.707. The vector length is about
            // 1.22, so lightPos lies about 6124 units out.
            Vector3 dir = new Vector3((float)Math.Sin(lightRad), (float)Math.Cos(lightRad), (float)Math.Sin(MathHelper.ToRadians(45)));
            lightPos = dir * 5000;
        }

        /// <summary>
        /// Resets the parent and children of every gear on every axis, so UpdateChainGear starts
        /// with no links.
        /// </summary>
        public void ClearChainGears()
        {
            for (int numGear = 0; numGear < this.gearAxiss.Count; ++numGear)
            {
                GearAxis ga = this.gearAxiss[numGear];

                for (int got = 0; got < ga.GearPositions.Count; ++got)
                {
                    GearPosition gp = ga.GearPositions[got];
                    gp.ParentGear = null;
                    gp.ChildGears.Clear();
                }
            }
        }

        /// <summary>
        /// 一番上の軸以外のギア連鎖をとる。子ギアは複数可能
        /// </summary>
        public void UpdateChainGear(int axisIdx)
        {
            // For each gear on the given axis, tries to mesh it with a gear on each other axis
            // from index 2 up; axes 0 and 1 are never targets.
            for (int gearIdx = 0; gearIdx < this.gearAxiss[axisIdx].GearPositions.Count; ++gearIdx)
            {
                GearPosition chain = this.gearAxiss[axisIdx].GearPositions[gearIdx];
                GearRegion region = this.gearAxiss[axisIdx].GetGearRegion(gearIdx);

                // 一番うえの軸にはかみ合わせることが出来ない
                for (int axIdx = 2; axIdx < this.gearAxiss.Count; ++axIdx)
                {
                    if (axIdx != axisIdx)
                    {
                        GearAxis ga = this.gearAxiss[axIdx];
                        bool col = false;

                        GearPosition connectorParent = null;
                        for (int gIdx = 0; gIdx < ga.GearPositions.Count; ++gIdx)
                        {
                            GearPosition chain1 = ga.GearPositions[gIdx];
                            // A gear that already has a parent means this axis was linked earlier.
                            // The scan stops without setting col, so there is no second recursion
                            // into it.
                            if (chain1.ParentGear != null)
                            {
                                connectorParent = chain1;
                                break;
                            }
                            GearRegion region1 = ga.GetGearRegion(gIdx);
                            // The first gear whose region collides becomes the child of chain, and
                            // the scan stops there.
                            bool result = region.Collision(region1);
                            if (result)
                            {
                                col = true;
                                chain.ChildGears.Add(chain1);
                                chain1.ParentGear = chain;
                                connectorParent = chain1;
                                break;
                            }
                        }

                        if (col)
                        {
                            // Gears on the newly linked axis that still have no parent take the
                            // meshed gear as parent, so they follow it on the shared axis. Since
                            // every gear there now has a parent, the check above blocks any later
                            // recursion into this axis in the same rebuild.
                            for (int gIdx = 0; gIdx < ga.GearPositions.Count; ++gIdx)
                            {
                                GearPosition cg = ga.GearPositions[gIdx];
                                if (cg.ParentGear == null)
                                {
                                    cg.ParentGear = connectorParent;
                                }
                            }
                            // Carries the chain on from the linked axis.
                            this.UpdateChainGear(axIdx);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One-time setup on the first Draw: writes the glass texture into all six cube faces, then
        /// resamples the depth texture into rsDepthMap through the Lens effect.
        /// </summary>
        private void DrawFirst()
        {
            #region Reflect - glass

            for (int i = 0; i < 6; ++i)
            {
                rscGearReflect.Begin((CubeMapFace)i);
                GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 1.0f, 0);

                spriteBatch.Begin();
                // Stretches the glass texture over a whole face, Size by Size pixels.
                spriteBatch.Draw(texGlass, new Microsoft.Xna.Framework.Rectangle(0, 0, rscGearReflect.Size, rscGearReflect.Size), Microsoft.Xna.Framework.Graphics.Color.White);
                spriteBatch.End();

                rscGearReflect.End();
                // Clears the target that is current after End, once for each face.
                GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 1.0f, 0);
            }

            #endregion

            #region DepthMap - glass
            
            effLens.Parameters["DepthMapTexture" ].SetValue(texDepth);
            effLens.Parameters["DepthMapTextureW"].SetValue(texDepth.Width);
            effLens.Parameters["DepthMapTextureH"].SetValue(texDepth.Height);


            rsDepthMap.Begin(true);
            GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0.0f, 0);
            // Draws a full-viewport quad from -1 to 1 with UVs from 0 to 1 using the
            // ResampleDepthMap technique.
            smpPrim.DrawRect(effLens, "ResampleDepthMap", -1, -1, 1, 1, 0, 0, 1, 1, Color.White);
            rsDepthMap.End(true);

            #endregion
        }

        /// <summary>
        /// Draws all instances of one gear type. Both passes set the camera, light and shadow-bias
        /// parameters, and the lit pass also binds the canvas, reflection map, shadow map and its
        /// texel size. The instance array is uploaded again for each model part.
        /// </summary>
        private void DrawModel(GEARTYPE type, bool shadow)
        {
            WritableVertexBuffer wvb = this.vertexBuffer[(int)type];
            if (wvb == null) return;

            InstancedModel model = models[(int)type];

            for (int i = 0; i < model.ModelParts.Count; ++i)
            {
                InstancedModelPart part = model.ModelParts[i];
                Effect eff = part.Effect;

                // パラメータ
                eff.Parameters["CameraEye" ].SetValue(cameraPos);
                eff.Parameters["LightPos"  ].SetValue(lightPos);
                eff.Parameters["World"     ].SetValue(world);
                eff.Parameters["Wvp"       ].SetValue(world * view * projection);
                // The leading scale equals world, so this is the model-to-light clip transform
                // used for shadow depth.
                eff.Parameters["LWvp"      ].SetValue(Matrix.CreateScale(0.04f) * lispsm.LightView * lispsm.LightProjection);
                eff.Parameters["LightNear" ].SetValue(lispsm.LightNear);
                eff.Parameters["LightFar"  ].SetValue(lispsm.LightFar);
                eff.Parameters["fOffset"   ].SetValue(lispsm.fOffset);
                eff.Parameters["fGradient" ].SetValue(lispsm.fGradient);
                eff.Parameters["EnableBoxFilter"].SetValue(true);
                if (!shadow)
                {
                    eff.Parameters["CanvasTexture"].SetValue(canvas.GetTexture());
                    eff.Parameters["TexCanvasUV_Scl"].SetValue(4.0f);
                    eff.Parameters["TexCanvasUV_Ofs"].SetValue(lineSampleOfs);
                    eff.Parameters["ReflectMapTexture"].SetValue(rscGearReflect.GetTexture());
                    eff.Parameters["ShadowMapTexture"].SetValue(lispsm.GetTexture());
                    eff.Parameters["ShadowMapMtx"].SetValue(world * lispsm.GetShadowMapMatrix());
                    // Size of one shadow-map texel in UV units, for example 1/512 for the 512 map.
                    eff.Parameters["fDotOffset"].SetValue(new Vector2(1.0f / (float)lispsm.GetTexture().Width, 1.0f / (float)lispsm.GetTexture().Height));
                }
                eff.CommitChanges();

                // 0 for the shadow pass and 1 for the lit pass, passed alike to part.Begin and
                // part.End.
                int dataOffsetInBytes = shadow ? 0 : 1;
                part.Begin(view, projection, cameraPos, dataOffsetInBytes);

                wvb.Flip();
                // The returned offset is where this upload begins in the buffer, and it becomes
                // the stream offset of the first batch.
                int offset = wvb.SetData(vertices[(int)type], 0, vertices[(int)type].Length);

                int vLength = vertices[(int)type].Length;
                
                // Draws in batches of at most MaxInstances. For example, 250 instances with a
                // limit of 100 give batches of 100, 100 and 50, and the offset moves by
                // count*SizeInBytes after each.
                while (vLength > 0)
                {
                    // Index Count
                    int count = Math.Min(vLength, part.MaxInstances);

                    Game.GraphicsDevice.Vertices[1].SetSource(wvb.VertexBuffer, offset, InstanceGearVertex.SizeInBytes);

                    // SendVertexData
                    part.Draw(count);

                    offset += count * InstanceGearVertex.SizeInBytes;

                    vLength -= count;
                }
                part.End(dataOffsetInBytes);
            }
        }

        /// <summary>
        /// Draws the board with the Board technique, using pass 0 for the shadow map and pass 1 for
        /// the lit scene.
        /// </summary>
        private void DrawModel(Model model, bool shadow)
        {
            // 影描画パス
            effectInstance.CurrentTechnique = effectInstance.Techniques["Board"];

            effectInstance.Begin();

            int passIdx = shadow ? 0 : 1;
            EffectPass effPass = effectInstance.CurrentTechnique.Passes[passIdx];
            effPass.Begin();

            for (int i = 0; i < model.Meshes.Count; ++i)
            {
                ModelMesh mesh = model.Meshes[i];
                GraphicsDevice.Indices = mesh.IndexBuffer;
                for (int j = 0; j < mesh.MeshParts.Count; ++j)
                {
                    ModelMeshPart meshPart = mesh.MeshParts[j];

                    // Applied left to right: tip the model 270° about X, spin it by boardRotRad
                    // about Z, scale by 3.5, move it to Z -2000, then apply the shared 0.04 world
                    // scale.
                    Matrix myWorld =
                        Matrix.CreateRotationX(MathHelper.ToRadians(270)) *
                        Matrix.CreateRotationZ(this.boardRotRad) *
                        Matrix.CreateScale(3.5f) *
                        Matrix.CreateTranslation(0, 0, -2000) *
                        world;

                    effectInstance.Parameters["CameraEye"].SetValue(cameraPos);
                    effectInstance.Parameters["World"].SetValue(myWorld);
                    effectInstance.Parameters["Wvp"].SetValue(myWorld * view * projection);
                    effectInstance.Parameters["LWvp"].SetValue(myWorld * lispsm.LightView * lispsm.LightProjection);
                    // Takes the texture from the model's own effect, which requires the board's
                    // mesh parts to carry a BasicEffect.
                    effectInstance.Parameters["BasicTexture"].SetValue(((BasicEffect)meshPart.Effect).Texture);
                    effectInstance.Parameters["LightNear"].SetValue(lispsm.LightNear);
                    effectInstance.Parameters["LightFar"].SetValue(lispsm.LightFar);
                    effectInstance.Parameters["fOffset"].SetValue(lispsm.fOffset);
                    effectInstance.Parameters["fGradient"].SetValue(lispsm.fGradient);
                    effectInstance.Parameters["EnableBoxFilter"].SetValue(true);
                    if (!shadow)
                    {
                        effectInstance.Parameters["CanvasTexture"].SetValue(canvas.GetTexture());
                        effectInstance.Parameters["TexCanvasUV_Scl"].SetValue(4.0f);
                        effectInstance.Parameters["TexCanvasUV_Ofs"].SetValue(lineSampleOfs);
                        effectInstance.Parameters["ReflectMapTexture"].SetValue(rscGearReflect.GetTexture());
                        effectInstance.Parameters["ShadowMapTexture"].SetValue(lispsm.GetTexture());
                        effectInstance.Parameters["ShadowMapMtx"].SetValue(myWorld * lispsm.GetShadowMapMatrix());
                        effectInstance.Parameters["fDotOffset"].SetValue(new Vector2(1.0f / (float)lispsm.GetTexture().Width, 1.0f / (float)lispsm.GetTexture().Height));
                    }
                    effectInstance.CommitChanges();

                    // Skips empty parts, which would have nothing to draw.
                    if (meshPart.NumVertices > 0)
                    {
                        GraphicsDevice.VertexDeclaration = meshPart.VertexDeclaration;
                        GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, meshPart.StreamOffset, meshPart.VertexStride);
                        GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, meshPart.BaseVertex, 0, meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);
                    }
                }
            }
            effPass.End();

            effectInstance.End();
        }

        public override void Draw(GameTime gameTime, VisualizationData visualizationdata)
        {
            // The cube and depth setup runs once, before any frame uses the reflection map.
            if (drawFirst)
            {
                drawFirst = false;
                DrawFirst();
            }

            #region 頂点情報設定

            // PositionごとのGearの位置インデックスを初期化
            for (int i = 0; i < this.verticesIndeces.Length; ++i)
            {
                this.verticesIndeces[i] = 0;
            }
            // PositionでGearの位置インデックスを設定
            for (int i = 0; i < this.gearAxiss.Count; ++i)
            {
                this.gearAxiss[i].SetVertexData(this.vertices, ref this.verticesIndeces);
            }

            #endregion

            // LiSPSM準備
            lispsm.Begin();

            // 画面のバッファをクリア
            GraphicsDevice.Clear(Microsoft.Xna.Framework.Graphics.Color.White);

            #region 影ゲーム

            for (int i = 0; i < 7; ++i)
            {
                DrawModel((GEARTYPE)i, true);
            }

            DrawModel(boardMdl, true);

            // LiSPSM終了
            lispsm.End();

            #endregion

            #region 本物ゲーム

            // Lit pass into the off-screen surface. Pendulum sprites are drawn first, so the gears
            // and board cover them where they overlap.
            sceneBackBuffer.Begin();
            GraphicsDevice.Clear(Microsoft.Xna.Framework.Graphics.Color.Black);

            spriteBatch.Begin();
            #region 振り子

            for (int i = 0; i < pendulum.Length; ++i)
            {
                // Maps 1280x720 positions onto the 960x540 surface; for example, x=640 maps to
                // 480.
                Microsoft.Xna.Framework.Vector2 pos = new Microsoft.Xna.Framework.Vector2(pendulum[i].Position.X * sceneBackBuffer.Width / 1280, pendulum[i].Position.Y * sceneBackBuffer.Height / 720);

                // Tinted dark grey, centred on its own middle and drawn at half size.
                spriteBatch.Draw(pendulumTex, pos, null, new Microsoft.Xna.Framework.Graphics.Color((byte)64, (byte)64, (byte)64, (byte)255), 0, new Microsoft.Xna.Framework.Vector2(pendulumTex.Width / 2, pendulumTex.Height / 2), 0.5f, SpriteEffects.None, 0);
            }

            #endregion

            spriteBatch.End();


            #region ギア描画
            
            for (int i = 0; i < 7; ++i)
            {
                DrawModel((GEARTYPE)i, false);
            }

            DrawModel(boardMdl, false);

            #endregion
            
            sceneBackBuffer.End();

            spriteBatch.Begin();

            // Presents the scene by stretching the 960x540 surface over a 1280x720 rectangle.
            spriteBatch.Draw(sceneBackBuffer.GetTexture(), new Microsoft.Xna.Framework.Rectangle(0, 0, 1280, 720), Microsoft.Xna.Framework.Graphics.Color.White);

            spriteBatch.End();

            #endregion
        }

        /// <summary>
        /// Factory that returns a new GearVisualizer as the base Visualizer type.
        /// </summary>
        public static Abi_2.Stage.Visualizer CreateVisualizer(Microsoft.Xna.Framework.Game game)
        {
            return new GearVisualizer(game);
        }
    }
}
