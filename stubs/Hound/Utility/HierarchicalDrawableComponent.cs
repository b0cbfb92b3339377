// Replacement for Hound's HierarchicalDrawableComponent: a drawable component that initialises, updates, draws and disposes its own child components.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Hound.Utility
{
    public class HierarchicalDrawableComponent : DrawableGameComponent
    {
        readonly GameComponentCollection components = new GameComponentCollection();
        readonly HashSet<IGameComponent> initialized = new HashSet<IGameComponent>();
        bool isInitialized;
        bool disposed;

        public HierarchicalDrawableComponent(Game game)
            : base(game)
        {
            components.ComponentAdded += OnComponentAdded;
            components.ComponentRemoved += OnComponentRemoved;
        }

        // Child components: not in Game.Components; they run only through this component.
        public GameComponentCollection Components
        {
            get { return components; }
        }

        public override void Initialize()
        {
            isInitialized = true;
            foreach (IGameComponent child in Snapshot())
                InitializeChild(child);
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            List<IGameComponent> list = Snapshot();
            List<IUpdateable> order = new List<IUpdateable>();
            foreach (IGameComponent child in list)
            {
                if (child is IUpdateable u)
                    order.Add(u);
            }
            StableSort(order, (a, b) => a.UpdateOrder.CompareTo(b.UpdateOrder));
            foreach (IUpdateable child in order)
            {
                // A child removed by an earlier child during this frame is skipped.
                if (child.Enabled && components.Contains((IGameComponent)child))
                    child.Update(gameTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            List<IDrawable> order = new List<IDrawable>();
            foreach (IGameComponent child in Snapshot())
            {
                if (child is IDrawable d)
                    order.Add(d);
            }
            StableSort(order, (a, b) => a.DrawOrder.CompareTo(b.DrawOrder));
            foreach (IDrawable child in order)
            {
                if (child.Visible && components.Contains((IGameComponent)child))
                    child.Draw(gameTime);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // UnloadContent (run by the base) still sees the children; what is left is disposed after.
            base.Dispose(disposing);
            if (disposing && !disposed)
            {
                disposed = true;
                List<IGameComponent> list = Snapshot();
                components.Clear();
                foreach (IGameComponent child in list)
                {
                    if (child is IDisposable d)
                        d.Dispose();
                }
            }
        }

        void OnComponentAdded(object sender, GameComponentCollectionEventArgs e)
        {
            if (isInitialized)
                InitializeChild(e.GameComponent);
        }

        void OnComponentRemoved(object sender, GameComponentCollectionEventArgs e)
        {
            initialized.Remove(e.GameComponent);
        }

        void InitializeChild(IGameComponent child)
        {
            if (child != null && initialized.Add(child))
                child.Initialize();
        }

        List<IGameComponent> Snapshot()
        {
            return new List<IGameComponent>(components);
        }

        static void StableSort<T>(List<T> list, Comparison<T> compare)
        {
            for (int i = 1; i < list.Count; i++)
            {
                T item = list[i];
                int j = i - 1;
                while (j >= 0 && compare(list[j], item) > 0)
                {
                    list[j + 1] = list[j];
                    j--;
                }
                list[j + 1] = item;
            }
        }
    }
}
