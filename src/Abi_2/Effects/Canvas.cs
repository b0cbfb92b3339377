/*
 * Procedurally draws a square texture of short white streaks on black. The constructor sets
 * defaults: a 256-pixel map, 1024 lines, a 225 degree angle with 5 degrees of jitter, and lengths
 * up to 0.35 of the map. These properties must be changed before LoadContent, which fills a pixel
 * buffer, rasterizes every line into it and uploads it once to the texture that GetTexture
 * returns. Dispose releases that texture.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Abi_2.Effects
{
    internal class Canvas : IDisposable
    {
        /// <summary>
        /// テクスチャのサイズ
        /// </summary>
        public int MapSize
        {
            get;
            set;
        }

        /// <summary>
        /// 突き出す線の数
        /// </summary>
        public int LineNum
        {
            get;
            set;
        }

        /// <summary>
        /// 線の長さ
        /// </summary>
        public float LineLength
        {
            get;
            set;
        }

        /// <summary>
        /// 線の角度
        /// </summary>
        public float LineAngleRadian
        {
            get;
            set;
        }

        /// <summary>
        /// 線の角度の誤差
        /// </summary>
        public float LineBlurAngleRadian
        {
            get;
            set;
        }

        /// <summary>
        /// 線を伸縮させる頻度
        /// </summary>
        public float LineUpdateTick
        {
            get;
            set;
        }

        /// <summary>
        /// 線を伸縮させる時間
        /// </summary>
        public float LineUpdateTime
        {
            get;
            set;
        }

        Game game;
        Random rand;
        
        Texture2D texCanvas;

        Color[] colDatas;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="game"></param>
        public Canvas( Game game )
        {
            this.game = game;
            MapSize = 256;
            LineUpdateTime = 100.0f;
            LineUpdateTick = 0.0f;

            LineNum = 1024; // 突き出す線の数
            LineAngleRadian = MathHelper.ToRadians( 225.0f ); // 線の角度
            LineBlurAngleRadian = MathHelper.ToRadians( 5.0f ); // 線の角度の誤差
            LineLength = 0.35f; // 線の長さ
        }

        /// <summary>
        /// テクスチャの生成
        /// </summary>
        /// <param name="content"></param>
        public void LoadContent( ContentManager content )
        {
            rand = new Random();
            texCanvas = new Texture2D(game.GraphicsDevice, MapSize, MapSize);
            // CPU-side pixel buffer in row-major order, indexed y * MapSize + x, cleared to black
            // before any drawing.
            colDatas = new Color[ MapSize * MapSize ];
            for ( int i = 0; i < colDatas.Length; ++i )
            {
                colDatas[ i ] = Color.Black;
            }

            // Center plus four neighbours; drawing the same line at each offset widens it to a
            // plus-shaped cross section about three pixels across.
            Vector2[] offsets = new Vector2[]{
				new Vector2(  0,  0 ),
				new Vector2(  -1,  0 ),
				new Vector2(  1,  0 ),
				new Vector2(  0, -1 ),
				new Vector2(  0,  1 )
			};

            // 突き出し線生成
            for ( int i = 0; i < LineNum; ++i )
            {
                // The start point is in normalized coordinates, from 0 to 1 on each axis.
                Vector2 posStart = new Vector2( (float)rand.NextDouble(), (float)rand.NextDouble() );

                // Jitter spans half the blur angle on either side, so with 5 degrees the angle
                // falls between 222.5 and 227.5 degrees.
                float angle = LineAngleRadian + LineBlurAngleRadian * ( (float)rand.NextDouble() - 0.5f );
                // The angle turns clockwise from up in texture space, where Y grows downward; at
                // 225 degrees dir is about (-0.71, 0.71), pointing down-left.
                Vector2 dir = new Vector2( (float)Math.Sin( angle ), -(float)Math.Cos( angle ) );

                // The length is random between 0 and LineLength in normalized units, so up to
                // about 90 pixels at MapSize 256.
                float dist = (float)rand.NextDouble() * LineLength;

                Vector2 posB = posStart;
                Vector2 posE = posStart + dir * dist;
                // ちょっと線を太くする
                for ( int j = 0; j < 5; ++j )
                {
                    // Dividing by MapSize makes a one-unit offset exactly one pixel once the point
                    // is scaled back up.
                    Vector2 posBLocal = posB + offsets[ j ] / MapSize;
                    Vector2 posELocal = posE + offsets[ j ] / MapSize;

                    // Endpoints may fall outside the map; Line clips pixel by pixel.
                    Line( (int)Math.Round( posBLocal.X * MapSize ),
                          (int)Math.Round( posBLocal.Y * MapSize ),
                          (int)Math.Round( posELocal.X * MapSize ),
                          (int)Math.Round( posELocal.Y * MapSize ), Color.White );
                }
            }

            LineApply();
        }

        /// <summary>
        /// IDisposable処理
        /// </summary>
        public void Dispose()
        {
            if ( texCanvas != null )
            {
                texCanvas.Dispose();
                texCanvas = null;
            }
        }

        /// <summary>
        /// Steps once per pixel along the longer axis and rounds the other coordinate. The end
        /// point itself is never plotted: (0,0) to (4,2) has len 4 and plots four pixels with x
        /// from 0 to 3, and a zero-length line plots nothing. Pixels outside the map are skipped,
        /// not clamped.
        /// </summary>
        private void Line( int x0, int y0, int x1, int y1, Color color )
        {
            int w = x1 - x0;
            int h = y1 - y0;
            int len = Math.Max( Math.Abs( w ), Math.Abs( h ) );
            for ( int i = 0; i < len; ++i )
            {
                int x = (int)Math.Round( (float)w * (float)i / len + x0 );
                int y = (int)Math.Round( (float)h * (float)i / len + y0 );
                if ( x >= 0 && x < MapSize && y >= 0 && y < MapSize )
                {
                    colDatas[ y * MapSize + x ] = color;
                }
            }
        }

        /// <summary>
        /// Uploads the whole buffer in one call; changes to colDatas stay invisible until this
        /// runs.
        /// </summary>
        private void LineApply()
        {
            texCanvas.SetData<Color>( colDatas );
        }

        /// <summary>
        /// Returns null before LoadContent and after Dispose.
        /// </summary>
        public Texture2D GetTexture()
        {
            return texCanvas;
        }
    }
}
