/*
 * Game component that stores a stage and, on content load, sizes a bar from the viewport, places
 * it at the bottom and creates a player-one pad trigger. On unload it removes the "sd" command
 * from any debug command host registered in Game.Services and disposes the pad. Update and Draw
 * only pass through to the base class.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Hound;
using Hound.Debug;
using Hound.Graphics;
using Hound.Input;
using Hound.Utility;


namespace Abi_2.Credit
{
    /// <summary>
    /// 各シーンのデバッグツール
    /// </summary>
    public class StageDebugTool : DrawableGameComponent
    {
        //---------------
        // 定数
        //---------------
        const int BarHeight = 8;
        const int BarPadding = 2;


        //---------------
        // デバッグ表示
        //---------------

        // デバッグコマンド
        DebugManager debugManager;

        // ステージ
        Stage stage;

        // ログの顔表示
        public bool ShowLog { get; set; }
        StringBuilder logString = new StringBuilder(512);

        // バーの位置・サイズ
        Vector2 position;
        int width;
        int height;

        // コントローラ
        PadTrigger pad;




        /// <summary>
        /// コンストラクタ
        /// </summary>
        public StageDebugTool(Game game, Stage stage)
            : base(game)
        {
            this.stage = stage;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// コンテンツ読み込み
        /// </summary>
        protected override void LoadContent()
        {
            // The bar spans 80% of the viewport width, for example 1024 pixels on a 1280-wide
            // viewport. Its height is six bar heights, 6 × 8 = 48.
            width = (int)(GraphicsDevice.Viewport.Width * 0.8f);
            height = BarHeight * 6;
            Layout layout = new Layout(GraphicsDevice.Viewport);
            // Layout places a box of the full bar width and a single BarHeight at the bottom of
            // the viewport, with a 0.01 offset. The height field is not used for this placement.
            position = layout.Place(new Vector2(width, BarHeight), 0, 0.01f, Alignment.Bottom);


            // コントローラ
            pad = new PadTrigger(Game, PlayerIndex.One);
            // Initialize is called directly, right after construction, before the trigger is used.
            pad.Initialize();

            base.LoadContent();
        }

        /// <summary>
        /// コンテンツ破棄
        /// </summary>
        protected override void UnloadContent()
        {
            // The host is looked up at unload time; if no host service is registered, the
            // unregister step is skipped.
            var host = (Game.Services.GetService(typeof(IDebugCommandHost))
                as IDebugCommandHost);
            if(host != null)
            {
                host.UnregisterCommand("sd");
            }
            if(pad != null) {
                pad.Dispose();
                pad = null;
            }

            base.UnloadContent();
        }

        /// <summary>
        /// Disposeイベント
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// 更新
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// 描画
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

    }
}
