// Replacement for Hound's SpriteFontEx: a SpriteFont loaded from XML that measures every character as CharacterWidth wide.
// XML (Content/<name>.xml):
//   <SpriteFontEx><LineSpacing>32</LineSpacing><Spacing>0</Spacing><CharacterWidth>16</CharacterWidth></SpriteFontEx>
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.Graphics
{
    public class SpriteFontEx : SpriteFont
    {
        public SpriteFontEx()
        {
            CharacterWidth = 16f;
        }

        // Advance of one character in pixels (Spacing is added between characters).
        public float CharacterWidth { get; set; }

        // Width of the longest line, LineSpacing for each line.
        public override Vector2 MeasureString(string text)
        {
            if (string.IsNullOrEmpty(text))
                return Vector2.Zero;
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                int length = line.TrimEnd('\r').Length;
                if (length > longest)
                    longest = length;
            }
            float width = longest * CharacterWidth + (longest > 1 ? (longest - 1) * Spacing : 0f);
            return new Vector2(width, lines.Length * LineSpacing);
        }
    }
}
