/*
 * Builds and draws a wireframe tube made of rows of unit-circle vertices stepping along Z, each
 * tagged with one or two bone indices and blend weights. The constructor sizes buffers from the
 * stage's field parameters, and CreateField fills the static vertex buffer and two index buffers,
 * one listing ring vertices row by row and one listing selected vertices column by column. When
 * drawing, the node must sit under a FieldBoneNode, whose bone vertex data is copied into a second
 * vertex stream. Only rings near the camera's Z are drawn, while every vertical line is drawn in
 * full.
 */
using System;
using Hound;
using Hound.Graphics.SceneGraph;
using Hound.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Abi_2.Stage
{
    public class WireFieldNode :SceneGraphNode
    {
        //===定数===
        private const float scaley = 1.5f;
        private const float VLimit = 50.0f;//垂直方向の表示範囲
        private const float HLimit = 20.0f;//水平方向の表示範囲

        private const float AngleVariation = 2.0f;//斜め離れる線の角度

        //===メンバ===
        private GraphicsDevice GraphicsDevice;//GraphicsDevice
        private Stage stage;
        private VertexElement[] element;
        private VertexDeclaration vertexDeclaration;
        private VertexBuffer vertexBuffer;
        /// <summary>
        /// Stream 1 source, refilled on every draw from the parent FieldBoneNode's bone vertex
        /// data.
        /// </summary>
        private WritableVertexBuffer bonevertexBuffer;
        private IndexBuffer ringIndex;//円上に紐づくインデックスバッファ
        private IndexBuffer lineIndex;//縦に紐づくインデックスバッファ

        /// <summary>
        /// Stream 0 stride comes from the declaration: Position 12 + Normal 12 + two Vector4 at 16
        /// each = 56 bytes. Stream 1 holds three Vector4, so its stride is 48 bytes.
        /// </summary>
        private int vertexStride0;
        private int vertexStride1;
        
        private int vertexCount;//頂点数
        /// <summary>
        /// Number of rows selected as rings in CreateField; it bounds which rings Draw may render.
        /// </summary>
        private int ringCount;//円の数
        /// <summary>
        /// After CreateField this holds the number of vertical lines. It is reset on every row, but
        /// each row selects the same ring positions.
        /// </summary>
        private int lineCount;//縦の線の数

        private Abi_2_Library.Stage.FieldCreationParameters paramater;

        //===コンストラクタ===
        public WireFieldNode(SceneGraphManager manager,Stage stage)
            : base(manager)
        {
            GraphicsDevice = manager.GraphicsDevice;

            this.stage = stage;
            paramater = stage.StageData.FieldParameters;
            // One extra ring vertex lets the last vertex repeat the first angle (2π), closing the
            // circle. One extra line vertex gives LineSegment + 1 rows.
            paramater.RingSegment += 1;
            paramater.LineSegment += 1;

            // For example, RingSegment 16 and LineSegment 100 become 17 and 101, giving 1717
            // vertices.
            vertexCount = paramater.RingSegment * paramater.LineSegment;

            // Stream 0 carries static geometry, with bone weights and indices as texture
            // coordinates 0 and 1. Stream 1 carries per-bone data as texture coordinates 5, 6 and
            // 7.
            element =new VertexElement[]{
            new VertexElement(0,0,VertexElementFormat.Vector3,VertexElementMethod.Default,VertexElementUsage.Position,0),
            new VertexElement(0,12,VertexElementFormat.Vector3,VertexElementMethod.Default,VertexElementUsage.Normal,0),
            new VertexElement(0,24,VertexElementFormat.Vector4,VertexElementMethod.Default,VertexElementUsage.TextureCoordinate,0),
            new VertexElement(0,40,VertexElementFormat.Vector4,VertexElementMethod.Default,VertexElementUsage.TextureCoordinate,1),
            new VertexElement(1,0,VertexElementFormat.Vector4,VertexElementMethod.Default,VertexElementUsage.TextureCoordinate,5),
            new VertexElement(1,16,VertexElementFormat.Vector4,VertexElementMethod.Default,VertexElementUsage.TextureCoordinate,6),
            new VertexElement(1,32,VertexElementFormat.Vector4,VertexElementMethod.Default,VertexElementUsage.TextureCoordinate,7),
            };
            vertexDeclaration = new VertexDeclaration(GraphicsDevice, element);
            //ストライドを取得
            vertexStride0 = vertexDeclaration.GetVertexStrideSize(0);
            vertexStride1 = vertexDeclaration.GetVertexStrideSize(1);


            vertexBuffer = new VertexBuffer(GraphicsDevice,
                vertexCount * vertexStride0,//頂点数
                BufferUsage.None);
            
            // Sizes the bone stream as integer division of rows by bone span. For example, 101
            // rows with BoneInterval 3 gives 101 / 4 = 25 entries of 48 bytes each.
            int boneline = paramater.LineSegment;
            int boneline2 = paramater.BoneInterval + 1;
            int bonelinecount = boneline / boneline2;
            bonevertexBuffer = new WritableVertexBuffer(GraphicsDevice, bonelinecount * vertexStride1, 3);

            //フィールドを作る
            CreateField();
        }

        /// <summary>
        /// Releases the index, vertex and bone buffers and the declaration before the base node
        /// disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (ringIndex != null)
                {
                    ringIndex.Dispose();
                    ringIndex = null;
                }
                if (lineIndex != null)
                {
                    lineIndex.Dispose();
                    lineIndex = null;
                }

                if (vertexBuffer != null)
                {
                    vertexBuffer.Dispose();
                    vertexBuffer = null;
                }
                if (bonevertexBuffer != null)
                {
                    bonevertexBuffer.Dispose();
                    bonevertexBuffer = null;
                }
                if (vertexDeclaration != null)
                {
                    vertexDeclaration.Dispose();
                    vertexDeclaration = null;
                }
            }
            base.Dispose(disposing);
        }

        //階層空間球作成
        private void CreateField()
        {
            //約頂点数
            VERTEXBUFFER0[] vertex_array = new VERTEXBUFFER0[vertexCount];

            // Both index arrays are sized to vertexCount as an upper bound. Only the first count
            // and lineindexcount entries are uploaded. CreateField walks the rows, placing
            // RingSegment vertices per row on a unit circle at the current z.
            uint[] ring_array = new uint[vertexCount];
            uint[] line_array = new uint[vertexCount];

            // Each row advances z by RingInterval, so row i sits at z = i * RingInterval.
            float z = 0.0f;
            int count = 0;
            int lineindexcount = 0;

            // These are countdowns. nlinecount skips vertices between vertical lines,
            // movelinecount skips rows between rings, nextlinecount is the current bone index, and
            // nnextintervar counts rows until the next bone starts.
            int nlinecount = 0;
            int movelinecount = 0;
            int nextlinecount = 0;
            int nnextintervar = 0;

            // Weight of the current bone (intervarp) and of the previous bone (intervarn) for the
            // vertices of the row being built.
            float intervarp = 1.0f;
            float intervarn = 0.0f;

            Matrix.CreateScale(scaley, 1.0f, 1.0f);

            //サークルの指定
            for (int i = 0; i < paramater.LineSegment; i++)
            {
                nlinecount = 0;
                lineCount = 0;
                //頂点生成
                for (int j = 0; j < paramater.RingSegment; j++)
                {
                    //配列要素
                    int num = paramater.RingSegment * i + j;

                    // With RingSegment 17, f = 2πj/16, so j = 16 lands on 2π and coincides with j
                    // = 0.
                    float f = (MathHelper.TwoPi * j) / ((float)paramater.RingSegment - 1.0f);

                    vertex_array[num] = new VERTEXBUFFER0(
                        (float)(System.Math.Sin(f)),
                        (float)(System.Math.Cos(f)),
                        z);

                    //インデックス生成
                    //uvxのx
                    vertex_array[num].Index.X = (float)nextlinecount;
                    // Bone weights in a trace with BoneInterval 3: row 0 uses bone 0 at weight 1.
                    // Row 1 splits 0.5 between bone 1 and bone 0. Rows 2 to 4 use bone 1 at weight
                    // 1. Row 5 splits between bones 2 and 1. So every fourth row blends with the
                    // previous bone.
                    vertex_array[num].Weight.X = intervarp;

                    // Row 0 has no previous bone, so Index.Y and Weight.Y keep their zero values
                    // from the constructor.
                    if (nextlinecount >= 1)
                    {
                        vertex_array[num].Index.Y = (float)nextlinecount - 1;
                        vertex_array[num].Weight.Y = intervarn;
                    }
                    //リングを作る
                    if (movelinecount == 0)
                    {
                        // A ring row appends all of its vertices in order, so ring k occupies
                        // indices k * RingSegment through k * RingSegment + RingSegment - 1. Draw
                        // relies on this when it computes each ring's start index.
                        ring_array[count] = (uint)num;
                        count++;
                    }
                    //lineも作る
                    if (nlinecount == 0)
                    {
                        // The array is stored column by column: line k's vertex for row i sits at
                        // k * LineSegment + i. With LineSkipIntervar 3 and 17 ring vertices, j =
                        // 0, 4, 8, 12 and 16 each start a line.
                        line_array[lineCount * paramater.LineSegment + i] = (uint)num;
                        nlinecount = paramater.LineSkipIntervar;
                        lineindexcount++;
                        lineCount++;
                    }
                    else
                    {
                        nlinecount--;
                    }

                }

                //ボーンのインターバルをクリア
                if (nnextintervar == 0)
                {
                    // When a new bone starts, the next row is split half and half with the
                    // previous bone. The following rows fold intervarn back into intervarp,
                    // reaching weight 1.0.
                    intervarp = 0.5f;
                    intervarn = 0.5f;
                    nextlinecount++;
                    nnextintervar = paramater.BoneInterval;
                }
                else
                {
                    intervarp += intervarn;
                    intervarn = 0.0f;
                    nnextintervar--;
                }

                //リングのインターバルをクリア
                if (movelinecount == 0)
                {
                    // Rows become rings every RingSkipInterval + 1 steps. For example, an interval
                    // of 1 selects rows 0, 2, 4 and so on.
                    movelinecount = paramater.RingSkipInterval;
                    ringCount++;
                }
                else
                {
                    movelinecount--;
                }

                z += paramater.RingInterval;
            }


            vertexBuffer.SetData<VERTEXBUFFER0>(vertex_array);

            // count equals ringCount * RingSegment, since each ring row added every one of its
            // vertices.
            ringIndex = new IndexBuffer(GraphicsDevice, typeof(uint), count, BufferUsage.None);
            ringIndex.SetData<uint>(ring_array, 0, count);

            lineIndex = new IndexBuffer(GraphicsDevice, typeof(uint), lineindexcount, BufferUsage.None);
            lineIndex.SetData<uint>(line_array, 0, lineindexcount);

        }

        //===更新===
        protected override void Update(SceneGraphNode parent, GameTime gametime)
        {
            base.Update(parent, gametime);
        }

        //===描画===
        protected override void Draw(SceneGraphNode parent, GameTime gametime, IDrawEvent drawevent, int pass)
        {
            // Draws only during pass index 1 of the draw event's technique; other passes just
            // recurse to the children.
            if (pass == 1)
            {
                FieldBoneNode boneparent = parent as FieldBoneNode;
                if (boneparent == null)
                {
                    throw new InvalidOperationException("このノードはFieldBoneNodeの子以外に設定できません。");
                }


                //描画領域の算出
                float addz = 0.0f;
                if (SceneGraphManager.CurrentCamera != null)
                {
                    addz = SceneGraphManager.CurrentCamera.LookAt.Position.Z;
                }

                //描画開始
                float f = paramater.RingInterval * (paramater.RingSkipInterval+1);
                // Rings are spaced f = RingInterval * (RingSkipInterval + 1) apart. With
                // RingInterval 2, RingSkipInterval 1 and camera Z 40, f is 4, start is 10 - 5 = 5
                // and end is 55 / 4 = 13. Rings 5 to 12 are drawn, then both bounds are clamped to
                // ringCount.
                int startcount = (int)((addz / f)) - 5;
                int endcount = (int)((addz + 15.0f) / f);

                //描画制限
                if (startcount > ringCount)
                {
                    startcount = ringCount;
                }
                else if (startcount < 0)
                {
                    startcount = 0;
                }
                if (endcount > ringCount)
                {
                    endcount = ringCount;
                }

                //DrawEventにセット
                drawevent.World = Matrix.Identity;
                drawevent.CommitChanges();

                bonevertexBuffer.Flip();
                // The returned offset marks where this frame's bone data was written. It is used
                // below as the byte offset for stream 1.
                int offset = bonevertexBuffer.SetData<FieldBoneNode.VERTEXBUFFER1>(boneparent.BoneVertex);

                //描画開始
                GraphicsDevice.VertexDeclaration = vertexDeclaration;
                GraphicsDevice.Vertices[0].SetSource(vertexBuffer, 0, vertexStride0);
                GraphicsDevice.Vertices[1].SetSource(bonevertexBuffer.VertexBuffer, offset, vertexStride1);
                for (int i = startcount; i < endcount; i++)
                {
                    //円の描画
                    GraphicsDevice.Indices = ringIndex;
                    // Each ring is a strip through RingSegment indices, giving RingSegment - 1
                    // segments. Because the last vertex repeats the first, the loop closes.
                    GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.LineStrip, 0, 0, vertexCount, i * paramater.RingSegment, paramater.RingSegment - 1);
                }
                for (int i = 0; i < lineCount; i++)
                {
                    //縦の線の描画
                    GraphicsDevice.Indices = lineIndex;
                    // Each vertical line walks its LineSegment column entries, giving LineSegment
                    // - 1 segments along Z.
                    GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.LineStrip, 0, 0, vertexCount, i * paramater.LineSegment, paramater.LineSegment - 1);
                }
            }

            base.Draw(parent, gametime, drawevent, pass);
        }

        /// <summary>
        /// Throws for any parent that is not a FieldBoneNode, the same condition Draw checks before
        /// using the parent's bone data.
        /// </summary>
        public override void CheckParent(SceneGraphNode parent)
        {
            FieldBoneNode boneparent = parent as FieldBoneNode;
            if (boneparent == null)
            {
                throw new InvalidOperationException("このノードはFieldBoneNodeの子以外に設定できません。");
            }
        }


        /// <summary>
        /// Field order and sizes match the stream 0 declaration: Position at byte 0, Normal at 12,
        /// Weight at 24 as texture coordinate 0, and Index at 40 as texture coordinate 1, 56 bytes
        /// in all.
        /// </summary>
        private struct VERTEXBUFFER0
        {
            public Vector3 Position;
            public Vector3 Normal;
            public Vector4 Weight;
            public Vector4 Index;

            /// <summary>
            /// The normal negates x and y and keeps z before normalizing. At z = 0 it is the unit
            /// vector toward the tube's axis; at z = 4 it is (-x, -y, 4) / √17.
            /// </summary>
            public VERTEXBUFFER0(float x, float y, float z)
            {
                //位置
                Position = new Vector3(x, y, z);

                //法線
                Normal = new Vector3(-x, -y, z);
                Normal.Normalize();

                Weight = new Vector4();
                Index = new Vector4();
            }
        }

    }
}
