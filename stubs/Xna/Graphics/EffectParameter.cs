// Stand-in for XNA 3.1 EffectParameter: holds whatever value is set on it; the getters give it back.
namespace Microsoft.Xna.Framework.Graphics
{
    public class EffectParameter
    {
        object value;

        internal EffectParameter(string name) { Name = name; }

        public string Name { get; private set; }

        /// <summary>
        /// Any overload replaces the held value; XNA fixes each parameter's type from the shader
        /// and throws on a mismatched SetValue.
        /// </summary>
        public void SetValue(bool value) { this.value = value; }
        public void SetValue(int value) { this.value = value; }
        public void SetValue(float value) { this.value = value; }
        public void SetValue(float[] value) { this.value = (float[])value?.Clone(); }
        public void SetValue(Vector2 value) { this.value = value; }
        public void SetValue(Vector2[] value) { this.value = (Vector2[])value?.Clone(); }
        public void SetValue(Vector3 value) { this.value = value; }
        public void SetValue(Vector3[] value) { this.value = (Vector3[])value?.Clone(); }
        public void SetValue(Vector4 value) { this.value = value; }
        public void SetValue(Vector4[] value) { this.value = (Vector4[])value?.Clone(); }
        public void SetValue(Matrix value) { this.value = value; }
        public void SetValue(Matrix[] value) { this.value = (Matrix[])value?.Clone(); }
        public void SetValue(Texture value) { this.value = value; }

        /// <summary>
        /// A held value of another type gives 0 or default here, where XNA throws
        /// InvalidCastException.
        /// </summary>
        public int GetValueInt32() { return value is int v ? v : 0; }
        public float GetValueSingle() { return value is float v ? v : 0f; }
        public Vector2 GetValueVector2() { return value is Vector2 v ? v : default(Vector2); }
        public Vector3 GetValueVector3() { return value is Vector3 v ? v : default(Vector3); }
        public Vector4 GetValueVector4() { return value is Vector4 v ? v : default(Vector4); }
        public Matrix GetValueMatrix() { return value is Matrix v ? v : default(Matrix); }
        public Texture2D GetValueTexture2D() { return value as Texture2D; }

        // Gives count matrices: those held first, then zero matrices.
        public Matrix[] GetValueMatrixArray(int count)
        {
            Matrix[] result = new Matrix[count];
            if (value is Matrix[] held)
                System.Array.Copy(held, result, System.Math.Min(held.Length, count));
            else if (value is Matrix single && count > 0)
                result[0] = single;
            return result;
        }
    }
}
