using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2_Library.Visualizer
{
    /// <summary>
    /// One visualizer parameter: its group and argument names and its value in each of the types it may be
    /// read as.
    /// </summary>
    public class VisualizerParamRecord
    {
        public string group;
        public string argument;
        public bool bool_value;
        public int int_value;
        public float float_value;
        public string string_value;
        public Color color_value;
        public Rectangle rect_value;
        public Point point_value;
        public Vector2 vector2_value;
        public Vector3 vector3_value;
    }
}
