/*
 * Renders a 20 by 20 grid of reflective panels as particles. Each panel is driven by a
 * SolarSystemObject whose position, normal, texture coordinate and up vector are copied into the
 * vertex array on every Draw. The constructor builds the panels, loads the effect and textures
 * through its own ContentManager and starts three timers. Update sways the whole grid by angles
 * derived from the audio samples, updates each panel with its parents first, and runs the scripted
 * motion, restarting it when idle. Draw depends on Update having run, because the world matrix and
 * the Front and Up vectors are set there.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Abi_2_Library.Media;
using Abi_2_Library.Visualizer;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Abi_2.Effects;
using Abi_2_Library.Utility;
using Abi_2_Library.Graphics;

namespace Abi_2.Visualizer.MirrorBall.Objects
{
    internal class SolarSystem : ParticleManagerBase<SolarSystemVertex>
    {
        private ContentManager content;

        private Random rand;
        private CustomSimplePrimitive<VertexPositionNormalTexture> prim;
        private EffectTechnique effTechSolarSystem;
        private EffectParameter effPrmWorld;
        private EffectParameter effPrmSpaceWorld;
        private EffectParameter effPrmView;
        private EffectParameter effPrmProj;
        private EffectParameter effPrmBasePos;
        private EffectParameter effPrmFront;
        private EffectParameter effPrmUp;
        private EffectParameter effPrmCamEye;
        private EffectParameter effPrmTex;
        private EffectParameter effPrmSpaceCube;
        private EffectParameter effPrmReflectTex;
        private EffectParameter effPrmPanelWidth;
        private EffectParameter effPrmPanelHeight;
        private EffectParameter effPrmUvValue;

        public Matrix World { get; set; }
        public Matrix SpaceWorld { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 CameraEye { get; set; }
        private Texture2D material;
        private TextureCube spaceCubeTex;
        private float rotRadHSpeed;
        private float rotRadH;
        private Timer rotRadHTimer;
        private float rotRadVSpeed;
        private float rotRadV;
        private Timer rotRadVTimer;
        private SolarSystemScript script;
        private Timer scriptTimer;
        private SolarSystemObject[,] objects;
        
        public RenderSurfaceCube ReflectBackBufferCube { get; private set; }
        public Vector3 BasePosition { get; private set; }
        public Vector3 Front { get; private set; }
        public Vector3 Up { get; private set; }

        /// <summary>
        /// The grid covers 3750 by 2000 units, so each panel is 187.5 wide and 100 high.
        /// </summary>
        private const float SolarWidth = 3750f;
        private const float SolarHeight = 2000f;
        private const int SolarWidthCount = 20;
        private const int SolarHeightCount = 20;
        private const float PanelWidth = SolarWidth / SolarWidthCount;
        private const float PanelHeight = SolarHeight / SolarHeightCount;
        private Matrix world;
        /// <summary>
        /// Counts Update calls; it is passed to every panel update and incremented only after all
        /// panels have been updated.
        /// </summary>
        private int frame;

        /// <summary>
        /// The base gets 400 particles with 2 per particle, one quad of two triangles per panel.
        /// </summary>
        public SolarSystem(Game game) :
            base(game, SolarWidthCount * SolarHeightCount, 2, SolarSystemVertex.VertexElements, SolarSystemVertex.SizeInBytes)
        {
            this.content = new ContentManager(game.Services, game.Content.RootDirectory);
            this.rand = new Random();
            this.prim = new CustomSimplePrimitive<VertexPositionNormalTexture>(
                game, 1,
                VertexPositionNormalTexture.VertexElements, VertexPositionNormalTexture.SizeInBytes, 6);
            // The six vertices form one quad over the whole grid area as two triangles,
            // top-left/top-right/bottom-left and bottom-left/top-right/bottom-right, with texture
            // coordinates running from 0 to 1.
            this.prim.VertexData[0] = new VertexPositionNormalTexture(
                new Vector3(-SolarWidth / 2f, +SolarHeight / 2f, 0), new Vector3(0,0,1), new Vector2(0,0));
            this.prim.VertexData[1] = new VertexPositionNormalTexture(
                new Vector3(+SolarWidth / 2f, +SolarHeight / 2f, 0), new Vector3(0,0,1), new Vector2(1,0));
            this.prim.VertexData[2] = new VertexPositionNormalTexture(
                new Vector3(-SolarWidth / 2f, -SolarHeight / 2f, 0), new Vector3(0,0,1), new Vector2(0,1));
            this.prim.VertexData[3] = new VertexPositionNormalTexture(
                new Vector3(-SolarWidth / 2f, -SolarHeight / 2f, 0), new Vector3(0,0,1), new Vector2(0,1));
            this.prim.VertexData[4] = new VertexPositionNormalTexture(
                new Vector3(+SolarWidth / 2f, +SolarHeight / 2f, 0), new Vector3(0,0,1), new Vector2(1,0));
            this.prim.VertexData[5] = new VertexPositionNormalTexture(
                new Vector3(+SolarWidth / 2f, -SolarHeight / 2f, 0), new Vector3(0,0,1), new Vector2(1,1));

            this.prim.SetData();

            // The effect must be loaded before the handles below are fetched. It is loaded through
            // this class's own ContentManager, which Dispose unloads.
            this.LoadContent("Visualizer/MirrorBall/Fx/SolarSystem", this.content);

            this.effTechSolarSystem = this.Effect.Techniques["SolarSystem"];
            this.effPrmWorld = this.Effect.Parameters["World"];
            this.effPrmSpaceWorld = this.Effect.Parameters["SpaceWorld"];
            this.effPrmView = this.Effect.Parameters["View"];
            this.effPrmProj = this.Effect.Parameters["Projection"];
            this.effPrmBasePos = this.Effect.Parameters["BasePos"];
            this.effPrmFront = this.Effect.Parameters["Front"];
            this.effPrmUp = this.Effect.Parameters["Up"];
            this.effPrmCamEye = this.Effect.Parameters["CamEye"];
            this.effPrmTex = this.Effect.Parameters["Texture"];
            this.effPrmSpaceCube = this.Effect.Parameters["SpaceCubeTexture"];
            this.effPrmReflectTex = this.Effect.Parameters["ReflectTexture"];
            this.effPrmPanelWidth = this.Effect.Parameters["PanelWidth"];
            this.effPrmPanelHeight = this.Effect.Parameters["PanelHeight"];
            this.effPrmUvValue = this.Effect.Parameters["UvValue"];

            this.material = this.content.Load<Texture2D>("Visualizer/MirrorBall/Texture/AH035_L");
            this.spaceCubeTex = this.content.Load<TextureCube>("Visualizer/MirrorBall/Texture/SpaceCube");

            // The grid sits 4000 units along -Z; Update uses this point both in the world matrix
            // and to derive Front.
            this.BasePosition = new Vector3(0, 0, -4000);
            this.ReflectBackBufferCube = new RenderSurfaceCube(game.GraphicsDevice, 256);

            this.objects = new SolarSystemObject[SolarHeightCount, SolarWidthCount];
            for (int h = 0; h < SolarHeightCount; h++)
            {
                // pi is the top edge of row h (1000 for h = 0, then 100 lower per row), while pw
                // is the centre of column w, for example -1875 + 93.75 = -1781.25 for w = 0.
                float pi = SolarHeight / 2 - h * PanelHeight;
                // Texture coordinates divide by count + 1, so index 0 gets 0.5 / 21 ≈ 0.024 and
                // index 19 gets 19.5 / 21 ≈ 0.929.
                float pj = 1f/(SolarHeightCount + 1) * (0.5f + h);
                for (int w = 0; w < SolarWidthCount; w++)
                {
                    float pw = -SolarWidth / 2 + PanelWidth / 2 + w * PanelWidth;
                    float pu = 1f / (SolarWidthCount + 1) * (0.5f + w);
                    this.objects[h, w] = new SolarSystemObject(new Vector3(pw, pi, 0), new Vector3(0, 0, 1), new Vector3(0, 1, 0),
                        new Vector2(pu, pj));
                    // -1 marks a panel with no parent; UpdateObject follows only indices of 0 or
                    // more.
                    this.objects[h, w].ParentIndex = -1;
                }
            }

            this.script = new SolarSystemScript(this.objects);

            this.rotRadHTimer = new Timer(2500);
            this.rotRadHTimer.Start();

            this.rotRadVTimer = new Timer(2500);
            this.rotRadVTimer.Start();

            this.scriptTimer = new Timer(5000);
            this.scriptTimer.Start();
        }

        /// <summary>
        /// Six indices per panel form the triangles (v, v+1, v+2) and (v+2, v+1, v+3), with v
        /// stepping by 4. With 400 panels of two triangles each, that gives 2400 indices over
        /// vertices 0 to 1599.
        /// </summary>
        protected override IndexBuffer CreateIndexBuffer(int particleCount)
        {
            int indexCount = particleCount * this.ParticlePrimNum * 3;
            IndexBuffer ib = new IndexBuffer(
                this.Game.GraphicsDevice,
                indexCount * sizeof(UInt16), BufferUsage.WriteOnly, IndexElementSize.SixteenBits);
            UInt16[] indices = new UInt16[indexCount];
            UInt16 index = 0;
            for (int i = 0; i < indexCount; i += 6)
            {
                indices[i + 0] = index;
                indices[i + 1] = (UInt16)(index + 0 + 1);
                indices[i + 2] = (UInt16)(index + 0 + 2);
                indices[i + 3] = (UInt16)(index + 0 + 2);
                indices[i + 4] = (UInt16)(index + 0 + 1);
                indices[i + 5] = (UInt16)(index + 0 + 3);
                index += 4;
            }

            ib.SetData(indices);

            return ib;
        }

        /// <summary>
        /// Each resource is set to null after disposal so that a second call skips it; the content
        /// manager is unloaded and disposed last.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (this.ReflectBackBufferCube != null)
            {
                this.ReflectBackBufferCube.Dispose();
                this.ReflectBackBufferCube = null;
            }

            if (this.spaceCubeTex != null)
            {
                this.spaceCubeTex.Dispose();
                this.spaceCubeTex = null;
            }

            if (this.material != null)
            {
                this.material.Dispose();
                this.material = null;
            }

            if (this.prim != null)
            {
                this.prim.Dispose();
                this.prim = null;
            }

            if (this.content != null)
            {
                this.content.Unload();
                this.content.Dispose();
                this.content = null;
            }
        }

        /// <summary>
        /// Recurses up the parent chain so that a parent is updated before the child reads it.
        /// ParentIndex is row * 20 + column, matching the 20-column grid: index 45 is row 2, column
        /// 5. A panel that is parent to several others is updated again for each of them in one
        /// pass.
        /// </summary>
        public void UpdateObject(GameTime gameTime, SolarSystemObject obj, int frame)
        {
            SolarSystemObject parent = null;
            if (obj.ParentIndex >= 0)
            {
                parent = this.objects[obj.ParentIndex / 20, obj.ParentIndex % 20];
                this.UpdateObject(gameTime, parent, frame);
            }
            obj.Update(gameTime, parent, frame);
        }

        public void Update(GameTime gameTime, VisualizationData vidualizationData)
        {
            // 左右
            if (this.rotRadHTimer.Tick(gameTime))
            {
                this.rotRadHTimer.ResetOver();
                // The new speed is a quarter of the average over the first half of the samples. It
                // is taken only when the timer fires, so the rotation speed stays fixed between
                // firings.
                this.rotRadHSpeed = VisualizationDataAnalyzer.Average(vidualizationData.Samples, 0, vidualizationData.Samples.Count / 2)
                    * 1 / 4f;
            }
            // Adding 2π before the modulo keeps the angle in [0, 2π) for steps down to -2π. The
            // angle is then held within π/4 of zero: values below π are capped at π/4, and values
            // from π upward are raised to at least 7π/4. For example, 0.7 + 0.2 = 0.9 becomes π/4
            // ≈ 0.785, while 6.0 (about -0.28) is kept.
            this.rotRadH = (this.rotRadH + this.rotRadHSpeed + 2*MathHelper.Pi) % (2*MathHelper.Pi);
            if (this.rotRadH < MathHelper.Pi)
                this.rotRadH = Math.Min(MathHelper.Pi / 4, this.rotRadH);
            else
                this.rotRadH = Math.Max(2*MathHelper.Pi - MathHelper.Pi / 4, this.rotRadH);

            // 上下
            if (this.rotRadVTimer.Tick(gameTime))
            {
                this.rotRadVTimer.ResetOver();
                this.rotRadVSpeed = VisualizationDataAnalyzer.Average(vidualizationData.Samples, 0, vidualizationData.Samples.Count / 2)
                    * 1 / 4f;
            }
            // Same wrap and π/4 limit as the horizontal angle.
            this.rotRadV = (this.rotRadV + this.rotRadVSpeed + 2 * MathHelper.Pi) % (2 * MathHelper.Pi);
            if (this.rotRadV < MathHelper.Pi)
                this.rotRadV = Math.Min(MathHelper.Pi / 4, this.rotRadV);
            else
                this.rotRadV = Math.Max(2 * MathHelper.Pi - MathHelper.Pi / 4, this.rotRadV);

            // With XNA's row-vector order, the grid is tilted about X, then turned about Y, then
            // moved to BasePosition.
            this.world = Matrix.CreateRotationX(this.rotRadV) * Matrix.CreateRotationY(this.rotRadH)
                * Matrix.CreateTranslation(this.BasePosition);

            for (int h = 0; h < SolarHeightCount; h++)
            {
                for (int w = 0; w < SolarWidthCount; w++)
                {
                    this.UpdateObject(gameTime, this.objects[h, w], frame);
                }
            }
            this.script.World = this.world;
            this.script.CameraEye = this.CameraEye;
            // A false result is taken as the script having nothing running. Only then does the
            // timer count toward restarting LineHV, and it is reset before the script plays.
            if (!this.script.Update(gameTime))
            {
                if (this.scriptTimer.Tick(gameTime))
                {
                    this.scriptTimer.Reset(0, 5000);
                    this.script.PlayScript(SolarSystemScript.Script.LineHV);
                }
            }

            this.frame++;

            // With BasePosition at (0, 0, -4000), Front is (0, 0, 1), right is (1, 0, 0) and Up is
            // (0, 1, 0).
            this.Front = Vector3.Normalize(new Vector3(0, 0, 0) - this.BasePosition);
            Vector3 right = Vector3.Cross(Vector3.UnitY, this.Front);
            this.Up = Vector3.Cross(this.Front, right);
        }

        public override void Draw(GameTime gameTime)
        {
            // Panels are written row by row, so particle i is panel (i / 20, i % 20), the same
            // numbering as ParentIndex.
            SolarSystemVertex[] particles = this.Particles;
            int i = 0;
            for (int h = 0; h < SolarHeightCount; h++)
            {
                for (int w=0; w<SolarWidthCount;w++)
                {
                    // The position is scaled by the panel's OffsetScale about the grid's local
                    // origin.
                    particles[i].Position = this.objects[h, w].Position * this.objects[h, w].OffsetScale;
                    particles[i].Normal = this.objects[h, w].Normal;
                    particles[i].Uv = this.objects[h, w].Uv;
                    particles[i].Up = this.objects[h, w].Up;
                    i++;
                }
            }

            // 描画。
            this.DrawParticleNum = SolarWidthCount * SolarHeightCount;
            
            // エフェクトのパラメータを設定。
            this.effPrmWorld.SetValue(this.world);
            this.effPrmSpaceWorld.SetValue(this.SpaceWorld);
            this.effPrmView.SetValue(this.View);
            this.effPrmProj.SetValue(this.Projection);
            this.effPrmBasePos.SetValue(this.BasePosition);
            this.effPrmFront.SetValue(this.Front);
            this.effPrmUp.SetValue(this.Up);
            this.effPrmCamEye.SetValue(this.CameraEye);
            this.effPrmTex.SetValue(this.material);
            this.effPrmSpaceCube.SetValue(this.spaceCubeTex);
            // The reflection cube is bound with whatever it currently holds; nothing in this class
            // renders into it.
            this.effPrmReflectTex.SetValue(this.ReflectBackBufferCube.GetTexture());
            this.effPrmPanelWidth.SetValue(PanelWidth);
            this.effPrmPanelHeight.SetValue(PanelHeight);

            // All parameters are set before the base draw so the particles use this frame's
            // values.
            base.Draw(gameTime);
        }
    }
}
