// Stand-in for XNA 3.1 ModelMeshPart and ModelMeshPartCollection: the ranges a part draws and its effect.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class ModelMeshPart
    {
        internal ModelMeshPart() { }

        public int BaseVertex { get; internal set; }
        public int NumVertices { get; internal set; }
        public int PrimitiveCount { get; internal set; }
        public int StartIndex { get; internal set; }
        public int StreamOffset { get; internal set; }
        public int VertexStride { get; internal set; }
        public VertexDeclaration VertexDeclaration { get; internal set; }
        public Effect Effect { get; set; }
        public object Tag { get; set; }
    }

    public sealed class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> parts) : base(parts) { }
    }
}
