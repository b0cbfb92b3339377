/*
 * Builds a tube-shaped wire mesh along +Z and draws it as line strips, with rings around the axis
 * and lines running along it. The constructor sizes two vertex streams from the stage's field
 * parameters. It then calls CreateField once, which fills stream 0 with positions, inward normals
 * and two-bone weights, and builds one index buffer for the rings and one for the lines. Each
 * frame, Draw copies the parent FieldBoneNode's bone data into stream 1, draws only the rings near
 * the camera's look-at Z, and draws every line in full. The node must sit under a FieldBoneNode,
 * which CheckParent and Draw both enforce.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Hound.Graphics.SceneGraph;
using Hound.Utility;
using Abi_2_Library.Stage;

namespace Abi_2.Credit
{
    /// <summary>
    /// シーングラフマネージャに渡す、ワイヤーフィールド
    /// </summary>
    public class WireFieldNode : SceneGraphNode
    {
        private const float scaley = 1.5f;
        private const float VLimit = 50;
        private const float HLimit = 20;
        private const float AngleVariation = 2.0f;

        private GraphicsDevice GraphicsDevice;
        private Stage stage;
        private VertexElement[] element;
        private VertexDeclaration vertexDeclaration;
        private VertexBuffer vertexBuffer;
        /// <summary>
        /// Second vertex stream. Draw refills it each frame from the parent's bone data and binds
        /// stream 1 at the offset that SetData returns.
        /// </summary>
        private WritableVertexBuffer bonevertexBuffer;
        private IndexBuffer ringIndex;
        private IndexBuffer lineIndex;

        /// <summary>
        /// Byte strides come from the declaration: 56 for stream 0 (two Vector3 and two Vector4)
        /// and 48 for stream 1 (three Vector4).
        /// </summary>
        private int vertexStride0;
        private int vertexStride1;

        private int vertexCount;

        /// <summary>
        /// Counts only the rings that get indexed (every RingSkipInterval + 1 rings), not every
        /// ring of vertices. Draw clamps its visible range to this count.
        /// </summary>
        private int ringCount;  // リングの数
        /// <summary>
        /// Reset for each ring in CreateField, so it ends as the number of lines picked from one
        /// ring. That number is the same for every ring, because all rings have the same vertex
        /// count.
        /// </summary>
        private int lineCount;  // ラインの数
        
        /// <summary>
        /// Taken from the stage data. After the constructor, RingSegment and LineSegment hold one
        /// more than the values read.
        /// </summary>
        private FieldCreationParameters paramater;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="manager">SceneGraphManager</param>
        /// <param name="stage">ステージ</param>
        public WireFieldNode(SceneGraphManager manager, Stage stage)
            : base(manager)
        {
            GraphicsDevice = manager.GraphicsDevice;
            this.stage = stage;
            paramater = stage.StageData.FieldParameters;
            // The extra vertex per ring lets the last vertex sit at angle 2π on top of the first,
            // so a ring strip closes. LineSegment becomes the number of rings along Z.
            paramater.RingSegment++;
            paramater.LineSegment++;
            // Example: RingSegment 8 and LineSegment 10 become 9 and 11, giving 99 vertices.
            vertexCount = paramater.RingSegment * paramater.LineSegment;
            // 頂点要素の作成
            element = new VertexElement[] 
            {
                new VertexElement(0, 0, VertexElementFormat.Vector3, 
                    VertexElementMethod.Default, VertexElementUsage.Position, 0),
                new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Vector3, 
                    VertexElementMethod.Default, VertexElementUsage.Normal, 0),
                new VertexElement(0, sizeof(float) * 3 + sizeof(float) * 3, VertexElementFormat.Vector4, 
                    VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(0, sizeof(float) * 3 + sizeof(float) * 3 + sizeof(float) * 4, VertexElementFormat.Vector4,
                    VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),

                new VertexElement(1, 0, VertexElementFormat.Vector4, 
                    VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 5),
                new VertexElement(1, sizeof(float) * 4, VertexElementFormat.Vector4, 
                    VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 6),
                new VertexElement(1, sizeof(float) * 4 + sizeof(float) * 4, VertexElementFormat.Vector4,
                    VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 7),
            };
            // Stream 0 follows the field order of VERTEXBUFFER0: position, normal, weight as
            // TEXCOORD0 and bone index as TEXCOORD1. Stream 1 carries three Vector4 values at
            // TEXCOORD5 to TEXCOORD7, which come from the parent's bone data.
            vertexDeclaration = new VertexDeclaration(GraphicsDevice, element);
            vertexStride0 = vertexDeclaration.GetVertexStrideSize(0);
            vertexStride1 = vertexDeclaration.GetVertexStrideSize(1);
            vertexBuffer = new VertexBuffer(GraphicsDevice,
                vertexCount * vertexStride0, BufferUsage.None);
            int verticalSegment = paramater.LineSegment;// 縦のセグメント
            int boneinterval = paramater.BoneInterval+1;// ボーン間隔


            // Number of bone entries the second stream holds: rings divided by rings per bone,
            // truncated. Example: 11 rings with BoneInterval 1 give 11 / 2 = 5.
            int boneindex = verticalSegment / boneinterval ;
            bonevertexBuffer = new WritableVertexBuffer(GraphicsDevice,
                boneindex * vertexStride1, 3);
            // フィールドを作る
            CreateField();
        }
        /// <summary>
        /// リソース解放処理
        /// </summary>
        /// <param name="disposing">リソースを解放する場合はtrue</param>
        protected override void Dispose(bool disposing)
        {
            // GPU buffers and the declaration are released only on explicit disposal. Each field
            // is nulled so a repeated call skips it, and base.Dispose runs in both cases.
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
        /// <summary>
        /// フィールドを作る
        /// </summary>
        private void CreateField()
        {
            // フィールド配列
            VERTEXBUFFER0[] fbuf = new VERTEXBUFFER0[vertexCount];
            // リング用インデックス
            uint[] ring = new uint[vertexCount];
            // ライン用インデックス
            uint[] line = new uint[vertexCount];

            // zpos grows by RingInterval per ring, so ring z sits at z * RingInterval.
            float zpos = 0;
            int countring = 0;
            int countline = 0;
            int skipring = 0; // 省略する横の線作成用カウント
            int skipline = 0; // 省略する縦の線作成用カウント
            int boneuse = 0;  // 使用するボーン番号
            int skipbone = 0;
            // bw1 and bw2 weight the current bone and the one before it. They start as a single
            // full weight on bone 0.
            float bw1 = 1;
            float bw2 = 0;
            //縦のセグメントを作る
            for (int z = 0; z < paramater.LineSegment; z++)
            {
                // Restarting skipline per ring picks the same angular positions in every ring,
                // which keeps each line straight along Z.
                skipline = 0;
                lineCount = 0;
                for (int i = 0; i < paramater.RingSegment; i++)
                {
                    int index = paramater.RingSegment * z + i;
                    // Dividing by RingSegment - 1 puts i = 0 at angle 0 and the last i at 2π, so
                    // the last vertex repeats the first. Example: 9 vertices give steps of 45
                    // degrees.
                    float angle = MathHelper.TwoPi * i / (paramater.RingSegment - 1);
                    fbuf[index] = new VERTEXBUFFER0((float)Math.Sin(angle),
                        (float)Math.Cos(angle), zpos);
                    fbuf[index].Index.X = boneuse;
                    fbuf[index].Weight.X = bw1;
                    // Bone 0 has no predecessor, so ring 0 binds only Index.X. Later rings always
                    // set Index.Y, with weight 0 except on the ring right after a bone change.
                    if (boneuse >= 1)
                    {
                        fbuf[index].Index.Y = boneuse - 1;
                        fbuf[index].Weight.Y = bw2;
                    }
                    if (skipring == 0)
                    {
                        // Indexed rings are appended whole, so ring k in ringIndex starts at k *
                        // RingSegment, which Draw relies on.
                        ring[countring] = (uint)(index);
                        countring++;
                    }
                    if (skipline == 0)
                    {
                        line[lineCount * paramater.LineSegment + z] = (uint)(index);
                        skipline = paramater.LineSkipIntervar;
                        countline++;
                        lineCount++;
                    }
                    else
                    {
                        skipline--;
                    }
                }
                // When skipbone reaches zero, the next ring is split 0.5/0.5 between a new bone
                // and the previous one, and the following BoneInterval rings go back to full
                // weight on the new bone. Example with BoneInterval 1: ring 0 uses bone 0, ring 1
                // uses bones 1 and 0 at 0.5 each, ring 2 uses bone 1, and ring 3 uses bones 2 and
                // 1.
                if (skipbone == 0)
                {
                    bw1 = 0.5f;
                    bw2 = 0.5f;
                    boneuse++;
                    skipbone = paramater.BoneInterval;
                }
                else
                {
                    // Folds the split back into one full weight (0.5 + 0.5 = 1) on the current
                    // bone.
                    bw1 = bw1 + bw2;
                    bw2 = 0;
                    skipbone--;
                }
                // Ring 0 is always indexed, and after it one ring in every RingSkipInterval + 1.
                if (skipring == 0)
                {
                    skipring = paramater.RingSkipInterval;
                    ringCount++;
                }
                else
                {
                    skipring--;
                }
                zpos += paramater.RingInterval;
            }
            vertexBuffer.SetData<VERTEXBUFFER0>(fbuf);
            // リングインデックス
            ringIndex = new IndexBuffer(GraphicsDevice,
                typeof(uint), countring, BufferUsage.None);
            ringIndex.SetData(ring, 0, countring);
            // ラインインデックス
            lineIndex = new IndexBuffer(GraphicsDevice,
                typeof(uint), countline, BufferUsage.None);
            lineIndex.SetData(line, 0, countline);
        }

        private struct VERTEXBUFFER0
        {
            public Vector3 Position;
            public Vector3 Normal;
            public Vector4 Weight;
            public Vector4 Index;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="x">x成分</param>
            /// <param name="y">y成分</param>
            /// <param name="z">z成分</param>
            public VERTEXBUFFER0(float x, float y, float z)
            {
                Position = new Vector3(x, y, z);
                Normal = new Vector3(-x, -y, z);
                Normal.Normalize();
                Weight = new Vector4();
                Index = new Vector4();
            }
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        /// <param name="parent">親ノード</param>
        /// <param name="gametime">ゲーム時間</param>
        protected override void Update(SceneGraphNode parent, GameTime gametime)
        {
            base.Update(parent, gametime);
        }

        /// <summary>
        /// 描画処理
        /// </summary>
        /// <param name="parent">親ノード</param>
        /// <param name="gametime">ゲーム時間</param>
        /// <param name="drawevent">描画イベント</param>
        /// <param name="pass">エフェクトパス index</param>
        protected override void Draw(SceneGraphNode parent, GameTime gametime, IDrawEvent drawevent, int pass)
        {
            // The field draws only in effect pass 1. For other pass indices, control goes straight
            // to base.Draw.
            if (pass == 1)
            {
                var parentNode = parent as FieldBoneNode;
                if (parentNode == null)
                {
                    throw new System.InvalidOperationException(
                        "このノードはFieldBoneNodeの子以外に設定できません。");
                }
                // With no camera, the visible window is computed as if the camera were at Z = 0.
                float camPos = 0;
                if (SceneGraphManager.CurrentCamera != null)
                {
                    camPos = SceneGraphManager.CurrentCamera.LookAt.Position.Z;
                }
                // interval is the Z distance between indexed rings, so a Z position divided by it
                // gives a ring number in ringIndex. Example: RingInterval 1 and RingSkipInterval 1
                // give 2. A camera at Z 20 then yields start 10 - 5 = 5 and draw (20 + 15) / 2 =
                // 17, so rings 5 to 16 are drawn.
                float interval = paramater.RingInterval * (paramater.RingSkipInterval + 1);
                int start = (int)(camPos / interval) - 5;
                int draw = (int)(((camPos + 15f) / interval));
                // Both ends are clamped to ringCount so no strip reads past the ring indices, and
                // start is also kept at 0 or above. A negative draw leaves the loop empty.
                if (start > ringCount)
                {
                    start = ringCount;
                }
                else if (start < 0)
                {
                    start = 0;
                }
                if (draw > ringCount)
                {
                    draw = ringCount;
                }


                // Nodes draw inside an active effect pass, so the identity world matrix must be
                // committed to take effect.
                drawevent.World = Matrix.Identity;
                drawevent.CommitChanges();
                // ボーン行列を書き込む
                bonevertexBuffer.Flip();
                int offset = bonevertexBuffer.SetData<FieldBoneNode.VERTEXBUFFER1>(parentNode.BoneVertex);

                GraphicsDevice.VertexDeclaration = vertexDeclaration;
                GraphicsDevice.Vertices[0].SetSource(vertexBuffer, 0, vertexStride0);
                GraphicsDevice.Vertices[1].SetSource(bonevertexBuffer.VertexBuffer,
                    offset, vertexStride1);
                // Each indexed ring is a strip of RingSegment vertices (RingSegment - 1 segments),
                // closed by its repeated last vertex.
                for (int i = start; i < draw; i++)
                {
                    GraphicsDevice.Indices = ringIndex;
                    GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.LineStrip, 0, 0,
                        vertexCount, i * paramater.RingSegment, paramater.RingSegment - 1);
                }
                // Lines ignore the camera window: each one draws LineSegment vertices starting at
                // i * LineSegment.
                for (int i = 0; i < lineCount;i++ )
                {
                    GraphicsDevice.Indices = lineIndex;
                    GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.LineStrip, 0, 0,
                        vertexCount, i * paramater.LineSegment, paramater.LineSegment - 1);
                }

            }

            base.Draw(parent, gametime, drawevent, pass);
        }

        /// <summary>
        /// 親ノードに追加される前に呼び出される処理
        /// </summary>
        /// <param name="parent">親ノード</param>
        public override void CheckParent(SceneGraphNode parent)
        {
            // Rejects any parent that is not a FieldBoneNode before attachment, because Draw reads
            // that parent's bone data.
            var parentNode = parent as FieldBoneNode;
            if (parentNode == null)
            {
                throw new System.InvalidOperationException(
                    "このノードはFieldBoneNodeの子以外に設定できません。");
            }
        }
    }
}
