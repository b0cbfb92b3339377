/*
 * Holds one hexagon move setting: pattern, direction, a change count and a time. The defaults are
 * no pattern, DIRECTION_NN, a change count of -1 and zero time.
 */
namespace Abi_2.Visualizer.Hexa.Objects
{
    public class MovePatternInfo
    {
        public MovePattern.PATTERN   Pattern;
        public Hexagons.DIRECTION Direction;
        public int              ChangeToCount; 
        public float            UpdateTime;

        public MovePatternInfo()
        {
            Pattern         = MovePattern.PATTERN.PATTERN_NONE;
            Direction       = Hexagons.DIRECTION.DIRECTION_NN;
            ChangeToCount   = -1;
            UpdateTime      = 0.0f;
        }
    }
}
