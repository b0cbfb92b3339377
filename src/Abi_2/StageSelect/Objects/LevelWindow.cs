/*
 * Draws the difficulty label for the stage select screen, scaled about its centre, and adds two
 * arrows while it is fully open. OpenWindow and CloseWindow only set a state. Update then grows or
 * shrinks the scale at 0.0075 per millisecond until it reaches 1, which gives Visible, or 0, which
 * gives Hide. Level chooses which source rectangle from the loaded parameters is drawn.
 */
using Abi_2.PlayGame;
using Abi_2_Library.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Abi_2.StageSelect.Objects
{
    internal class LevelWindow : DrawableGameComponent
    {
        /// <summary>
        /// Update acts only on Small (shrinking) and Big (growing); Draw checks only for Visible.
        /// </summary>
        public enum State 
        {
            Visible, 
            Hide, 
            Small, 
            Big, 
            Max, 
        }


        //等自機数の表示座標、大きさ
        private const int levelTx = 384;
        private const int levelTy = 128;
        private const int levelTw = 192;
        private const int levelTh = 48;

        //等倍時の位置
        private const int levelPx = 248;
        private const int levelPy = 608;

        //難易度ごとの表示変更量
        private const int levelOx = 0;
        private const int levelOy = 64;

        public GameDifficultyType Level { get; set; }

        public bool UpdateEnable { get; set; }

        /// <summary>
        /// Starts as Max, which Update leaves alone and Draw treats as not visible, with scale at 0
        /// until OpenWindow is called.
        /// </summary>
        private State state = State.Max; 

        ContentManager            content;
        GraphicsDevice graphicsDevice;
        SpriteBatch               spriteBatch;
        StageSelectParameters     parameters;
        Texture2D                 blank;
        Texture2D                 imageTex;
        float                     scale;

        public LevelWindow(Game game):base(game)
        {
            graphicsDevice = game.GraphicsDevice;
            Level = GameDifficultyType.Normal; 
            UpdateEnable = true; 
        }

        protected override void LoadContent()
        {
            // Its own content manager, so UnloadContent releases only this window's assets.
            content = new ContentManager(Game.Services, Game.Content.RootDirectory);
            spriteBatch = new SpriteBatch(graphicsDevice);
            // Supplies the source and destination rectangles used in Draw.
            parameters = content.Load<StageSelectParameters>("StageSelect/Param/Parameters");

            blank      = content.Load<Texture2D>("blank");
            imageTex   = content.Load<Texture2D>("StageSelect/Texture/select");
            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            if (imageTex != null)
            {
                imageTex.Dispose();
                imageTex = null;
            }
            if (blank != null)
            {
                blank.Dispose();
                blank = null;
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

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public override void Update(GameTime gameTime)
        {
            // While disabled, the scale animation freezes where it is but base.Update still runs.
            if (UpdateEnable == false)
            {
                base.Update(gameTime);
                return;
            }

            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            switch (state)
            {
                case State.Small:
                    {
                        // At 16 ms per frame the scale changes by 0.12 per frame, so a full open
                        // or close takes about 133 ms, which is 9 frames.
                        scale -= 0.0075f * elapsedTime;
                        // Clamped to 0 before switching to Hide, so Draw never receives a negative
                        // scale.
                        if (scale <= 0.0f)
                        {
                            scale = 0.0f;
                            state = State.Hide;
                        }
                    }
                    break;

                case State.Big:
                    {
                        scale += 0.0075f * elapsedTime;
                        if (scale >= 1.0f)
                        {
                            scale = 1.0f;
                            state = State.Visible;
                        }
                    }
                    break;
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();

            //'設定'を表示
            Rectangle src = parameters.MusicaLevelSrc[(int)Level];
            // Drawn in every state; the origin at the source centre makes the label shrink and
            // grow around that point.
            spriteBatch.Draw(imageTex, parameters.MusicaLevelDst, src, Color.White, MathHelper.ToRadians(0), new Vector2(src.Width / 2, src.Height / 2), scale, 0, 0);

            // Arrows appear only when fully open; the first is hidden at Easy and the second at
            // Hard.
            if (state == State.Visible)
            {
                //矢印を表示
                if (Level != GameDifficultyType.Easy)
                {
                    spriteBatch.Draw(imageTex, parameters.MusicaLevelCurDst[0], parameters.MusicaLevelCurSrc[0], Color.White);
                }
                if (Level != GameDifficultyType.Hard)
                {
                    spriteBatch.Draw(imageTex, parameters.MusicaLevelCurDst[1], parameters.MusicaLevelCurSrc[1], Color.White);
                }
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Shrinks from the current scale; calling it while hidden sets Small, and the next Update
        /// returns to Hide.
        /// </summary>
        public void CloseWindow()
        {
            state = State.Small;
        }

        /// <summary>
        /// Grows from the current scale, so a window closed halfway reopens from there.
        /// </summary>
        public void OpenWindow()
        {
            state = State.Big;
        }

        public State GetState()
        {
            return state;
        }
    }
}
