/*
 * Wraps a custom shader effect, loaded through its own content manager, and exposes its parameters
 * as typed properties so drawing code can set matrices, material colours, lights, textures and
 * counters before geometry is drawn. The constructor loads the effect, looks up every parameter
 * handle by name once, then writes default values. This order matters because each property reads
 * or writes a cached handle. Draw runs every pass of the current technique and hands the scene
 * graph this object and the pass index. CommitChanges pushes values changed inside a pass, and
 * Dispose releases the effect and unloads the content manager.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Hound.Graphics;
using Hound.Graphics.SceneGraph;


namespace Abi_2.Credit {
    public class StageDrawEvent : IDrawEvent {
        public GraphicsDevice GraphicsDevice { get; private set; }

        /// <summary>
        /// Stored only on this object; nothing here forwards it to the effect.
        /// </summary>
        public bool TextureEnabled { get; set; }
        
        // Effectを乗っけて置くObject
        private Effect effect;

        // リソース管理用
        private ContentManager content;

        // シェーダ
        private EffectTechnique defaultTechnique;
        /// <summary>
        /// Handles below are filled by CacheEffectParams from the effect's parameter names, so the
        /// properties that use them only work after the constructor has run.
        /// </summary>
        private EffectParameter projectionParam;
        private EffectParameter viewParam;
        private EffectParameter worldParam;
        private EffectParameter eyePositionParam;
        private EffectParameter ambientLightColorParam;
        /// <summary>
        /// Bound to the shader parameter "VertexCount" and exposed through the VertexCount
        /// property.
        /// </summary>
        private EffectParameter primitivecount;
        /// <summary>
        /// Bound to the shader parameter "AnimeCount" and exposed through AnimetionCount.
        /// </summary>
        private EffectParameter AnimeCount;
        private EffectParameter alphaParam;
        private EffectParameter specularColorParam;
        private EffectParameter specularPowerParam;
        private EffectParameter diffuseColorParam;
        private EffectParameter emissiveColorParam;
        /// <summary>
        /// Each light wraps three shader parameters (direction, diffuse, specular) looked up in
        /// CacheEffectParams.
        /// </summary>
        private DirectionalLight dirLight0;
        private DirectionalLight dirLight1;
        private DirectionalLight dirLight2;
        /// <summary>
        /// Bound to the shader array "g_World" and exposed through BoneList.
        /// </summary>
        private EffectParameter bonelist;
        /// <summary>
        /// These two are looked up by the same names that pointLight0 wraps, so
        /// PointLightPosition/PointLightColor and PointLight0 write the same shader values.
        /// </summary>
        private EffectParameter pointlightposparam;
        private EffectParameter pointlightcolorparam;
        private EffectParameter texture;
        private EffectParameter texture2;
        private EffectParameter stringTextureParam;
        private EffectParameter textureSizeParam;
        private EffectParameter stringNumParam;
        private EffectParameter wirecolorParam;

        private PointLight pointLight0;
        private PointLight pointLight1;
        private PointLight pointLight2;

        // Eyeにアクセスせずに作る投身行列を指定する
        public Matrix Projection {
            // The effect itself is the only store: the getter reads back whatever was last set on
            // the parameter.
            get { return this.projectionParam.GetValueMatrix(); }
            set { this.projectionParam.SetValue(value); }
        }

        public Matrix View {
            get { return this.viewParam.GetValueMatrix(); }
            set {
                // カメラの位置を作成
                this.viewParam.SetValue(value);
                // The camera's world position is the translation of the inverse view matrix. For
                // example, a view built by looking from (0,0,10) toward the origin inverts to a
                // matrix whose translation is (0,0,10), and that becomes EyePosition.
                Matrix invView = Matrix.Invert(value);
                this.eyePositionParam.SetValue(invView.Translation);
            }
        }

        public Matrix World {
            get { return this.worldParam.GetValueMatrix(); }
            set { this.worldParam.SetValue(value); }
        }

        /// <summary>
        /// This and the next three auto-properties, BonePallet and LightEnable are held here only
        /// and are not written to the effect.
        /// </summary>
        public bool SkinMeshEnabled { get; set; }

        public int VertexBlendNum { get; set; }

        public Matrix[] BonePallet { get; set; }

        public bool VertexColorEnable { get; set; }

        public bool LightEnable { get; set; }
        public DirectionalLight DirectionalLight0 { get { return this.dirLight0; } }
        public DirectionalLight DirectionalLight1 { get { return this.dirLight1; } }
        public DirectionalLight DirectionalLight2 { get { return this.dirLight2; } }

        public float Alpha {
            get { return this.alphaParam.GetValueSingle(); }
            set { this.alphaParam.SetValue(value); }
        }

        public Matrix[] BoneList {
            // Always reads back exactly 10 matrices, whatever length of array the setter was
            // given.
            get { return this.bonelist.GetValueMatrixArray(10); }
            set { this.bonelist.SetValue(value); }
        }

        public Vector3 Ambient {
            get { return this.ambientLightColorParam.GetValueVector3(); }
            set { this.ambientLightColorParam.SetValue(value); }
        }

        public Vector3 Diffuse {
            get { return this.diffuseColorParam.GetValueVector3(); }
            set { this.diffuseColorParam.SetValue(value); }
        }

        public Vector3 Emissive {
            get { return this.emissiveColorParam.GetValueVector3(); }
            set { this.emissiveColorParam.SetValue(value); }
        }

        public Vector3 SpecularColor {
            get { return this.specularColorParam.GetValueVector3(); }
            set { this.specularColorParam.SetValue(value); }
        }

        public float SpecularPower {
            get { return this.specularPowerParam.GetValueSingle(); }
            set { this.specularPowerParam.SetValue(value); }
        }

        public Texture2D StringTexture {
            get { return this.stringTextureParam.GetValueTexture2D(); }
            set { this.stringTextureParam.SetValue(value); }
        }

        public Vector2 TextureSize {
            get { return this.textureSizeParam.GetValueVector2(); }
            set { this.textureSizeParam.SetValue(value); }
        }

        public int StringNum {
            get { return this.stringNumParam.GetValueInt32(); }
            set { this.stringNumParam.SetValue(value); }
        }

        public Vector4 WireColor {
            get { return this.wirecolorParam.GetValueVector4(); }
            set { this.wirecolorParam.SetValue(value); }
        }

        public int VertexCount {
            get { return this.primitivecount.GetValueInt32(); }
            set { this.primitivecount.SetValue(value); }
        }

        public Vector4 PointLightPosition {
            get { return this.pointlightposparam.GetValueVector4(); }
            set { this.pointlightposparam.SetValue(value); }
        }

        public Vector4 PointLightColor {
            get { return this.pointlightcolorparam.GetValueVector4(); }
            set { this.pointlightcolorparam.SetValue(value); }
        }

        public Texture2D Texture {
            get { return this.texture.GetValueTexture2D(); }
            set { this.texture.SetValue(value); }
        }

        public Texture2D Texture2 {
            get { return this.texture2.GetValueTexture2D(); }
            set { this.texture2.SetValue(value); }
        }

        public PointLight PointLight0 {
            get { return pointLight0; }
        }

        public PointLight PointLight1 {
            get { return pointLight1; }
        }

        public PointLight PointLight2 {
            get { return pointLight2; }
        }

        public int AnimetionCount {
            get { return this.AnimeCount.GetValueInt32(); }
            set { this.AnimeCount.SetValue(value); }
        }

        /// <summary>
        /// A separate ContentManager sharing the game's root directory means Unload in Dispose
        /// frees only what this object loaded, not the game's shared content.
        /// </summary>
        public StageDrawEvent(Game game) {
            this.GraphicsDevice = game.GraphicsDevice;
            this.content = new ContentManager(game.Services);
            this.content.RootDirectory = game.Content.RootDirectory;
            this.effect = content.Load<Effect>("Effects/CreditStageEffect");
            // Caching must come first because InitializeEffectParams goes through properties that
            // dereference the cached handles.
            this.CacheEffectParams();
            this.InitializeEffectParams();
        }

        // メモリの開放
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        // メモリの開放
        protected virtual void Dispose(bool disposing) {
            // Effect and content manager are released only on an explicit Dispose; the finalizer
            // path does nothing. Nulling the fields makes a second Dispose call a no-op.
            if(disposing) {
                if(this.effect != null) {
                    this.effect.Dispose();
                    this.effect = null;
                }
                if(this.content != null) {
                    this.content.Unload();
                    this.content.Dispose();
                    this.content = null;
                }
            }
        }

        // デストラクタ
        ~StageDrawEvent() {
            this.Dispose(false);
        }

        // shaderで使うparameterをcache
        private void CacheEffectParams() {
            // This technique becomes the current one at the end of InitializeEffectParams.
            this.defaultTechnique = this.effect.Techniques["StageEffectTechnique"];
            this.stringTextureParam = effect.Parameters["StringTexture"];
            this.textureSizeParam = effect.Parameters["TextureSize"];
            this.stringNumParam = effect.Parameters["StringNum"];
            this.projectionParam = effect.Parameters["Projection"];
            this.worldParam = effect.Parameters["World"];
            this.viewParam = effect.Parameters["View"];
            this.eyePositionParam = effect.Parameters["EyePosition"];
            this.wirecolorParam = effect.Parameters["WireColor"];
            this.pointlightposparam = effect.Parameters["PointLight0Position"];
            this.pointlightcolorparam = effect.Parameters["PointLight0Color"];
            // Each light wraps three parameters.
            this.dirLight0 = new DirectionalLight(this.effect.Parameters["DirLight0Direction"],
                    this.effect.Parameters["DirLight0DiffuseColor"],
                    this.effect.Parameters["DirLight0SpecularColor"]);
            this.dirLight1 = new DirectionalLight(this.effect.Parameters["DirLight1Direction"],
                    this.effect.Parameters["DirLight1DiffuseColor"],
                    this.effect.Parameters["DirLight1SpecularColor"]);
            this.dirLight2 = new DirectionalLight(this.effect.Parameters["DirLight2Direction"],
                    this.effect.Parameters["DirLight2DiffuseColor"],
                    this.effect.Parameters["DirLight2SpecularColor"]);
            this.pointLight0 = new PointLight(this.effect.Parameters["PointLight0Position"],
                    this.effect.Parameters["PointLight0Color"]);
            this.pointLight1 = new PointLight(this.effect.Parameters["PointLight1Position"],
                    this.effect.Parameters["PointLight1Color"]);
            this.pointLight2 = new PointLight(this.effect.Parameters["PointLight2Position"],
                    this.effect.Parameters["PointLight2Color"]);
            this.ambientLightColorParam = effect.Parameters["AmbientLightColor"];
            this.alphaParam = effect.Parameters["Alpha"];
            this.specularColorParam = effect.Parameters["SpecularColor"];
            this.specularPowerParam = effect.Parameters["SpecularPower"];
            this.diffuseColorParam = effect.Parameters["DiffuseColor"];
            this.emissiveColorParam = effect.Parameters["EmissiveColor"];
            this.primitivecount = effect.Parameters["VertexCount"];
            // Shader name differs from the field; the bone matrix array lives under "g_World".
            this.bonelist = effect.Parameters["g_World"];
            this.texture = effect.Parameters["Tex"];
            this.texture2 = effect.Parameters["Tex2"];
            this.AnimeCount = effect.Parameters["AnimeCount"];
        }

        // effectのparameterの初期化
        private void InitializeEffectParams() {
            this.World = Matrix.Identity;
            // Going through the View setter also writes EyePosition: the inverse of identity is
            // identity, so the eye starts at (0,0,0).
            this.View = Matrix.Identity;
            this.Projection = Matrix.Identity;
            this.Diffuse = Vector3.One;
            this.SpecularColor = Vector3.One;
            this.Emissive = Vector3.Zero;
            this.Alpha = 1.0f;
            this.SpecularPower = 16.0f;
            // All three directional lights start enabled: one from above and two angled lights
            // with yellowish and bluish diffuse tints.
            this.dirLight0.Enabled = true;
            // Direction (0,-1,0) points straight down.
            this.dirLight0.Direction = new Vector3(0, -1, 0);
            this.dirLight0.DiffuseColor = new Vector3(0.3f, 0.3f, 0.3f);
            this.dirLight0.SpecularColor = new Vector3(0.4f, 0.3f, 0.3f);
            this.dirLight1.Enabled = true;
            this.dirLight1.Direction = new Vector3(0.5f, 0.5f, 0);
            this.dirLight1.DiffuseColor = new Vector3(0.4f, 0.4f, 0.2f);
            this.dirLight1.SpecularColor = new Vector3(0.4f, 0.4f, 0.4f);
            this.dirLight2.Enabled = true;
            this.dirLight2.Direction = new Vector3(-0.5f, 0.5f, 0);
            this.dirLight2.DiffuseColor = new Vector3(0.2f, 0.2f, 0.4f);
            this.dirLight2.SpecularColor = new Vector3(0.4f, 0.2f, 0.2f);
            // Ambient starts slightly red; default specular power is 16 with white diffuse and
            // specular, no emissive, fully opaque.
            this.Ambient = new Vector3(0.3f, 0.2f, 0.2f);
            
            // Set last, so Draw always starts from this technique unless a caller changes
            // effect.CurrentTechnique.
            this.effect.CurrentTechnique = this.defaultTechnique; 
        }

        /// <summary>
        /// No work before drawing; all state is set through the properties.
        /// </summary>
        public void Prepare(SceneGraphManager scenegraph, GameTime gametime) {
        }

        // shaderの適用など、SceneGraph.Drawを読んでくれる。
        public void Draw(SceneGraphManager scenegraph, GameTime gametime) {
            // シェーダのパスすべてに
            this.effect.Begin();
            // The pass index is handed to the scene graph so it can tell which pass it is drawing
            // for.
            for(int i = 0; i < this.effect.CurrentTechnique.Passes.Count; i++) {
                var pass = this.effect.CurrentTechnique.Passes[i];
                // Every scenegraph.Draw call sits between Begin and End of its pass. Parameter
                // changes made during it reach the device only after CommitChanges.
                pass.Begin();
                scenegraph.Draw(gametime, this, i);
                pass.End();
            }
            this.effect.End();
        }

        /// <summary>
        /// Forwards to Effect.CommitChanges so values set inside an active pass take effect for the
        /// next draw.
        /// </summary>
        public void CommitChanges() {
            this.effect.CommitChanges();
        }
    }
}
