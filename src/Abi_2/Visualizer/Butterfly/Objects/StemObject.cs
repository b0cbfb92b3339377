/*
 * Defines the vertex layout for a stem segment and the state of one stem: start, end and
 * neighbouring points, plus an alpha for each end. Each Update ages the stem and, once its
 * lifetime is spent, fades both ends. It also drifts all four points. It returns false once both
 * ends are fully transparent. StemVertex carries the same values, packed to match its vertex
 * declaration.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Abi_2_Library.Utility;

namespace Abi_2.Visualizer.Butterfly.Objects
{
    /// <summary>
    /// 幹オブジェクトの頂点情報
    /// </summary>
    public struct StemVertex
    {
        public Vector3 StartPos;															// スタートの座標
        public float StartAlpha;															// スタートの透明度
        public Vector3 EndPos;															// エンドの座標
        public float EndAlpha;															// エンドの透明度
        public Vector3 PrevPos;															// 前の座標(エンドは0秒、スタートは1秒前の座標を入れる)
        public Vector3 NextPos;															// 次の座標(エンドは0.1秒後、スタートは0秒後の座標を入れる)

        /// <summary>
        /// Marshal.SizeOf of the sequentially laid out fields: 14 floats, or 56 bytes.
        /// </summary>
        public static int SizeInBytes { get { return System.Runtime.InteropServices.Marshal.SizeOf(typeof(StemVertex)); } }

        /// <summary>
        /// Position (a Vector4 at 0) reads StartPos plus StartAlpha, and texture coordinate 0 (a
        /// Vector4 at 16) reads EndPos plus EndAlpha. Coordinate 1 at 32 is PrevPos and coordinate
        /// 2 at 44 is NextPos, so the field order must match these offsets.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0,  0, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 16, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0, 32, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),
            new VertexElement(0, 44, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 2)
        };
    }


    /// <summary>
    /// 幹オブジェクト
    /// </summary>
    class StemObject
    {
        const float DepthPosX = 0;															// 奥の座標X
        const float DepthPosY = 0;															// 奥の座標Y
        const float DepthPosZ = -500;														// 奥の座標Z
        const float DepthMoveSpeed = -0.05f;												// 奥に行くスピード

        float timer;															            // 消え去るまでのタイマー
        public Vector3 Start;																// スタート
        public Vector3 End;																	// エンド
        public Vector3 Prev;																// ポイントの前
        public Vector3 Next;																// ポイントの先
        public float StartAlpha;															// スタートの透明度
        public float EndAlpha;																// エンドの透明度

        //-----------------------
        // 初期化
        //-----------------------
        public void Initialize()
        {
            // The stem lives for 20000 ms of game time before fading starts; both ends begin at
            // 0.25 alpha.
            timer = 20000;
            StartAlpha = EndAlpha = 0.25f;
        }




        //-----------------------
        // 更新
        //-----------------------
        public bool Update(GameTime gameTime)
        {
            // ■ タイマーを減らす
            float elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // Clamped at zero so the timer never goes negative while the fade runs.
            timer = (float)Math.Max(0, timer - gameTime.ElapsedGameTime.TotalMilliseconds);


            // ■ 先から透明にする
            if(timer <= 0) {
                // Alpha drops 0.0005 per millisecond, so an end at 0.25 fades out in 500 ms, about
                // 30 updates at roughly 16.7 ms each.
                StartAlpha = Math.Max(0, StartAlpha - 0.0005f * elapsed);
                EndAlpha = Math.Max(0, EndAlpha - 0.0005f * elapsed);


                // ■ 完全に消えたら終了
                if(StartAlpha <= 0 && EndAlpha <= 0) {
                    return false;
                }
            }


            // (0, 0, N)の方向に端点を動かす
            Vector3 moveDirection;
            // DepthMoveSpeed is negative, so each point steps 0.05 units per call away from (0, 0,
            // -500), along the line through that point. The step is per update and is not scaled
            // by elapsed time.
            moveDirection = Vector3.Normalize(new Vector3(DepthPosX, DepthPosY, DepthPosZ) - Start);
            Start += moveDirection * DepthMoveSpeed;

            moveDirection = Vector3.Normalize(new Vector3(DepthPosX, DepthPosY, DepthPosZ) - End);
            End += moveDirection * DepthMoveSpeed;

            moveDirection = Vector3.Normalize(new Vector3(DepthPosX, DepthPosY, DepthPosZ) - Prev);
            Prev += moveDirection * DepthMoveSpeed;

            moveDirection = Vector3.Normalize(new Vector3(DepthPosX, DepthPosY, DepthPosZ) - Next);
            Next += moveDirection * DepthMoveSpeed;



            // True means the stem is still visible and should be kept.
            return true;
        }
    }
}
