/*
 * Wraps the ResultEffect shader as the scene graph's draw event. The constructor loads the shader,
 * caches its technique and parameters, and sets default matrices, material and three directional
 * lights. Most properties read and write effect parameters directly, so their values live in the
 * shader rather than in this object. Draw begins the effect and, for each pass of the current
 * technique, has the scene graph draw with that pass index. Nodes such as WireFieldNode choose
 * their pass by that index and call CommitChanges after changing parameters mid-pass.
 */
using System;
using Hound.Graphics.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Abi_2.Stage;

namespace Abi_2.GameResult
{
    /// <summary>
    /// シーングラフマネージャにセットして、
    /// リザルトで使用する描画イベント
    /// </summary>
    public class ResultDrawEvent : IDrawEvent
    {
        //**********************************************************************
        // メンバ
        //**********************************************************************
        // エフェクト
        private Effect effect;                // エフェクト
        /// <summary>
        /// This manager belongs to this object alone, so unloading it leaves the game's main
        /// content untouched.
        /// </summary>
        private ContentManager content;       // コンテントマネージャ

        // Effect params
        private EffectTechnique defaultTechnique;
        private EffectParameter wirecolorParam;
        private EffectParameter projectionParam;
        private EffectParameter viewParam;
        private EffectParameter worldParam;
        private EffectParameter eyePositionParam;
        private EffectParameter ambientLightColorParam;
        /// <summary>
        /// Holds the shader's VertexCount parameter and is exposed through the VertexCount
        /// property.
        /// </summary>
        private EffectParameter primitivecount;
        private EffectParameter AnimeCount;
        private EffectParameter alphaParam;
        private EffectParameter specularColorParam;
        private EffectParameter specularPowerParam;
        private EffectParameter diffuseColorParam;
        private EffectParameter emissiveColorParam;
        private DirectionalLight dirLight0;
        private DirectionalLight dirLight1;
        private DirectionalLight dirLight2;
        /// <summary>
        /// Holds the shader's g_World parameter, the bone matrix array behind BoneList.
        /// </summary>
        private EffectParameter bonelist;
        private EffectParameter pointlightposparam;
        private EffectParameter pointlightcolorparam;
        private EffectParameter texture;
        private EffectParameter texture2;
        private PointLight pointLight0;
        private PointLight pointLight1;
        private PointLight pointLight2;
        
        #region プロパティ

        /// <summary>
        /// グラフィックデバイスの取得
        /// </summary>
        public GraphicsDevice GraphicsDevice { get; private set; }

        /// <summary>
        /// テクスチャが有効であるかどうかの取得、設定
        /// </summary>
        public bool TextureEnabled { get; set; }

        /// <summary>
        /// 変換行列の取得、設定(射影)
        /// </summary>
        public Matrix Projection
        {
            get { return projectionParam.GetValueMatrix(); }
            set { projectionParam.SetValue(value); }
        }
        /// <summary>
        /// 変換行列の取得、設定(ビュー)
        /// </summary>
        public Matrix View
        {
            get { return viewParam.GetValueMatrix(); }
            set
            {
                viewParam.SetValue(value);
                // The inverted view matrix is the camera's world transform, so its translation is
                // the eye position. Example: a view looking from (0, 0, 10) inverts to a
                // translation of (0, 0, 10).
                Matrix viewinv = Matrix.Invert(value);
                eyePositionParam.SetValue(viewinv.Translation);
            }
        }
        /// <summary>
        /// 変換行列の取得、設定(ワールド)
        /// </summary>
        public Matrix World
        {
            // Nodes set this while a pass is active, so they must follow it with CommitChanges.
            get { return worldParam.GetValueMatrix(); }
            set { worldParam.SetValue(value); }
        }

