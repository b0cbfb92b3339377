// Stand-in for XNA 3.1 SpriteBatch: draws nothing; each Draw/DrawString is recorded in ScreenLog.
namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteBatch : GraphicsResource
    {
        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// These Begin and End overloads keep no state, so a Draw before Begin or a second Begin
        /// before End goes through here, whereas XNA throws InvalidOperationException.
        /// </summary>
        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode) { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            RecordSprite(texture, destinationRectangle.X, destinationRectangle.Y,
                destinationRectangle.Width, destinationRectangle.Height);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
            Draw(texture, destinationRectangle, color);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            Draw(texture, destinationRectangle, color);
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            Draw(texture, position, null, color, 0f, Vector2.Zero, new Vector2(1f, 1f), SpriteEffects.None, 0f);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
            Draw(texture, position, sourceRectangle, color, 0f, Vector2.Zero, new Vector2(1f, 1f), SpriteEffects.None, 0f);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            Draw(texture, position, sourceRectangle, color, rotation, origin, new Vector2(scale, scale), effects, layerDepth);
        }

        // The recorded rectangle is where the unrotated sprite lands: position less the scaled origin, source size scaled.
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            float w = sourceRectangle.HasValue ? sourceRectangle.Value.Width : texture == null ? 0 : texture.Width;
            float h = sourceRectangle.HasValue ? sourceRectangle.Value.Height : texture == null ? 0 : texture.Height;
            RecordSprite(texture, position.X - origin.X * scale.X, position.Y - origin.Y * scale.Y, w * scale.X, h * scale.Y);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            RecordText(text, position.X, position.Y);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color,
            float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            RecordText(text, position.X - origin.X * scale, position.Y - origin.Y * scale);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color,
            float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            RecordText(text, position.X - origin.X * scale.X, position.Y - origin.Y * scale.Y);
        }

        static void RecordSprite(Texture2D texture, float x, float y, float w, float h)
        {
            // A null texture is logged as "-" here, whereas XNA's Draw throws
            // ArgumentNullException for it.
            string name = texture == null || string.IsNullOrEmpty(texture.Name) ? "-" : texture.Name;
            ScreenLog.Record("sprite " + name + " " + ScreenLog.Number(x) + "," + ScreenLog.Number(y) + ","
                + ScreenLog.Number(w) + "," + ScreenLog.Number(h));
            ScreenLog.RecordContent(texture);
        }

        static void RecordText(string text, float x, float y)
        {
            // Null text is logged as empty here and the font is never checked, whereas XNA's
            // DrawString throws ArgumentNullException for a null font or a null string.
            string shown = (text ?? "").Replace("\r", "").Replace("\n", "\\n");
            ScreenLog.Record("text \"" + shown + "\" " + ScreenLog.Number(x) + "," + ScreenLog.Number(y));
        }
    }
}
