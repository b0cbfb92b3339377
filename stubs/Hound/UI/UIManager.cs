// Replacement for Hound.UI.UIManager: runs and draws its UI scenes (tasks) and raises their events.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.UI
{
    public class UIManager : DrawableGameComponent
    {
        readonly List<UISceneAdapter> tasks = new List<UISceneAdapter>();
        readonly List<KeyValuePair<UIButtonNodeAdapter, UIPushEventArg>> pushEnds = new List<KeyValuePair<UIButtonNodeAdapter, UIPushEventArg>>();
        SpriteBatch batch;

        public UIManager(Game game) : base(game)
        {
        }

        /// <summary>Starts showing and running a UI scene (once; a scene runs in one manager at a time).</summary>
        public void AddTask(UISceneAdapter scene)
        {
            if (scene == null || tasks.Contains(scene))
                return;
            if (scene.Manager != null)
                scene.Manager.Remove(scene, false);
            tasks.Add(scene);
            scene.Manager = this;
            scene.Enter();
        }

        public void Clear()
        {
            foreach (UISceneAdapter scene in tasks)
                scene.Manager = null;
            tasks.Clear();
        }

        internal void Remove(UISceneAdapter scene, bool notify)
        {
            if (!tasks.Remove(scene))
                return;
            scene.Manager = null;
            if (notify)
                scene.Leave();
        }

        internal void Replace(UISceneAdapter from, UISceneAdapter to)
        {
            int index = tasks.IndexOf(from);
            if (index < 0 || from == to)
                return;
            tasks.RemoveAt(index);
            from.Manager = null;
            from.Leave();
            if (to == null)
                return;
            if (to.Manager != null)
                to.Manager.Remove(to, false);
            tasks.Insert(System.Math.Min(index, tasks.Count), to);
            to.Manager = this;
            to.Enter();
        }

        internal void QueuePushEnd(UIButtonNodeAdapter button, UIPushEventArg arg)
        {
            pushEnds.Add(new KeyValuePair<UIButtonNodeAdapter, UIPushEventArg>(button, arg));
        }

        public override void Update(GameTime gameTime)
        {
            // Pushes of the last update end now: IsPush drops and PushEndEvent runs.
            if (pushEnds.Count > 0)
            {
                KeyValuePair<UIButtonNodeAdapter, UIPushEventArg>[] ended = pushEnds.ToArray();
                pushEnds.Clear();
                foreach (KeyValuePair<UIButtonNodeAdapter, UIPushEventArg> pair in ended)
                {
                    UIPushEventArg arg = pair.Value;
                    pair.Key.RaisePushEnd(ref arg);
                }
            }
            // Scenes that appear during this update take input from the next one.
            foreach (UISceneAdapter scene in tasks.ToArray())
            {
                if (scene.Manager == this)
                    scene.UpdateInput();
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (tasks.Count > 0)
            {
                if (batch == null)
                    batch = new SpriteBatch(Game.GraphicsDevice);
                batch.Begin();
                foreach (UISceneAdapter scene in tasks)
                    scene.Draw(batch);
                batch.End();
            }
            base.Draw(gameTime);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Clear();
                pushEnds.Clear();
                if (batch != null)
                {
                    batch.Dispose();
                    batch = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