        /// <summary>
        /// スキンメッシュアニメが有効であるかどうかを取得、設定
        /// </summary>
        public bool SkinMeshEnabled { get; set; }
        /// <summary>
        /// スキンメッシュのブレンド数を取得、設定
        /// </summary>
        public int VertexBlendNum { get; set; }
        /// <summary>
        /// スキンメッシュのボーンを取得、設定
        /// </summary>
        public Matrix[] BonePallet { get; set; }

        /// <summary>
        /// 頂点カラー処理が有効であるかどうかを取得、設定
        /// </summary>
        public bool VertexColorEnable { get; set; }
        /// <summary>
        /// ライト処理が有効であるかどうかを取得、設定
        /// </summary>
        public bool LightEnable { get; set; }

        /// <summary>
        /// 平行光フラグ0を取得
        /// </summary>
        public DirectionalLight DirectionalLight0
        {
            get { return dirLight0; }
        }
        /// <summary>
        /// 平行光フラグ1を取得
        /// </summary>
        public DirectionalLight DirectionalLight1
        {
            get { return dirLight1; }
        }
        /// <summary>
        /// 平行光フラグ2を取得
        /// </summary>
        public DirectionalLight DirectionalLight2
        {
            get { return dirLight2; }
        }

        /// <summary>
        /// α値を取得、設定
        /// </summary>
        public float Alpha
        {
            get { return alphaParam.GetValueSingle(); }
            set { alphaParam.SetValue(value); }
        }

        /// <summary>
        /// ボーン行列配列の取得と設定
        /// </summary>
        public Matrix[] BoneList
        {
            // Always reads back ten matrices, however many were set. The setter passes the whole
            // array.
            get { return bonelist.GetValueMatrixArray(10); } 
            set { bonelist.SetValue(value); }
        }
        /// <summary>
        /// 環境光の取得と設定
        /// </summary>
        public Vector3 Ambient
        {
            get { return ambientLightColorParam.GetValueVector3(); }
            set { ambientLightColorParam.SetValue(value); }
        }
        /// <summary>
        /// 拡散光の取得と設定
        /// </summary>
        public Vector3 Diffuse
        {
            get { return diffuseColorParam.GetValueVector3(); }
            set { diffuseColorParam.SetValue(value); }
        }
        /// <summary>
        /// 出力色の取得と設定
        /// </summary>
        public Vector3 Emissive
        {
            get { return emissiveColorParam.GetValueVector3(); }
            set { emissiveColorParam.SetValue(value); }
        }
        /// <summary>
        /// 鏡面反射光の取得と設定
        /// </summary>
        public Vector3 SpecularColor
        {
            get { return specularColorParam.GetValueVector3(); }
            set { specularColorParam.SetValue(value); }
        }
        /// <summary>
        /// 鏡面反射光の強さの取得と設定
        /// </summary>
        public float SpecularPower
        {
            get { return specularPowerParam.GetValueSingle(); }
            set { specularPowerParam.SetValue(value); }
        }
        /// <summary>
        /// Edge用カラーの取得と設定
        /// </summary>
        public Vector4 WireColor 
        { 
            get { return wirecolorParam.GetValueVector4(); } 
            set { wirecolorParam.SetValue(value); }
        }
        /// <summary>
        /// 描画する総頂点数
        /// </summary>
        public int VertexCount
        {
            get { return primitivecount.GetValueInt32(); }
            set { primitivecount.SetValue(value); }
        }
        
