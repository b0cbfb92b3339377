/*
 * Animates a sprite scene to the music and draws it through an off-screen surface. LoadContent
 * loads the scene asset, recolors some of its nodes, gives one falling sprite a first path, and
 * collects the direct children of the "Root" node. On each Update, that falling sprite gets a
 * fresh random-looking path once its timeline ends, and the collected nodes' times advance in
 * proportion to the loudest frequency bin. Draw renders the sprite manager into a 1280x720
 * surface, then copies it to the screen at reduced brightness. Private helpers reduce the
 * visualization data to clamped maximum, minimum and average values, and draw frequency and sample
 * bars.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Hound.Graphics;
using Hound.Graphics.Sprite;

using Abi_2_Library.Media;
using Abi_2_Library.Graphics;

namespace Abi_2.Visualizer
{
    public class TestVisualizer3 : Abi_2.Stage.Visualizer
    {
        #region プロパティ

        /// <summary>
        /// ワイヤーの色
        /// </summary>
        public override Color WireColor
        {
            get
            {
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
                // This visualizer returns a fixed threshold of 0.5, where TestVisualizer returns
                // 0.
                return 0.5f;
            }
        }

        #endregion

        /// <summary>
        /// メディアプレーヤから供給されるビジュアリゼーションデータ
        /// </summary>
        private VisualizationData visualizationdata;

        /// <summary>
        /// コンテンツマネージャ。
        /// </summary>
        private ContentManager content;

        /// <summary>
        /// テクスチャ。
        /// </summary>
        private Texture2D texture;

        /// <summary>
        /// スプライトフォント。
        /// </summary>
        private SpriteFontEx sprfont;

        /// <summary>
        /// スプライトバッチ。
        /// </summary>
        private SpriteBatch spriteBatch;

        /// <summary>
        /// レイヤー管理を行うスプライトマネージャー
        /// </summary>
        private SpriteManager spritemanager;

        /// <summary>
        /// レンダーサーフェイス。
        /// </summary>
        private RenderSurface rsBackBuffer;

        /// <summary>
        /// スプライトシーンのルートノード
        /// </summary>
        private Node rootnode;

        /// <summary>
        /// 音楽に合わせてアニメーションさせるノード
        /// </summary>
        private List<Node> animnodelist = new List<Node>();

        // ------------------------------------------------------------------------------------------

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public TestVisualizer3(Game game)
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
            // コンテンツマネージャー作成
            content = new ContentManager(Game.Services, Game.Content.RootDirectory);

            // レンダーターゲット
            rsBackBuffer = new RenderSurface(GraphicsDevice, 1280, 720);

            // The sprite manager is created and initialized here, because Update and Draw call
            // into it every frame.
            spritemanager = new SpriteManager(Game);
            spritemanager.Initialize();

            spriteBatch = new SpriteBatch(Game.GraphicsDevice);

            //  テクスチャ読み込み
            texture = content.Load<Texture2D>("blank");
            sprfont = content.Load<SpriteFontEx>("msuigothic");

            SpriteSceneData data = content.Load<SpriteSceneData>("Visualizer/Test/SpriteScene");
            // The first node of the loaded scene becomes the root. Wrapping it in a layer is how
            // the sprite manager comes to update and draw the whole tree.
            rootnode = data.NodeList[0];

            Layer layer = new Layer();
            layer.Sprite = rootnode;

            spritemanager.AddLayer(layer);

            Node node;

            node = rootnode.FindNode("Node_lu_square");
            // The three sub-squares of each group get one shared color: yellow here, and a green
            // tone for the "around" group below.
            node.FindNode("Node_lu_square_M01").Color = new Color(255, 240, 0, 255);
            node.FindNode("Node_lu_square_S01").Color = new Color(255, 240, 0, 255);
            node.FindNode("Node_lu_square_SS01").Color = new Color(255, 240, 0, 255);

            node = rootnode.FindNode("Node_around");
            node.FindNode("Node_around_square_M01").Color = new Color(15, 255, 128, 255);
            node.FindNode("Node_around_square_S01").Color = new Color(15, 255, 128, 255);
            node.FindNode("Node_around_square_SS01").Color = new Color(15, 255, 128, 255);

            node = rootnode.FindNode("Node_falldown");

            // The constant seed gives the falling sprite its first path only. Update reseeds it
            // from the game clock each time the path ends.
            SetFalldown(0xABCD3456, node);

            animnodelist.Clear();

            // The direct children of "Root" are the nodes whose timelines run faster or slower
            // with the music. The list is cleared first, so a repeated load does not add them
            // twice.
            Node parent = rootnode.FindNode("Root");

            foreach (Node n in parent.Nodes)
            {
                animnodelist.Add(n);
            }
        }

        /// <summary>
        /// 終了処理。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Each resource is released only if present and then nulled, so a second call skips
            // it. base.Dispose runs last.
            if (rsBackBuffer != null)
            {
                rsBackBuffer.Dispose();
                rsBackBuffer = null;
            }
            if (spritemanager != null)
            {
                spritemanager.Dispose();
                spritemanager = null;
            }

            if (texture != null)
            {
                texture.Dispose();
                texture = null;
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

            base.Dispose(disposing);
        }

        /// <summary>
        /// 更新処理。
        /// </summary>
        public override void Update(GameTime gameTime, VisualizationData visualizationdata)
        {
            this.visualizationdata = visualizationdata;

            Node node = rootnode.FindNode("Node_falldown");

            if (IsEndFalldown(node))
            {
                // Masking to the low 32 bits keeps the tick count in range for the uint cast.
                // Because the clock differs at every restart, each fall gets a different position,
                // color and duration.
                SetFalldown((uint)(gameTime.TotalGameTime.Ticks & 0xFFFFFFFFL), node);
            }

            // 音楽に合わせてスプライトを動かす。
            ProcAnimSpeed(gameTime, visualizationdata);

            // The sprite manager updates after the node times change, so this frame's animation
            // uses the new values.
            spritemanager.Update(gameTime);
        }

        /// <summary>
        /// ビジュアリゼーションを描画する。
        /// </summary>
        /// <param name="gameTime">今回描画のための時刻。</param>
        /// <param name="visualizationdata">メディアプレーヤ提供のビジュアリゼーションデータ。</param>
        public override void Draw(GameTime gameTime, VisualizationData visualizationdata)
        {
            // The sprites render into the 1280x720 surface over a light gray clear. The screen is
            // then cleared to black, and the surface is drawn with a 128 gray tint. Tinting
            // multiplies each channel, so the light gray 192 background appears as about 96.
            rsBackBuffer.Begin(true);

            GraphicsDevice.Clear(new Color(192, 192, 192, 255));

            spritemanager.Draw(gameTime);

            rsBackBuffer.End(true);

            spriteBatch.Begin();

            GraphicsDevice.Clear(Color.Black);

            spriteBatch.Draw(rsBackBuffer.GetTexture(), Vector2.Zero, new Color(128, 128, 128, 255));

            spriteBatch.End();

        }

        #endregion

        private void SetFalldown(uint seed, Node falldown)
        {
            // The node's controller must be a TimeLineController with at least two keyframes, each
            // having at least one command. Otherwise the cast or the indexing throws.
            TimeLineController tl = (TimeLineController)falldown.Controller;

            KeyFrameCommand command1 = tl.KeyFrames[0].Commands[0];
            KeyFrameCommand command2 = tl.KeyFrames[1].Commands[0];

            // The seed splits into u, its high 16 bits, and v, its low 16 bits. Take u = 1 and v =
            // 400: the start point is (1301, -200), the end point is (600, 900), and the fall
            // lasts until time 10401.
            uint u = (seed & 0xFFFF0000) >> 16;
            uint v = (seed & 0x0000FFFF);

            command1.Position = new Vector2(1300 + (u % 200), -200);

            // Writing the local back into the command list makes the new position land in the
            // timeline whether or not KeyFrameCommand is a value type.
            tl.KeyFrames[0].Commands[0] = command1;

            // The end x ranges from 1000 down to -499, so the sprite always moves left or straight
            // down from its start x of 1300 to 1499.
            command2.Position = new Vector2(1000 - (int)(v % 1500), 900);

            tl.KeyFrames[1].Commands[0] = command2;

            // The low byte of u takes a different channel in each of the three sub-sprites, so
            // their colors change together but differ from one another.
            falldown.FindNode("Node_falldown_M00").Color = new Color((byte)(u & 0xFF), 255, 128, 255);
            falldown.FindNode("Node_falldown_S00").Color = new Color(128, (byte)(u & 0xFF), 255, 255);
            falldown.FindNode("Node_falldown_SS00").Color = new Color(255, 128, (byte)(u & 0xFF), 255);

            // u + v is at most 131070, so the int cast cannot overflow, and the end time stays
            // between 10000 and 14999.
            tl.KeyFrames[1].Time = 10000 + ((int)(u + v) % 5000);

            // Resetting the node time restarts the fall from its first keyframe.
            falldown.Time = 0;
        }

        private bool IsEndFalldown(Node falldown)
        {
            TimeLineController tl = (TimeLineController)falldown.Controller;

            // The comparison is strict, so the path restarts on the first update after the node
            // time passes the last keyframe, not on the update where it reaches it.
            return (falldown.Time > tl.KeyFrames[1].Time);
        }

        private void ProcAnimSpeed(GameTime gameTime, VisualizationData visualizationdata)
        {
            float max, min, fmax, fmin;

            // With ref arguments, CalcFrequencies writes its maximum into max and its average into
            // fmin. CalcSamples writes its maximum into fmax, its minimum into min and its average
            // into f.
            max = min = fmax = fmin = 0;

            float f = 0.0f;

            CalcFrequencies(visualizationdata, ref max, ref fmin);
            CalcSamples(visualizationdata, ref fmax, ref min, ref f);

            foreach (Node n in animnodelist)
            {
                // Only the clamped frequency maximum sets the speed. For example, 16 ms elapsed at
                // a maximum of 0.5 adds 96 to each node's time. A silent frame adds nothing.
                // Milliseconds is the millisecond component of the elapsed time, so it matches the
                // whole frame time only for frames shorter than one second.
                n.Time += (int)(gameTime.ElapsedGameTime.Milliseconds * max * 12.0f);
            }
        }

        /// <summary>
        /// 周波数情報の最大、平均を計算する。
        /// </summary>
        /// <param name="visualizationdata">ビジュアリゼーションデータ。</param>
        /// <param name="max">最大値。</param>
        /// <param name="avelage">平均。</param>
        private void CalcFrequencies(VisualizationData visualizationdata, ref float max, ref float avelage)
        {
            // Both outputs start at zero, so the maximum is never negative.
            max = 0;
            avelage = 0;

            for (int i = 0; i < visualizationdata.Frequencies.Count; i++)
            {
                float frequency = visualizationdata.Frequencies[i];

                if (frequency > max)
                {
                    max = frequency;
                }

                avelage += frequency;
            }

            // With an empty list the average is 0/0, which is NaN, and Round leaves it unchanged
            // because both of its comparisons are false.
            avelage = avelage / visualizationdata.Frequencies.Count;

            Round(ref max);
            Round(ref avelage);
        }

        /// <summary>
        /// サンプル情報の最大、最小、平均を計算する。
        /// </summary>
        /// <param name="visualizationdata">ビジュアリゼーションデータ。</param>
        /// <param name="max">最大値。</param>
        /// <param name="min">最小値。</param>
        /// <param name="avelage">平均。</param>
        private void CalcSamples(VisualizationData visualizationdata, ref float max, ref float min, ref float avelage)
        {
            min = 0;
            max = 0;
            avelage = 0;

            for (int i = 0; i < visualizationdata.Samples.Count; i++)
            {
                float sample = visualizationdata.Samples[i];

                // Because max and min start at zero, only positive samples can raise max, and only
                // negative samples can lower min.
                if (sample > 0)
                {
                    if (sample > max)
                    {
                        max = sample;
                    }
                }
                else
                {
                    if (sample < min)
                    {
                        min = sample;
                    }
                }

                avelage += sample;
            }

            avelage = avelage / visualizationdata.Samples.Count;

            Round(ref max);
            Round(ref min);
            Round(ref avelage);
        }

        private void Round(ref float val)
        {
            // Clamps to the range 0 to 1. For example, 1.3 becomes 1 and -0.2 becomes 0.
            if (val < 0)
            {
                val = 0;
            }

            if (val > 1)
            {
                val = 1;
            }
        }

        /// <summary>
        /// 周波数を描画する。
        /// </summary>
        /// <param name="gameTime">イベント処理時刻。</param>
        /// <param name="visualizationdata">メディアプレイヤー提供のビジュアリゼーションデータ。</param>
        private void DrawFrequencies(GameTime gameTime, VisualizationData visualizationdata)
        {
            Viewport viewport = spriteBatch.GraphicsDevice.Viewport;
            int x, y, width, height;

            float basey = (float)(0.40 * viewport.Height);

            //  SpriteBatch開始。
            spriteBatch.Begin();

            for (int i = 0; i < visualizationdata.Frequencies.Count; i++)
            {
                width = 1;
                height = (int)((visualizationdata.Frequencies[i] * viewport.Height) / 2);
                x = (viewport.Width * i) / visualizationdata.Frequencies.Count;
                y = (int)(basey - height);

                spriteBatch.Draw(texture, new Rectangle(x, y, width, height), Color.Red);
            }

            // SpriteBatch終了。
            spriteBatch.End();
        }

        /// <summary>
        /// サンプルを描画する。
        /// </summary>
        /// <param name="gameTime">イベント処理時刻。</param>
        /// <param name="visualizationdata">メディアプレイヤー提供のビジュアリゼーションデータ。</param>
        private void DrawSamples(GameTime gameTime, VisualizationData visualizationdata)
        {
            Viewport viewport = spriteBatch.GraphicsDevice.Viewport;
            int x, y, width, height;

            // The sample baseline sits 65% of the way down, and each sample's height is half the
            // viewport scaled by its value.
            float basey = (float)(0.650 * viewport.Height);

            // SpriteBatch開始。
            spriteBatch.Begin();

            for (int i = 0; i < visualizationdata.Samples.Count; i++)
            {
                width = 1;
                height = (int)((visualizationdata.Samples[i] * viewport.Height) / 2);
                x = (viewport.Width * i) / visualizationdata.Samples.Count;

                if (visualizationdata.Samples[i] > 0)
                {
                    // A positive sample's bar is lifted by its own height, so it ends on the
                    // baseline.
                    y = (int)(basey - height);
                }
                else
                {
                    y = (int)(basey);
                }

                spriteBatch.Draw(texture, new Rectangle(x, y, width, height), Color.Red);
            }

            // 中線。
            spriteBatch.Draw(texture, new Rectangle(0, (int)basey, viewport.Width, 1), Color.DarkRed);

            // SpriteBatch終了。
            spriteBatch.End();
        }

        /// <summary>
        /// このVisualizerを作成するための関数。
        /// </summary>
        /// <param name="game">ゲーム。</param>
        /// <returns>Visualizer。</returns>
        public static new Abi_2.Stage.Visualizer CreateVisualizer(Game game)
        {
            // CreditScene registers this factory under the name "TestVisualizer3". The new
            // modifier hides the base class's static member of the same name.
            return new TestVisualizer3(game);
        }
    }
}
