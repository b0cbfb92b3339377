using System.Collections.Generic;
using System.Xml.Serialization;

namespace Abi_2_Library.Graphics
{
    /// <summary>
    /// The animations of a model, kept in the model's Tag: its clips by name (read with XmlSerializer).
    /// A clip's Duration is in ms (0: the time of its last key); each of its bones, named or indexed,
    /// has keys that give the bone's local transform at a time in ms.
    /// </summary>
    public class AnimationData
    {
        Dictionary<string, AnimationClip> clips;

        [XmlElement("Clip")]
        public List<AnimationClip> Clips = new List<AnimationClip>();

        [XmlIgnore]
        public Dictionary<string, AnimationClip> AnimationClips
        {
            get
            {
                if (clips == null || clips.Count != Clips.Count)
                {
                    clips = new Dictionary<string, AnimationClip>();
                    foreach (AnimationClip clip in Clips)
                        clips[clip.Name] = clip;
                }
                return clips;
            }
        }
    }
}
