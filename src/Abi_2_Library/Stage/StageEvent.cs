using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2_Library.Stage
{
    public enum StageEventType
    {
        Tempo,
        WireColor,
    }

    /// <summary>
    /// The timed events of a stage's chart: a tempo (field speed) change or a wire colour change.
    /// </summary>
    [XmlInclude(typeof(StageEvent_Tempo))]
    [XmlInclude(typeof(StageEvent_WireColor))]
    public class StageEvent
    {
        /// <summary>Song position in ms at which the event happens.</summary>
        public float Time;
        public StageEventType Type;
    }

    public class StageEvent_Tempo : StageEvent
    {
        /// <summary>The field's new speed.</summary>
        public int Value;

        public StageEvent_Tempo() { Type = StageEventType.Tempo; }
    }

    public class StageEvent_WireColor : StageEvent
    {
        public Color Color;

        public StageEvent_WireColor() { Type = StageEventType.WireColor; }
    }
}
