using Microsoft.Xna.Framework;
namespace Abi_2.Visualizer.Bone.Objects
{
    public struct InstanceSpiralObject
    {
		/// <summary>
		/// Starting values for one spiral instance.
		/// </summary>
		public Vector3	Position;		// 初期位置
		public float	Scale;			// 初期の大きさ
		public Vector3	RotateAxis;		// 回転の軸
		public float	Rotation;		// 回転度
		public float	Radius;			// 半径
		public Vector3	Reserve;		// 予備
    }
}
