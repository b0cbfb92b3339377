// Stand-in for XNA 3.1 SpriteFont: no glyphs; the default measures 16 x 32 px a character (Hound's SpriteFontEx derives from it).
namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteFont
    {
        public SpriteFont()
        {
            LineSpacing = 32;
        }

        public int LineSpacing { get; set; }
        public float Spacing { get; set; }

        // Width of the longest line, height of all the lines.
        public virtual Vector2 MeasureString(string text)
        {
            if (string.IsNullOrEmpty(text))
                return Vector2.Zero;
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
                if (line.TrimEnd('\r').Length > longest)
                    longest = line.TrimEnd('\r').Length;
            return new Vector2(longest * (16f + Spacing), lines.Length * LineSpacing);
        }
    }
}
