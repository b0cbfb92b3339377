// Replacement for the state block the game uses around visualiser drawing: Capture saves the device's render state (as the stand-in holds it) and Apply restores it.
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework.Graphics;

namespace Hound.Utility
{
    public class StateBlock
    {
        readonly GraphicsDevice device;
        readonly List<KeyValuePair<PropertyInfo, object>> saved = new List<KeyValuePair<PropertyInfo, object>>();
        VertexDeclaration vertexDeclaration;
        IndexBuffer indices;
        bool captured;

        public StateBlock(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
        }

        public void Capture()
        {
            saved.Clear();
            object state = device.RenderState;
            if (state != null)
            {
                // Every read/write property of RenderState is one render state.
                foreach (PropertyInfo p in state.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                        saved.Add(new KeyValuePair<PropertyInfo, object>(p, p.GetValue(state)));
                }
            }
            vertexDeclaration = device.VertexDeclaration;
            indices = device.Indices;
            captured = true;
        }

        public void Apply()
        {
            if (!captured)
                return;
            object state = device.RenderState;
            if (state != null)
            {
                foreach (KeyValuePair<PropertyInfo, object> pair in saved)
                    pair.Key.SetValue(state, pair.Value);
            }
            device.VertexDeclaration = vertexDeclaration;
            device.Indices = indices;
        }
    }
}
