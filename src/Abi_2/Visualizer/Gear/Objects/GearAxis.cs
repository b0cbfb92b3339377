/*
 * Models one axis carrying stacked gears for the gear visualizer. Add links each gear to this axis
 * and numbers it from a counter shared by all axes. Update periodically toggles the axis between
 * two stored shift levels and eases its depth toward that level's target. SetVertexData writes one
 * instance per gear into per-type vertex arrays, and GetGearRegion returns a gear's centre,
 * diameter and depth. AddRotate turns this axis and, through each gear's children, turns their
 * axes the opposite way, scaled by the diameter ratio.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Abi_2.Visualizer.Gear.Objects
{
    public class GearAxis
    {
        /// <summary>
        /// Static, so gear IDs are unique across every axis created in the program; nothing resets
        /// the counter.
        /// </summary>
        static int count = 0;												// 歯車の数(ギアを回転する時に使う)
        /// <summary>
        /// Depth units moved per Update call toward the target, independent of frame time.
        /// </summary>
        const float GearShiftSpeed = 20.0f;									// シフト時のスピード

        // 奥行
        static float[] shiftLvDepths = new float[] {
        1600.0f,
        1400.0f,
        1200.0f,
        1000.0f,
        800.0f,
        600.0f,
        400.0f,
        200.0f,
        0.0f,
        -200.0f,
        -400.0f,
        -600.0f,
        -800.0f,
        -1000.0f,
        -1200.0f,
        -1400.0f,
        -1600.0f
    };

        /// <summary>
        /// shiftLvDepths above has 17 entries, from 1600 down to -1600 with level 8 at 0, and is
        /// indexed by the axis level. This table, also 17 entries, is indexed by a gear's own
        /// ShiftLv, each level 200 further back; level 3, for example, adds -600 to Z.
        /// </summary>
        static float[] shiftOfs = new float[]
    {
        0.0f,
        -200.0f,
        -400.0f,
        -600.0f,
        -800.0f,
        -1000.0f,
        -1200.0f,
        -1400.0f,
        -1600.0f,
        -1800.0f,
        -2000.0f,
        -2200.0f,
        -2400.0f,
        -2600.0f,
        -2800.0f,
        -3000.0f,
        -3200.0f
    };

        /// <summary>
        /// Indexed by the integer value of a gear's GEARTYPE; this table and depths below each hold
        /// one entry per type, seven here.
        /// </summary>
        static float[] diameters = new float[] {
            300.0f,
            300.0f,
            520.0f,
            520.0f,
            520.0f,
            860.0f,
            0.0f
        };

        static float[] depths = new float[] {
            120.00f,
            120.00f,
            120.00f,
            120.00f,
            120.00f,
            200.00f,
            0.0f
        };

        Random rand;

        //--------------------
        // メンバ変数
        //--------------------
        Vector3 axis;																// 中心軸
        int shiftLv;
        int maxShiftLv, minShiftLv;											// シフトレベルの最小・最大値
        float depth;
        float gearChgTick, gearChgTime;

        public int ShiftLv { set { shiftLv = value; } }
        public float Rotate { get; set; }
        public List<GearPosition> GearPositions { get; private set; }		// 座標格納






        //----------------------
        // 一歯車要素の座標を取得する
        //----------------------
        public GearRegion GetGearRegion(int index)
        {
            // Z combines the axis Z, the axis's current animated depth and the gear's level
            // offset. With axis Z 0, depth 1200 and gear level 3, the centre sits at Z 600, and a
            // type-2 gear gets diameter 520 and depth 120.
            GearPosition pos = GearPositions[index];
            GearRegion region;
            region.Position = axis;
            region.Position.Z += depth;
            region.Position.Z += shiftOfs[pos.ShiftLv];
            region.Diameter = diameters[(int)pos.GearType];
            region.Depth = depths[(int)pos.GearType];
            return region;
        }



        //------------------
        // コンストラクタ
        //------------------
        public GearAxis(Random rand, Vector3 axis, int minShiftLv, int maxShiftLv, int shiftLv)
        {
            this.rand = rand;
            this.axis = axis;
            this.shiftLv = shiftLv;
            this.maxShiftLv = minShiftLv;
            this.minShiftLv = maxShiftLv;
            this.Rotate = 0f;
            // A level of -1 marks an axis without shifting: depth stays 0, and Update neither
            // switches levels nor animates depth.
            if(shiftLv >= 0) {
                depth = shiftLvDepths[shiftLv];
            }
            else {
                depth = 0;
            }

            GearPositions = new List<GearPosition>();

            // The switch interval is a random 1500 to 2499 ms, and the tick starts at a random
            // point inside it, so axes sharing the same Random do not switch in step.
            gearChgTime = 1500 + (float)rand.Next(1000);
            gearChgTick = (float)rand.Next((int)gearChgTime);


        }




        //------------------
        // ディスポーザ
        //------------------
        public void Dispose()
        {
        }




        //------------------
        // 更新
        //------------------
        public void Update(GameTime gameTime)
        {

            // シフトレベルを切り替える
            if(shiftLv != -1) {
                gearChgTick += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                // A loop rather than an if, so a long frame spanning several intervals applies
                // every switch; each pass toggles between the two stored bounds.
                while(gearChgTick >= gearChgTime) {
                    gearChgTick -= gearChgTime;
                    if(shiftLv == minShiftLv) {
                        shiftLv = maxShiftLv;
                    }
                    else {
                        shiftLv = minShiftLv;
                    }
                }
            }

            if(shiftLv >= 0) {
                // Depth moves by at most 20 per update and clamps at the target, so going from
                // 1000 to 1200 takes ten updates.
                if(depth < shiftLvDepths[shiftLv]) {
                    depth = Math.Min(shiftLvDepths[shiftLv], depth + GearShiftSpeed);
                }
                else if(depth > shiftLvDepths[shiftLv]) {
                    depth = Math.Max(shiftLvDepths[shiftLv], depth - GearShiftSpeed);

                }
            }

        }





        //--------------------------------
        // 頂点データをセットする
        //--------------------------------
        public void SetVertexData(InstanceGearVertex[][] vertices, ref int[] indeces)
        {
            for(int i=0; i<GearPositions.Count; i++) {
                GearPosition item = (GearPosition)GearPositions[i];
                int type = (int)item.GearType;
                // indeces holds one write cursor per gear type. Each gear writes at its type's
                // cursor and advances it, so each array must have room for every gear of that type
                // written before the cursors are reset.
                int vertexIndex = indeces[type];

                // ギアの種類に応じて回転する方向を変える
                if(item.GearType == GEARTYPE.GEARTYPE_STAGE) {
                    // Stage-type gears spin around Y; all other types spin around Z.
                    vertices[type][vertexIndex].Axis = new Vector3(0, 1, 0);
                }
                else {
                    vertices[type][vertexIndex].Axis = new Vector3(0, 0, 1);
                }

                // 位置情報をセット
                vertices[type][vertexIndex].Position = axis;
                // Unlike GetGearRegion, the axis Z is dropped here. Only the animated depth is
                // used, plus the gear's level offset for shifting axes.
                vertices[type][vertexIndex].Position.Z = 0;
                vertices[type][vertexIndex].Position.Z += depth;        // レベル0を0にする
                if(shiftLv != -1) {
                    vertices[type][vertexIndex].Position.Z += shiftOfs[item.ShiftLv];
                }


                // 回転をセット
                vertices[type][vertexIndex].Rotate = this.Rotate;

                // 次へ
                indeces[type]++;
            }

        }



        //------------------------
        // 要素を追加する
        //------------------------
        public void Add(GearPosition pos)
        {
            GearPositions.Add(pos);
            // The stored gear is linked back to this axis; AddRotate uses that link to reach a
            // child gear's axis.
            GearPositions[GearPositions.Count - 1].MyAxis = this;

            GearPositions[GearPositions.Count - 1].ID = count;
            count++;
        }






        //-----------------------
        // 回転数を加算する
        //-----------------------
        public void AddRotate(float rotate)
        {
            for(int i=0; i<GearPositions.Count; i++) {
                GearPosition item = (GearPosition)GearPositions[i];
                float myDiameter, childDiameter, totalDiameter;
                float scale;

                myDiameter = diameters[(int)item.GearType];
                // Each child's axis turns the opposite way by the diameter ratio: a 300 gear
                // driving a 520 gear passes -rotate × 300/520, about -0.577 × rotate. The child's
                // axis repeats this for its own children.
                for(int j=0; j<item.ChildGears.Count; j++) {
                    GearPosition child = (GearPosition)item.ChildGears[j];
                    childDiameter = diameters[(int)child.GearType];
                    totalDiameter = myDiameter / childDiameter;

                    // 親の直径と、子の直径の比率から、子の回転数が変わる (逆回転)
                    scale = totalDiameter;

                    child.MyAxis.AddRotate(-rotate * scale);
                }
            }
            // This axis's own rotation is added after its children are driven; SetVertexData
            // copies it into every gear instance.
            this.Rotate += rotate;
        }
    }
}
