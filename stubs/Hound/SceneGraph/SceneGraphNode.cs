// Replacement for Hound's SceneGraphNode: a node with children whose AbsoluteTransform is its local transform composed with its parent's, updated and drawn through its manager.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Hound.Graphics.SceneGraph
{
    public class SceneGraphNode : IDisposable
    {
        readonly List<SceneGraphNode> children = new List<SceneGraphNode>();
        Matrix absolute = Matrix.Identity;

        public SceneGraphNode(SceneGraphManager manager)
        {
            SceneGraphManager = manager;
            Position = Vector3.Zero;
            Rotation = Quaternion.Identity;
            Scale = Vector3.One;
        }

        public SceneGraphManager SceneGraphManager { get; private set; }

        public SceneGraphNode Parent { get; private set; }

        public IList<SceneGraphNode> Children
        {
            get { return children; }
        }

        public IController Controller { get; set; }

        public Vector3 Position { get; set; }

        public Quaternion Rotation { get; set; }

        public Vector3 Scale { get; set; }

        public bool IsDisposed { get; private set; }

        // Scale, then rotation, then translation by Position.
        public Matrix Transform
        {
            get
            {
                return Matrix.CreateScale(Scale) * Matrix.CreateFromQuaternion(Rotation)
                    * Matrix.CreateTranslation(Position);
            }
        }

        // Set to Transform at the start of each update; an override may change it before calling
        // base.Update, which then composes it with the parent's (child x parent).
        public Matrix AbsoluteTransform
        {
            get { return HasUpdated ? absolute : Transform; }
            set { absolute = value; }
        }

        internal bool HasUpdated { get; private set; }

        // A node may be added under several parents; it is updated under each, the last one
        // winning, and Parent is the last parent it was added to.
        public void AddChild(SceneGraphNode child)
        {
            if (child == null)
                throw new ArgumentNullException("child");
            child.CheckParent(this);
            if (!children.Contains(child))
                children.Add(child);
            child.Parent = this;
        }

        public void RemoveChild(SceneGraphNode child)
        {
            if (children.Remove(child) && child.Parent == this)
                child.Parent = null;
        }

        // Called by AddChild with the new parent; an override throws to refuse it.
        public virtual void CheckParent(SceneGraphNode parent)
        {
        }

        internal void UpdateNode(SceneGraphNode parent, GameTime gametime)
        {
            absolute = Transform;
            HasUpdated = true;
            if (Controller != null)
                Controller.UpdateNode(this, gametime);
            Update(parent, gametime);
        }

        internal void DrawNode(SceneGraphNode parent, GameTime gametime, IDrawEvent drawevent, int pass)
        {
            Draw(parent, gametime, drawevent, pass);
        }

        protected virtual void Update(SceneGraphNode parent, GameTime gametime)
        {
            if (parent != null)
                absolute = absolute * parent.AbsoluteTransform;
            foreach (SceneGraphNode child in children.ToArray())
                child.UpdateNode(this, gametime);
        }

        protected virtual void Draw(SceneGraphNode parent, GameTime gametime, IDrawEvent drawevent, int pass)
        {
            foreach (SceneGraphNode child in children.ToArray())
                child.DrawNode(this, gametime, drawevent, pass);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Children are not disposed here: their owners dispose them.
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                IsDisposed = true;
                children.Clear();
            }
        }
    }
}
