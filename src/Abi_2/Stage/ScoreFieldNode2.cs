/*
 * Builds and draws the chart's score panels as curved strips on a unit-radius tube, one per
 * ScoreList entry. Reset copies the chart's definitions into a private ScoreList and bakes one
 * vertex strip per panel with CreatePanel. ScoreList, panelVertex and effectTime share the same
 * indices and lengths. Update counts each panel's effect time down toward zero. In pass 1, Draw
 * draws every panel that is shown or still counting and lies inside the camera's depth window.
 */
using System;
using Hound.Graphics.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Abi_2_Library.Stage;

namespace Abi_2.Stage
{
    /// <summary>
    /// Scene node of the score panels. Each panel of the chart's ScoreList covers one quarter of
    /// the tube (angle 0-3, 90 degrees each) at its ring; Stage.CheckHitScoreField scores a group
    /// delivered to it and erases it, and SetEffect flashes an erased panel out.
    /// </summary>
    public class ScoreFieldNode2 : SceneGraphNode
    {
        /// <summary>
        /// Each panel strip has QuarterSegment+1 vertex pairs and QuarterSegment*2 triangles, so a
        /// value of 4 gives 10 vertices and 8 triangles.
        /// </summary>
        private const int QuarterSegment = 4;//1/4円の分割数

        private GraphicsDevice GraphicsDevice;
        private Stage stage;
        private VertexDeclaration vertexDeclaration;
        private VertexPositionColor[][] panelVertex;
        private int[] effectTime;

        public ScoreDefinition[] ScoreList { get; private set; }

        public ScoreFieldNode2(SceneGraphManager manager, Stage stage)
            : base(manager)
        {
            GraphicsDevice = manager.GraphicsDevice;
            this.stage = stage;
            vertexDeclaration = new VertexDeclaration(GraphicsDevice, VertexPositionColor.VertexElements);
            // Reset reads stage.EventList and stage.StageData, so stage must already be assigned
            // when it runs.
            Reset();
        }

        /// <summary>
        /// Puts every panel of the chart back, enabled and visible.
        /// </summary>
        public void Reset()
        {
            // A null chart list gives zero-length arrays, so Update and Draw loop over nothing.
            ScoreDefinition[] source = stage.EventList.ScoreList ?? new ScoreDefinition[0];
            ScoreList = new ScoreDefinition[source.Length];
            panelVertex = new VertexPositionColor[source.Length][];
            effectTime = new int[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                // New definitions are built here, so flags changed during play are not written
                // into the chart's own list, and each Reset starts from the chart again.
                // effectTime is also a new array, which cancels any running flash.
                ScoreList[i] = new ScoreDefinition { ring = source[i].ring, angle = source[i].angle, color = source[i].color, IsEnable = true, IsErase = false, IsVisible = true };
                panelVertex[i] = CreatePanel(ScoreList[i]);
            }
        }

        /// <summary>
        /// Flashes panel index out over time milliseconds.
        /// </summary>
        public void SetEffect(float z, float angle, int time, StageColorType color, int index)
        {
            // index must be a valid ScoreList index or the array write throws. Calling this again
            // restarts the countdown from time.
            effectTime[index] = time;
        }

        private VertexPositionColor[] CreatePanel(ScoreDefinition def)
        {
            // Example: ring 3 with RingInterval 10 gives z 30, and the strip spans z 25 to 35.
            float z = def.ring * stage.StageData.FieldParameters.RingInterval;
            float halfdepth = stage.StageData.FieldParameters.RingInterval / 2;
            Color color = GetColor(def.color);
            VertexPositionColor[] vertex = new VertexPositionColor[(QuarterSegment + 1) * 2];
            for (int i = 0; i <= QuarterSegment; i++)
            {
                // The wire places angle f at (sin f, cos f); the panel spans angle*90 to angle*90+90 degrees.
                float f = MathHelper.ToRadians(def.angle * 90 + 90f * i / QuarterSegment);
                Vector3 p = new Vector3((float)Math.Sin(f), (float)Math.Cos(f), z);
                // Near and far vertices alternate, so the triangle strip zigzags along the arc.
                vertex[i * 2] = new VertexPositionColor(p - new Vector3(0, 0, halfdepth), color);
                vertex[i * 2 + 1] = new VertexPositionColor(p + new Vector3(0, 0, halfdepth), color);
            }
            return vertex;
        }

        private static Color GetColor(StageColorType type)
        {
            switch (type)
            {
                case StageColorType.Red: return Color.Red;
                case StageColorType.Blue: return Color.Blue;
                case StageColorType.Green: return Color.Green;
                case StageColorType.Yellow: return Color.Yellow;
                default: return Color.White;
            }
        }

        protected override void Update(SceneGraphNode parent, GameTime gametime)
        {
            for (int i = 0; i < effectTime.Length; i++)
            {
                // Fractional milliseconds are truncated and the count stops at zero. For example,
                // 100 ms with 16 ms frames is at 4 after six frames and reaches 0 on the seventh.
                effectTime[i] = Math.Max(0, effectTime[i] - (int)gametime.ElapsedGameTime.TotalMilliseconds);
            }
            base.Update(parent, gametime);
        }

        protected override void Draw(SceneGraphNode parent, GameTime gametime, IDrawEvent drawevent, int pass)
        {
            if (pass == 1 && SceneGraphManager.CurrentCamera != null)
            {
                // Only the panels between the camera and the far end of the hit range are drawn.
                float near = SceneGraphManager.CurrentCamera.Position.Position.Z;
                float far = near + Stage.FarPlaneDistance;
                // The panel vertices are already in world space, so the world transform is
                // identity, and it is committed before drawing.
                drawevent.World = Matrix.Identity;
                drawevent.CommitChanges();
                GraphicsDevice.VertexDeclaration = vertexDeclaration;
                for (int i = 0; i < ScoreList.Length; i++)
                {
                    bool shown = ScoreList[i].IsVisible && !ScoreList[i].IsErase;
                    float z = ScoreList[i].ring * stage.StageData.FieldParameters.RingInterval;
                    // Only the ring's centre z is tested, so a panel whose centre is just behind
                    // the camera is skipped even though half of its depth lies ahead.
                    if ((shown || effectTime[i] > 0) && z >= near && z <= far)
                    {
                        GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, panelVertex[i], 0, QuarterSegment * 2);
                    }
                }
            }
            base.Draw(parent, gametime, drawevent, pass);
        }

        protected override void Dispose(bool disposing)
        {
            // Setting the field to null makes a second Dispose call skip the release.
            if (disposing && vertexDeclaration != null)
            {
                vertexDeclaration.Dispose();
                vertexDeclaration = null;
            }
            base.Dispose(disposing);
        }
    }
}
