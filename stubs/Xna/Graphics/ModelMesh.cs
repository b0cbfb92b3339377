// Stand-in for XNA 3.1 ModelMesh, ModelMeshCollection and ModelEffectCollection: a mesh's parts and (blank) buffers.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class ModelMesh
    {
        internal ModelMesh(string name, ModelBone parentBone, IList<ModelMeshPart> parts,
            VertexBuffer vertexBuffer, IndexBuffer indexBuffer)
        {
            Name = name;
            ParentBone = parentBone;
            MeshParts = new ModelMeshPartCollection(parts);
            VertexBuffer = vertexBuffer;
            IndexBuffer = indexBuffer;
        }

        public string Name { get; private set; }
        public ModelBone ParentBone { get; private set; }
        public ModelMeshPartCollection MeshParts { get; private set; }
        public VertexBuffer VertexBuffer { get; private set; }
        public IndexBuffer IndexBuffer { get; private set; }
        public object Tag { get; set; }

        // The parts' effects, in part order.
        public ModelEffectCollection Effects
        {
            get
            {
                List<Effect> effects = new List<Effect>();
                foreach (ModelMeshPart part in MeshParts)
                    if (part.Effect != null && !effects.Contains(part.Effect))
                        effects.Add(part.Effect);
                return new ModelEffectCollection(effects);
            }
        }

        // Each part is drawn through every pass of its effect's current technique.
        public void Draw()
        {
            // XNA's Draw sets the device's vertex stream, indices and vertex declaration from the
            // mesh and each part before drawing, but this loop leaves all of them as they were on
            // the device.
            foreach (ModelMeshPart part in MeshParts)
            {
                Effect effect = part.Effect;
                if (effect == null)
                    continue;
                effect.Begin();
                for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
                {
                    effect.CurrentTechnique.Passes[i].Begin();
                    effect.GraphicsDevice?.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0,
                        part.NumVertices, part.StartIndex, part.PrimitiveCount);
                    effect.CurrentTechnique.Passes[i].End();
                }
                effect.End();
            }
        }
    }

    public sealed class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> meshes) : base(meshes) { }

        public ModelMesh this[string meshName]
        {
            get
            {
                foreach (ModelMesh mesh in this)
                    if (mesh.Name == meshName)
                        return mesh;
                throw new KeyNotFoundException(meshName);
            }
        }
    }

    public sealed class ModelEffectCollection : ReadOnlyCollection<Effect>
    {
        internal ModelEffectCollection(IList<Effect> effects) : base(effects) { }
    }
}
