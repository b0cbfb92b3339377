/*
 * Draws the stage-select scene's title image as a game component and offers a helper that draws
 * the return-to-title prompt with a small icon. LoadContent needs the GameInfoService: it loads
 * the parameters, font and textures into the component's own ContentManager, then picks and
 * measures the prompt text for single- or multi-player mode. Draw renders only the title;
 * DrawReturnTitle must be called separately and after LoadContent, because it uses the measured
 * text size. UnloadContent releases the textures, sprite batch and content manager.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Abi_2.PlayGame;
using Hound.Graphics;
using Abi_2_Library.Menu;

namespace Abi_2.StageSelect.Objects
{
    class Etc : DrawableGameComponent
    {
        private GameInfoService gameInfo;
        private ContentManager content;
        private GraphicsDevice graphicsDevice;

        private StageSelectParameters parameters;

        private SpriteBatch spriteBatch;
        private SpriteFontEx font;
        private Texture2D imageTex, uiTex;

        public bool UpdateEnable { get; set; }

        private string returnStr;
        private bool continueMenu;

        private Vector2 returnStrSize;

        public Etc(Game game, bool continueMenu)
            : base(game)
        {
            graphicsDevice = game.GraphicsDevice;

            UpdateEnable = true;

            this.continueMenu = continueMenu;
        }

        protected override void LoadContent()
        {
            // Without the service registered in Game.Services, loading stops with an exception,
            // because the text list and game mode both come from it.
            gameInfo = Game.Services.GetService(typeof(Abi_2.PlayGame.GameInfoService)) as GameInfoService;
            if (gameInfo == null)
                throw new Exception("ゲームの進行管理が取得できませんでした。");
            // A separate ContentManager lets UnloadContent release this component's assets without
            // unloading anything loaded through Game.Content.
            content = new ContentManager(Game.Services, Game.Content.RootDirectory);

            parameters = content.Load<StageSelectParameters>("StageSelect/Param/Parameters");

            spriteBatch = new SpriteBatch(graphicsDevice);

            font = content.Load<SpriteFontEx>("msuigothic");
            imageTex = content.Load<Texture2D>("StageSelect/Texture/select");
            uiTex = content.Load<Texture2D>("UI/Menu_01");

            // Multi-player mode shows the "unlockinfo5" text, and every other mode shows
            // "unlockinfo4".
            if (gameInfo.GameMode == GameMode.Multi)
                returnStr = gameInfo.TextList["unlockinfo5"];
            else
                returnStr = gameInfo.TextList["unlockinfo4"];
            // The text is measured once here; DrawReturnTitle subtracts this size so the text ends
            // at the given point.
            returnStrSize = font.MeasureString(returnStr);
            
            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            if (uiTex != null)
            {
                uiTex.Dispose();
                uiTex = null;
            }

            if (imageTex != null)
            {
                imageTex.Dispose();
                imageTex = null;
            }

            if (spriteBatch != null)
            {
                spriteBatch.Dispose();
                spriteBatch = null;
            }

            // Unload also releases the font and parameters loaded through this manager before the
            // manager itself is disposed.
            if (content != null)
            {
                content.Unload();
                content.Dispose();
                content = null;
            }
            base.UnloadContent();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public override void Update(GameTime gameTime)
        {
            if (!UpdateEnable)
            {
                base.Update(gameTime);
                return;
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();

            // タイトル画像表示
            spriteBatch.Draw(imageTex, parameters.SceneNameDst, parameters.SceneNameSrc, Color.White);

            spriteBatch.End();

            base.Draw(gameTime);
        }

        /*!
	    * @brief  ReturnTitle
	    * @return void
	    */
        public void DrawReturnTitle(Vector2 pos)
        {
            // pos is the bottom-right corner of the text. The 40x40 icon (cell 2 on the sheet)
            // sits 40 pixels to its left, centred on the text line. It begins and ends this
            // overlay's own sprite batch around the two draws.
            spriteBatch.Begin();
            SpriteBatchEx.DrawString(spriteBatch, font, returnStr, pos - returnStrSize, Color.White);
            spriteBatch.Draw(uiTex, pos - returnStrSize + new Vector2(-40.0f, returnStrSize.Y / 2.0f - 20.0f), new Rectangle(2 * 40, 0 * 40, 40, 40), Color.White);
            spriteBatch.End();
        }
    }
}
