/*
 * Wraps a loaded shader effect as the stage's draw event. The constructor loads the effect through
 * its own content manager, caches handles to its parameters, and then writes default matrices,
 * material values and lights. The properties read and write those parameters directly, so a setter
 * changes effect state at once. Draw opens the effect, runs each pass of the current technique,
 * and asks the scene graph to draw with that pass index; nodes that change parameters inside a
 * pass call CommitChanges. Dispose releases the effect and unloads the private content manager.
 */
using System;
using Hound.Graphics.SceneGraph;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Abi_2.Stage
{
    public class StageDrawEvent : IDrawEvent
    {
        private Effect effect;//drawevet内のエフェクト本体
        private ContentManager content;//effect内のロード

        //EffectParams
        private EffectTechnique defaultTechnique;//デフォルト技法
        /// <summary>
        /// Handle to the effect's "WireColor" parameter, exposed as a Vector4 through WireColor.
        /// </summary>
        private EffectParameter wirecolorParam;

        private EffectParameter projectionParam;//プロジェクション行列
        private EffectParameter viewParam;//ビュー
        private EffectParameter worldParam;//ワールド
        private EffectParameter eyePositionParam;//カメラ座標
        private EffectParameter ambientLightColorParam;//アンビエント
        private EffectParameter primitivecount;//プリミティブ数
        /// <summary>
        /// Handle to the effect's "AnimeCount" parameter, read and written as an int through
        /// AnimetionCount.
        /// </summary>
        private EffectParameter AnimeCount;
        private EffectParameter alphaParam;//透明度
        private EffectParameter specularColorParam;//左右からの光の色
        private EffectParameter specularPowerParam;//左右からの光の強さ？
        private EffectParameter diffuseColorParam;//拡散色
        private EffectParameter emissiveColorParam;//発光色
        private DirectionalLight dirLight0;//平行光源０
        private DirectionalLight dirLight1;//平行光源１
        private DirectionalLight dirLight2;//平行光源２
        /// <summary>
        /// Bound to the shader parameter "g_World", not "BoneList". The getter reads back 10
        /// matrices.
        /// </summary>
        private EffectParameter bonelist;
        private EffectParameter pointlightposparam;//点光源のポジション
        private EffectParameter pointlightcolorparam;
        private EffectParameter texture;
        private EffectParameter texture2;

        /// <summary>
        /// These take the position and colour parameters for point lights 0 to 2. Light 0 shares
        /// its two parameters with PointLightPosition and PointLightColor.
        /// </summary>
        private PointLight pointLight0;
        private PointLight pointLight1;
        private PointLight pointLight2;

        public GraphicsDevice GraphicsDevice { get; private set; }

        public bool TextureEnabled { get; set; }

        public Matrix Projection
        {
            get { return projectionParam.GetValueMatrix(); }
            set { projectionParam.SetValue(value); }
        }

        public Matrix View { get {return viewParam.GetValueMatrix();}
            // Sets the view matrix and also derives the eye position. Inverting the view gives the
            // camera's world matrix, whose translation is the camera position. For example, a view
            // looking from (0, 0, 10) inverts to a matrix with translation (0, 0, 10).
            set{
                viewParam.SetValue(value);
                Matrix m = Matrix.Invert(value);
                eyePositionParam.SetValue(m.Translation);
            }
        }

        public Matrix World { get { return worldParam.GetValueMatrix(); } set { worldParam.SetValue(value); } }

        public bool SkinMeshEnabled { get; set; }

        public int VertexBlendNum { get; set; }

        public Matrix[] BonePallet { get; set; }

        public bool VertexColorEnable { get; set; }

        public bool LightEnable { get; set; }

        public DirectionalLight DirectionalLight0 { get { return dirLight0; } }
        public DirectionalLight DirectionalLight1 { get { return dirLight1; } }
        public DirectionalLight DirectionalLight2 { get { return dirLight2; } }

        public float Alpha { get { return alphaParam.GetValueSingle(); } set { alphaParam.SetValue(value); } }

        /// <summary>
        /// The getter asks for exactly 10 matrices, whatever length was last set.
        /// </summary>
        public Matrix[] BoneList { get { return bonelist.GetValueMatrixArray(10); } set{bonelist.SetValue(value);} }

        public Vector3 Ambient { get { return ambientLightColorParam.GetValueVector3(); } set { ambientLightColorParam.SetValue(value); } }

        public Vector3 Diffuse { get { return diffuseColorParam.GetValueVector3(); } set { diffuseColorParam.SetValue(value); } }
        public Vector3 Emissive { get { return emissiveColorParam.GetValueVector3(); } set { emissiveColorParam.SetValue(value); } }
        public Vector3 SpecularColor { get { return specularColorParam.GetValueVector3(); } set { specularColorParam.SetValue(value); } }
        public float SpecularPower { get { return specularPowerParam.GetValueSingle(); } set { specularPowerParam.SetValue(value); } }

        public Vector4 WireColor { get { return wirecolorParam.GetValueVector4(); } set { wirecolorParam.SetValue(value); } }

        /// <summary>
        /// Although the field is called primitivecount, it is bound to the shader parameter
        /// "VertexCount".
        /// </summary>
        public int VertexCount { get { return primitivecount.GetValueInt32(); } set { primitivecount.SetValue(value); } }

        /// <summary>
        /// Writes "PointLight0Position", the same parameter PointLight0 controls, so the two views
        /// alias one value.
        /// </summary>
        public Vector4 PointLightPosition { get { return pointlightposparam.GetValueVector4(); } set { pointlightposparam.SetValue(value); } }

        public Vector4 PointLightColor { get { return pointlightcolorparam.GetValueVector4(); } set { pointlightcolorparam.SetValue(value); } }

        public Texture2D Texture { get { return texture.GetValueTexture2D(); } set { texture.SetValue(value); } }

        public Texture2D Texture2 { get { return texture2.GetValueTexture2D(); } set { texture2.SetValue(value); } }

        public PointLight PointLight0 { get { return pointLight0; } }
        public PointLight PointLight1 { get { return pointLight1; } }
        public PointLight PointLight2 { get { return pointLight2; } }

        public int AnimetionCount { get { return AnimeCount.GetValueInt32(); } set { AnimeCount.SetValue(value); } }

        public StageDrawEvent(Game game)
        {
            // A private ContentManager is used with the game's root directory. Unloading it in
            // Dispose then frees only what this class loaded, not the game's shared content.
            GraphicsDevice = game.GraphicsDevice;
            content = new ContentManager(game.Services);
            content.RootDirectory = game.Content.RootDirectory;

            //=エフェクトのロード=
            effect = content.Load<Effect>("Effects/StageEffect");

            //=Emffect内の準備をセットする==
            CacheEffectParams();
            // Must run after CacheEffectParams, because the property setters it calls dereference
            // the cached parameter handles.
            InitializeEffectParams();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed resources are released only when disposing is true. The finalizer passes false,
        /// so it releases nothing, and repeat calls are harmless because each field is nulled after
        /// disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (effect != null)
                {
                    effect.Dispose();
                    effect = null;
                }
                if (content != null)
                {
                    content.Unload();
                    content.Dispose();
                    content = null;
                }
            }
        }
        ~StageDrawEvent()
        {
            Dispose(false);
        }

        //==エフェクトの設定==
        private void CacheEffectParams()//エフェクトの基本的なアクセス
        {
            // Parameters are looked up by name, so these strings must match the names declared in
            // the StageEffect shader.
            defaultTechnique = effect.Techniques["StageEffectTechnique"];

            //---概要---
            projectionParam = effect.Parameters["Projection"];//射影
            worldParam = effect.Parameters["World"];//ワールド
            viewParam = effect.Parameters["View"];//ビュー
            eyePositionParam = effect.Parameters["EyePosition"];//目の位置
            wirecolorParam = effect.Parameters["WireColor"];
            // The same two parameters are wrapped again by pointLight0 below.
            pointlightposparam = effect.Parameters["PointLight0Position"];
            pointlightcolorparam = effect.Parameters["PointLight0Color"];
            ambientLightColorParam = effect.Parameters["AmbientLightColor"];//アンビエント光
            alphaParam = effect.Parameters["Alpha"];//透明度
            specularColorParam = effect.Parameters["SpecularColor"];//左右からの光の色
            specularPowerParam = effect.Parameters["SpecularPower"];//左右からの光の強さ？
            diffuseColorParam = effect.Parameters["DiffuseColor"];//拡散色
            emissiveColorParam = effect.Parameters["EmissiveColor"];//発光色
            primitivecount = effect.Parameters["VertexCount"];
            bonelist = effect.Parameters["g_World"];

            //テクスチャ
            texture = effect.Parameters["Tex"];
            texture2 = effect.Parameters["Tex2"];

            //アニメションのカウント
            AnimeCount = effect.Parameters["AnimeCount"];

            //=平行光源=
            dirLight0 = new DirectionalLight(
                effect.Parameters["DirLight0Direction"],
                effect.Parameters["DirLight0DiffuseColor"],
                effect.Parameters["DirLight0SpecularColor"]);
            dirLight1 = new DirectionalLight(
                effect.Parameters["DirLight1Direction"],
                effect.Parameters["DirLight1DiffuseColor"],
                effect.Parameters["DirLight1SpecularColor"]);
            dirLight2 = new DirectionalLight(
                effect.Parameters["DirLight2Direction"],
                effect.Parameters["DirLight2DiffuseColor"],
                effect.Parameters["DirLight2SpecularColor"]);

            //=ポイントライト=
            pointLight0 = new PointLight(effect.Parameters["PointLight0Position"],
                effect.Parameters["PointLight0Color"]);
            pointLight1 = new PointLight(effect.Parameters["PointLight1Position"],
                effect.Parameters["PointLight1Color"]);
            pointLight2 = new PointLight(effect.Parameters["PointLight2Position"],
                effect.Parameters["PointLight2Color"]);
        }

        /// <summary>
        /// Resets the effect to neutral state: identity matrices, white diffuse and specular, no
        /// emission, full opacity, and three coloured directional lights plus a dim ambient.
        /// </summary>
        private void InitializeEffectParams()//ライトの設定
        {
            //インライン行列
            World = Matrix.Identity;
            // Going through the View setter also writes EyePosition. Inverting the identity matrix
            // leaves it unchanged, so the eye position becomes the origin.
            View = Matrix.Identity;
            Projection = Matrix.Identity;

            //表面
            Diffuse = Vector3.One;
            SpecularColor = Vector3.One;
            Emissive = Vector3.Zero;

            //透明度
            Alpha = 1.0f;

            //スペキュラ光の強度
            SpecularPower = 16;

            //平行光源
            dirLight0.Enabled = true;
            // Light 0 points straight down. Lights 1 and 2 mirror each other across the X axis
            // with warm and cool tints.
            dirLight0.Direction = new Vector3(0.0f, -1.0f, 0.0f);
            dirLight0.DiffuseColor = new Vector3(0.3f, 0.3f, 0.3f);
            dirLight0.SpecularColor = new Vector3(0.4f, 0.3f, 0.3f);

            dirLight1.Enabled = true;
            dirLight1.Direction = new Vector3(0.5f, 0.5f, 0.0f);
            dirLight1.DiffuseColor = new Vector3(0.4f, 0.4f, 0.2f);
            dirLight1.SpecularColor = new Vector3(0.4f, 0.4f, 0.4f);

            dirLight2.Enabled = true;
            dirLight2.Direction = new Vector3(-0.5f, 0.5f, 0.0f);
            dirLight2.DiffuseColor = new Vector3(0.2f, 0.2f, 0.4f);
            dirLight2.SpecularColor = new Vector3(0.4f, 0.2f, 0.2f);

            //AmbientColor
            Ambient = new Vector3(0.3f, 0.2f, 0.2f);

            // Selecting the technique last means Draw's pass loop runs over StageEffectTechnique's
            // passes.
            effect.CurrentTechnique = defaultTechnique;
        }

        public void Prepare(SceneGraphManager scenegraph, GameTime gametime)
        {
        }

        public void Draw(SceneGraphManager scenegraph, GameTime gametime)
        {
            effect.Begin();

            // Each pass is drawn separately and its index is handed to the scene graph. Nodes can
            // then draw only in a chosen pass; WireFieldNode, for example, draws only when the
            // pass index is 1.
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                EffectPass cp = effect.CurrentTechnique.Passes[i];

                cp.Begin();
                scenegraph.Draw(gametime, this, i);
                cp.End();
            }

            effect.End();
        }

        /// <summary>
        /// Pushes parameter changes made between a pass's Begin and End to the device.
        /// WireFieldNode calls this after setting World inside a pass.
        /// </summary>
        public void CommitChanges()
        {
            effect.CommitChanges();
        }

    }
}
