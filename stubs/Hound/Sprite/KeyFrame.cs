// Replacement for Hound's time-line key frame: the commands that hold at a time (ms).
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Hound.Graphics.Sprite
{
    public class KeyFrame
    {
        readonly List<KeyFrameCommand> commands = new List<KeyFrameCommand>();

        [XmlAttribute]
        public int Time { get; set; }

        [XmlElement("Command")]
        public List<KeyFrameCommand> Commands
        {
            get { return commands; }
        }
    }
}
