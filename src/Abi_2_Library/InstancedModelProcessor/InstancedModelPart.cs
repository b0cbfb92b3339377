using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2_Library.InstancedModelProcessor
{
    /// <summary>
    /// A part of an instanced model: its effect, its geometry's size and the most instances one Draw call
    /// takes.
    /// </summary>
    public class InstancedModelPart
    {
        GraphicsDevice device;
        VertexDeclaration declaration;
        EffectTechnique technique;
        int pass;

        /// <summary>Asset name of the part's effect.</summary>
        [XmlAttribute("Effect")]
        public string EffectAsset;

        [XmlAttribute]
        public int MaxInstances = 1;

        /// <summary>Vertices of one instance.</summary>
        [XmlAttribute]
        public int VertexCount;

        /// <summary>Triangles of one instance.</summary>
        [XmlAttribute]
        public int PrimitiveCount;

        [XmlIgnore]
        public Effect Effect { get; private set; }

        internal void Initialize(GraphicsDevice graphicsDevice, Effect effect)
        {
            device = graphicsDevice;
            Effect = effect;
        }

        internal void SetInstancingTechnique(InstancingTechnique technique, VertexElement[] instanceVertexElements)
        {
            this.technique = Effect.Techniques[technique.ToString()];
            Effect.CurrentTechnique = this.technique;
            declaration = instanceVertexElements == null ? null : new VertexDeclaration(device, instanceVertexElements);
        }

        public void Begin(Matrix view, Matrix projection, Vector3 eyePosition)
        {
            Begin(view, projection, eyePosition, 0);
        }

        /// <summary>Sets the camera on the effect and begins it with the given pass of its technique (End takes the same pass).</summary>
        public void Begin(Matrix view, Matrix projection, Vector3 eyePosition, int passIndex)
        {
            if (Effect == null)
                throw new InvalidOperationException("The instanced model part has no effect.");
            pass = passIndex;
            // The effect asset may be shared with the caller's own drawing (same name, same cached
            // effect), so the part's instancing technique is selected again for each draw.
            if (technique != null)
                Effect.CurrentTechnique = technique;
            Effect.Parameters["View"].SetValue(view);
            Effect.Parameters["Projection"].SetValue(projection);
            Effect.Parameters["EyePosition"].SetValue(eyePosition);
            if (declaration != null)
                device.VertexDeclaration = declaration;
            Effect.Begin();
            Effect.CurrentTechnique.Passes[pass].Begin();
        }

        /// <summary>Draws instanceCount instances (at most MaxInstances) with the instance data bound on vertex stream 1.</summary>
        public void Draw(int instanceCount)
        {
            int count = Math.Min(instanceCount, MaxInstances);
            if (count <= 0)
                return;
            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, VertexCount * count, 0, PrimitiveCount * count);
        }

        public void End()
        {
            End(pass);
        }

        public void End(int passIndex)
        {
            Effect.CurrentTechnique.Passes[passIndex].End();
            Effect.End();
        }
    }
}
