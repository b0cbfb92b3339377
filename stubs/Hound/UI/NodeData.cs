// Replacement for Hound.UI.NodeData: one node of a UI scene as read from the UI data (see UIData.cs for the XML).
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.UI
{
    public class NodeData
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public float X { get; set; }
        [XmlAttribute] public float Y { get; set; }
        [XmlAttribute] public float Width { get; set; }
        [XmlAttribute] public float Height { get; set; }
        [XmlAttribute] public string Texture { get; set; }
        [XmlAttribute] public int SrcX { get; set; }
        [XmlAttribute] public int SrcY { get; set; }
        [XmlAttribute] public int SrcWidth { get; set; }
        [XmlAttribute] public int SrcHeight { get; set; }
        /// <summary>The text shown, looked up in the text list (a text that is no key shows as it is).</summary>
        [XmlAttribute] public string Text { get; set; }
        [XmlAttribute("Color")] public string ColorText { get; set; }
        [XmlAttribute] public bool Visible { get; set; } = true;
        [XmlAttribute] public bool Enable { get; set; } = true;
        /// <summary>Whether the focus can rest on this node (buttons: yes unless told).</summary>
        [XmlAttribute] public bool Focusable { get; set; }
        [XmlAttribute] public string Up { get; set; }
        [XmlAttribute] public string Down { get; set; }
        [XmlAttribute] public string Left { get; set; }
        [XmlAttribute] public string Right { get; set; }

        [XmlElement("Frame")] public List<NamedFrame> Frames { get; set; } = new List<NamedFrame>();

        [XmlElement("Image", typeof(NodeData))]
        [XmlElement("Button", typeof(ButtonNode))]
        [XmlElement("Skin", typeof(SkinNode))]
        [XmlElement("Label", typeof(TextNode))]
        [XmlElement("LocalizedLabel", typeof(LocalizedTextNode))]
        [XmlElement("Counter", typeof(CounterNode))]
        [XmlElement("Cursor", typeof(CursorNode))]
        public List<NodeData> Nodes { get; set; } = new List<NodeData>();

        [XmlIgnore]
        public Vector2 Position
        {
            get { return new Vector2(X, Y); }
            set { X = value.X; Y = value.Y; }
        }

        [XmlIgnore] internal UIData Owner;
        [XmlIgnore] internal NodeData Parent;
        [XmlIgnore] internal Texture2D TextureObject;

        internal Color StartColor
        {
            get
            {
                if (string.IsNullOrEmpty(ColorText))
                    return Color.White;
                string[] parts = ColorText.Split(',');
                byte[] c = { 255, 255, 255, 255 };
                for (int i = 0; i < parts.Length && i < 4; i++)
                    c[i] = byte.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
                return new Color(c[0], c[1], c[2], c[3]);
            }
        }

        /// <summary>The node's place in its scene: its own position plus its parents'.</summary>
        internal Vector2 AbsolutePosition
        {
            get { return Parent == null ? Position : Parent.AbsolutePosition + Position; }
        }

        /// <summary>The text this node draws, or null.</summary>
        internal virtual string DisplayText(UINodeAdapter adapter)
        {
            return Localize(Text);
        }

        internal string Localize(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;
            if (Owner != null && Owner.TextList != null)
                return Owner.TextList[key];
            return key;
        }

        internal void Link(UIData owner, NodeData parent, Microsoft.Xna.Framework.Content.ContentManager content)
        {
            Owner = owner;
            Parent = parent;
            if (!string.IsNullOrEmpty(Texture))
                TextureObject = content.Load<Texture2D>(Texture);
            foreach (NamedFrame frame in Frames)
            {
                if (!string.IsNullOrEmpty(frame.Texture))
                    frame.TextureObject = content.Load<Texture2D>(frame.Texture);
            }
            foreach (NodeData child in Nodes)
                child.Link(owner, this, content);
        }
    }

    /// <summary>A look a node can be switched to with SetNamedFrame (e.g. "Disable").</summary>
    public class NamedFrame
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Texture { get; set; }
        [XmlAttribute] public int SrcX { get; set; }
        [XmlAttribute] public int SrcY { get; set; }
        [XmlAttribute] public int SrcWidth { get; set; }
        [XmlAttribute] public int SrcHeight { get; set; }
        [XmlAttribute] public string Text { get; set; }
        [XmlIgnore] internal Texture2D TextureObject;
    }

    /// <summary>The root node of one UI scene.</summary>
    public class SceneNode : NodeData
    {
        /// <summary>The button that receives the cancel (B) press.</summary>
        [XmlAttribute] public string Cancel { get; set; }
        /// <summary>The node that has the focus when the scene appears (default: the first focusable one).</summary>
        [XmlAttribute] public string Focus { get; set; }
    }

    public class ButtonNode : NodeData
    {
        public ButtonNode()
        {
            Focusable = true;
        }

        [XmlIgnore] public PadPressType PressType { get; set; } = PadPressType.Decide;

        [XmlAttribute("PressType")]
        public string PressTypeName
        {
            get { return PressType.ToString(); }
            set { PressType = (PadPressType)System.Enum.Parse(typeof(PadPressType), value, true); }
        }

        /// <summary>The name of the UI scene a push moves to (registered with UISceneAdapter.SetLinkScene).</summary>
        [XmlAttribute] public string Link { get; set; }
    }

    /// <summary>A button whose shown part (a text-list key) can be changed at run time.</summary>
    public class SkinNode : ButtonNode
    {
        [XmlAttribute] public string Parts { get; set; }

        internal override string DisplayText(UINodeAdapter adapter)
        {
            return string.IsNullOrEmpty(Parts) ? base.DisplayText(adapter) : Localize(Parts);
        }
    }

    public class TextNode : NodeData
    {
    }

    public class LocalizedTextNode : NodeData
    {
    }

    /// <summary>Shows the adapter's Value as a whole number.</summary>
    public class CounterNode : NodeData
    {
        [XmlAttribute] public string Format { get; set; }

        internal override string DisplayText(UINodeAdapter adapter)
        {
            return ((long)adapter.Value).ToString(Format ?? "", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Drawn over the node that has the focus.</summary>
    public class CursorNode : NodeData
    {
        internal override string DisplayText(UINodeAdapter adapter)
        {
            return null;
        }
    }
}
