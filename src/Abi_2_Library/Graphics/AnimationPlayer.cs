using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2_Library.Graphics
{
    /// <summary>
    /// Plays animation clips on a model: evaluates a clip at a time into the absolute transform of every
    /// bone.
    /// </summary>
    public class AnimationPlayer
    {
        readonly Model model;
        readonly Matrix[] bindPose;
        readonly int[] parents;
        readonly Matrix[] local;

        public AnimationPlayer(Model model)
        {
            if (model == null)
                throw new ArgumentNullException("model");
            this.model = model;
            int count = model.Bones.Count;
            bindPose = new Matrix[count];
            parents = new int[count];
            local = new Matrix[count];
            for (int i = 0; i < count; i++)
            {
                ModelBone bone = model.Bones[i];
                bindPose[i] = bone.Transform;
                parents[i] = bone.Parent == null ? -1 : bone.Parent.Index;
            }
        }

        /// <summary>True: the time wraps at the clip's end. False: the pose holds at the clip's last key.</summary>
        public bool IsLoop { get; set; }

        /// <summary>
        /// Fills boneTransforms with each bone's absolute transform (local x parent's) at the time in the clip.
        /// Bones the clip does not animate keep the model's own transform. When looping, time is wrapped into the clip.
        /// </summary>
        public void Update(AnimationClip clip, ref TimeSpan time, Matrix[] boneTransforms)
        {
            if (clip.Model != model)
                clip.OptimizeModel(model);

            double total = clip.Totaltime.TotalMilliseconds;
            if (IsLoop && total > 0 && (time.TotalMilliseconds >= total || time < TimeSpan.Zero))
            {
                double wrapped = time.TotalMilliseconds % total;
                if (wrapped < 0)
                    wrapped += total;
                time = TimeSpan.FromMilliseconds(wrapped);
            }
            double at = Math.Clamp(time.TotalMilliseconds, 0, Math.Max(total, 0));

            Array.Copy(bindPose, local, local.Length);
            foreach (AnimationChannel channel in clip.Channels)
                if (channel.BoneIndex >= 0 && channel.BoneIndex < local.Length)
                    local[channel.BoneIndex] = channel.Evaluate(at);

            int count = Math.Min(local.Length, boneTransforms.Length);
            for (int i = 0; i < count; i++)
            {
                int parent = parents[i];
                boneTransforms[i] = parent >= 0 && parent < i ? local[i] * boneTransforms[parent] : local[i];
            }
        }
    }
}
