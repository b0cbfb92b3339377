// The animations of a model, kept in the model's Tag: its clips by name (read with XmlSerializer).
//
// <AnimationData>
//   <Clip Name="plate" Duration="1000">          Duration in ms (0: the time of the last key)
//     <Bone Name="Bone01">                        a model bone by name (or Index="3")
//       <Key Time="0"><Transform><M11>1</M11>...<M44>1</M44></Transform></Key>    the bone's local transform at Time ms
//       <Key Time="500">...</Key>
//     </Bone>
//   </Clip>
// </AnimationData>
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Abi_2_Library.Graphics
{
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
