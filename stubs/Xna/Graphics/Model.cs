// Stand-in for XNA 3.1 Model: bones, meshes and Tag as read from the model's XML (see Content/ModelReader.cs).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class Model
    {
        internal Model(ModelBoneCollection bones, ModelMeshCollection meshes)
        {
            Bones = bones;
            Meshes = meshes;
            Root = bones.Count > 0 ? bones[0] : null;
        }

        public ModelBoneCollection Bones { get; private set; }
        public ModelMeshCollection Meshes { get; private set; }
        public ModelBone Root { get; private set; }
        public object Tag { get; set; }

        // Bones come parents first (the reader makes sure), so one pass composes each with its parent.
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            if (destinationBoneTransforms == null || destinationBoneTransforms.Length < Bones.Count)
                throw new ArgumentOutOfRangeException(nameof(destinationBoneTransforms));
            for (int i = 0; i < Bones.Count; i++)
            {
                ModelBone bone = Bones[i];
                destinationBoneTransforms[i] = bone.Parent == null
                    ? bone.Transform
                    : bone.Transform * destinationBoneTransforms[bone.Parent.Index];
            }
        }

        public void CopyBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            if (destinationBoneTransforms == null || destinationBoneTransforms.Length < Bones.Count)
                throw new ArgumentOutOfRangeException(nameof(destinationBoneTransforms));
            for (int i = 0; i < Bones.Count; i++)
                destinationBoneTransforms[i] = Bones[i].Transform;
        }

        public void CopyBoneTransformsFrom(Matrix[] sourceBoneTransforms)
        {
            if (sourceBoneTransforms == null || sourceBoneTransforms.Length < Bones.Count)
                throw new ArgumentOutOfRangeException(nameof(sourceBoneTransforms));
            for (int i = 0; i < Bones.Count; i++)
                Bones[i].Transform = sourceBoneTransforms[i];
        }
    }
}
