// Replacement for Hound's SceneGraphManager: a drawable component holding root nodes and draw events; each frame it updates the node trees and draws them through every draw event's passes.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Hound.Graphics.SceneGraph
{
    public class SceneGraphManager : DrawableGameComponent
    {
        readonly List<SceneGraphNode> nodes = new List<SceneGraphNode>();
        readonly List<IDrawEvent> drawEvents = new List<IDrawEvent>();
        bool disposed;

        public SceneGraphManager(Game game)
            : base(game)
        {
        }

        public SceneGraphCamera CurrentCamera { get; set; }

        // The root nodes, in the order added.
        public IList<SceneGraphNode> Nodes
        {
            get { return nodes; }
        }

        public void AddNode(SceneGraphNode node)
        {
            if (node != null && !nodes.Contains(node))
                nodes.Add(node);
        }

        public void RemoveNode(SceneGraphNode node)
        {
            nodes.Remove(node);
        }

        public void AddDrawEvent(IDrawEvent drawEvent)
        {
            if (drawEvent != null && !drawEvents.Contains(drawEvent))
                drawEvents.Add(drawEvent);
        }

        public void RemoveDrawEvent(IDrawEvent drawEvent)
        {
            drawEvents.Remove(drawEvent);
        }

        public override void Update(GameTime gameTime)
        {
            foreach (SceneGraphNode node in nodes.ToArray())
            {
                if (!node.IsDisposed)
                    node.UpdateNode(null, gameTime);
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (IDrawEvent drawEvent in drawEvents.ToArray())
            {
                drawEvent.Prepare(this, gameTime);
                drawEvent.Draw(this, gameTime);
            }
            base.Draw(gameTime);
        }

        // Called by a draw event for each of its passes: draws every root node tree.
        public void Draw(GameTime gameTime, IDrawEvent drawEvent, int pass)
        {
            foreach (SceneGraphNode node in nodes.ToArray())
            {
                if (!node.IsDisposed)
                    node.DrawNode(null, gameTime, drawEvent, pass);
            }
        }

        // The nodes and draw events are not disposed: their owners do it.
        protected override void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                disposed = true;
                nodes.Clear();
                drawEvents.Clear();
                CurrentCamera = null;
            }
            base.Dispose(disposing);
        }
    }
}
