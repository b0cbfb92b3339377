/*
 * A drawable game component tied to one Stage. When its content loads, it sizes a strip at 80% of
 * the viewport width, places it near the bottom centre and sets up a player-one pad trigger. On
 * unload it removes the "sd" command from the debug command host service, if one is registered,
 * and releases the pad. Update and Draw only defer to the base component.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Hound.Debug;
using Hound.Input;
using Hound.Utility;
using Abi_2_Library.Visualizer;

namespace Abi_2.Stage
{
    public class StageDebugTool : DrawableGameComponent
    {
        private DebugManager debugManager;

        public bool ShowLog { get; set; }

        StringBuilder logString = new StringBuilder(512);

        Stage stage;
        const int BarHeight = 8;
        const int BarPadding = 2;

        Vector2 position;
        int width;
        int height;

        PadTrigger pad;

        public StageDebugTool(Game game, Stage stage)
            : base(game)
        {
            this.stage = stage;
        }



        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            width = (int)(GraphicsDevice.Viewport.Width * 0.8f);
            // Six bars of BarHeight: 8 × 6 = 48 pixels.
            height = BarHeight * 6;

            Layout layout = new Layout(GraphicsDevice.Viewport);
            // Only one bar's height is passed as the placed size, not the full six-bar height.
            position = layout.Place(new Vector2(width, BarHeight), 0, 0.01f, Alignment.BottomCenter);

            // ショートカット初期化
            pad = new PadTrigger(Game, PlayerIndex.One);
            pad.Initialize();
            base.LoadContent();
         }

        protected override void UnloadContent()
        {
            // The host comes from game services; when none is registered, the unregister step is
            // skipped.
            IDebugCommandHost host = Game.Services.GetService(typeof(IDebugCommandHost)) as IDebugCommandHost;

            if (host != null)
                host.UnregisterCommand("sd");

            // ショートカット解放
            if (pad != null) { pad.Dispose(); pad = null; }

            base.UnloadContent();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }


        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
