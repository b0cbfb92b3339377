/*
 * Runs a pool of up to 100 textured particles in one of two motion modes and produces a slowly
 * cycling background tint. The constructor loads the effect and texture and starts a timer. Each
 * Update call adds a particle when the timer fires, advances all active particles, and removes
 * dead ones by swapping in the last active one. It returns a color whose hue moves through six
 * fixed hues once enough power has built up. Draw picks the shader technique, uploads matrices and
 * textures, and sets DrawParticleNum to the active count before handing drawing to the base class.
 * NotesVertex serves as both per-particle state and the vertex data the shader reads.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Abi_2.Effects;
using Abi_2_Library.Graphics;
using Abi_2_Library.Media;
using Abi_2_Library.Utility;

namespace Abi_2.Utility
{
    class NotesManager : ParticleManagerBase<NotesVertex>
    {
        /// <summary>
        /// Pool capacity; Add also uses it as the range for the 50-in-100 chance of reversing spin.
        /// </summary>
        private const int MaxCircleNum = 100;
        private const int CirclePrmNum = 2;
        /// <summary>
        /// Initial timer period; the constructor then applies AppearTime.
        /// </summary>
        private const float AddTime = 150f;

        private Random rand;

        private ContentManager content;
        private SpriteBatch spriteBatch;

        private EffectTechnique effTecCircle;
        private EffectTechnique effTecCircleAlpha;
        private EffectParameter effPrmWorld;
        private EffectParameter effPrmView;
        private EffectParameter effPrmProjection;
        private EffectParameter effPrmNotesTexture;
        private EffectParameter effPrmInvMaskTexture;

        private Matrix world;
        private Matrix view;
        private Matrix proj;

        private Texture2D texture;

        private int activeCircleNum;

        private Timer addTimer;

        /// <summary>
        /// Six hues 60 degrees apart, stored as fractions of a full turn: 0, 1/6, through 5/6.
        /// </summary>
        private static float[] HColorTbl = new float[]
        {
            MathHelper.ToRadians(0) / MathHelper.TwoPi,
            MathHelper.ToRadians(60) / MathHelper.TwoPi,
            MathHelper.ToRadians(120) / MathHelper.TwoPi,
            MathHelper.ToRadians(180) / MathHelper.TwoPi,
            MathHelper.ToRadians(240) / MathHelper.TwoPi,
            MathHelper.ToRadians(300) / MathHelper.TwoPi,
        };

        /// <summary>
        /// bgColIdx is the current table hue, bgColLerp the progress toward the next one, and
        /// totalPow the power collected during removals that gates that progress.
        /// </summary>
        private int bgColIdx;
        private float bgColLerp;
        private float totalPow;

        /// <summary>
        /// Widest on-screen width in pixels a new particle may have; wider ones are not added.
        /// </summary>
        private float excludeSize = 1280f;

        private float appearTime;
        public float AppearTime
        {
            get { return appearTime; }
            // Also retimes the particle timer, so addTimer must exist before this setter runs.
            set 
            {
                appearTime = value;
                addTimer.EndTime = value;
            }
        }

        public bool InvEnable { get; set; }
        public float MinSize { get; set; }
        public float MaxSize { get; set; }

        public float Alpha { get; set; }

        public NOTESPROCTYPE ProcType { get; set; }

        public Texture2D InvMask { get; set; }

        public NotesManager(Game game, float excludeSize)
            : base(game, MaxCircleNum, CirclePrmNum, NotesVertex.VertexElements, NotesVertex.SizeInBytes)
        {
            this.excludeSize = excludeSize;

            rand = new Random();
            content = new ContentManager(Game.Services, Game.Content.RootDirectory);

            spriteBatch = new SpriteBatch(Game.GraphicsDevice);

            LoadContent("Utility/NotesBg", content);
            effTecCircle = Effect.Techniques["Circle"];
            effTecCircleAlpha = Effect.Techniques["CircleAlpha"];

            effPrmWorld = Effect.Parameters["World"];
            effPrmView = Effect.Parameters["View"];
            effPrmProjection = Effect.Parameters["Projection"];
            effPrmNotesTexture = Effect.Parameters["NotesTexture"];
            effPrmInvMaskTexture = Effect.Parameters["InvMaskTexture"];

            world = Matrix.Identity;
            // A fixed camera 100 units out on +Z looking at the origin; Add uses these matrices to
            // measure particle width in pixels.
            view = Matrix.CreateLookAt(
                new Vector3(0f, 0f, 100f),
                Vector3.Zero,
                Vector3.UnitY);
            proj = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(35f),
                Game.GraphicsDevice.Viewport.AspectRatio,
                1f, 1000f);

            texture = content.Load<Texture2D>("Utility/Notes");

            // Created before AppearTime is set below, because that setter writes to addTimer.
            addTimer = new Timer(AddTime);
            addTimer.Start();

            MinSize = MaxSize = 1f;
            InvEnable = false;

            AppearTime = 150f;
            ProcType = NOTESPROCTYPE.SPREAD;
        }

        /// <summary>
        /// Two triangles per quad over four vertices, (0,1,2) and (2,1,3), offset by 4 for each
        /// particle; the second particle uses 4,5,6,6,5,7. With 100 particles the top index is 399,
        /// well inside ushort.
        /// </summary>
        protected override IndexBuffer CreateIndexBuffer(int particleCount)
        {
            int indexCount = particleCount * 6;

            IndexBuffer buffer = new IndexBuffer(Game.GraphicsDevice,
                indexCount * sizeof(ushort), BufferUsage.WriteOnly, IndexElementSize.SixteenBits);

            ushort[] indices = new ushort[indexCount];

            ushort index = 0;
            ushort count = 0;
            for (int i = 0; i < indexCount; i += 6)
            {
                indices[index + 0] = (ushort)(count + 0);
                indices[index + 1] = (ushort)(count + 1);
                indices[index + 2] = (ushort)(count + 2);
                indices[index + 3] = (ushort)(count + 2);
                indices[index + 4] = (ushort)(count + 1);
                indices[index + 5] = (ushort)(count + 3);

                index += 6;
                count += 4;
            }

            buffer.SetData<ushort>(indices);

            return buffer;
        }

        /// <summary>
        /// Releases the texture, then the base resources, then the sprite batch and the content
        /// manager, which also unloads what was loaded through it.
        /// </summary>
        public override void Dispose()
        {
            if (texture != null)
            {
                texture.Dispose();
                texture = null;
            }

            base.Dispose();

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

        public Color Update(GameTime gameTime)
        {
            // Elapsed time in 60 Hz frames: 16.67 ms gives about 1.0, so particle motion follows
            // real time.
            float d = (float)gameTime.ElapsedGameTime.TotalMilliseconds * 60f / 1000f;

            // At most one particle is added per call, however far the timer overran.
            if (addTimer.Tick(gameTime))
            {
                addTimer.ResetOver();
                Add();
            }

            int i;
            for (i = 0; i < activeCircleNum; i++)
            {
                // A dead particle is replaced by the last active one, and i steps back so the
                // moved one is updated this call too. The moved particle's Power, 0.1 from Add, is
                // added to totalPow, capped at 1. A dead last particle is dropped without adding
                // power.
                if (!Particles[i].Update(d))
                {
                    if (i < activeCircleNum - 1)
                    {
                        Particles[i] = Particles[activeCircleNum - 1];
                        totalPow = Math.Min(1f, totalPow + Particles[i].Power);
                        i--;
                    }

                    activeCircleNum--;
                }
            }

            // Once ten such transfers fill totalPow, the hue advances 0.01 per call regardless of
            // elapsed time. A full step to the next table hue therefore takes 100 calls, after
            // which power must build up again.
            if (totalPow >= 1f)
            {
                bgColLerp += 0.01f;
                if (bgColLerp >= 1f)
                {
                    totalPow = 0f;
                    bgColLerp = 0f;
                    bgColIdx = (bgColIdx + 1) % HColorTbl.Length;
                }
            }

            int idx0 = bgColIdx;
            int idx1 = (bgColIdx + 1) % HColorTbl.Length;

            float hue0 = HColorTbl[idx0];
            float hue1 = HColorTbl[idx1];

            // Wraps the last step: from 5/6 to 0 the target becomes 1, so halfway gives 11/12
            // instead of running backward, and the % 1 turns 1 back into 0.
            if (hue1 < hue0) hue1++;

            float hue = MathHelper.Lerp(hue0, hue1, bgColLerp) % 1f;
            // Background tint at 75% saturation and value with alpha 0.25.
            HSVColor co = new HSVColor(hue, 0.75f, 0.75f, 0.25f);

            return co.ToRgba();
        }

        public override void Draw(GameTime gameTime)
        {
            // Only the first activeCircleNum entries are live, since removals keep them packed at
            // the front.
            DrawParticleNum = activeCircleNum;
            // InvEnable selects the CircleAlpha technique; InvMask is uploaded either way.
            Effect.CurrentTechnique = InvEnable ? effTecCircleAlpha : effTecCircle;

            effPrmWorld.SetValue(world);
            effPrmView.SetValue(view);
            effPrmProjection.SetValue(proj);
            effPrmNotesTexture.SetValue(texture);
            effPrmInvMaskTexture.SetValue(InvMask);

            base.Draw(gameTime);
        }

        private void Add()
        {
            // Skips silently when the pool is full.
            if (activeCircleNum >= MaxCircleNum) return;

            int co_idx = rand.Next(HColorTbl.Length);
            // Default falling setup: spawn across X -75..75 in the top band Y 40..45, falling 0.1
            // to 0.2 units per frame. speedx is computed here, but only spread motion reads
            // SpeedX.
            Vector3 pos = new Vector3(
                MathHelper.Lerp(-75f, 75f, (float)rand.NextDouble()),
                MathHelper.Lerp(40f, 45f, (float)rand.NextDouble()),
                MathHelper.Lerp(-1f, 1f, (float)rand.NextDouble()));
            float size = MathHelper.Lerp(MinSize, MaxSize, (float)rand.NextDouble());
            float speedx = MathHelper.Lerp(-0.2f, -0.1f, (float)rand.NextDouble());
            float speed = MathHelper.Lerp(-0.2f, -0.1f, (float)rand.NextDouble());
            Color col = new HSVColor(HColorTbl[co_idx], 1f, 1f, Alpha).ToRgba();

            float pow = 0.1f;

            float rot = MathHelper.Lerp(0.01f, 0.02f, (float)rand.NextDouble());
            if (rand.Next(MaxCircleNum) < 50)
            {
                rot = -rot;
            }

            bool fade = false;

            Viewport vp = Game.GraphicsDevice.Viewport;
            // Projects the left and right edges to get the on-screen width in pixels, measured at
            // the falling-mode position before spread mode moves the particle near the center.
            Vector3 lt = vp.Project(pos + new Vector3(-size / 2f, 0f, 0f), proj, view, world);
            Vector3 rt = vp.Project(pos + new Vector3(size / 2f, 0f, 0f), proj, view, world);
            float worldsize = rt.X - lt.X;
            if (worldsize > excludeSize) return;

            // Spread mode replaces the velocity with a random direction tmp2 and a speed tmp of
            // 0.1 to 0.2. For example, tmp2 = π/2 gives speedx = tmp and speed 0, which moves
            // straight right. It spawns within ±10 of the center, and particles larger than 25 get
            // 3-in-4 odds of fading.
            if (ProcType == NOTESPROCTYPE.SPREAD)
            {
                float tmp = MathHelper.Lerp(0.1f, 0.2f, (float)rand.NextDouble());
                float tmp2 = MathHelper.Lerp(0f, MathHelper.TwoPi, (float)rand.NextDouble());
                speedx = (float)Math.Sin(tmp2) * tmp;
                speed = (float)Math.Cos(tmp2) * tmp;

                pos = new Vector3(
                    MathHelper.Lerp(-10f, 10f, (float)rand.NextDouble()),
                    MathHelper.Lerp(-10f, 10f, (float)rand.NextDouble()),
                    MathHelper.Lerp(-1f, 1f, (float)rand.NextDouble()));

                if (size > 25f)
                {
                    fade = (rand.Next(4) < 3);
                }
            }

            // Reuses the slot after the last active particle; ReInitialize clears the tick so
            // pulse, grow-in and fade restart.
            Particles[activeCircleNum].ReInitialize();

            Particles[activeCircleNum].Position = pos;
            // Pattern 0..11 reaches the shader as the first texture-coordinate component.
            Particles[activeCircleNum].Pattern = rand.Next(12);
            Particles[activeCircleNum].Angle = (float)rand.NextDouble() * MathHelper.TwoPi;
            Particles[activeCircleNum].Color = col;
            Particles[activeCircleNum].Size = size;
            Particles[activeCircleNum].SpeedX = speedx;
            Particles[activeCircleNum].SpeedY = speed;
            Particles[activeCircleNum].ColorIndex = co_idx;
            Particles[activeCircleNum].Power = pow;
            Particles[activeCircleNum].RotSpeed = rot;
            Particles[activeCircleNum].ProcType = ProcType;
            Particles[activeCircleNum].FadeOut = fade;
            
            activeCircleNum++;
        }
    }

    /// <summary>
    /// Per-particle state whose first fields double as vertex data. Position plus Size fill the
    /// 16-byte Vector4 at offset 0, Color sits at 16, and Pattern, Angle and Scale form the Vector3
    /// at 20. Reordering or resizing these fields changes what the shader reads.
    /// </summary>
    public struct NotesVertex
    {
        /// <summary>
        /// A particle lives while it is strictly inside ±100 on both X and Y.
        /// </summary>
        private const int AliveLangeX = 100;
        private const int AliveLangeY = 100;

        public Vector3 Position;
        public float Size;
        public Color Color;
        public float Pattern;
        public float Angle;
        public float Scale;
        public NOTESPROCTYPE ProcType;
        public float SpeedX;
        public float SpeedY;
        public int ColorIndex;
        public float Power;
        public float RotSpeed;
        public bool FadeOut;
        /// <summary>
        /// Elapsed 60 Hz frames since ReInitialize; drives the pulse, the grow-in and the fade.
        /// </summary>
        private float tick;

        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 16, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 20, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };

        /// <summary>
        /// Marshal.SizeOf covers every field, so the stride given to the base includes the
        /// simulation fields beyond the 32 bytes the vertex elements describe.
        /// </summary>
        public static int SizeInBytes
        {
            get { return System.Runtime.InteropServices.Marshal.SizeOf(typeof(NotesVertex)); }
        }

        /// <summary>
        /// Leaves Pattern and Angle as they were; Add overwrites both right after.
        /// </summary>
        public void ReInitialize()
        {
            Position = Vector3.Zero;
            Size = 0f;
            Color = new Color(0, 0, 0, 0);
            ProcType = NOTESPROCTYPE.FALL;
            SpeedX = 0f;
            SpeedY = 0f;
            ColorIndex = 0;
            Power = 0f;
            RotSpeed = 0f;
            Scale = 1f;
            FadeOut = false;
            tick = 0f;
        }

        /// <summary>
        /// Returns false once the particle has left the live range; an unknown ProcType throws.
        /// </summary>
        public bool Update(float d)
        {
            switch (ProcType)
            {
                case NOTESPROCTYPE.FALL: return ProcFall(d);
                case NOTESPROCTYPE.SPREAD: return ProcSpread(d);
                default: throw new Exception("無効なNOTESPROCTYPE");
            }
        }

        private bool ProcFall(float d)
        {
            tick += d;

            Position.Y += d * SpeedY;
            // Adding TwoPi before the modulo keeps the angle in 0..2π when RotSpeed is negative,
            // as long as one step is less than a full turn.
            Angle = (Angle + d * RotSpeed + MathHelper.TwoPi) % MathHelper.TwoPi;
            float sin = tick % 100f / 100f * MathHelper.TwoPi;
            // Pulses ±15% over 100 ticks: tick 25 gives sin(π/2) and a scale of 1.15.
            Scale = 1f + (float)Math.Sin(sin) * 0.15f;

            return IsAlive();
        }

        private bool ProcSpread(float d)
        {
            tick += d;

            Position.X += d * SpeedX;
            Position.Y += d * SpeedY;
            Angle = (Angle + d * RotSpeed + MathHelper.TwoPi) % MathHelper.TwoPi;
            float sin = tick % 100f / 100f * MathHelper.TwoPi;
            // The same pulse times a grow-in from 0 to 1 over the first 200 ticks; tick 100 gives
            // half size.
            Scale = (1f + (float)Math.Sin(sin) * 0.15f) * (Math.Min(tick, 200f) / 200f);

            if (FadeOut)
            {
                // After 270 ticks alpha drops by one per call, not per tick, until it reaches
                // zero; the particle stays alive until it leaves the range.
                if (tick > 270f && Color.A > 0)
                {
                    Color.A--;
                }
            }

            return IsAlive();
        }

        private bool IsAlive()
        {
            if (Position.Y < AliveLangeY && Position.Y > -AliveLangeY &&
                Position.X < AliveLangeX && Position.X > -AliveLangeX)
            {
                return true;
            }

            return false;

        }
    }
}
