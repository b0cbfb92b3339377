/*
 * Builds a fixed image of short white strokes on black. LoadContent fills a MapSize×MapSize color
 * array, draws LineNum random segments into it with Line, all pointing roughly the same way, and
 * uploads the array once through LineApply. GetTexture then hands out that texture. The settings
 * have to be changed before LoadContent, since nothing redraws the image afterward. Dispose
 * releases the texture that LoadContent created.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Hound;
using Hound.Utility;

namespace Abi_2.Visualizer.Gear.Objects
{
    class Canvas : IDisposable
    {
        Game game;
        /// <summary>
        /// Created in LoadContent rather than the constructor, so each load gets a fresh,
        /// time-seeded sequence of strokes.
        /// </summary>
        Random rand;

        /// <summary>キャンパス</summary>
        Texture2D texCanvas;
        /// <summary>キャンバスの色情報</summary>
        Color[] colDatas;

        /// <summary>1辺のサイズ</summary>
        public int MapSize { get; set; }
        /// <summary>ライン表示数</summary>
        public int LineNum { get; set; }
        /// <summary>ラインの長さ</summary>
        public float LineLength { get; set; }
        /// <summary>ラインの向いている弧度角</summary>
        public float LineAngleRadian { get; set; }
        /// <summary>ラインがぶれる弧度角</summary>
        public float LineBlurAngleRadian { get; set; }

        /// <summary>ラインを更新する間隔</summary>
        public float LineUpdateTick { get; set; }
        /// <summary>ラインを更新する間隔</summary>
        public float LineUpdateTime { get; set; }

        /// <summary>キャンバスのテクスチャを取得する</summary>
        /// <returns>キャンバスのテクスチャ</returns>
        public Texture2D GetTexture()
        {
            return texCanvas;
        }

        /// <summary>コンストラクタ</summary>
        /// <param name="game">ゲーム</param>
        public Canvas(Game game)
        {
            this.game = game;

            // MapSize sizes both the texture and colDatas, so a change only takes effect if it is
            // made before LoadContent.
            MapSize = 256;

            LineUpdateTime = 100f;
            LineUpdateTick = 0f;
            LineNum = 1024;
            // With 225° and the direction formula in LoadContent, dir is about (-0.707, 0.707), so
            // strokes run toward smaller X and larger row index.
            LineAngleRadian = MathHelper.ToRadians(225f);
            LineBlurAngleRadian = MathHelper.ToRadians(5f);
            // Length is a fraction of the canvas side: with MapSize 256, each stroke gets a random
            // length below 0.35 × 256 ≈ 90 pixels.
            LineLength = 0.35f;
        }

        /// <summary>
        /// コンテンツを読込む
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            rand = new Random();

            //グラフィックリソースオブジェクト初期化
            texCanvas = new Texture2D(game.GraphicsDevice, MapSize, MapSize);

            // グラフィックデータクリア
            colDatas = new Color[MapSize * MapSize];
            for (int i = 0; i < colDatas.Length; i++)
            {
                colDatas[i] = Color.Black;
            }

            // キャンバスにラインをレンダリング
            // 上下左右をシフトして太くなるように描画してます
            Vector2[] pms = new Vector2[]{ 
                new Vector2(0,0),
                new Vector2(-1f, 0),
                new Vector2(1f, 0),
                new Vector2(0, -1f),
                new Vector2(0, 1f),
            };
            for (int i = 0; i < LineNum; i++)
            {
                Vector2 pos = new Vector2((float)rand.NextDouble(), (float)rand.NextDouble());
                // The blur spreads the angle evenly over ±half of LineBlurAngleRadian, so with 5°
                // every stroke lies between 222.5° and 227.5°.
                float rad = LineAngleRadian + LineBlurAngleRadian * ((float)rand.NextDouble() - 0.5f);
                Vector2 dir = new Vector2((float)System.Math.Sin(rad), -(float)System.Math.Cos(rad));
                float range = (float)rand.NextDouble() * LineLength;

                Vector2 start = pos;
                Vector2 end = pos  + dir * range;

                // Each offset in pms is one pixel (1/MapSize in unit space), so a stroke is drawn
                // in place and shifted left, right, up and down, which makes it about three pixels
                // wide.
                for (int j = 0; j < 5; j++)
                {
                    // Example with MapSize 256: pos (0.5, 0.5) with offset (-1, 0) starts at pixel
                    // (127, 128).
                    Vector2 start_ = start + pms[j] / MapSize;
                    Vector2 end_ = end + pms[j] / MapSize;
                    Line((int)System.Math.Round(start_.X * MapSize), (int)System.Math.Round(start_.Y * MapSize),
                         (int)System.Math.Round(end_.X * MapSize), (int)System.Math.Round(end_.Y * MapSize), Color.White);
                }
            }
            // Line writes only to colDatas, so the texture shows the strokes only after this
            // single upload.
            LineApply();
        }

        public void Dispose()
        {
            texCanvas.Dispose();
        }

        /// <summary>線を描画する</summary>
        /// <param name="x0">始点座標X</param>
        /// <param name="y0">始点座標Y</param>
        /// <param name="x1">終点座標X</param>
        /// <param name="y1">終点座標Y</param>
        /// <param name="color">色</param>
        void Line(int x0, int y0, int x1, int y1, Color color)
        {
            int w = x1 - x0;
            int h = y1 - y0;

            // Stepping along the longer axis advances one pixel per step there. The loop stops
            // before num reaches nummax, so the end pixel is not written and a zero-length segment
            // draws nothing. Example: (0,0)→(3,1) gives nummax 3 and pixels (0,0), (1,0), (2,1).
            int nummax = (int)Math.Max(Math.Abs(w), Math.Abs(h));
            for (int num = 0; num < nummax; num++)
            {
                int cx = (int)Math.Round((float)w * num / nummax + x0);
                int cy = (int)Math.Round((float)h * num / nummax + y0);
                // Pixels outside the canvas are skipped, so strokes near an edge are cut off
                // rather than wrapped.
                if (0 <= cx && cx < MapSize &&
                    0 <= cy && cy < MapSize)
                {
                    colDatas[cy * MapSize + cx] = color;
                }
            }
        }

        /// <summary>グラフィックデータを反映する</summary>
        void LineApply()
        {
            texCanvas.SetData<Color>(colDatas);
        }
    }
}
