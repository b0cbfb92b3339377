using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2_Library.Visualizer
{
    /// <summary>
    /// A visualizer's parameters (content asset "Visualizer/" + name + "/Param/VisualizerParam"): records
    /// looked up by group and argument, read with XmlSerializer.
    /// </summary>
    public class VisualizerParam
    {
        public List<VisualizerParamRecord> Params = new List<VisualizerParamRecord>();

        /// <summary>The first record of the group with the argument; null when there is none.</summary>
        public VisualizerParamRecord Find(string group, string argument)
        {
            return Params.Find(r => r.group == group && r.argument == argument);
        }

        // A missing record reads as the type's default value.
        public int GetIntParam(string group, string argument)
        {
            VisualizerParamRecord r = Find(group, argument);
            return r == null ? 0 : r.int_value;
        }

        public float GetFloatParam(string group, string argument)
        {
            VisualizerParamRecord r = Find(group, argument);
            return r == null ? 0f : r.float_value;
        }

        public bool GetBoolParam(string group, string argument)
        {
            VisualizerParamRecord r = Find(group, argument);
            return r != null && r.bool_value;
        }

        public Color GetColorParam(string group, string argument)
        {
            VisualizerParamRecord r = Find(group, argument);
            return r == null ? new Color() : r.color_value;
        }
    }
}