        /// <summary>
        /// ポイントライト設定(位置)
        /// </summary>
        public Vector4 PointLightPosition
        {
            // Writes the same PointLight0Position parameter that PointLight0 wraps, so whichever
            // is set last wins. PointLightColor shares PointLight0Color in the same way.
            get { return pointlightposparam.GetValueVector4(); }
            set { pointlightposparam.SetValue(value); }
        }
        /// <summary>
        /// ポイントライト設定(色)
        /// </summary>
        public Vector4 PointLightColor
        {
            get { return pointlightcolorparam.GetValueVector4(); }
            set { pointlightcolorparam.SetValue(value); }
        }
         public Texture2D Texture
        {
            get { return texture.GetValueTexture2D(); }
            set { texture.SetValue(value); }
        }
        public Texture2D Texture2
        {
            get { return texture2.GetValueTexture2D(); }
            set { texture2.SetValue(value); }
        }
         /// <summary>
         /// ポイントライトを取得
         /// </summary>
         public PointLight PointLight0
         {
             get { return pointLight0; }
         }
         /// <summary>
         /// ポイントライトを取得
         /// </summary>
         public PointLight PointLight1
         {
             get { return pointLight1; }
         }
         /// <summary>
         /// ポイントライトを取得
         /// </summary>
         public PointLight PointLight2
         {
             get { return pointLight2; }
         }

         public int AnimetionCount 
         {
             get { return AnimeCount.GetValueInt32(); }
             set { AnimeCount.SetValue(value); }
        }

        #endregion // プロパティ


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="game">ゲーム</param>
        public ResultDrawEvent(Game game)
        {
            // プロパティの取得と設定
            GraphicsDevice = game.GraphicsDevice;

            // エフェクトの読み込みと取得
            content = new ContentManager(game.Services);
            // The root follows the game's content root, so asset paths resolve the same way as in
            // the main content manager.
            content.RootDirectory = game.Content.RootDirectory;
            effect = content.Load<Effect>("Effects/ResultEffect");
            // Parameters must be cached before InitializeEffectParams runs, because its property
            // setters write through the cached fields.
            CacheEffectParams();

            // パラメータの初期化
            InitializeEffectParams();
        }

        /// <summary>
        /// リソースの解放
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The finalizer is skipped once Dispose(true) has released the resources.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// リソースの解放処理
        /// </summary>
        /// <param name="disposing">リソース解放フラグ</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose releases the effect and content manager. The finalizer
            // passes false and releases nothing itself.
            if (disposing)
            {
                // エフェクトの解放
                if (effect != null)
                {
                    effect.Dispose();
                    effect = null;
                }
                // コンテントマネージャの解放
                if (content != null)
                {
                    // Unload releases the assets loaded through this manager before the manager
                    // itself is disposed.
                    content.Unload();
                    content.Dispose();
                    content = null;
                }

            }
        }
        /// <summary>
        /// デストラクタ
        /// </summary>
        ~ResultDrawEvent()
        {
            Dispose(false);
        }

        /// <summary>
        /// エフェクトキャッシュ
        /// </summary>
        private void CacheEffectParams()
        {
            // Names must match parameters declared in ResultEffect. The cached handles are kept
            // for the object's lifetime.
            defaultTechnique = effect.Techniques["ResultEffectTechnique"];
            projectionParam = effect.Parameters["Projection"];
            worldParam = effect.Parameters["World"];
            viewParam = effect.Parameters["View"];
            eyePositionParam = effect.Parameters["EyePosition"];
            wirecolorParam = effect.Parameters["WireColor"];
            // These two handles name the same parameters that pointLight0 receives below.
            pointlightposparam = effect.Parameters["PointLight0Position"];
            pointlightcolorparam = effect.Parameters["PointLight0Color"];
             ambientLightColorParam = effect.Parameters["AmbientLightColor"];
            alphaParam = effect.Parameters["Alpha"];
            specularColorParam = effect.Parameters["SpecularColor"];
            specularPowerParam = effect.Parameters["SpecularPower"];
            diffuseColorParam = effect.Parameters["DiffuseColor"];
            emissiveColorParam = effect.Parameters["EmissiveColor"];
            primitivecount = effect.Parameters["VertexCount"];
            bonelist = effect.Parameters["g_World"];
            texture = effect.Parameters["Tex"];
            texture2 = effect.Parameters["Tex2"];
            AnimeCount = effect.Parameters["AnimeCount"];
            // Each directional light gets the direction, diffuse and specular parameters that
            // carry its own index.
            dirLight0 = new DirectionalLight(
                effect.Parameters["DirLight0Direction"],
                effect.Parameters["DirLight0DiffuseColor"],
                effect.Parameters["DirLight0SpecularColor"]
                );
            dirLight1 = new DirectionalLight(
                effect.Parameters["DirLight1Direction"],
                effect.Parameters["DirLight1DiffuseColor"],
                effect.Parameters["DirLight1SpecularColor"]
                );
            dirLight2 = new DirectionalLight(
                effect.Parameters["DirLight2Direction"],
                effect.Parameters["DirLight2DiffuseColor"],
                effect.Parameters["DirLight2SpecularColor"]
                );
            pointLight0 = new PointLight(
                effect.Parameters["PointLight0Position"],
                effect.Parameters["PointLight0Color"]);
            pointLight1 = new PointLight(
                effect.Parameters["PointLight1Position"],
                effect.Parameters["PointLight1Color"]);
            pointLight2 = new PointLight(
                effect.Parameters["PointLight2Position"],
                effect.Parameters["PointLight2Color"]);
        }

