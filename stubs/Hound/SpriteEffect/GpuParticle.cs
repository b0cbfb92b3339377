// Replacement for Hound's GpuParticle: a drawable component that moves emitted particles each update and draws the live ones as one batch of camera-facing quads.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.Graphics.SpriteEffect
{
    public class GpuParticle : DrawableGameComponent
    {
        struct Particle
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public float Age;
            public float Life;
            public float Rotation;
            public float Size;
            public Vector2 Cut;
            public float CutSize;
        }

        readonly int capacity;
        readonly List<Particle> particles = new List<Particle>();
        readonly Random random = new Random(1);
        ContentManager content;
        Effect effect;
        VertexDeclaration declaration;
        VertexPositionColorTexture[] vertices = new VertexPositionColorTexture[0];

        public GpuParticle(Game game, int capacity)
            : base(game)
        {
            this.capacity = Math.Max(1, capacity);
            View = Matrix.Identity;
            Projection = Matrix.Identity;
        }

        public GpuParticle(Game game)
            : this(game, 1024)
        {
        }

        public Texture2D Texture { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        public int ParticleCount
        {
            get { return particles.Count; }
        }

        // Adds parameters.count particles; those past the capacity are dropped.
        public void Emit(ref Particle_Parameters parameters)
        {
            for (int i = 0; i < parameters.count && particles.Count < capacity; i++)
            {
                float around = MathHelper.Lerp(parameters.anglemin.X, parameters.anglemax.X, (float)random.NextDouble());
                float from = MathHelper.Lerp(parameters.anglemin.Y, parameters.anglemax.Y, (float)random.NextDouble());
                Vector3 direction = new Vector3((float)(Math.Sin(from) * Math.Cos(around)),
                    (float)(Math.Sin(from) * Math.Sin(around)), (float)Math.Cos(from));
                float speed = MathHelper.Lerp(parameters.speedmin, parameters.speedmax, (float)random.NextDouble());
                Particle p = new Particle();
                p.Position = parameters.position;
                p.Velocity = direction * speed;
                p.Life = parameters.life;
                p.Rotation = parameters.randomrot ? (float)(random.NextDouble() * MathHelper.TwoPi) : 0f;
                p.Size = parameters.scale;
                p.Cut = parameters.cut;
                p.CutSize = parameters.cutsize;
                particles.Add(p);
            }
        }

        public override void Update(GameTime gameTime)
        {
            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle p = particles[i];
                p.Age += seconds;
                if (p.Age >= p.Life)
                {
                    particles.RemoveAt(i);
                    continue;
                }
                p.Position += p.Velocity * (seconds * 60f);
                particles[i] = p;
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (particles.Count > 0 && GraphicsDevice != null)
            {
                EnsureResources();
                BuildQuads();
                effect.Parameters["View"].SetValue(View);
                effect.Parameters["Projection"].SetValue(Projection);
                effect.Parameters["Texture"].SetValue(Texture);
                GraphicsDevice.VertexDeclaration = declaration;
                effect.Begin();
                foreach (EffectPass pass in Passes(effect.CurrentTechnique))
                {
                    pass.Begin();
                    GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, vertices, 0, particles.Count * 2);
                    pass.End();
                }
                effect.End();
            }
            base.Draw(gameTime);
        }

        static IEnumerable<EffectPass> Passes(EffectTechnique technique)
        {
            for (int i = 0; i < technique.Passes.Count; i++)
                yield return technique.Passes[i];
        }

        void EnsureResources()
        {
            if (effect != null)
                return;
            // The particle shader is an effect asset; the stand-in makes a blank one by name.
            content = new ContentManager(Game.Services, Game.Content.RootDirectory);
            effect = content.Load<Effect>("Hound/GpuParticle");
            effect.CurrentTechnique = effect.Techniques["Particle"];
            declaration = new VertexDeclaration(GraphicsDevice, VertexPositionColorTexture.VertexElements);
        }

        void BuildQuads()
        {
            if (vertices.Length < particles.Count * 6)
                vertices = new VertexPositionColorTexture[particles.Count * 6];
            Matrix camera = Matrix.Invert(View);
            float texWidth = Texture != null && Texture.Width > 0 ? Texture.Width : 1;
            float texHeight = Texture != null && Texture.Height > 0 ? Texture.Height : 1;
            for (int i = 0; i < particles.Count; i++)
            {
                Particle p = particles[i];
                float cos = (float)Math.Cos(p.Rotation), sin = (float)Math.Sin(p.Rotation);
                Vector3 right = (camera.Right * cos + camera.Up * sin) * (p.Size * 0.5f);
                Vector3 up = (camera.Up * cos - camera.Right * sin) * (p.Size * 0.5f);
                byte alpha = (byte)(255 * (1f - p.Age / p.Life));
                Color color = new Color((byte)255, (byte)255, (byte)255, alpha);
                Vector2 t0 = new Vector2(p.Cut.X / texWidth, p.Cut.Y / texHeight);
                Vector2 t1 = new Vector2((p.Cut.X + p.CutSize) / texWidth, (p.Cut.Y + p.CutSize) / texHeight);
                VertexPositionColorTexture a = new VertexPositionColorTexture(p.Position - right + up, color, t0);
                VertexPositionColorTexture b = new VertexPositionColorTexture(p.Position + right + up, color, new Vector2(t1.X, t0.Y));
                VertexPositionColorTexture c = new VertexPositionColorTexture(p.Position - right - up, color, new Vector2(t0.X, t1.Y));
                VertexPositionColorTexture d = new VertexPositionColorTexture(p.Position + right - up, color, t1);
                int v = i * 6;
                vertices[v] = a; vertices[v + 1] = b; vertices[v + 2] = c;
                vertices[v + 3] = c; vertices[v + 4] = b; vertices[v + 5] = d;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                particles.Clear();
                if (declaration != null)
                {
                    declaration.Dispose();
                    declaration = null;
                }
                if (content != null)
                {
                    content.Unload();
                    content = null;
                    effect = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
