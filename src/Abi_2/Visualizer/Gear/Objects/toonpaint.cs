/*
 * Keeps a 256×256 colour buffer in memory, fills rectangles of it with Paint, and copies it into a
 * texture with PaintApply. LoadContent must run first, because it creates the texture and a black
 * buffer. Painting changes only the buffer until PaintApply is called.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Visualizer.Gear.Objects
{
    public class ToonPaint
    {
        Game game;
        Texture2D texPaint = null;
        Color[] colDatas = null;

        public int Width{get; private set;}
        public int Height { get; private set; }
        
        public Texture2D GetTexture()
        {
            return texPaint;
        }


        public ToonPaint( Game game )
        {
            this.game = game;
            Width = 256;
            Height = 256;
        }

        public void LoadContent()
        {
            texPaint = new Texture2D(game.GraphicsDevice, Width,Height);
            colDatas = new Color[Width * Height];
            
            for (int i = 0; i < colDatas.Length; i++)
            {
                colDatas[i] = Color.Black;
            }
        }

        public void Dispose()
        {
            texPaint.Dispose();
        }

        public void Paint( Rectangle rect, Color color )
        {
            // Each edge is clamped on its own side of the texture, so rectangles partly or wholly
            // off the canvas never index outside the buffer.
            int x1 = Math.Max(0, rect.X);
            // Right and bottom edges are inclusive. For example, rect (250, -5, 10, 10) clamps to
            // columns 250–255 and rows 0–4. A zero or negative width or height leaves x2 below x1,
            // so nothing is painted.
            int x2 = Math.Min(Width - 1, rect.X + rect.Width - 1);
            int y1 = Math.Max(0, rect.Y);
            int y2 = Math.Min(Height - 1, rect.Y + rect.Height - 1);

            for (int y = y1; y <= y2; y++)
            {
                // Row-major index of the first pixel painted in this row.
                int wpos = y * Width + x1;
                for (int x = x1; x <= x2; x++)
                {
                    colDatas[wpos] = color;
                    wpos++;
                }
            }
        }

        public void PaintApply()
        {
            texPaint.SetData<Color>(colDatas);
        }
    }
}
