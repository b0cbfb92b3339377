// Replacement for Hound.Scene.SceneManager: runs one scene at a time, with a loading screen between scenes.
using Microsoft.Xna.Framework;

namespace Hound.Scene
{
    public class SceneManager : DrawableGameComponent
    {
        Scene current;
        Scene next;
        Scene loading;
        bool loadingStarted;

        public SceneManager(Game game) : base(game)
        {
        }

        public Scene LoadingScreen
        {
            get { return loading; }
            set { loading = value; loadingStarted = false; }
        }

        /// <summary>True while the loading screen runs and the next scene is being initialised.</summary>
        public bool IsLoadingScene { get; private set; }

        public void ChangeScene(Scene scene)
        {
            next = scene;
        }

        public override void Update(GameTime gameTime)
        {
            if (IsLoadingScene)
            {
                // The loading screen has had a frame; now the next scene initialises at once.
                Scene scene = next;
                next = null;
                if (scene != null)
                {
                    StandIn.WriteLine("scene: " + scene.GetType().Name);
                    current = scene;
                    scene.Start();
                }
                IsLoadingScene = false;
                // The new scene has its first update before it is first drawn.
                if (current != null && next == null)
                    current.UpdateAll(gameTime);
            }
            else if (next != null)
            {
                if (current != null)
                {
                    Scene old = current;
                    current = null;
                    old.Finish();
                }
                IsLoadingScene = true;
                if (loading != null)
                {
                    if (!loadingStarted)
                    {
                        loading.Start();
                        loadingStarted = true;
                    }
                    loading.UpdateAll(gameTime);
                }
            }
            else if (current != null)
            {
                current.UpdateAll(gameTime);
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (IsLoadingScene)
            {
                if (loading != null && loadingStarted)
                    loading.DrawAll(gameTime);
            }
            else if (current != null)
            {
                current.DrawAll(gameTime);
            }
            base.Draw(gameTime);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (current != null)
                {
                    Scene old = current;
                    current = null;
                    old.Finish();
                }
                if (loading != null && loadingStarted)
                {
                    loadingStarted = false;
                    loading.Finish();
                }
            }
            base.Dispose(disposing);
        }
    }
}
