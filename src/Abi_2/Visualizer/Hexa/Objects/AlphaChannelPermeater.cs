/*
 * Drives a shader that spreads alpha across rectangular regions of a texture. DrawAlphaChannel
 * prepares one region: it fills the rectangle with transparent black, then copies the matching
 * part of the material with the "AlphaChannel" technique, passing a start point picked at random
 * from the region's Starts. DrawPermeater turns every enabled, non-triggered SampleTextureInfo
 * into two triangles and streams them into the vertex buffer. It then runs the "Permeater"
 * technique over them with the alpha texture, its size and the speed settings. LoadContent must
 * run before either draw method, since it loads the effect and creates the rectangle primitives.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Hound;
using Hound.Utility;
using Abi_2.Effects;

namespace Abi_2.Visualizer.Hexa.Objects
{
    /// <summary>透明度が伝搬するエフェクト</summary>
    public class AlphaChannelPermeater : IDisposable
    {
        Game game;
        GraphicsDevice graphicsDevice;
        /// <summary>
        /// Used only to pick a start point in DrawAlphaChannel.
        /// </summary>
        Random rand;

        /// <summary>伝搬シェーダ</summary>
        Effect effect;
        /// <summary>レンダリングで使用するテクニック</summary>
        EffectTechnique effTechPermeater;
        /// <summary>透明度チャンネルパラメタ</summary>
        EffectParameter effPrmAlphaChannelTexture;
        /// <summary>テクスチャ幅</summary>
        EffectParameter effPrmTextureWidth;
        /// <summary>テクスチャ高さ</summary>
        EffectParameter effPrmTextureHeight;
        /// <summary>伝搬速度パラメタ</summary>
        EffectParameter effPrmAlphaSpeed;
        /// <summary>Alphaを無限にするピクセルをいくつ超えたら無限にするかのパラメタ</summary>
        EffectParameter effPrmAlphaInfPixPow;

        /// <summary>頂点宣言</summary>
        VertexDeclaration vertexDeclaration;
        /// <summary>頂点バッファ</summary>
        WritableVertexBuffer vertexBuffer;

        /// <summary>頂点</summary>
        VertexAlphaChannelPermeater[] vertices;

        /// <summary>プリミティブ数</summary>
        int primNum;
        /// <summary>伝搬速度</summary>
        float alphaSpeed;
        /// <summary>Alphaを無限にするピクセルをいくつ超えたら無限にするか</summary>
        float alphaInfPixPow;

        /// <summary>
        /// Five pairs of rectangle primitives used in turn by DrawAlphaChannel; primIdx names the
        /// pair for the next call and wraps to 0 after the fifth.
        /// </summary>
        FillRectPrimitive[] clearFillRectPrim;
        FillRectPrimitive[] alphaFillRectPrim;
        int primIdx;

        /// <summary>伝搬速度</summary>
        public float AlphaSpeed { set { alphaSpeed = value; } }

        /// <summary>Alphaを無限にするピクセルをいくつ超えたら無限にするか</summary>
        public float AlphaInfPixPow { set { alphaInfPixPow = value; } }

        /// <summary>コンストラクタ</summary>
        /// <param name="game">ゲーム</param>
        /// <param name="maxRectNum">矩形最大数</param>
        public AlphaChannelPermeater(Game game, int maxRectNum)
        {
            this.game = game;
            graphicsDevice = game.GraphicsDevice;
            rand = new Random();

            // The element list places Position at byte 0, Uv at byte 8 and UvRange at byte 16 as
            // texture coordinate 1, which matches the struct's field order, so those fields must
            // keep their order and types.
            vertexDeclaration = new VertexDeclaration(graphicsDevice, VertexAlphaChannelPermeater.VertexElements);
            // Room for six vertices (two triangles) per rectangle, up to maxRectNum rectangles.
            vertexBuffer = new WritableVertexBuffer(graphicsDevice, VertexAlphaChannelPermeater.SizeInBytes * 6 * maxRectNum, 3);

            // SetVerticesData writes into this array and never grows it, so more than maxRectNum
            // enabled rectangles in one call would index past its end.
            vertices = new VertexAlphaChannelPermeater[6 * maxRectNum];

            primIdx = 0;
        }

        /// <summary>コンテンツを読込む</summary>
        /// <param name="content">コンテンツマネージャ</param>
        public void LoadContent(ContentManager content)
        {
            effect = content.Load<Effect>("Visualizer/Hexa/Fx/AlphaChannelPermeater");
            // These names must match the loaded effect; the Clear, AlphaChannel, Material and
            // AlphaStartUV entries are looked up by name later, in DrawAlphaChannel.
            effTechPermeater = effect.Techniques["Permeater"];
            effPrmAlphaChannelTexture = effect.Parameters["AlphaChannelTexture"];
            effPrmTextureWidth = effect.Parameters["TextureWidth"];
            effPrmTextureHeight = effect.Parameters["TextureHeight"];
            effPrmAlphaSpeed = effect.Parameters["AlphaSpeed"];
            effPrmAlphaInfPixPow = effect.Parameters["AlphaInfPixPow"];

            // The length 5 sets how many DrawAlphaChannel calls pass before a pair is used again.
            clearFillRectPrim = new FillRectPrimitive[5];
            alphaFillRectPrim = new FillRectPrimitive[5];
            for (int i = 0; i < clearFillRectPrim.Length; i++)
            {
                clearFillRectPrim[i] = new FillRectPrimitive(game, 1);
                alphaFillRectPrim[i] = new FillRectPrimitive(game, 1);
            }

        }

        /// <summary>Disposeする</summary>
        public void Dispose()
        {
            for (int i = 0; i < clearFillRectPrim.Length; i++)
            {
                // Each released object is checked first and then set to null, so a second Dispose
                // call skips what was already released.
                if (clearFillRectPrim[i] != null)
                {
                    clearFillRectPrim[i].Dispose();
                    clearFillRectPrim[i] = null;
                }
                if (alphaFillRectPrim[i] != null)
                {
                    alphaFillRectPrim[i].Dispose();
                    alphaFillRectPrim[i] = null;
                }
            }

            if (effect != null)
            {
                effect.Dispose();
                effect = null;
            }

            if (vertexBuffer != null)
            {
                vertexBuffer.Dispose();
                vertexBuffer = null;
            }

            if (vertexDeclaration != null)
            {
                vertexDeclaration.Dispose();
                vertexDeclaration = null;
            }
        }

        /// <summary>伝搬で使用するアルファチャンネルを取得</summary>
        /// <param name="info">矩形情報</param>
        /// <param name="material">マテリアルテクスチャ</param>
        public void DrawAlphaChannel(SampleTextureInfo info, Texture2D material)
        {
            Rectangle rect = info.Rect;
            // A random entry of Starts is chosen per call and divided by the material size to
            // become a UV, e.g. (128, 64) on a 256×256 material gives (0.5, 0.25). An empty Starts
            // makes rand.Next(0) return 0, and the index then throws.
            Vector2 start = info.Starts[rand.Next(info.Starts.Length)];
            start.X = start.X / material.Width;
            start.Y = start.Y / material.Height;
            int textureWidth = material.Width;
            float halfTextureWidth = material.Width / 2;
            int textureHeight = material.Height;
            float halfTextureHeight = material.Height / 2;
            // Maps pixel X to clip space and flips Y: on a 256×256 material, rect (64, 0, 64, 64)
            // gives X from -0.5 to 0 and Y from 1 down to 0.5.
            float rectStartX = (rect.X - halfTextureWidth) / halfTextureWidth;
            float rectEndX = (rect.X + rect.Width - halfTextureWidth) / halfTextureWidth;
            float rectStartY = (halfTextureHeight - rect.Y) / halfTextureHeight;
            float rectEndY = (halfTextureHeight - (rect.Y + rect.Height)) / halfTextureHeight;
            // The same rect gives UVs from 0.25 to 0.5 in X and from 0 to 0.25 in Y.
            float uvStartX = (float)rect.X / (float)material.Width;
            float uvEndX = (float)(rect.X + rect.Width) / (float)material.Width;
            float uvStartY = (float)rect.Y / (float)material.Height;
            float uvEndY = (float)(rect.Y + rect.Height) / (float)material.Height;
            
            // アルファチャンネルの矩形部分をクリア
            clearFillRectPrim[primIdx].SetVertexData(
                    rectStartX, rectEndY, rectEndX, rectStartY,
                    0, 0, 1, 1,
                    new Color((byte)0, (byte)0, (byte)0, (byte)0)
                );
            // The rectangle is first filled with fully transparent black by the Clear technique,
            // using full 0–1 UVs, before the AlphaChannel pass draws into the same area.
            clearFillRectPrim[primIdx].Draw(effect, effect.Techniques["Clear"], 0);
            
            // マテリアルの矩形部分をアルファチャンネルにコピー
            effect.Parameters["Material"].SetValue(material);
            // Material and AlphaStartUV are set before Draw, because the AlphaChannel technique is
            // applied inside that call.
            effect.Parameters["AlphaStartUV"].SetValue(start);
            alphaFillRectPrim[primIdx].SetVertexData(
                    rectStartX, rectEndY, rectEndX, rectStartY,
                    uvStartX, uvStartY, uvEndX, uvEndY,
                    Color.White
                );
            alphaFillRectPrim[primIdx].Draw(effect, effect.Techniques["AlphaChannel"], 0);

            // Advancing the index here means the next call uses the next pair, so five calls in a
            // row touch five different pairs.
            primIdx = (primIdx + 1) % clearFillRectPrim.Length;
        }

        /// <summary>描画する</summary>
        /// <param name="infos">矩形情報配列</param>
        /// <param name="alpha">透明度</param>
        /// <param name="material">マテリアルテクスチャ</param>
        public void DrawPermeater(SampleTextureInfo[] infos, Texture2D alpha, Texture2D material)
        {
            // 頂点バッファを入れ替える
            vertexBuffer.Flip();

            // 頂点配列に頂点を詰める
            SetVerticesData(infos, material.Width, material.Height);
            // This check comes after Flip and SetVerticesData, so a call with no drawable
            // rectangles still flips the buffer but sets no parameters and draws nothing.
            if (primNum == 0) return;// 矩形が一つもなければ描画しない

            // 頂点配列を頂点バッファに送る
            int offset = vertexBuffer.SetData<VertexAlphaChannelPermeater>(vertices, 0, 3 * primNum);
            // SetData reports where in the buffer the 3 × primNum vertices landed; SetSource uses
            // that offset so drawing starts at this call's data.
            graphicsDevice.VertexDeclaration = vertexDeclaration;
            graphicsDevice.Vertices[0].SetSource(vertexBuffer.VertexBuffer, offset, VertexAlphaChannelPermeater.SizeInBytes);

            // シェーダのパラメータを登録
            effect.CurrentTechnique = effTechPermeater;
            effPrmAlphaChannelTexture.SetValue(alpha);
            // Width and height here come from the alpha texture, while vertex positions and UVs
            // were computed from the material's width and height.
            effPrmTextureWidth.SetValue(alpha.Width);
            effPrmTextureHeight.SetValue(alpha.Height);
            // alphaSpeed and alphaInfPixPow stay 0 until their setters are called, and are sent as
            // they stand on every draw.
            effPrmAlphaSpeed.SetValue(alphaSpeed);
            effPrmAlphaInfPixPow.SetValue(alphaInfPixPow);

            // シェーダで描画
            effect.Begin();
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];
                pass.Begin();
                // primNum counts triangles, two per rectangle, so each pass draws every rectangle
                // once, starting at vertex 0 of the bound source.
                effect.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, primNum);
                pass.End();
            }
            effect.End();
        }

        /// <summary>矩形情報配列を頂点配列に変換する</summary>
        /// <param name="infos">矩形情報配列</param>
        /// <param name="width">テクスチャ幅</param>
        /// <param name="height">テクスチャ高さ</param>
        void SetVerticesData(SampleTextureInfo[] infos, int width, int height)
        {
            // primNum is reset here and advanced after each rectangle. SetVertiexData reads it as
            // the write position, so the increment must follow that call.
            primNum = 0;
            for (int i = 0; i < infos.Length; i++)
            {
                SampleTextureInfo info = infos[i];
                // Only rectangles that are enabled and not flagged by EnableTrg are written;
                // skipped ones leave no gap in the vertex array.
                if (info.Enable && !info.EnableTrg)
                {
                    SetVertiexData(info, width, height);
                    primNum += 2;
                }
            }
        }

        /// <summary>矩形情報一つを頂点配列に変換する</summary>
        /// <param name="info">矩形情報</param>
        /// <param name="width">テクスチャ幅</param>
        /// <param name="height">テクスチャ高さ</param>
        void SetVertiexData(SampleTextureInfo info, int width, int height)
        {
            // Six vertices per rectangle: with primNum 2 (one rectangle already written), this one
            // starts at vertex 6.
            int offset = 3 * primNum;
            float halfWidth = width * 0.5f;
            float halfHeight = height * 0.5f;

            // 頂点データ
            float startX = (halfWidth  - info.Rect.X) / -halfWidth;
            // Dividing by -halfWidth gives (x − half)/half, the same mapping as in
            // DrawAlphaChannel, so pixel 0 becomes -1 and the full width +1; Y is flipped so row 0
            // becomes +1.
            float endX   = (halfWidth  - (info.Rect.X + info.Rect.Width))  / -halfWidth;
            float startY = (halfHeight - info.Rect.Y) / halfHeight;
            float endY   = (halfHeight - (info.Rect.Y + info.Rect.Height)) / halfHeight;
            // Triangles are (top-left, top-right, bottom-left) and (bottom-left, top-right,
            // bottom-right), as a TriangleList expects.
            vertices[offset].Position     = new Vector2(startX, startY);
            vertices[offset + 1].Position = new Vector2(endX, startY);
            vertices[offset + 2].Position = new Vector2(startX, endY);
            vertices[offset + 3].Position = new Vector2(startX, endY);
            vertices[offset + 4].Position = new Vector2(endX, startY);
            vertices[offset + 5].Position = new Vector2(endX, endY);

            // UVデータ
            float uvX1 = (float)info.Rect.X / (float)width;
            float uvX2 = (float)(info.Rect.X + info.Rect.Width) / (float)width;
            float uvY1 = (float)info.Rect.Y / (float)height;
            float uvY2 = (float)(info.Rect.Y + info.Rect.Height) / (float)height;
            // The range ends at the rectangle's last texel rather than its far edge: X 64 and
            // width 64 on a 256-wide texture give uvX2 0.5 but uvRgnX2 127/256 ≈ 0.496.
            float uvRgnX2 = (float)(info.Rect.X + info.Rect.Width - 1) / (float)width;
            float uvRgnY2 = (float)(info.Rect.Y + info.Rect.Height - 1) / (float)height;
            vertices[offset].Uv     = new Vector2(uvX1, uvY1);
            vertices[offset + 1].Uv = new Vector2(uvX2, uvY1);
            vertices[offset + 2].Uv = new Vector2(uvX1, uvY2);
            vertices[offset + 3].Uv = new Vector2(uvX1, uvY2);
            vertices[offset + 4].Uv = new Vector2(uvX2, uvY1);
            vertices[offset + 5].Uv = new Vector2(uvX2, uvY2);

            // UV範囲
            vertices[offset].UvRange     = new Vector4(uvX1, uvY1, uvRgnX2, uvRgnY2);
            // Every vertex carries the same range, so the value stays constant when interpolated
            // across the rectangle.
            vertices[offset + 1].UvRange = new Vector4(uvX1, uvY1, uvRgnX2, uvRgnY2);
            vertices[offset + 2].UvRange = new Vector4(uvX1, uvY1, uvRgnX2, uvRgnY2);
            vertices[offset + 3].UvRange = new Vector4(uvX1, uvY1, uvRgnX2, uvRgnY2);
            vertices[offset + 4].UvRange = new Vector4(uvX1, uvY1, uvRgnX2, uvRgnY2);
            vertices[offset + 5].UvRange = new Vector4(uvX1, uvY1, uvRgnX2, uvRgnY2);
        }
    }

    /// <summary>透明度伝搬エフェクト用頂点</summary>
    public struct VertexAlphaChannelPermeater
    {
        /// <summary>座標</summary>
        public Vector2 Position;
        /// <summary>UV座標</summary>
        public Vector2 Uv;
        /// <summary>UV範囲</summary>
        public Vector4 UvRange;

        /// <summary>データ配置時のサイズ</summary>
        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(VertexAlphaChannelPermeater)); } }
        
        /// <summary>頂点配列</summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(
                0,
                0,
                VertexElementFormat.Vector2,
                VertexElementMethod.Default,
                VertexElementUsage.Position,
                0
            ),
            new VertexElement(
                0,
                8,
                VertexElementFormat.Vector2,
                VertexElementMethod.Default,
                VertexElementUsage.TextureCoordinate,
                0
            ),
            new VertexElement(
                0,
                16,
                VertexElementFormat.Vector4,
                VertexElementMethod.Default,
                VertexElementUsage.TextureCoordinate,
                1
            ),
        };
    }

}
