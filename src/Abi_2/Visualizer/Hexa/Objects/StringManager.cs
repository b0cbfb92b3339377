/*
 * Renders a set of configured display strings as moving textured sprites. Each string is drawn
 * once into its own 32-pixel-high strip of a shared canvas, and AddString launches a free strip so
 * that it moves along negative Z. Update moves active strips and frees any whose Z falls below
 * zero. Two single-channel surfaces take turns as previous and next alpha mask:
 * DrawSwapAlphaChannel writes canvasAlphaChannels[1 - target] from canvasAlphaChannels[target],
 * and Draw samples that same surface before it flips target. Initialize must run before
 * LoadContent, and both must run before Update, Draw or AddString.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System.Runtime.InteropServices;

using Hound.Utility;
using Hound.Graphics;
using Abi_2.PlayGame;

namespace Abi_2.Visualizer.Hexa.Objects
{
    /// <summary>
    /// パーティクルInfo
    /// </summary>
    public struct StructuralParticle
    {
        /// <summary>
        /// Position and Scale together fill the 16 bytes that the first vertex element reads as one
        /// Vector4 position, so Scale becomes that element's w component.
        /// </summary>
        public Vector3 Position;
        public float Scale;
        /// <summary>
        /// Read by the second element at byte offset 16 as texture coordinates; Texcoord1 follows
        /// at offset 32 and is read through the Normal usage slot.
        /// </summary>
        public Vector4 Texcoord0;
        public Vector4 Texcoord1;

        /// <summary>
        /// Marshalled size of the struct: 3 + 1 + 4 + 4 floats, which is 48 bytes with no padding.
        /// </summary>
        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(StructuralParticle)); } }
        public static VertexElement[] VertexElements = new VertexElement[]
		{
			new VertexElement(0, 0, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement(0, sizeof(float) * 4, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
			new VertexElement(0, sizeof(float) * 8, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Normal, 0)
		};
    }

    /// <summary>
    /// ストリング管理クラス
    /// </summary>
    class StringManager
    {
        //-----------------------------------------------------------
        // 定数宣言
        //-----------------------------------------------------------
        /// <summary>
        /// パーティクル数
        /// </summary>
        const int MaxParticleCount = 32;
        Game game;
        HexaVisualizerParam visualizerParam;
        Random rand;

        SpriteBatch spriteBatch;
        SpriteFontEx spriteFont;
        /// <summary>
        /// One entry per configured string; index i also selects strip i of the canvas and
        /// smpTexInfos[i].
        /// </summary>
        string[] dispStrings;
        /// <summary>
        /// Holds every string rendered once, with strip i taking rows i*32 to i*32+31 of a
        /// 256-pixel-wide surface.
        /// </summary>
        Abi_2_Library.Graphics.RenderSurface canvasMaterial;
        /// <summary>
        /// Two alpha surfaces used in turn: target names the one read as the previous state, and 1
        /// - target names the one written.
        /// </summary>
        Abi_2_Library.Graphics.RenderSurface[] canvasAlphaChannels;
        AlphaChannelPermeater alphaChannelPermeater;

        Effect effStructural;
        /// <summary>
        /// Toggled between 0 and 1 at the end of every Draw.
        /// </summary>
        int target;
        SampleTextureInfo[] smpTexInfos;
        WritableVertexBuffer vertexBuffer;
        StringParticle[] particles;
        VertexDeclaration particleVDecl;
        IndexBuffer primitiveIndexBuffer;

        /// <summary>
        /// The caller must set these before Draw; DrawParticles passes both to the effect
        /// unchanged.
        /// </summary>
        public Matrix View;
        public Matrix Projection;
        GameInfoService gameInfo;



        /// <summary>
        /// Four destination points at Z = -500, one per quadrant; AddString picks one at random and
        /// adds up to ±10 of jitter in X and Y.
        /// </summary>
        Vector3[] NextTbl = new Vector3[]{
                        new Vector3(-100.0f, -100.0f, -500.0f),
                        new Vector3(-100.0f,  100.0f, -500.0f),
                        new Vector3(100.0f, -100.0f, -500.0f),
                        new Vector3(100.0f,  100.0f, -500.0f),
        };

        /// <summary>
        /// Makes Draw render the strings into canvasMaterial only on its first call, after
        /// LoadContent has created the sprite batch and font.
        /// </summary>
        bool first = true;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public StringManager(Game game, HexaVisualizerParam visualizerParam)
        {
            this.game = game;
            this.visualizerParam = visualizerParam;
            this.target = 0;
            this.rand = new Random();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            //GameInfoを取得
            gameInfo = game.Services.GetService(typeof(GameInfoService)) as GameInfoService;
            // The display strings are looked up in this service's TextList, so Initialize cannot
            // go on without it.
            if (gameInfo == null)
            {
                throw new System.Exception("ゲームの進行管理が取得できませんでした。");
            }

            //表示文字列を初期化
            dispStrings = new string[visualizerParam.StringsParam.DispStrings.Count];
            for (int i = 0; i < dispStrings.Length; i++)
            {
                // The parameters hold keys into TextList rather than the text itself, and each key
                // is resolved once here.
                dispStrings[i] = gameInfo.TextList[visualizerParam.StringsParam.DispStrings[i]];
            }

            smpTexInfos = new SampleTextureInfo[dispStrings.Length];
            for (int i = 0; i < smpTexInfos.Length; i++)
            {
                // Strip i covers the full 256-pixel width and rows i*32 to i*32+31; for i = 2 that
                // is rows 64 to 95, with the point (16, 80) inside it.
                smpTexInfos[i] = new SampleTextureInfo(
                    new Rectangle(0, i * MaxParticleCount, 256, MaxParticleCount),
                    new Vector2[] { new Vector2(16, i * MaxParticleCount + 16) },
                    true);
            }

            alphaChannelPermeater = new AlphaChannelPermeater(game, smpTexInfos.Length);
            canvasMaterial = new Abi_2_Library.Graphics.RenderSurface(game.GraphicsDevice,
                256,
                smpTexInfos.Length * MaxParticleCount,
                SurfaceFormat.Color);

            // Both surfaces start fully cleared, so the first DrawSwapAlphaChannel reads a zero
            // mask.
            canvasAlphaChannels = new Abi_2_Library.Graphics.RenderSurface[2];
            for (int i = 0; i < canvasAlphaChannels.Length; i++)
            {
                canvasAlphaChannels[i] = new Abi_2_Library.Graphics.RenderSurface(game.GraphicsDevice,
                    256,
                    smpTexInfos.Length * MaxParticleCount,
                    SurfaceFormat.Single);

                canvasAlphaChannels[i].Begin();
                game.GraphicsDevice.Clear(ClearOptions.Target, new Color(0, 0, 0, 0), 0, 0);
                canvasAlphaChannels[i].End();
            }

            primitiveIndexBuffer = CreateIndexBuffer(MaxParticleCount);

            // Byte size of MaxParticleCount StringParticle records. DrawParticles packs one record
            // per enabled string into particles, so the number of display strings must stay at or
            // below MaxParticleCount.
            int structuralParticleSize = MaxParticleCount * StringParticle.SizeInBytes;
            vertexBuffer = new WritableVertexBuffer(game.GraphicsDevice, structuralParticleSize, 3);
            particleVDecl = new VertexDeclaration(game.GraphicsDevice, StringParticle.VertexElements);

            particles = new StringParticle[MaxParticleCount];
        }

        /// <summary>
        /// インデックスバッファの生成
        /// </summary>
        IndexBuffer CreateIndexBuffer(int particleCount)
        {
            // Six indices per particle form two triangles over its four vertices, (0,1,2) and
            // (2,1,3) counted from the particle's first vertex; particle 1 gets 4,5,6,6,5,7.
            int numIndices = particleCount * 6;
            IndexBuffer indexBuffer = new IndexBuffer(game.GraphicsDevice, numIndices * sizeof(ushort), BufferUsage.WriteOnly, IndexElementSize.SixteenBits);

            ushort[] indices = new ushort[numIndices];

            ushort particleIndex = 0;
            for (int i = 0; i < numIndices; i += 6)
            {
                indices[i] = particleIndex;
                indices[i + 1] = (ushort)(particleIndex + 1);
                indices[i + 2] = (ushort)(particleIndex + 2);
                indices[i + 3] = (ushort)(particleIndex + 2);
                indices[i + 4] = (ushort)(particleIndex + 1);
                indices[i + 5] = (ushort)(particleIndex + 3);

                // With 16-bit indices the highest vertex index is 65535, and 32 particles reach
                // only 127.
                particleIndex += (ushort)4;
            }
            indexBuffer.SetData(indices);
            return indexBuffer;
        }

        public void LoadContent(ContentManager content)
        {
            spriteBatch = new SpriteBatch(game.GraphicsDevice);
            spriteFont = content.Load<SpriteFontEx>("msuigothic");

            effStructural = content.Load<Effect>("Visualizer/Hexa/Fx/Structural");

            // The permeater is created in Initialize, so this method must run after Initialize.
            alphaChannelPermeater.LoadContent(content);
        }

        public void Dispose()
        {
            // Each resource is released and its field set to null, so a repeated call skips
            // whatever is already freed.
            if (alphaChannelPermeater != null)
            {
                alphaChannelPermeater.Dispose();
                alphaChannelPermeater = null;
            }

            if (effStructural != null)
            {
                effStructural.Dispose();
                effStructural = null;
            }
            if (spriteBatch != null)
            {
                spriteBatch.Dispose();
                spriteBatch = null;
            }
            if (particleVDecl != null)
            {
                particleVDecl.Dispose();
                particleVDecl = null;
            }
            if (vertexBuffer != null)
            {
                vertexBuffer.Dispose();
                vertexBuffer = null;
            }
            if (primitiveIndexBuffer != null)
            {
                primitiveIndexBuffer.Dispose();
                primitiveIndexBuffer = null;
            }
            // The array itself is not checked for null, so this loop relies on Initialize having
            // created it.
            for (int i = 0; i < canvasAlphaChannels.Length; i++)
            {
                if (canvasAlphaChannels[i] != null)
                {
                    canvasAlphaChannels[i].Dispose();
                    canvasAlphaChannels[i] = null;
                }
            }
            if (canvasMaterial != null)
            {
                canvasMaterial.Dispose();
                canvasMaterial = null;
            }
        }

        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < smpTexInfos.Length; i++)
            {
                SampleTextureInfo smpTexInfo = smpTexInfos[i];
                if (smpTexInfo.Enable)
                {
                    // Movement is scaled by elapsed milliseconds, but the rotation below grows by
                    // a fixed step per call, so its speed follows the update rate.
                    smpTexInfo.Position += smpTexInfo.Move * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    smpTexInfo.Rotate += smpTexInfo.AddRotate;
                    // Dropping below Z = 0 frees the strip: DrawParticles no longer draws it and
                    // AddString can launch it again.
                    if (smpTexInfo.Position.Z < 0)
                    {
                        smpTexInfo.Enable = false;
                    }
                }
            }
        }

        public void Draw(GameTime gameTime, Texture2D fogNear, Texture2D fogFar)
        {
            if (first)
            {
                canvasMaterial.Begin(true);
                game.GraphicsDevice.Clear(ClearOptions.Target, new Color(0, 0, 0, 0), 0, 0);
                spriteBatch.Begin();
                for (int i = 0; i < smpTexInfos.Length; i++)
                {
                    // Each string is drawn 2 pixels below the top of its strip in opaque white;
                    // DrawParticles passes StrColor to the effect separately.
                    SpriteBatchEx.DrawString(spriteBatch, spriteFont,
                    dispStrings[i],
                    new Vector2(0, i * MaxParticleCount) + new Vector2(0, 2),
                    new Color(255, 255, 255, 255));
                }
                spriteBatch.End();
                canvasMaterial.End(true);
                first = false;
            }

            DrawParticles(fogNear, fogFar);
            // Flipping after DrawParticles makes the alpha surface just sampled the one that
            // DrawSwapAlphaChannel reads as previous on its next call.
            target = 1 - target;
        }

        public void DrawSwapAlphaChannel()
        {
            // Writes into the surface not marked as target. It uses canvasAlphaChannels[target] as
            // the previous mask and canvasMaterial as the string image.
            canvasAlphaChannels[1 - target].Begin();
            game.GraphicsDevice.Clear(ClearOptions.Target, new Color(0, 0, 0, 0), 0, 0);

            alphaChannelPermeater.AlphaSpeed = 0.35f;
            alphaChannelPermeater.AlphaInfPixPow = 0.00025f;
            alphaChannelPermeater.DrawPermeater(
                smpTexInfos,
                canvasAlphaChannels[target].GetTexture(),
                canvasMaterial.GetTexture());

            //エフェクトが発生した行は、即時反映
            for (int i = 0; i < smpTexInfos.Length; i++)
            {
                // Only AddString sets EnableTrg. This writes a newly launched strip's alpha at
                // once, and clearing the flag keeps it to one write per launch.
                if (smpTexInfos[i].EnableTrg)
                {
                    smpTexInfos[i].EnableTrg = false;
                    alphaChannelPermeater.DrawAlphaChannel(smpTexInfos[i], canvasMaterial.GetTexture());
                }
            }

            canvasAlphaChannels[1 - target].End();
        }

        /// <summary>
        /// ストラクチャの描画
        /// </summary>
        private void DrawParticles(Texture2D fogNear, Texture2D fogFar)
        {
            Texture2D UseTexture = canvasMaterial.GetTexture();

            vertexBuffer.Flip();
            // Enabled entries are packed from index 0, so particle k need not match strip k.
            int numParticles = 0;
            for (int i = 0; i < smpTexInfos.Length; i++)
            {
                SampleTextureInfo smpTexInfo = smpTexInfos[i];
                if (smpTexInfo.Enable)
                {
                    Rectangle rect = smpTexInfo.Rect;


                    // Converts the strip rectangle from pixels to 0..1 texture coordinates. With
                    // three strings the canvas is 256x96, and strip 1 at (0,32,256,32) gives l =
                    // 0, t = 0.333, r = 1, b = 0.667.
                    float l = (float)rect.X / (float)UseTexture.Width;
                    float t = (float)rect.Y / (float)UseTexture.Height;
                    float r = (float)(rect.X + rect.Width) / (float)UseTexture.Width;
                    float b = (float)(rect.Y + rect.Height) / (float)UseTexture.Height;

                    particles[numParticles].Position = smpTexInfo.Position;
                    particles[numParticles].Scale = smpTexInfo.Scale;
                    particles[numParticles].Texcoord0 = new Vector4(l, t, r, b);
                    // Only x of Texcoord1 is filled, and it carries the accumulated rotation.
                    particles[numParticles].Texcoord1 = new Vector4(smpTexInfo.Rotate, 0.0f, 0.0f, 0.0f);

                    numParticles++;
                }
            }

            // If nothing is enabled, the effect setup and the draw call are skipped entirely.
            if (numParticles == 0)
            {
                return;
            }

            // The offset returned by SetData goes to SetSource, so the stream starts at the data
            // written this frame.
            int vertexOffset = vertexBuffer.SetData(particles, 0, numParticles);
            game.GraphicsDevice.VertexDeclaration = particleVDecl;
            game.GraphicsDevice.Vertices[0].SetSource(vertexBuffer.VertexBuffer, vertexOffset, StringParticle.SizeInBytes);

            effStructural.CurrentTechnique = effStructural.Techniques["WriteStructural"];
            effStructural.Parameters["View"].SetValue(View);
            effStructural.Parameters["Projection"].SetValue(Projection);
            effStructural.Parameters["Texture"].SetValue(UseTexture);
            // Samples canvasAlphaChannels[1 - target], the surface the latest DrawSwapAlphaChannel
            // wrote, because target has not yet flipped this frame.
            effStructural.Parameters["AlphaTexture"].SetValue(canvasAlphaChannels[1 - target].GetTexture());
            effStructural.Parameters["TexFogNear"].SetValue(fogNear);
            effStructural.Parameters["TexFogFar"].SetValue(fogFar);
            effStructural.Parameters["TexWidth"].SetValue(UseTexture.Width);
            effStructural.Parameters["TexHeight"].SetValue(UseTexture.Height);
            effStructural.Parameters["FogScale"].SetValue(visualizerParam.DefaultParam.FogScale);
            effStructural.Parameters["StrColor"].SetValue(visualizerParam.DefaultParam.StrColor.ToVector3());

            effStructural.Begin();
            effStructural.CurrentTechnique.Passes[0].Begin();
            game.GraphicsDevice.Indices = primitiveIndexBuffer;
            // Draws two triangles per packed particle from the index buffer built for
            // MaxParticleCount.
            game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                0, 0, numParticles, 0, numParticles * 2);

            effStructural.CurrentTechnique.Passes[0].End();
            effStructural.End();
        }

        public void AddString()
        {
            // Counts disabled entries, which are the strips free to launch.
            int totalEnableCount = 0;
            for (int i = 0; i < smpTexInfos.Length; i++)
            {
                if (!smpTexInfos[i].Enable)
                {
                    totalEnableCount++;
                }
            }
            // If every strip is already moving, the call does nothing.
            if (totalEnableCount == 0)
            {
                return;
            }

            // Picks the k-th free strip with equal chance. With Enable flags [T, F, T, F, F] there
            // are 3 free; k = 1 skips index 1 and launches index 3.
            int tetTarget = rand.Next(totalEnableCount);
            for (int i = 0; i < smpTexInfos.Length; i++)
            {
                SampleTextureInfo smpTexInfo = smpTexInfos[i];
                if (!smpTexInfo.Enable)
                {
                    if (tetTarget == 0)
                    {
                        int tbl = rand.Next(NextTbl.Length);
                        // This local target shadows the int field of the same name.
                        Vector3 target = NextTbl[tbl] + new Vector3(
                            (((float)rand.NextDouble() - 0.5f) * 2) * 10,
                            (((float)rand.NextDouble() - 0.5f) * 2) * 10,
                            0);
                        smpTexInfo.Enable = true;
                        // Start point: X in [-8, 8), Y in [-4.5, 4.5), Z in [75, 100).
                        smpTexInfo.Position = new Vector3(
                            (((float)rand.NextDouble() - 0.5f) * 1) * 16,
                            (((float)rand.NextDouble() - 0.5f) * 1) * 9,
                            (float)rand.NextDouble() * 25 + 75);
                        // The divisor rand.Next(5400, 7200) * 16 lies between 86400 and 115184,
                        // and after X and Y are zeroed only Z moves. A start Z of 90 heading to
                        // -500 with a divisor of 100000 gives Move.Z = -0.0059 per millisecond, so
                        // Z drops below 0 after about 15.3 seconds.
                        smpTexInfo.Move = (target - smpTexInfo.Position) * (1.0f / (rand.Next(600 * 9, 600 * 12) * 16));
                        smpTexInfo.Move.X = smpTexInfo.Move.Y = 0;
                        smpTexInfo.EnableTrg = true;
                        smpTexInfo.Rotate = 0.0f;
                        // Rotation step per Update, in [-0.005, 0.005).
                        smpTexInfo.AddRotate = ((float)rand.NextDouble() - 0.5f) * 0.01f;
                        smpTexInfo.Scale = 1;

                        return;
                    }
                    tetTarget--;
                }
            }
        }
    }
}
