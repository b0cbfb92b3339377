// Stand-in for XNA 3.1 BasicEffect: holds the material, texture and matrices set on it; draws nothing.
namespace Microsoft.Xna.Framework.Graphics
{
    public class BasicEffect : Effect
    {
        /// <summary>
        /// Internal and without an EffectPool argument here, unlike XNA 3.1's public
        /// BasicEffect(GraphicsDevice, EffectPool) constructor.
        /// </summary>
        internal BasicEffect(GraphicsDevice graphicsDevice) : base(graphicsDevice, "BasicEffect")
        {
            CurrentTechnique = Techniques["BasicEffect"];
        }

        public Matrix World { get; set; } = Matrix.Identity;
        public Matrix View { get; set; } = Matrix.Identity;
        public Matrix Projection { get; set; } = Matrix.Identity;
        public Vector3 DiffuseColor { get; set; } = Vector3.One;
        public Vector3 EmissiveColor { get; set; }
        public Vector3 SpecularColor { get; set; } = Vector3.One;
        public float SpecularPower { get; set; } = 16f;
        public float Alpha { get; set; } = 1f;
        public Texture2D Texture { get; set; }
        public bool TextureEnabled { get; set; }
    }
}
