// Replacement for the Hound.UI text and cursor node adapters.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.UI
{
    public class UITextNodeAdapter : UINodeAdapter
    {
        internal UITextNodeAdapter(UISceneAdapter scene, NodeData node) : base(scene, node)
        {
        }
    }

    public class UILocalizedTextNodeAdapter : UINodeAdapter
    {
        internal UILocalizedTextNodeAdapter(UISceneAdapter scene, NodeData node) : base(scene, node)
        {
        }

        /// <summary>Shows the text-list entry of this key.</summary>
        public void SetText(string key)
        {
            NodeData.Text = key;
        }
    }

    /// <summary>Drawn over the focused node, at that node's place and (unless its own is given) size.</summary>
    public class UICursorNodeAdapter : UINodeAdapter
    {
        internal UICursorNodeAdapter(UISceneAdapter scene, NodeData node) : base(scene, node)
        {
        }

        internal override void Draw(SpriteBatch batch, Vector2 origin)
        {
            UINodeAdapter focus = Scene.Focus;
            if (focus == null)
                return;
            Vector2 pos = Scene.Origin + focus.NodeData.AbsolutePosition + NodeData.Position;
            float width = NodeData.Width > 0 ? NodeData.Width : focus.NodeData.Width;
            float height = NodeData.Height > 0 ? NodeData.Height : focus.NodeData.Height;
            DrawBox(batch, NodeData.TextureObject, pos, width, height,
                new Rectangle(NodeData.SrcX, NodeData.SrcY, NodeData.SrcWidth, NodeData.SrcHeight));
        }
    }
}
