/*
 * Draws the media player's visualization data as thin red bars, using a SpriteBatch and a blank
 * texture from the game's content. It draws one bar per frequency bin, each ending on the vertical
 * middle of the viewport, and one bar per sample around a line three quarters of the way down.
 * Update only stores the latest data, while Draw works from the data passed to it. The wire color
 * and threshold properties return fixed values, and CreateVisualizer is the factory that matches
 * the stage's CreateFunction delegate.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Abi_2_Library.Media;

namespace Abi_2.Visualizer
{
    /// <summary>
    /// テストビジュアリゼーション。
    /// </summary>
    public class TestVisualizer : Abi_2.Stage.Visualizer
    {
        #region プロパティ

        /// <summary>
        /// ワイヤーの色
        /// </summary>
        public override Color WireColor
        {
            get
            {
                // default(Color) has every component zero, which is transparent black.
                return default(Color);
            }
        }

        /// <summary>
        /// MGFに入る閾値。
        /// </summary>
        public override float MgfLevel
        {
            get
            {
                return 0.0f;
            }
        }

        #endregion

        /// <summary>
        /// メディアプレーヤから受け取ったビジュアリゼーションデータ。
        /// </summary>
        private VisualizationData visualizationdata;

        /// <summary>
        /// テクスチャ。
        /// </summary>
        private Texture2D texture;

        /// <summary>
        /// スプライトバッチ。
        /// </summary>
        private SpriteBatch spriteBatch;

        // ------------------------------------------------------------------------------------------

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public TestVisualizer(Game game)
            : base(game)
        {
        }

        #endregion

        // ------------------------------------------------------------------------------------------

        #region 基底クラスの実装

        /// <summary>
        /// コンテンツ読み込み。
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            texture = Game.Content.Load<Texture2D>("blank");
        }

        public override void Update(GameTime gameTime, VisualizationData visualizationdata)
        {
            // 自分の持っているビジュアリゼーションデータを更新
            this.visualizationdata = visualizationdata;
        }

        /// <summary>
        /// ビジュアリゼーションを描画する。
        /// </summary>
        /// <param name="gameTime">今回描画のための時刻。</param>
        /// <param name="visualizationdata">メディアプレーヤ提供のビジュアリゼーションデータ。</param>
        public override void Draw(GameTime gameTime, VisualizationData visualizationdata)
        {
            // The viewport is read on each draw, so the bar layout follows the current screen
            // size.
            Viewport viewport = spriteBatch.GraphicsDevice.Viewport;

            // スプライトバッチ開始
            spriteBatch.Begin();

            int x;
            int y;
            int width;
            int height;

            // フーリエ変換された音のデータ
            for (int i = 0; i < visualizationdata.Frequencies.Count; i++)
            {
                // 長方形のx座標を求める
                x = (viewport.Width * i) / visualizationdata.Frequencies.Count;

                // 長方形のy座標を求める
                y = (int)((viewport.Height / 2) -
                    ((visualizationdata.Frequencies[i] * viewport.Height) / 2));

                // 長方形の幅と高さを求める
                width = 1;
                // Height is half the viewport scaled by the bin value, and the y above places the
                // bar's bottom edge on the middle line. For example, with a viewport 720 high, a
                // value of 0.5 gives height 180 starting at y 180 and ending at 360. Integer
                // division spreads the bins across the width, so 1280 wide with 256 bins puts bin
                // i at x = 5·i.
                height = (int)((visualizationdata.Frequencies[i] * viewport.Height) / 2);

                // テクスチャを描画
                spriteBatch.Draw(texture, new Rectangle(x, y, width, height), Color.Red);
            }

            // サンプリングされた音のデータ
            for (int i = 0; i < visualizationdata.Samples.Count; i++)
            {
                // 長方形のx座標を求める
                x = (viewport.Width * i) / visualizationdata.Samples.Count;

                // 長方形の幅と高さを求める
                width = 1;

                // 正の値が入ってたら
                if (visualizationdata.Samples[i] > 0)
                {
                    // Positive bars start the sample's full height above the 75% line and are
                    // drawn at that same height, so they end on that line.
                    y = (int)((viewport.Height * 0.75f) -
                    ((visualizationdata.Samples[i] * viewport.Height)));

                    height = (int)((visualizationdata.Samples[i] * viewport.Height));
                }
                // 負の値が入ってたら
                else
                {
                    // Negative and zero samples start on the 75% line and hang downward. For
                    // example, with a viewport 720 high, a sample of -0.1 gives y 540 and height
                    // 72.
                    y = (int)(viewport.Height * 0.75f);

                    height = (int)((-1) * (visualizationdata.Samples[i] * viewport.Height));
                }

                // テクスチャを描画
                spriteBatch.Draw(texture, new Rectangle(x, y, width, height), Color.Red);
            }

            // スプライトバッチ終了
            spriteBatch.End();
        }
        #endregion

        /// <summary>
        /// このVisualizerを作成するための関数。
        /// </summary>
        /// <param name="game">ゲーム。</param>
        /// <returns>Visualizer。</returns>
        public static new Abi_2.Stage.Visualizer CreateVisualizer(Game game)
        {
            // The new modifier hides the base class's static CreateVisualizer. Callers therefore
            // reach this factory through the TestVisualizer type, as a CreateFunction delegate.
            return new TestVisualizer(game);
        }
    }
}
