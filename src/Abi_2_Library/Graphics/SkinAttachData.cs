using Microsoft.Xna.Framework;

namespace Abi_2_Library.Graphics
{
    /// <summary>
    /// A skinned mesh's tie to a bone: the bone's index and its inverse bind pose (a model's Tag holds a
    /// List of them).
    /// </summary>
    public class SkinAttachData
    {
        public int index;
        public Matrix inverseBindPose = Matrix.Identity;
    }
}
