// Stand-in for XNA 3.1 Game: runs the frame loop over the input script (see the README) with fixed 1/60 s steps.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        readonly List<IGameComponent> notYetInitialized = new List<IGameComponent>();
        readonly List<IUpdateable> updateables = new List<IUpdateable>();
        readonly List<IDrawable> drawables = new List<IDrawable>();
        readonly GameTime gameTime = new GameTime();
        IGraphicsDeviceManager graphicsDeviceManager;
        IGraphicsDeviceService graphicsDeviceService;
        bool initialized;
        bool contentLoaded;
        bool exitRequested;
        bool disposed;

        public Game()
        {
            Services = new GameServiceContainer();
            Components = new GameComponentCollection();
            Components.ComponentAdded += ComponentAdded;
            Components.ComponentRemoved += ComponentRemoved;
            Content = new ContentManager(Services);
        }

        public GameComponentCollection Components { get; }

        public GameServiceContainer Services { get; }

        public ContentManager Content { get; set; }

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                if (graphicsDeviceService == null)
                    graphicsDeviceService = Services.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
                return graphicsDeviceService?.GraphicsDevice;
            }
        }

        public TimeSpan TargetElapsedTime { get; set; } = TimeSpan.FromTicks(166667);

        public bool IsFixedTimeStep { get; set; } = true;

        /// <summary>
        /// Always true in this stub, whereas XNA reports whether the game window has focus.
        /// </summary>
        public bool IsActive
        {
            get { return true; }
        }

        public void Run()
        {
            graphicsDeviceManager = Services.GetService(typeof(IGraphicsDeviceManager)) as IGraphicsDeviceManager;
            graphicsDeviceManager?.CreateDevice();
            Initialize();
            initialized = true;

            TextReader reader = StandIn.Input;
            bool fast = Console.IsInputRedirected || reader != Console.In;
            InputScript script = new InputScript(reader, !fast);
            Stopwatch clock = Stopwatch.StartNew();
            long frame = 0;

            while (!exitRequested)
            {
                // Unlike XNA, the run also ends once the input script's NextFrame returns false.
                if (!script.NextFrame())
                    Exit();
                Hooks.PumpGuide();

                // Every frame advances by exactly TargetElapsedTime, real time included, and
                // IsRunningSlowly stays false whatever IsFixedTimeStep holds. XNA measures real
                // time and, with a variable step, game time too.
                gameTime.ElapsedGameTime = TargetElapsedTime;
                gameTime.TotalGameTime += TargetElapsedTime;
                gameTime.ElapsedRealTime = TargetElapsedTime;
                gameTime.TotalRealTime += TargetElapsedTime;
                gameTime.IsRunningSlowly = false;
                Update(gameTime);

                Hooks.BeginFrame();
                if (BeginDraw())
                {
                    Draw(gameTime);
                    EndDraw();
                }

                frame++;
                // Frames are paced to real time only when the script is typed at the console.
                // Redirected or replaced input runs frames back to back.
                if (!fast)
                {
                    TimeSpan due = TimeSpan.FromTicks(TargetElapsedTime.Ticks * frame);
                    TimeSpan wait = due - clock.Elapsed;
                    if (wait > TimeSpan.Zero)
                        Thread.Sleep(wait);
                }
            }
        }

        public void Exit()
        {
            exitRequested = true;
        }

        protected virtual void Initialize()
        {
            // Components added while these initialise join the list and are initialised too.
            while (notYetInitialized.Count != 0)
            {
                IGameComponent component = notYetInitialized[0];
                notYetInitialized.RemoveAt(0);
                component.Initialize();
            }
            initialized = true;
            // Content loads only here. Unlike XNA, no device created, reset or disposing events
            // are followed, so content is not reloaded after a device change.
            if (GraphicsDevice != null && !contentLoaded)
            {
                contentLoaded = true;
                LoadContent();
            }
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
            // A copy, so components may be added or removed while others update.
            foreach (IUpdateable component in updateables.ToArray())
                if (component.Enabled)
                    component.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (IDrawable component in drawables.ToArray())
                if (component.Visible)
                    component.Draw(gameTime);
        }

        protected virtual bool BeginDraw()
        {
            return graphicsDeviceManager == null || graphicsDeviceManager.BeginDraw();
        }

        protected virtual void EndDraw()
        {
            graphicsDeviceManager?.EndDraw();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed || !disposing)
                return;
            disposed = true;
            if (contentLoaded)
            {
                contentLoaded = false;
                UnloadContent();
            }
            IGameComponent[] components = new IGameComponent[Components.Count];
            Components.CopyTo(components, 0);
            foreach (IGameComponent component in components)
                (component as IDisposable)?.Dispose();
            Content?.Dispose();
            (graphicsDeviceManager as IDisposable)?.Dispose();
        }

        void ComponentAdded(object sender, GameComponentCollectionEventArgs e)
        {
            // Once the game has initialised, a new component is initialised as it is added.
            if (initialized)
                e.GameComponent.Initialize();
            else
                notYetInitialized.Add(e.GameComponent);

            if (e.GameComponent is IUpdateable updateable)
            {
                InsertUpdateable(updateable);
                updateable.UpdateOrderChanged += UpdateOrderChanged;
            }
            if (e.GameComponent is IDrawable drawable)
            {
                InsertDrawable(drawable);
                drawable.DrawOrderChanged += DrawOrderChanged;
            }
        }

        void ComponentRemoved(object sender, GameComponentCollectionEventArgs e)
        {
            if (!initialized)
                notYetInitialized.Remove(e.GameComponent);
            if (e.GameComponent is IUpdateable updateable)
            {
                updateables.Remove(updateable);
                updateable.UpdateOrderChanged -= UpdateOrderChanged;
            }
            if (e.GameComponent is IDrawable drawable)
            {
                drawables.Remove(drawable);
                drawable.DrawOrderChanged -= DrawOrderChanged;
            }
        }

        void UpdateOrderChanged(object sender, EventArgs e)
        {
            IUpdateable updateable = (IUpdateable)sender;
            updateables.Remove(updateable);
            InsertUpdateable(updateable);
        }

        void DrawOrderChanged(object sender, EventArgs e)
        {
            IDrawable drawable = (IDrawable)sender;
            drawables.Remove(drawable);
            InsertDrawable(drawable);
        }

        // Inserted after every component of the same order or lower, so equal orders keep the order of addition.
        void InsertUpdateable(IUpdateable updateable)
        {
            int index = updateables.Count;
            while (index > 0 && updateables[index - 1].UpdateOrder > updateable.UpdateOrder)
                index--;
            updateables.Insert(index, updateable);
        }

        void InsertDrawable(IDrawable drawable)
        {
            int index = drawables.Count;
            while (index > 0 && drawables[index - 1].DrawOrder > drawable.DrawOrder)
                index--;
            drawables.Insert(index, drawable);
        }
    }
}
