// Replacement for Hound's SpriteBatchEx: draws SpriteFontEx text through the XNA SpriteBatch.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.Graphics
{
    public static class SpriteBatchEx
    {
        public static void DrawString(SpriteBatch spriteBatch, SpriteFontEx font, string text, Vector2 position, Color color)
        {
            spriteBatch.DrawString(font, text ?? string.Empty, position, color);
        }

        public static void DrawString(SpriteBatch spriteBatch, SpriteFontEx font, string text, Vector2 position, Color color,
            float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            spriteBatch.DrawString(font, text ?? string.Empty, position, color, rotation, origin, scale, effects, layerDepth);
        }

        public static void DrawString(SpriteBatch spriteBatch, SpriteFontEx font, string text, Vector2 position, Color color,
            float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            spriteBatch.DrawString(font, text ?? string.Empty, position, color, rotation, origin, scale, effects, layerDepth);
        }
    }
}
