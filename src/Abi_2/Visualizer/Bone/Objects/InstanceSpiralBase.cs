/*
 * Draws a grid of sphere instances, LineCount lines of LineSphereCount spheres each, with hardware
 * instancing. Each sphere's state lives in Objects at index line * LineSphereCount + lineSphere.
 * The constructor loads the model and sizes the instance buffer and arrays for that grid.
 * Subclasses fill and animate each object through InitializeObject and UpdateObject, which
 * InitializeObjects and Update call for every (line, lineSphere) pair. Draw copies every object
 * into Vertices, uploads them, and issues instanced draws per model part.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Hound.Utility;
using Abi_2_Library.InstancedModelProcessor;

namespace Abi_2.Visualizer.Bone.Objects
{
    /// <summary>
    /// Per-instance data read from vertex stream 1 as three Vector4 texture coordinates: (Position,
    /// Scale) at offset 0, (RotateAxis, Rotation) at 16, and (Radius, Reserve) at 32. The field
    /// order must match these offsets.
    /// </summary>
    public struct InstanceSpiralVertex
    {
        public Vector3 Position;
        public float Scale;
        public Vector3 RotateAxis;
        public float Rotation;
        public float Radius;
        public Vector3 Reserve;

        /// <summary>
        /// All twelve float components are four-byte aligned, so this is 48 bytes. It is used both
        /// as the instance stride and to size the buffer.
        /// </summary>
        public static int SizeInBytes
        {
            get { return Marshal.SizeOf(typeof(InstanceSpiralVertex)); }
        }

        /// <summary>
        /// Stream index 1 matches the GraphicsDevice.Vertices[1].SetSource call in Draw. The
        /// model's own geometry stays on stream 0.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(1, 0, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),
            new VertexElement(1, 16, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 2),
            new VertexElement(1, 32, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 3)
        };
    }

    public abstract class InstanceSpiralBase : IDisposable
    {
        public int LineCount
        {
            get;
            set;
        }
        public int LineSphereCount
        {
            get;
            set;
        }
        public int SphereCount
        {
            get;
            set;
        }
        public InstancedModel SphereModel
        {
            get;
            set;
        }

        public Matrix CameraPositionMatrix
        {
            get;
            set;
        }
        public Vector3 CameraPosition
        {
            get;
            set;
        }
        public Matrix View
        {
            get;
            set;
        }
        public Matrix Projection
        {
            get;
            set;
        }
        public TextureCube CubeTexture
        {
            get;
            set;
        }

        public WritableVertexBuffer VertexBuffer
        {
            get;
            set;
        }
        protected InstanceSpiralObject[] Objects
        {
            get;
            set;
        }

        public InstanceSpiralVertex[] Vertices
        {
            get;
            set;
        }

        protected Vector3 BasePos
        {
            get;
            set;
        }

        public bool SpiralEnable
        {
            get;
            protected set;
        }

        public Game Game
        {
            get;
            private set;
        }
        public GraphicsDevice GraphicsDevice
        {
            get;
            private set;
        }

        #region 初期化 "InstanceSpiralBase(Game game, ContentManager content, int lineCount, int lineSphereCount, string model)"
        /// <summary>
        /// SphereCount is the product of the two counts. For example, 8 lines of 20 spheres give
        /// 160 instances and a buffer of 160 * 48 = 7680 bytes.
        /// </summary>
        public InstanceSpiralBase(Game game, ContentManager content,
            int lineCount, int lineSphereCount, string model)
        {
            Game = game;
            GraphicsDevice = game.GraphicsDevice;

            LineCount = lineCount;
            LineSphereCount = lineSphereCount;
            SphereCount = lineCount * lineSphereCount;

            SphereModel = content.Load<InstancedModel>(model);
            // Passes the per-instance element declaration so every part of the model can read
            // InstanceSpiralVertex data.
            SphereModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, InstanceSpiralVertex.VertexElements);

            VertexBuffer = new WritableVertexBuffer(GraphicsDevice, InstanceSpiralVertex.SizeInBytes * SphereCount, 3);
            Objects = new InstanceSpiralObject[SphereCount];
            Vertices = new InstanceSpiralVertex[SphereCount];
        }
        #endregion

        #region "Vertices"の初期化 "InitializeObjects()"
        /// <summary>
        /// "Vertices"の初期化
        /// </summary>
        public virtual void InitializeObjects()
        {
            for (int i = 0; i < LineCount; i++)
            {
                for (int j = 0; j < LineSphereCount; j++)
                {
                    InitializeObject(ref Objects[i * LineSphereCount + j], i, j);
                }
            }
        }
        /// <summary>
        /// "Vertices"の初期化(プロシージャ)
        /// </summary>
        protected abstract void InitializeObject(ref InstanceSpiralObject obj, int line, int lineSphere);
        #endregion

        #region 後片付け "Dispose()"
        /// <summary>
        /// Only the vertex buffer is released here. Nulling it makes a second Dispose call do
        /// nothing.
        /// </summary>
        public virtual void Dispose()
        {
            if (VertexBuffer != null)
            {
                VertexBuffer.Dispose();
                VertexBuffer = null;
            }
        }
        #endregion

        #region "Vertices"の更新 "Update(GameTime gameTime, VisualizationData visualizationData)"
        public virtual void Update(GameTime gameTime, Abi_2_Library.Media.VisualizationData visualizationData)
        {
            for (int i = 0; i < LineCount; i++)
            {
                for (int j = 0; j < LineSphereCount; j++)
                {
                    UpdateObject(gameTime, ref Objects[i * LineSphereCount + j], i, j);
                }
            }
        }

        /// <summary>
        /// Called once per sphere every frame, with the same flattened indexing as
        /// InitializeObjects.
        /// </summary>
        protected abstract void UpdateObject(GameTime gameTime, ref InstanceSpiralObject obj, int line, int lineSphere);

        public virtual void Draw(GameTime gameTime, Abi_2_Library.Media.VisualizationData visualizationData)
        {
            // Each model part gets its own shader parameters, Begin/End pair and full set of
            // instanced draws.
            for (int partIndex = 0; partIndex < SphereModel.ModelParts.Count; ++partIndex)
            {
                // Get part from the model.
                InstancedModelPart part = SphereModel.ModelParts[partIndex];
                Effect effect = part.Effect;
                effect.Parameters["CubeTexture"].SetValue(CubeTexture);
                effect.Parameters["BasePos"].SetValue(BasePos);
                part.Begin(View, Projection, CameraPosition);

                // Object state is copied into the vertex array on every pass of the part loop, so
                // it always reflects the latest UpdateObject results.
                for (int i = 0; i < SphereCount; i++)
                {
                    Vertices[i].Position = Objects[i].Position;
                    Vertices[i].Scale = Objects[i].Scale;
                    Vertices[i].RotateAxis = Objects[i].RotateAxis;
                    Vertices[i].Rotation = Objects[i].Rotation;
                    Vertices[i].Radius = Objects[i].Radius;
                    Vertices[i].Reserve = Objects[i].Reserve;
                }

                // Flip comes before SetData. The returned value is used as a byte offset into the
                // buffer and is advanced by whole instance strides below.
                VertexBuffer.Flip();
                int vertexOffset = VertexBuffer.SetData<InstanceSpiralVertex>(Vertices, 0, SphereCount);
                
                // Execute instancing.
                int remainingInstances = SphereCount;
                // Splits the instances into batches no larger than MaxInstances. For example, 160
                // spheres with MaxInstances 60 draw 60, 60 and 40, with the offset moving 60 * 48
                // = 2880 bytes after each full batch.
                while (remainingInstances > 0)
                {
                    int instanceCount = Math.Min(remainingInstances, part.MaxInstances);
                    GraphicsDevice.Vertices[1].SetSource(VertexBuffer.VertexBuffer, vertexOffset, InstanceSpiralVertex.SizeInBytes);
                    part.Draw(instanceCount);

                    vertexOffset += instanceCount * InstanceSpiralVertex.SizeInBytes;
                    remainingInstances -= instanceCount;
                }

                part.End();
            }
        }
        #endregion

        /// <summary>
        /// Writes Radius 1 and Position (1, 1, 1) back into the stored object before returning it.
        /// Callers therefore see, and leave behind, those reset values.
        /// </summary>
        protected InstanceSpiralObject GetObject(int lineIndex, int lineSphereIndex)
        {
            InstanceSpiralObject obj = Objects[lineIndex * LineSphereCount + lineSphereIndex];
            obj.Radius = 1.0f;
            obj.Position = new Vector3(1.0f, 1.0f, 1.0f);
            this.Objects[lineIndex * LineSphereCount + lineSphereIndex] = obj;
            return this.Objects[lineIndex * LineSphereCount + lineSphereIndex];
        }
    }
}
