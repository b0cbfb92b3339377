using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2_Library.Graphics
{
    /// <summary>
    /// An animation clip: key frames (time in ms and the bone's local transform) per bone of a model.
    /// </summary>
    public class AnimationClip
    {
        [XmlAttribute]
        public string Name;

        /// <summary>Length in ms; 0 means the time of the last key.</summary>
        [XmlAttribute]
        public double Duration;

        [XmlElement("Bone")]
        public List<AnimationChannel> Channels = new List<AnimationChannel>();

        [XmlIgnore]
        public TimeSpan Totaltime
        {
            get
            {
                double ms = Duration;
                if (ms <= 0)
                    foreach (AnimationChannel channel in Channels)
                        if (channel.Keys.Count > 0)
                            ms = Math.Max(ms, channel.Keys[channel.Keys.Count - 1].Time);
                return TimeSpan.FromMilliseconds(ms);
            }
        }

        /// <summary>The model whose bones the channels were last matched with (OptimizeModel).</summary>
        [XmlIgnore]
        public Model Model { get; private set; }

        /// <summary>Splits every key's transform into scale, rotation and translation, so keys interpolate smoothly.</summary>
        public void Decompose()
        {
            foreach (AnimationChannel channel in Channels)
            {
                channel.Keys.Sort((a, b) => a.Time.CompareTo(b.Time));
                foreach (AnimationKeyFrame key in channel.Keys)
                    key.Decompose();
            }
        }

        /// <summary>Matches the channels with the bones of this model, by bone name (or index when a channel has no name).</summary>
        public void OptimizeModel(Model model)
        {
            Model = model;
            foreach (AnimationChannel channel in Channels)
            {
                channel.BoneIndex = -1;
                if (string.IsNullOrEmpty(channel.Name))
                {
                    if (channel.Index >= 0 && channel.Index < model.Bones.Count)
                        channel.BoneIndex = channel.Index;
                    continue;
                }
                for (int i = 0; i < model.Bones.Count; i++)
                {
                    if (model.Bones[i].Name == channel.Name)
                    {
                        channel.BoneIndex = i;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>The key frames of one bone, in time order.</summary>
    public class AnimationChannel
    {
        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public int Index = -1;

        [XmlElement("Key")]
        public List<AnimationKeyFrame> Keys = new List<AnimationKeyFrame>();

        [XmlIgnore]
        public int BoneIndex = -1;

        /// <summary>The bone's local transform at a time in ms: the keys around it interpolated, the first or last key outside them.</summary>
        public Matrix Evaluate(double time)
        {
            if (Keys.Count == 0)
                return Matrix.Identity;
            if (time <= Keys[0].Time)
                return Keys[0].Transform;
            int last = Keys.Count - 1;
            if (time >= Keys[last].Time)
                return Keys[last].Transform;
            int next = 1;
            while (Keys[next].Time < time)
                next++;
            AnimationKeyFrame a = Keys[next - 1];
            AnimationKeyFrame b = Keys[next];
            double span = b.Time - a.Time;
            float amount = span <= 0 ? 1f : (float)((time - a.Time) / span);
            a.Decompose();
            b.Decompose();
            return Matrix.CreateScale(Vector3.Lerp(a.Scale, b.Scale, amount))
                * Matrix.CreateFromQuaternion(Quaternion.Slerp(a.Rotation, b.Rotation, amount))
                * Matrix.CreateTranslation(Vector3.Lerp(a.Translation, b.Translation, amount));
        }
    }

    public class AnimationKeyFrame
    {
        /// <summary>Time in ms from the clip's start.</summary>
        [XmlAttribute]
        public double Time;

        public Matrix Transform = Matrix.Identity;

        [XmlIgnore] public Vector3 Scale;
        [XmlIgnore] public Quaternion Rotation;
        [XmlIgnore] public Vector3 Translation;
        bool decomposed;

        public void Decompose()
        {
            if (decomposed)
                return;
            Transform.Decompose(out Scale, out Rotation, out Translation);
            decomposed = true;
        }
    }
}
