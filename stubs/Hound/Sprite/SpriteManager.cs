// Replacement for Hound's SpriteManager: a drawable component that advances the times of its layers' sprite trees and draws them, layer by layer, with the XNA SpriteBatch.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.Graphics.Sprite
{
    public class SpriteManager : DrawableGameComponent
    {
        readonly List<Layer> layers = new List<Layer>();
        SpriteBatch spriteBatch;
        double elapsedMs;

        public SpriteManager(Game game)
            : base(game)
        {
        }

        public List<Layer> Layers
        {
            get { return layers; }
        }

        public void AddLayer(Layer layer)
        {
            if (layer != null)
                layers.Add(layer);
        }

        public void RemoveLayer(Layer layer)
        {
            layers.Remove(layer);
        }

        public override void Update(GameTime gameTime)
        {
            // Whole milliseconds, carrying the fraction so that 60 frames make 1000 ms.
            double before = elapsedMs;
            elapsedMs += gameTime.ElapsedGameTime.TotalMilliseconds;
            int step = (int)elapsedMs - (int)before;
            foreach (Layer layer in layers.ToArray())
                layer.Sprite?.Update(step);
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (spriteBatch == null)
                spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            foreach (Layer layer in layers.ToArray())
            {
                if (layer.Visible && layer.Sprite != null)
                    layer.Sprite.Draw(spriteBatch, SpriteTransform.Identity);
            }
            spriteBatch.End();
            base.Draw(gameTime);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && spriteBatch != null)
            {
                spriteBatch.Dispose();
                spriteBatch = null;
            }
            base.Dispose(disposing);
        }
    }
}
