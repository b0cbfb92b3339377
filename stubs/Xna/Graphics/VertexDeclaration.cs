// Stand-in for XNA 3.1 VertexDeclaration: holds its elements and works out the stride of each stream.
namespace Microsoft.Xna.Framework.Graphics
{
    public class VertexDeclaration : GraphicsResource
    {
        readonly VertexElement[] elements;

        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
            GraphicsDevice = graphicsDevice;
            this.elements = (VertexElement[])elements.Clone();
        }

        public VertexElement[] GetVertexElements() { return (VertexElement[])elements.Clone(); }

        // The end of the furthest element of the stream, as XNA computes it.
        public int GetVertexStrideSize(int stream)
        {
            int size = 0;
            foreach (VertexElement element in elements)
                if (element.Stream == stream && element.Offset + element.Size > size)
                    size = element.Offset + element.Size;
            return size;
        }
    }
}
