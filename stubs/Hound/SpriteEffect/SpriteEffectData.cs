// Replacement for Hound's SpriteEffectData: named sprite effect sequences loaded from XML; their textures are loaded after reading.
// XML shape (Content/<name>.xml, e.g. Effect/Animation):
//   <SpriteEffectData>
//     <Sequence Name="EnemyExplode" Texture="image/effect_set01" FrameTime="33" Size="10">
//       <Frame X="0" Y="0" Width="128" Height="128"/>      (one per frame, shown FrameTime ms each)
//       ...
//     </Sequence>
//   </SpriteEffectData>
// Size is the world size of the quad at SpriteEffect.Scale 1 (the game uses Scale 0.1).
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.Graphics.SpriteEffect
{
    [XmlRoot("SpriteEffectData")]
    public class SpriteEffectData : IContentLoaded, IDisposable
    {
        readonly List<Sequence> sequences = new List<Sequence>();
        readonly Dictionary<string, Sequence> byName = new Dictionary<string, Sequence>();

        [XmlElement("Sequence")]
        public List<Sequence> Sequences
        {
            get { return sequences; }
        }

        // By name; an unknown name throws KeyNotFoundException.
        [XmlIgnore]
        public Dictionary<string, Sequence> Sequence
        {
            get { return byName; }
        }

        public void OnLoaded(ContentManager content)
        {
            byName.Clear();
            foreach (Sequence s in sequences)
            {
                if (!string.IsNullOrEmpty(s.TextureName))
                    s.Texture = content.Load<Texture2D>(s.TextureName);
                if (s.Name != null)
                    byName[s.Name] = s;
            }
        }

        // The textures belong to the content manager that loaded this; only references are dropped.
        public void Dispose()
        {
            foreach (Sequence s in sequences)
                s.Texture = null;
        }
    }
}