        /// <summary>
        /// エフェクトパラメータの初期化処理
        /// </summary>
        private void InitializeEffectParams()
        {
            // Identity matrices leave vertices untransformed until a camera or node sets real
            // ones. Setting View here also places EyePosition at the origin.
            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
            Diffuse = Vector3.One;
            SpecularColor = Vector3.One;
            Emissive = Vector3.Zero;
            Alpha = 1.0f;
            SpecularPower = 16.0f;

            dirLight0.Enabled = true;
            // Light 0 points along -Y. Lights 1 and 2 mirror each other in X and both have
            // positive Y.
            dirLight0.Direction = new Vector3(0.0f, -1.0f, 0.0f);
            dirLight0.DiffuseColor = new Vector3(0.8f, 0.8f, 0.8f);
            dirLight0.SpecularColor = new Vector3(0.9f, 0.8f, 0.8f);

            dirLight1.Enabled = true;
            dirLight1.Direction = new Vector3(0.5f, 0.5f, 0.0f);
            dirLight1.DiffuseColor = new Vector3(0.8f, 0.8f, 0.8f);
            dirLight1.SpecularColor = new Vector3(0.8f, 0.8f, 0.8f);

            dirLight2.Enabled = true;
            dirLight2.Direction = new Vector3(-0.5f, 0.5f, 0.0f);
            dirLight2.DiffuseColor = new Vector3(0.8f, 0.8f, 0.8f);
            dirLight2.SpecularColor = new Vector3(0.8f, 0.8f, 0.8f);

            Ambient = new Vector3(0.5f, 0.5f, 0.5f);

            // デフォルトテクニックになる
            effect.CurrentTechnique = defaultTechnique;
        }

        /// <summary>
        /// 描画前準備
        /// </summary>
        /// <param name="scenegraph">シーングラフマネージャ</param>
        /// <param name="gametime">時間情報</param>
        public void Prepare(SceneGraphManager scenegraph, GameTime gametime)
        {
        }
        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="scenegraph">シーングラフマネージャ</param>
        /// <param name="gametime">時間情報</param>
        public void Draw(SceneGraphManager scenegraph, GameTime gametime)
        {
            // エフェクトのパスを元に前から描画
            effect.Begin();
            // The whole scene graph is drawn once per pass with that pass index, so a node drawn
            // in only one pass is still visited every time and must filter itself. Example: a
            // two-pass technique calls scenegraph.Draw twice, first with 0 and then with 1.
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];
                pass.Begin();
                scenegraph.Draw(gametime, this, i);
                pass.End();
            }
            effect.End();
        }

        /// <summary>
        /// エフェクトパラメータの変更を反映する
        /// </summary>
        public void CommitChanges()
        {
            // Pushes parameter changes made after a pass has begun, as WireFieldNode does after it
            // resets World.
            effect.CommitChanges();
        }
             
    }
}
