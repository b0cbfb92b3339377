// Stand-in for XNA 3.1 Texture2D: a placeholder of the given size that keeps the data set on it.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Texture2D : Texture
    {
        Array data;

        // A render target's texture: the screen lines resolved into it and the frame they were drawn in.
        internal string[] Content;
        internal int ContentFrame;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
            : this(graphicsDevice, width, height, 1, TextureUsage.None, SurfaceFormat.Color) { }

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels,
            TextureUsage usage, SurfaceFormat format)
        {
            GraphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
            LevelCount = numberLevels == 0 ? 1 : numberLevels;
            Format = format;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public void SetData<T>(T[] data) where T : struct
        {
            this.data = (T[])data.Clone();
        }

        // Gives back what SetData held (as many elements as fit); elements never set stay default.
        public void GetData<T>(T[] data) where T : struct
        {
            if (this.data is T[] held)
                Array.Copy(held, data, Math.Min(held.Length, data.Length));
            else
                Array.Clear(data, 0, data.Length);
        }
    }
}
