/*
 * Per-object spiral motion values: velocity, rotation speed, lifetime, a move value with its
 * speed, and a rotation radius with its value and speed.
 */
using Microsoft.Xna.Framework;
namespace Abi_2.Visualizer.Bone.Objects
{
	public struct InstanceSpiralMainObjectParam
	{
        public Vector3 Velocity;//移動量
        public float RotationSpeed;//回転スピード
        public float LifeTime;

		public float MoveValue;			// 移動値
		public float MoveVelocity;		// 動く速度実際の数値
        
		public float RadiusRot;			// 回転半径
		public float RadiusRotValue;	// 半径値
		public float RadiusRotSpeed;	// 半径速度
	};
}
