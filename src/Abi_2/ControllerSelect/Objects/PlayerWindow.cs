/*
 * A DrawableGameComponent that draws one player's slot on a controller-selection screen: a panel,
 * a player-number label and, when the PlayerManager has an entry for that player, a controller
 * panel showing that controller's number. LoadContent loads the texture and layout parameters
 * through a private ContentManager and fetches PlayerManager from the game services, so it must
 * run before Draw. Draw picks every source and destination rectangle by indexing the parameter
 * arrays with the player index. UnloadContent releases the texture, the sprite batch and the
 * content manager.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Abi_2.Player;
using Abi_2_Library.Menu;

namespace Abi_2.ControllerSelect.Objects
{
    /// <summary>
    /// コントローラセレクトによるプレイヤー振り分けウィンドウ
    /// </summary>
    class PlayerWindow : DrawableGameComponent
    {
        ContentManager content;
        GraphicsDevice graphicsDevice;
        SpriteBatch spriteBatch;
        Texture2D imageTex;

        /// <summary>パラメータ</summary>
        ControllerSelectParameters parameters;

        /// <summary>描画するプレイヤーインデックス</summary>
        private PlayerIndex playerIndex;

        /// <summary>Window左上の座標</summary>
        public Vector2 position;

        /// <summary>プレイヤー管理</summary>
        private PlayerManager playerManager;

        /// <summary>コンストラクタ</summary>
        /// <param name="game">ゲーム</param>
        /// <param name="playerIndex">プレイヤーインデックス</param>
        public PlayerWindow(Game game, PlayerIndex playerIndex)
            : base(game)
        {
            // The device is captured here because LoadContent creates the SpriteBatch from it.
            this.graphicsDevice = game.GraphicsDevice;
            this.playerIndex = playerIndex;

            // Only players One and Two get a position; Three and Four keep the default
            // Vector2.Zero.
            switch (playerIndex)
            {
                case PlayerIndex.One:
                    position = new Vector2(128, 256);
                    break;
                case PlayerIndex.Two:
                    position = new Vector2(960, 256);
                    break;
            }
        }
        #region コンテントの読み込み解放
        /// <summary>
        /// コンテントの読み込み
        /// </summary>
        protected override void LoadContent()
        {
            // A private ContentManager lets UnloadContent unload just this window's assets without
            // touching Game.Content.
            content = new ContentManager(Game.Services, Game.Content.RootDirectory);

            spriteBatch = new SpriteBatch(graphicsDevice);

            imageTex = content.Load<Texture2D>("ControllerSelect/Texture/controller");
            // The parameter arrays loaded here are indexed by player index in Draw, so they need
            // an entry for each index this window is created with.
            parameters = content.Load<ControllerSelectParameters>("ControllerSelect/Param/Parameters");

            // PlayerManagerを取得.
            playerManager = Game.Services.GetService(typeof(PlayerManager)) as PlayerManager;
            // Draw dereferences playerManager every frame, so a missing service fails here at load
            // time.
            if (playerManager == null)
            {
                throw new Exception("プレイヤーマネージャの取得に失敗しました。");
            }

            base.LoadContent();
        }

        /// <summary>
        /// コンテントの解放
        /// </summary>
        protected override void UnloadContent()
        {
            // Each field is nulled after release so a second UnloadContent call skips it; the
            // content manager is unloaded last.
            if (imageTex != null) { imageTex.Dispose(); imageTex = null; }

            if (spriteBatch != null) { spriteBatch.Dispose(); spriteBatch = null; }

            if (content != null)
            {
                content.Unload();
                content.Dispose();
                content = null;
            }

            base.UnloadContent();
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #endregion


        #region Update メソッド


        /// <summary>
        /// ゲームのロジックを、ゲームタイム単位で進行させます。
        /// </summary>
        /// <param name="gameTime">ゲーム時間のスナップショット。</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
        #endregion


        #region Draw メソッド


        /// <summary>
        /// ゲーム画面の描画を行います。
        /// </summary>
        /// <param name="gameTime">ゲーム時間のスナップショット。</param>
        public override void Draw(GameTime gameTime)
        {
            // PlayerIndex.One is 0 and Two is 1, so for Two this selects PanelDst[1],
            // PlayerStrDst[1] and PlayerStrSrc[1].
            int idx = (int)playerIndex;

            spriteBatch.Begin();

            // プレイヤー表示用パネル.
            spriteBatch.Draw(imageTex, parameters.PanelDst[idx], parameters.PanelSrc, Color.White);

            // プレイヤー番号表示の文字.
            spriteBatch.Draw(imageTex, parameters.PlayerStrDst[idx], parameters.PlayerStrSrc[idx], Color.White);

            // プレイヤー番号に対応したコントローラが入っている場合にコントローラ番号を表示.
            if (playerManager.PlayerInfo[idx] != null)
            {
                // コントローラパネルを表示.
                spriteBatch.Draw(imageTex, parameters.PlayerControllerDst[idx], parameters.ControllerSrc, Color.White);
                
                // コントローラの番号を表示.
                int conIdx = (int)playerManager.PlayerInfo[idx].Index;
                // The digit is placed at the controller panel's destination plus ControllerIdOfs,
                // and its source comes from the controller's own index, e.g. controller Three
                // gives conIdx 2 and ControllerIdSrc[2].
                spriteBatch.Draw(imageTex, parameters.PlayerControllerDst[idx] + parameters.ControllerIdOfs, parameters.ControllerIdSrc[conIdx], Color.White);
            }

            // End flushes all sprites queued since Begin.
            spriteBatch.End();
            

            base.Draw(gameTime);
        }
        #endregion

        /// <summary>
        /// PlayerIndexの入れ替え
        /// </summary>
        public void ChangePlayerAssign()
        {

        }
    }
}
