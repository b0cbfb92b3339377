// Replacement for Hound.Scene.Scene: one screen of the game, run by the SceneManager with its own components.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Hound.Scene
{
    public abstract class Scene
    {
        readonly SceneManager sceneManager;
        readonly SceneComponentCollection components = new SceneComponentCollection();
        readonly HashSet<IGameComponent> initialized = new HashSet<IGameComponent>();

        protected Scene(SceneManager manager)
        {
            sceneManager = manager;
        }

        public Game Game
        {
            get { return sceneManager.Game; }
        }

        public Microsoft.Xna.Framework.Graphics.GraphicsDevice GraphicsDevice
        {
            get { return sceneManager.Game.GraphicsDevice; }
        }

        public SceneManager SceneManager
        {
            get { return sceneManager; }
        }

        public SceneComponentCollection Components
        {
            get { return components; }
        }

        public bool IsPause { get; set; }

        protected internal virtual void Initialize()
        {
        }

        protected internal virtual void Update(GameTime gametime)
        {
        }

        protected internal virtual void Draw(GameTime gametime)
        {
        }

        protected internal virtual void Dispose()
        {
        }

        // Components are initialised after the scene's own Initialize, and those added later before
        // their first update, so a component can rely on what the scene set up after adding it.
        void InitializeComponents()
        {
            foreach (IGameComponent component in components.ToArray())
            {
                if (initialized.Add(component))
                    component.Initialize();
            }
        }

        internal void Start()
        {
            Initialize();
            InitializeComponents();
        }

        internal void UpdateAll(GameTime gameTime)
        {
            Update(gameTime);
            InitializeComponents();
            IGameComponent[] list = components.ToArray();
            foreach (IUpdateable item in list.OfType<IUpdateable>().OrderBy(u => u.UpdateOrder))
            {
                if (item.Enabled && components.Contains((IGameComponent)item))
                    item.Update(gameTime);
            }
        }

        internal void DrawAll(GameTime gameTime)
        {
            Draw(gameTime);
            InitializeComponents();
            IGameComponent[] list = components.ToArray();
            foreach (IDrawable item in list.OfType<IDrawable>().OrderBy(d => d.DrawOrder))
            {
                if (item.Visible && components.Contains((IGameComponent)item))
                    item.Draw(gameTime);
            }
        }

        internal void Finish()
        {
            Dispose();
            components.Clear();
            initialized.Clear();
        }
    }
}
