// Stand-in for XNA 3.1 ModelBone and ModelBoneCollection: a named transform in the model's bone tree.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class ModelBone
    {
        internal readonly List<ModelBone> ChildList = new List<ModelBone>();

        internal ModelBone(string name, int index, Matrix transform)
        {
            Name = name;
            Index = index;
            Transform = transform;
            Children = new ModelBoneCollection(ChildList);
        }

        public string Name { get; private set; }
        public int Index { get; private set; }
        public ModelBone Parent { get; internal set; }
        public ModelBoneCollection Children { get; private set; }
        public Matrix Transform { get; set; }
    }

    public sealed class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> bones) : base(bones) { }

        public ModelBone this[string boneName]
        {
            get
            {
                foreach (ModelBone bone in this)
                    if (bone.Name == boneName)
                        return bone;
                throw new KeyNotFoundException(boneName);
            }
        }
    }
}
