/*
 * Renders every credit definition into one offscreen surface, one 32-pixel row per definition in
 * array order, and hands the result out as a texture. Each row's text is looked up in the game
 * info text list using the definition's String as the key, then drawn light gray with a one-pixel
 * black outline over a band whose color comes from the definition's color type. The constructor
 * needs a GameInfoService already registered; Draw fills the surface, GetTexture returns it, and
 * Dispose releases the assets.
 */
using System;
using Abi_2.PlayGame;
using Abi_2_Library.Credit;
using Abi_2_Library.Graphics;
using Hound.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Credit {
	public class StringTextureManager {
		/// <summary>
		/// Row size in pixels: the surface is 1024 wide and StringHight times the definition count
		/// tall, e.g. 10 definitions give 1024×320, and row i starts at y = i × 32.
		/// </summary>
		private const int StringWidth = 1024;
		private const int StringHight = 32;

		private GraphicsDevice graphicsDevice;
		private ContentManager content;
		private SpriteBatch spriteBatch;
		private SpriteFontEx font;
		private RenderSurface rsTexture;
		private Texture2D blank;
		private CreditScoreDefinition[] difinition;
		private GameInfoService gameInfo;

		public StringTextureManager(Game game, CreditScoreDefinition[] difinition) {
			this.difinition = difinition;

			gameInfo = game.Services.GetService(typeof(GameInfoService)) as GameInfoService;
			if(gameInfo == null)
				throw new Exception("ゲームの進行管理が取得できませんでした。");
			graphicsDevice = game.GraphicsDevice;
			// A private ContentManager, so Dispose can unload just the font and blank texture
			// loaded here.
			content = new ContentManager(game.Services, game.Content.RootDirectory);
			spriteBatch = new SpriteBatch(graphicsDevice);

			font = content.Load<SpriteFontEx>("msuigothic");
			
			rsTexture = new RenderSurface(game.GraphicsDevice, StringWidth, StringHight * difinition.Length);

			blank = content.Load<Texture2D>("blank");
		}

		public void Dispose() {
			if(blank != null) {
				blank.Dispose();
				blank = null;
			}

			if(rsTexture != null) {
				rsTexture.Dispose();
				rsTexture = null;
			}
			if(spriteBatch != null) {
				spriteBatch.Dispose();
				spriteBatch = null;
			}
			if(content != null) {
				content.Unload();
				content.Dispose();
				content = null;
			}
		}

		private class ReserveInfo {
			public bool Reserve = false;
			public string String;
			public Color Color = Color.Black;
			public int Key = -1;
		}

		public void Draw() {
			rsTexture.Begin(true);

			spriteBatch.Begin();

			for(int i = 0; i < difinition.Length; i++) {
				// Rows with no key get neither a band nor text.
				if(String.IsNullOrEmpty(difinition[i].String))
					continue;

				string drawString = gameInfo.TextList[difinition[i].String];
				Color blackColor = new Color(0, 0, 0, 225);
				Color whiteColor = new Color(224, 224, 224, 255);
				Color bergundiColor = new Color(160, 0, 0, 225);
				Color blueColor = new Color(0, 0, 160, 225);
				Color greenColor = new Color(0, 160, 0, 225);
				Color yellowColor = new Color(160, 160, 0, 225);
				Color employedColor = new Color(255, 255, 255, 225);

				// Color types not matched below keep a white band.
				Color bkColor = Color.White;

				if(difinition[i].color == CreditStageColorType.BACK_BERGUNDI)
					bkColor = bergundiColor;
				else if(difinition[i].color == CreditStageColorType.BACK_GREEN)
					bkColor = greenColor;
				else if(difinition[i].color == CreditStageColorType.BACK_BLUE)
					bkColor = blueColor;
				else if(difinition[i].color == CreditStageColorType.BACK_YELLOW)
					bkColor = yellowColor;
				else if(difinition[i].color == CreditStageColorType.BACK_BLACK)
					bkColor = blackColor;
				else if(difinition[i].color == CreditStageColorType.BACK_WHITE)
					bkColor = employedColor;

				spriteBatch.Draw(
					blank,
					new Rectangle(0, i * StringHight, StringWidth, StringHight),
					bkColor);

				// Text starts two pixels above the row top, e.g. row 3 gives dstY = 94.
				int dstY = (i * StringHight) - 2;

				// Four black copies shifted one pixel up, down, left and right are drawn before
				// the gray copy, so the gray lands on top and the black shows only as an outline.
				SpriteBatchEx.DrawString(spriteBatch, font, drawString, new Vector2(0, dstY - 1), Color.Black);
				SpriteBatchEx.DrawString(spriteBatch, font, drawString, new Vector2(0, dstY + 1), Color.Black);
				SpriteBatchEx.DrawString(spriteBatch, font, drawString, new Vector2(-1, dstY), Color.Black);
				SpriteBatchEx.DrawString(spriteBatch, font, drawString, new Vector2(1, dstY), Color.Black);

				SpriteBatchEx.DrawString(spriteBatch, font, drawString, new Vector2(0, dstY), whiteColor);
			}

			spriteBatch.End();

			rsTexture.End(true);
		}

		public Texture2D GetTexture() {
			return rsTexture.GetTexture();
		}
	}
}
