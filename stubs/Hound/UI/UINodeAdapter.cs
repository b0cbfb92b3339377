// Replacement for Hound.UI.UINodeAdapter: the live state of one node of a running UI scene, and its drawing.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.UI
{
    public class UINodeAdapter
    {
        static SpriteFont fallbackFont;

        readonly NodeData node;
        bool enable;

        internal UINodeAdapter(UISceneAdapter scene, NodeData node)
        {
            Scene = scene;
            this.node = node;
            enable = node.Enable;
            Color = node.StartColor;
        }

        internal UISceneAdapter Scene { get; private set; }

        internal NamedFrame Frame { get; private set; }

        public NodeData NodeData
        {
            get { return node; }
        }

        public Color Color { get; set; }

        /// <summary>The number a counter node shows.</summary>
        public double Value { get; set; }

        public virtual bool Enable
        {
            get { return enable; }
            set
            {
                // Enabling again drops a look set with SetNamedFrame (e.g. "Disable").
                if (value && !enable)
                    Frame = null;
                enable = value;
            }
        }

        public void SetNamedFrame(string name)
        {
            NamedFrame found = null;
            foreach (NamedFrame frame in node.Frames)
            {
                if (frame.Name == name)
                    found = frame;
            }
            Frame = found;
        }

        /// <summary>Picks up changes the game made to the node's data; the adapter reads the data as it draws.</summary>
        public void ReflectNodeData()
        {
            Frame = null;
        }

        internal bool CanFocus
        {
            get { return node.Focusable && enable && node.Visible; }
        }

        internal virtual void Draw(SpriteBatch batch, Vector2 origin)
        {
            Vector2 pos = origin + node.Position;
            Texture2D texture = node.TextureObject;
            Rectangle source = new Rectangle(node.SrcX, node.SrcY, node.SrcWidth, node.SrcHeight);
            string text = node.DisplayText(this);
            if (Frame != null)
            {
                if (Frame.TextureObject != null)
                    texture = Frame.TextureObject;
                source = new Rectangle(Frame.SrcX, Frame.SrcY, Frame.SrcWidth, Frame.SrcHeight);
                if (!string.IsNullOrEmpty(Frame.Text))
                    text = node.Localize(Frame.Text);
            }
            DrawBox(batch, texture, pos, node.Width, node.Height, source);
            if (!string.IsNullOrEmpty(text))
                batch.DrawString(GetFont(), text, pos, Color);
        }

        internal void DrawBox(SpriteBatch batch, Texture2D texture, Vector2 pos, float width, float height, Rectangle source)
        {
            if (texture == null)
                return;
            Rectangle? src = source.Width > 0 && source.Height > 0 ? source : (Rectangle?)null;
            if (width > 0 && height > 0)
                batch.Draw(texture, new Rectangle((int)pos.X, (int)pos.Y, (int)width, (int)height), src, Color);
            else
                batch.Draw(texture, pos, src, Color);
        }

        SpriteFont GetFont()
        {
            SpriteFont font = node.Owner != null ? node.Owner.Font : null;
            if (font != null)
                return font;
            if (fallbackFont == null)
                fallbackFont = new SpriteFont();
            return fallbackFont;
        }
    }
}
