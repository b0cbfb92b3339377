// A skinned mesh's tie to a bone: the bone's index and its inverse bind pose (a model's Tag holds a List of them).
//
// <ArrayOfSkinAttachData>
//   <SkinAttachData><index>2</index><inverseBindPose><M11>1</M11>...<M44>1</M44></inverseBindPose></SkinAttachData>
// </ArrayOfSkinAttachData>
using Microsoft.Xna.Framework;

namespace Abi_2_Library.Graphics
{
    public class SkinAttachData
    {
        public int index;
        public Matrix inverseBindPose = Matrix.Identity;
    }
}
