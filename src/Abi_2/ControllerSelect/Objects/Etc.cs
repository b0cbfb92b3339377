/*
 * Draws the controller-select screen's title as one sprite cut from the controller texture and
 * placed by rectangles read from a parameters asset. Draw uses the sprite batch, texture and
 * parameters that LoadContent creates, so LoadContent must run first. UnloadContent releases those
 * resources again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Hound.Graphics;
using Abi_2.PlayGame;
using Abi_2_Library.Menu;


namespace Abi_2.ControllerSelect.Objects
{
    //------------------
    // その他の表示物
    //			- タイトル
    //------------------
    class Etc : DrawableGameComponent
    {
        const int SceneNameTx = 0;
        const int SceneNameTy = 0;
        const int SceneNameTw = 608;
        const int SceneNameTh = 64;
        const int SceneNamePx = 336;
        const int SceneNamePy = 32;


        GameInfoService gameInfo;
        ContentManager content;
        GraphicsDevice graphicsDevice;
        SpriteBatch spriteBatch;


        // フォント
        SpriteFontEx font;

        // 画像テクスチャ
        Texture2D imageTex;
        Texture2D uiTex;

        // パラメータ
        ControllerSelectParameters parameters;



        // タイトルへ戻る
        string returnTitleStr;



        public Etc(Game game)
            : base(game)
        {
            // The device is cached here because LoadContent creates the sprite batch from it.
            graphicsDevice = game.GraphicsDevice;
        }


        /// <summary>
        /// コンテンツ読み込み
        /// </summary>
        protected override void LoadContent()
        {
            // ゲーム進行管理
            gameInfo = Game.Services.GetService(typeof(GameInfoService))
                as GameInfoService;
            // The game-progress service must be registered in Game.Services before this component
            // loads; without it, loading stops with an exception rather than failing later on the
            // text lookup.
            if(gameInfo == null) {
                throw new Exception("ゲームの進行管理が取得できませんでした。");
            }


            // A private ContentManager over the game's content root lets UnloadContent release
            // this component's assets without touching those loaded through Game.Content.
            content = new ContentManager(Game.Services, Game.Content.RootDirectory);
            spriteBatch = new SpriteBatch(graphicsDevice);

            // フォント
            font = content.Load<SpriteFontEx>("msuigothic");


            // 画像
            imageTex = content.Load<Texture2D>("ControllerSelect/Texture/controller");
            uiTex = content.Load<Texture2D>("UI/Menu_01");



            // パラメータ読み込み
            parameters =
                content.Load<ControllerSelectParameters>("ControllerSelect/Param/Parameters");





            // 説明
            returnTitleStr = gameInfo.TextList["help_return"];



            base.LoadContent();
        }

        /// <summary>
        /// コンテンツ破棄
        /// </summary>
        protected override void UnloadContent()
        {
            // Each resource is disposed and its field set to null, so a repeated unload skips
            // whatever is already gone.
            if(uiTex != null) {
                uiTex.Dispose();
                uiTex = null;
            }
            if(imageTex != null) {
                imageTex.Dispose();
                imageTex = null;
            }
            if(spriteBatch != null) {
                spriteBatch.Dispose();
                spriteBatch = null;
            }

            // Unload releases every asset this manager loaded, including the font and parameters,
            // before the manager itself is disposed.
            if(content != null) {
                content.Unload();
                content.Dispose();
                content = null;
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
            // The batch begins with default states, and the title is drawn untinted from the
            // ScreenTitleSrc region of the controller texture into ScreenTitleDst. Both rectangles
            // come from the parameters asset, so content sets the placement, not code.
            spriteBatch.Begin();

            // タイトル
            spriteBatch.Draw(imageTex, parameters.ScreenTitleDst, parameters.ScreenTitleSrc, Color.White);


            spriteBatch.End();


            base.Draw(gameTime);
        }

    }
}
