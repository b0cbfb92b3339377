// Replacement for Hound's sprite Node: a named 2D node with children, drawn relative to its parent; its Controller animates it from its own Time (ms).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.Graphics.Sprite
{
    [XmlInclude(typeof(ImageNode))]
    public class Node
    {
        readonly List<Node> nodes = new List<Node>();

        public Node()
        {
            Color = Color.White;
            Scale = Vector2.One;
            Visible = true;
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("Node", typeof(Node))]
        [XmlElement("Image", typeof(ImageNode))]
        public List<Node> Nodes
        {
            get { return nodes; }
        }

        // Shared controllers are fine: a controller reads the time of the node it animates.
        [XmlElement("TimeLine", typeof(TimeLineController))]
        public NodeController Controller { get; set; }

        // Milliseconds; the SpriteManager adds the elapsed game time to every node each update.
        [XmlIgnore]
        public int Time { get; set; }

        [XmlIgnore]
        public Vector2 Position { get; set; }

        [XmlIgnore]
        public Color Color { get; set; }

        [XmlIgnore]
        public Vector2 Scale { get; set; }

        // Radians.
        [XmlIgnore]
        public float Rotation { get; set; }

        [XmlAttribute]
        public bool Visible { get; set; }

        // XML forms of Position, Scale, Rotation (degrees) and Color ("r,g,b,a", 0-255).
        [XmlAttribute]
        public float X { get { return Position.X; } set { Position = new Vector2(value, Position.Y); } }

        [XmlAttribute]
        public float Y { get { return Position.Y; } set { Position = new Vector2(Position.X, value); } }

        [XmlAttribute]
        public float ScaleX { get { return Scale.X; } set { Scale = new Vector2(value, Scale.Y); } }

        [XmlAttribute]
        public float ScaleY { get { return Scale.Y; } set { Scale = new Vector2(Scale.X, value); } }

        [XmlAttribute]
        public float Angle { get { return MathHelper.ToDegrees(Rotation); } set { Rotation = MathHelper.ToRadians(value); } }

        [XmlAttribute("Color")]
        public string ColorText { get { return FormatColor(Color); } set { Color = ParseColor(value); } }

        public void AddNode(Node node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            nodes.Add(node);
        }

        public void RemoveNode(Node node)
        {
            nodes.Remove(node);
        }

        // This node or the first descendant (depth first) with the name; null when none.
        public Node FindNode(string name)
        {
            if (Name == name)
                return this;
            foreach (Node child in nodes)
            {
                Node found = child.FindNode(name);
                if (found != null)
                    return found;
            }
            return null;
        }

        // Restarts the animations of this tree: every Time back to 0.
        public void Reset()
        {
            Time = 0;
            foreach (Node child in nodes)
                child.Reset();
        }

        internal void Update(int elapsedMs)
        {
            Time += elapsedMs;
            foreach (Node child in nodes.ToArray())
                child.Update(elapsedMs);
        }

        internal void Draw(SpriteBatch spriteBatch, SpriteTransform parent)
        {
            SpriteTransform local = new SpriteTransform(Position, Rotation, Scale, Color, Visible);
            if (Controller != null)
                Controller.Apply(this, ref local);
            if (!local.Visible)
                return;
            SpriteTransform world = parent.Combine(local);
            DrawSelf(spriteBatch, world);
            foreach (Node child in nodes.ToArray())
                child.Draw(spriteBatch, world);
        }

        internal virtual void DrawSelf(SpriteBatch spriteBatch, SpriteTransform world)
        {
        }

        internal virtual void Load(ContentManager content)
        {
            Controller?.Load(content);
            foreach (Node child in nodes)
                child.Load(content);
        }

        internal static string FormatColor(Color c)
        {
            return c.R + "," + c.G + "," + c.B + "," + c.A;
        }

        internal static Color ParseColor(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return Color.White;
            string[] parts = text.Split(',');
            byte[] v = { 255, 255, 255, 255 };
            for (int i = 0; i < parts.Length && i < 4; i++)
                v[i] = (byte)MathHelper.Clamp(float.Parse(parts[i].Trim(), CultureInfo.InvariantCulture), 0, 255);
            return new Color(v[0], v[1], v[2], v[3]);
        }
    }
}
