/*
 * Draws a full-screen black texture whose opacity follows a fade level measured in milliseconds.
 * Update moves the level toward 0 for FadeIn or toward FadeTime for FadeOut by each frame's
 * elapsed milliseconds, and sets IsFade while the level is moving. Draw turns the level into an
 * alpha with GetAlphaTex. LoadContent must run before Draw, because it creates the sprite batch
 * and loads the texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace Abi_2.Utility
{
	public class FadeComponent : DrawableGameComponent
	{
        private float fadeTime = 1000;
        /// <summary>
        /// Starts equal to the default fadeTime, so a new component is fully opaque until it fades
        /// in.
        /// </summary>
        private float fadelevel = 1000;
        public float FadeTime
        {
            set
            {
                fadeTime = value;
            }
            get
            {
                return fadeTime;
            }
        }
        public float FadeLevel
        {
            set
            {
                fadelevel = value;
            }
            get
            {
                return fadelevel;
            }
        }

        private Texture2D blackMatImage;
        private SpriteBatch spriteBatch;
        private ContentManager content;

        public FadeType FadeType { get; set; }

        /// <summary>
        /// Starts false. Update sets it true on each frame that moves the level and false on the
        /// first frame that finds the level already at its target.
        /// </summary>
        public bool IsFade { get; private set; }

        /// <summary>
        /// True while any black is drawn, that is, while the alpha from GetAlphaTex is above 0.
        /// </summary>
        public bool IsEffect { get { return GetAlphaTex() != 0; } }

        public FadeComponent(Game game) : base(game)
        {
        }

        #region LoadContent

        protected override void LoadContent()
        {
            content = new ContentManager(Game.Services);
            content.RootDirectory = Game.Content.RootDirectory;

            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            blackMatImage = content.Load<Texture2D>("Image/Black01");
            base.LoadContent();
        }

        #endregion

        #region UnloadContent

        protected override void UnloadContent()
        {
            if (blackMatImage != null)
            {
                blackMatImage.Dispose();
                blackMatImage = null;
            }

            if (spriteBatch != null)
            {
                spriteBatch.Dispose();
                spriteBatch = null;
            }

            if (content != null)
            {
                content.Unload();
                content.Dispose();
                content = null;
            }

            base.UnloadContent();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region Update

		public override void Update(GameTime gameTime)
		{
            if (FadeType == Abi_2.Utility.FadeType.FadeIn)
            {
                if (fadelevel > 0)
                {
                    IsFade = true;
                    // Clamped at 0 so the alpha never goes negative.
                    fadelevel -= gameTime.ElapsedGameTime.Milliseconds;
                    if (fadelevel <0)
                    {
                        fadelevel = 0;
                    }
                }
                else
                {
                    IsFade = false;
                }
            }
            else if(FadeType == Abi_2.Utility.FadeType.FadeOut)
            {
                // Fade-out counts up to fadeTime and is clamped there, so the alpha stops at 255.
                if (fadelevel < fadeTime)
                {
                    IsFade = true;
                    fadelevel += gameTime.ElapsedGameTime.Milliseconds;
                    if (fadelevel > fadeTime)
                    {
                        fadelevel = fadeTime;
                    }
                }
                else
                {
                    IsFade = false;
                }
            }

			base.Update(gameTime);
		}

        #endregion

        #region Draw
        public override void Draw(GameTime gameTime)
		{
            GraphicsDevice graphics = Game.GraphicsDevice;
            int col = GetAlphaTex();
            //画面全体を黒にする
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.SaveState);
			spriteBatch.Draw(blackMatImage,
				new Rectangle(0, 0, graphics.Viewport.Width, graphics.Viewport.Height),
				new Color((byte)255, (byte)255, (byte)255, (byte)col));  
			spriteBatch.End();
			base.Draw(gameTime);
		}
        #endregion

        private int GetAlphaTex()
        {
            // Linear map from level to alpha, truncated toward zero: with fadeTime 1000, level 500
            // gives 127 (from 127.5) and level 1000 gives 255.
            return (int)(255.0f / fadeTime * fadelevel);
        }
    }
}
