// Stand-in for XNA 3.1 AvatarAnimation: a preset's clock (3 s long) over identity bone transforms.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class AvatarAnimation : IDisposable
    {
        private static readonly TimeSpan length = TimeSpan.FromSeconds(3);
        private readonly ReadOnlyCollection<Matrix> boneTransforms;
        private TimeSpan position;

        /// <summary>
        /// The preset is ignored: all presets get a 3-second length, identity bone transforms and a
        /// default Expression, whereas XNA plays the preset's own animation.
        /// </summary>
        public AvatarAnimation(AvatarAnimationPreset animationPreset)
        {
            Matrix[] bones = new Matrix[AvatarRenderer.BoneCount];
            for (int i = 0; i < bones.Length; i++)
                bones[i] = Matrix.Identity;
            boneTransforms = new ReadOnlyCollection<Matrix>(bones);
        }

        public ReadOnlyCollection<Matrix> BoneTransforms { get { return boneTransforms; } }

        public AvatarExpression Expression { get { return new AvatarExpression(); } }

        public TimeSpan Length { get { return length; } }

        public TimeSpan CurrentPosition
        {
            get { return position; }
            set { position = value; }
        }

        public bool IsDisposed { get; private set; }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            position += elapsedAnimationTime;
            if (position >= length)
                position = loop ? TimeSpan.FromTicks(position.Ticks % length.Ticks) : length;
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
