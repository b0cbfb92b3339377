/*
 * Node of a gear tree: each entry records its shift level, type and axis, and links to a parent
 * and a list of children.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Visualizer.Gear.Objects
{
    public class GearPosition
    {
        public int ID;
        public int ShiftLv;
        public GEARTYPE GearType;
        public GearAxis MyAxis;
        public GearPosition ParentGear;
        public List<GearPosition> ChildGears;

        public GearPosition(int shiftLv, GEARTYPE type)
        {
            this.ShiftLv = shiftLv;
            this.GearType = type;
            MyAxis = null;
            ParentGear = null;
            // Starts empty; 4 is only the initial capacity.
            ChildGears = new List<GearPosition>(4);
        }
    }
}
