using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2_Library.Credit
{
    public enum CreditStageEventType
    {
        TempoChange,
        WireColor,
    }

    /// <summary>
    /// The timed events of the credit stage's chart: a tempo (field speed) change or a wire colour change.
    /// </summary>
    [XmlInclude(typeof(CreditStageEvent_Tempo))]
    [XmlInclude(typeof(CreditStageEvent_WireColor))]
    public class CreditStageEvent
    {
        /// <summary>Song position in ms at which the event happens.</summary>
        public float Time;
        public CreditStageEventType Type;
    }

    public class CreditStageEvent_Tempo : CreditStageEvent
    {
        public int Value;

        public CreditStageEvent_Tempo() { Type = CreditStageEventType.TempoChange; }
    }

    public class CreditStageEvent_WireColor : CreditStageEvent
    {
        public Color Color;

        public CreditStageEvent_WireColor() { Type = CreditStageEventType.WireColor; }
    }
}
