// Stand-in for XNA 3.1 AvatarRenderer: loaded at once; holds its matrices and draws nothing.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class AvatarRenderer : IDisposable
    {
        public const int BoneCount = 71;

        /// <summary>
        /// Ignores the description's data and useLoadingEffect; XNA draws that avatar, with an
        /// optional loading effect meanwhile.
        /// </summary>
        public AvatarRenderer(AvatarDescription avatarDescription, bool useLoadingEffect)
        {
            if (avatarDescription == null)
                throw new ArgumentNullException("avatarDescription");
            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
        }

        public bool IsLoaded { get { return !IsDisposed; } }

        public bool IsDisposed { get; private set; }

        public Matrix World { get; set; }

        public Matrix View { get; set; }

        public Matrix Projection { get; set; }

        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("AvatarRenderer");
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
