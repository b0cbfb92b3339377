/*
 * Per-pixel record holding a world position, a world normal and a sampling UV.
 */
using Microsoft.Xna.Framework;
namespace Abi_2.Visualizer.MirrorBall.Objects
{
    internal struct Pixel
    {
        public Vector3 Position;			// ワールド座標
        public Vector3 Normal;				// ワールド法線
        public Vector2 SampleUv;			// サンプリングUV(ユニオン座標)
    }
}
