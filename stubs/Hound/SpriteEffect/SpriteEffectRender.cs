// Replacement for Hound's SpriteEffectRender: draws the sprite effects added since the last Draw as camera-facing pictures through the XNA SpriteBatch.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.Graphics.SpriteEffect
{
    public class SpriteEffectRender : IDisposable
    {
        readonly GpuParticle particle;
        readonly int maxEffects;
        readonly List<SpriteEffect> effects = new List<SpriteEffect>();
        SpriteBatch spriteBatch;

        // The sequences come with each added effect; data is the set they are taken from.
        public SpriteEffectRender(SpriteEffectData data, GpuParticle particle, int maxEffects)
        {
            this.particle = particle;
            this.maxEffects = Math.Max(0, maxEffects);
            View = Matrix.Identity;
            Projection = Matrix.Identity;
        }

        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        // Queues an effect for the next Draw; beyond maxEffects it is ignored.
        public void Add(SpriteEffect effect)
        {
            if (effect != null && effect.Sequence != null && effects.Count < maxEffects)
                effects.Add(effect);
        }

        public void Draw(GameTime gameTime)
        {
            if (effects.Count == 0)
                return;
            GraphicsDevice device = particle.Game.GraphicsDevice;
            if (device == null)
            {
                effects.Clear();
                return;
            }
            if (spriteBatch == null)
                spriteBatch = new SpriteBatch(device);
            Viewport viewport = device.Viewport;
            Vector3 cameraRight = Matrix.Invert(View).Right;
            spriteBatch.Begin(SpriteBlendMode.Additive);
            foreach (SpriteEffect effect in effects)
            {
                SequenceFrame frame = effect.Sequence.FrameAt(effect.Timer);
                if (frame == null || frame.Width <= 0 || frame.Height <= 0)
                    continue;
                Vector3 center = viewport.Project(effect.Position, Projection, View, Matrix.Identity);
                if (center.Z < 0f || center.Z > 1f)
                    continue;
                float half = effect.Sequence.Size * effect.Scale * 0.5f;
                Vector3 edge = viewport.Project(effect.Position + cameraRight * half, Projection, View, Matrix.Identity);
                float radius = new Vector2(edge.X - center.X, edge.Y - center.Y).Length();
                if (radius <= 0f)
                    continue;
                Vector2 origin = new Vector2(frame.Width / 2f, frame.Height / 2f);
                Vector2 scale = new Vector2(2f * radius / frame.Width, 2f * radius / frame.Width);
                spriteBatch.Draw(effect.Sequence.Texture, new Vector2(center.X, center.Y), frame.Rectangle, Color.White,
                    effect.Angle, origin, scale, SpriteEffects.None, center.Z);
            }
            spriteBatch.End();
            effects.Clear();
        }

        public void Dispose()
        {
            effects.Clear();
            if (spriteBatch != null)
            {
                spriteBatch.Dispose();
                spriteBatch = null;
            }
        }
    }
}
