/*
 * Produces a noise image on the GPU by filling lookup textures from a random table and drawing one
 * full-screen quad with a shader technique into an off-screen surface. The constructor only stores
 * the device and random source and sets defaults of 256 and Perlin. LoadContent must run next: it
 * loads the effect, sizes the surface from the current map size, builds the four lookup textures
 * and binds them to the effect. GenerateTexture then renders with the technique picked by the
 * current algorithm, and GetTexture returns the surface's result. The algorithm is read at each
 * draw, while the map size only counts before LoadContent.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Abi_2_Library.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Abi_2.Effects
{
    public class Noise : IDisposable
    {
        /// <summary>
        /// Technique names indexed by the ALGORITHM value, so the enum order (Perlin = 0, fBm = 1)
        /// must match the order of this array.
        /// </summary>
        private static string[] Techs = { "Perlin", "fBm" };

        /// <summary>
        /// Content path of the effect loaded in LoadContent.
        /// </summary>
        private const string PathEffectFile = "Effects/Noise";

        #region 構造体/列挙体宣言

        public enum ALGORITHM
        {
            Perlin = 0,
            fBm
        }

        #endregion

        #region フィールド

        private Game game;
        private GraphicsDevice graphicsDevice;
        private Random rand;

        private Effect effect;
        private RenderSurface canvas;

        private Texture2D permTexture;
        private Texture2D permTexture2D;
        private Texture2D permGradTexture;
        private Texture2D gradTexture4D;
        /// <summary>
        /// Width and height of the output surface and width of the one-row lookup textures; read
        /// only while LoadContent builds them.
        /// </summary>
        private int mapSize;

        private ALGORITHM algorithm;

        private FillRectPrimitive fillRectPrim;
        #endregion


        #region プロパティ

        /// <summary>
        /// テクスチャサイズを指定
        /// </summary>
        public int MapSize
        {
            // Takes effect only if set before LoadContent, which sizes the surface and textures
            // from it.
            set { mapSize = value; }
        }

        /// <summary>
        /// ノイズのアルゴリズムを指定
        /// </summary>
        public ALGORITHM Algorithm
        {
            // Read at every GenerateTexture call, so switching it needs no reload.
            set { algorithm = value; }
        }


        #endregion


        #region メソッド

        /// <summary>
        /// ノイズテクスチャ取得
        /// </summary>
        /// <returns></returns>
        public Texture2D GetTexture()
        {
            return canvas.GetTexture();
        }

        /// <summary>
        /// 補正用グラデーションテクスチャ1
        /// </summary>
        public Texture2D PermTexture { get { return permTexture; } }
        /// <summary>
        /// 補正用テクスチャ2
        /// </summary>
        public Texture2D PermTexture2D { get { return permTexture2D; } }
        /// <summary>
        /// パーリンエンジン用テクスチャ
        /// </summary>
        public Texture2D PermGradTexture { get { return permGradTexture; } }
        /// <summary>
        /// パーリンエンジン用4d補正テクスチャ
        /// </summary>
        public Texture2D GradTexture4D { get { return gradTexture4D; } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="game"></param>
        /// <param name="rand"></param>
        public Noise(Game game, Random rand)
        {
            this.game = game;
            graphicsDevice = game.GraphicsDevice;
            this.rand = rand;

            this.mapSize = 256;
            this.algorithm = ALGORITHM.Perlin;
        }

        public void LoadContent(ContentManager content)
        {
            effect = content.Load<Effect>(PathEffectFile);
            // The surface is square, mapSize by mapSize, so the default gives 256 × 256.
            canvas = new RenderSurface(graphicsDevice, mapSize, mapSize);

            //テクスチャを作る
            int[] perms = GeneratePerms();
            // The gradient tables are passed to the texture builders and dropped afterwards; only
            // the textures keep their data.
            Vector3[] grad3D = GenerateGradients3D();
            Vector4[] grad4D = GenerateGradients4D();
            // All four textures are built from the same random table, so each LoadContent call
            // yields one consistent permutation for the shader.
            GeneratePermTexture(perms);
            GeneratePermTexture2D(perms);
            GeneratePermGradTexture(perms, grad3D);
            GenerateGradTexture4D(grad4D);

            //不要になったら消す
            perms = null;
            grad3D = null;
            grad4D = null;

            //描画用モデル
            fillRectPrim = new FillRectPrimitive(game, 1);
            // The quad spans clip space from -1 to 1 on both axes with texture coordinates 0 to 1,
            // so one draw covers every pixel of the surface.
            fillRectPrim.SetVertexData(
                -1, -1, 1, 1, /* x, y, w, h ･･･ Clipping座標系 */
                0, 0, 1, 1, /* u, v, width, height */
                Color.White);

            //エフェクトに割り当て
            effect.Parameters["permTexture"].SetValue(permTexture);
            // These parameter names must match the names declared in the effect file.
            effect.Parameters["permTexture2d"].SetValue(permTexture2D);
            effect.Parameters["permGradTexture"].SetValue(permGradTexture);
            effect.Parameters["gradTexture4d"].SetValue(gradTexture4D);
            // TextureSize passes the map size to the shader as an integer.
            effect.Parameters["TextureSize"].SetValue(mapSize);
        }

        /// <summary>
        /// 配列を乱数で作る
        /// </summary>
        /// <returns></returns>
        private int[] GeneratePerms()
        {
            // 256 entries, each an independent draw from 0 to 255; values can repeat, and every
            // value fits in a byte for the textures below.
            int[] perms = new int[256];
            for (int i = 0; i < perms.Length; i++)
            {
                perms[i] = rand.Next(256);
            }
            return perms;
        }

        /// <summary>
        /// 3次元の勾配ベクトル
        /// </summary>
        /// <returns></returns>
        private Vector3[] GenerateGradients3D()
        {
            // Sixteen entries: twelve edge directions of a cube followed by four of those again,
            // so a lookup by a table value modulo 16 lands in range.
            Vector3[] grads = 
            {
                new Vector3(1, 1, 0), new Vector3(-1, 1, 0), new Vector3(1, -1, 0), new Vector3(-1, -1, 0),
                new Vector3(1, 0, 1), new Vector3(-1, 0, 1), new Vector3(1, 0, -1), new Vector3(-1, 0, -1),
                new Vector3(0, 1, 1), new Vector3(0, -1, 1), new Vector3(0, 1, -1), new Vector3(0, -1, -1),
                new Vector3(1, 1, 0), new Vector3(0, -1, 1), new Vector3(-1, 1, 0), new Vector3(0, -1, -1)
            };
            return grads;
        }

        /// <summary>
        /// 4次元の勾配ベクトル
        /// </summary>
        /// <returns></returns>
        private Vector4[] GenerateGradients4D()
        {
            // Thirty-two entries, matching the 32 texels the 4D texture gets from the default map
            // size of 256 divided by 8.
            Vector4[] grads = 
            {
                new Vector4( 0f, -1f, -1f, -1f), new Vector4(0f, -1f, -1f, 1f), new Vector4( 0f, -1f, 1f, -1f), new Vector4( 0f, -1f, 1f, 1f),
                new Vector4( 0f, 1f, -1f, -1f),  new Vector4( 0f, 1f, -1f, 1f), new Vector4( 0f, 1f, 1f, -1f),  new Vector4( 0f, 1f, 1f, 1f),
                new Vector4( -1f, -1f, 0f, -1f), new Vector4(-1f, 1f, 0f, -1f), new Vector4( 1f, -1f, 0f, -1f), new Vector4( 1f, 1f, 0f, -1f),
                new Vector4( -1f, -1f, 0f, 1f),  new Vector4(-1f, 1f, 0f, 1f),  new Vector4( 1f, -1f, 0f, 1f),  new Vector4( 1f, 1f, 0f, 1f),
                new Vector4( -1f, 0f, -1f, -1f), new Vector4(1f, 0f, -1f, -1f), new Vector4( -1f, 0f, -1f, 1f), new Vector4( 1f, 0f, -1f, 1f),
                new Vector4( -1f, 0f, 1f, -1f),  new Vector4(1f, 0f, 1f, -1f),  new Vector4( -1f, 0f, 1f, 1f),  new Vector4( 1f, 0f, 1f, 1f),
                new Vector4( 0f, -1f, -1f, 0f), new Vector4(0f, -1f, -1f, 0f), new Vector4( 0f, -1f, 1f, 0f),  new Vector4( 0f, -1f, 1f, 0f),
                new Vector4( 0f, 1f, -1f, 0f),  new Vector4( 0f, 1f, -1f, 0f),  new Vector4( 0f, 1f, 1f, 0f),  new Vector4( 0f, 1f, 1f, 0f),
            };
            return grads;
        }

        

        /// <summary>
        /// パーリンの補正用グラデーションテクスチャを作る
        /// </summary>
        /// <param name="perms"></param>
        private void GeneratePermTexture(int[] perms)
        {
            // One row of mapSize single-byte texels; each texel holds one table value.
            permTexture = new Texture2D(graphicsDevice, mapSize, 1, 1, TextureUsage.None, SurfaceFormat.Luminance8);
            byte[] permsBytes = new byte[mapSize];

            for (int y = 0; y < 1; y++)
            {
                for (int x = 0; x < mapSize; x++)
                {
                    // Indexing wraps modulo 256, so a map size above 256 repeats the table; for
                    // example x = 300 reads perms[44].
                    permsBytes[x + y * mapSize] = (byte)perms[x % perms.Length];
                }
            }

            permTexture.SetData(permsBytes);
        }

        /// <summary>
        /// 補正用グラデーションテクスチャ2
        /// </summary>
        /// <param name="perms"></param>
        private void GeneratePermTexture2D(int[] perms)
        {
            // Square colour texture with one texel per map pixel; each texel packs four chained
            // table lookups into its RGBA bytes.
            permTexture2D = new Texture2D(graphicsDevice, mapSize, mapSize, 1, TextureUsage.None, SurfaceFormat.Color);
            Color[] perm2DColors = new Color[mapSize * mapSize];
            for (int y = 0; y < mapSize; y++)
            {
                for (int x = 0; x < mapSize; x++)
                {
                    // A = perm[x] + y, then AA = perm[A] and AB = perm[A + 1], and likewise B from
                    // x + 1. With perm[0] = 10, perm[1] = 20 and x = y = 0, A = 10 and B = 20, so
                    // the texel is (perm[10], perm[11], perm[20], perm[21]).
                    int A = perm2d(perms, x) + y;
                    int AA = perm2d(perms, A), AB = perm2d(perms, A + 1),
                        B = perm2d(perms, x + 1) + y,
                        BA = perm2d(perms, B), BB = perm2d(perms, B + 1);
                    // Every lookup is already in 0..255, so the byte casts keep the values
                    // unchanged.
                    perm2DColors[x + y * mapSize] = new Color((byte)AA, (byte)AB, (byte)BA, (byte)BB);
                }
            }

            permTexture2D.SetData(perm2DColors);
        }

        /// <summary>
        /// グリッドテクスチャ
        /// </summary>
        /// <param name="perms"></param>
        /// <param name="gradients"></param>
        private void GeneratePermGradTexture(int[] perms, Vector3[] gradients)
        {
            // One row of mapSize signed normalized texels, each holding a gradient chosen through
            // the table.
            permGradTexture = new Texture2D(graphicsDevice, mapSize, 1, 1, TextureUsage.None, SurfaceFormat.NormalizedByte4);
            NormalizedByte4[] gradColors = new NormalizedByte4[mapSize];

            for (int y = 0; y < 1; y++)
            {
                for (int x = 0; x < mapSize; x++)
                {
                    int index = perms[x % perms.Length];
                    // The table value picks a gradient modulo 16; a value of 37 picks entry 5,
                    // (-1, 0, 1). The fourth channel is fixed at 1.
                    Vector3 grad = gradients[index % gradients.Length];
                    gradColors[x + y * mapSize] = new NormalizedByte4(grad.X, grad.Y, grad.Z, 1);
                }
            }

            permGradTexture.SetData(gradColors);
        }

        /// <summary>
        /// 勾配テクスチャ
        /// </summary>
        /// <param name="gradients"></param>
        private void GenerateGradTexture4D(Vector4[] gradients)
        {
            // One texel per eight map pixels: 256 gives 32 texels, one per gradient; a larger map
            // repeats the gradients in order through x modulo 32.
            int gradientsSize = mapSize / 8;
            gradTexture4D = new Texture2D(graphicsDevice, gradientsSize, 1, 1, TextureUsage.None, SurfaceFormat.NormalizedByte4);

            NormalizedByte4[] grad4DColors = new NormalizedByte4[gradientsSize];

            for (int y = 0; y < 1; y++)
            {
                for (int x = 0; x < gradientsSize; x++)
                {
                    Vector4 grad = gradients[x % gradients.Length];
                    grad4DColors[x + y * gradientsSize] = new NormalizedByte4(grad.X, grad.Y, grad.Z, grad.W);
                }
            }

            gradTexture4D.SetData(grad4DColors);
        }

        /// <summary>
        /// 配列を循環して参照
        /// </summary>
        /// <param name="perms"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        private int perm2d(int[] perms, int i)
        {
            // Wraps any non-negative index into the 256-entry table, so sums such as A + 1, which
            // can reach 511, stay in range.
            return perms[i % perms.Length];
        }


        public void Dispose()
        {
            // Each of these is nulled after release, so a second call skips it.
            if (fillRectPrim != null) { fillRectPrim.Dispose(); fillRectPrim = null; }

            if (permTexture != null) { permTexture.Dispose(); permTexture = null; }
            if (permTexture2D != null) { permTexture2D.Dispose(); permTexture2D = null; }
            if (permGradTexture != null) { permGradTexture.Dispose(); permGradTexture = null; }
            if (gradTexture4D != null) { gradTexture4D.Dispose(); gradTexture4D = null; }

            if (canvas != null) { canvas.Dispose(); canvas = null; }
            if (effect != null) effect.Dispose();
        }

        /// <summary>
        /// テクスチャを生成
        /// </summary>
        public void GenerateTexture()
        {
            // Must follow LoadContent, which creates the surface, quad and effect that Draw uses.
            Draw();
        }

        /// <summary>
        /// テクスチャを描く
        /// </summary>
        private void Draw()
        {
            //グラフィックのセット
            canvas.Begin(true);
            // The target is cleared to transparent black, then the quad runs the technique named
            // by Techs[(int)algorithm]; fBm, for example, selects index 1.
            graphicsDevice.Clear(ClearOptions.Target, new Color(0, 0, 0, 0), 0f, 0);
            //ノイズ生成
            fillRectPrim.Draw(effect, effect.Techniques[Techs[(int)algorithm]], 0);
            canvas.End(true);
        }

        #endregion

    }
}
