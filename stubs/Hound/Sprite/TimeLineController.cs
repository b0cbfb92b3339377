// Replacement for Hound's TimeLineController: key frames interpolated linearly by the animated node's Time; each command type is interpolated between the frames that carry it.
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.Graphics.Sprite
{
    public class TimeLineController : NodeController
    {
        readonly List<KeyFrame> keyFrames = new List<KeyFrame>();

        // Key frames in ascending Time.
        [XmlElement("KeyFrame")]
        public List<KeyFrame> KeyFrames
        {
            get { return keyFrames; }
        }

        // When set, the time wraps at the last key frame's Time; otherwise the last values hold.
        [XmlAttribute]
        public bool Loop { get; set; }

        internal override void Apply(Node node, ref SpriteTransform local)
        {
            if (keyFrames.Count == 0)
                return;
            float time = node.Time;
            int length = keyFrames[keyFrames.Count - 1].Time;
            if (Loop && length > 0)
                time %= length;
            KeyFrameCommand c;
            float amount;
            if (Find(KeyFrameCommandType.Position, time, out c, out KeyFrameCommand n, out amount))
                local.Position += Vector2.Lerp(c.Position, n.Position, amount);
            if (Find(KeyFrameCommandType.Scale, time, out c, out n, out amount))
                local.Scale *= Vector2.Lerp(c.Position, n.Position, amount);
            if (Find(KeyFrameCommandType.Rotation, time, out c, out n, out amount))
                local.Rotation += MathHelper.ToRadians(MathHelper.Lerp(c.Value, n.Value, amount));
            if (Find(KeyFrameCommandType.Color, time, out c, out n, out amount))
                local.Color = SpriteTransform.Multiply(local.Color, Color.Lerp(c.Color, n.Color, amount));
            if (Find(KeyFrameCommandType.Alpha, time, out c, out n, out amount))
            {
                float a = MathHelper.Clamp(MathHelper.Lerp(c.Value, n.Value, amount), 0, 255);
                Color color = local.Color;
                color.A = (byte)(color.A * a / 255f);
                local.Color = color;
            }
            if (Find(KeyFrameCommandType.Visible, time, out c, out n, out amount))
                local.Visible = local.Visible && c.Value != 0;
        }

        // The command of the type in the last frame at or before time and in the next frame after
        // it, with the blend amount between them (before the first one, the first holds).
        bool Find(KeyFrameCommandType type, float time, out KeyFrameCommand current, out KeyFrameCommand next, out float amount)
        {
            current = next = default(KeyFrameCommand);
            amount = 0;
            bool hasCurrent = false, hasNext = false;
            int currentTime = 0, nextTime = 0;
            foreach (KeyFrame frame in keyFrames)
            {
                foreach (KeyFrameCommand command in frame.Commands)
                {
                    if (command.Type != type)
                        continue;
                    if (frame.Time <= time)
                    {
                        current = command;
                        currentTime = frame.Time;
                        hasCurrent = true;
                    }
                    else if (!hasNext)
                    {
                        next = command;
                        nextTime = frame.Time;
                        hasNext = true;
                    }
                    break;
                }
            }
            if (!hasCurrent && !hasNext)
                return false;
            if (!hasCurrent)
            {
                current = next;
                return true;
            }
            if (!hasNext || nextTime <= currentTime)
            {
                next = current;
                return true;
            }
            amount = (time - currentTime) / (nextTime - currentTime);
            return true;
        }
    }
}
