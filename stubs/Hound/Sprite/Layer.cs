// Replacement for Hound's sprite Layer: holds one sprite tree for a SpriteManager.
namespace Hound.Graphics.Sprite
{
    public class Layer
    {
        public Layer()
        {
            Visible = true;
        }

        // The tree drawn by this layer; null draws nothing.
        public Node Sprite { get; set; }

        public bool Visible { get; set; }
    }
}
