/*
 * Static helpers that build view and projection matrices in both left- and right-handed
 * conventions and transform vectors, wrapping or reimplementing XNA math. Matrices use XNA's
 * row-vector layout, with translation in the fourth row, and no method keeps any state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Abi_2.Effects
{
	internal class D3DXUtil
	{
		public static Matrix MatrixLookAtLH (Vector3 eye, Vector3 at, Vector3 up)
		{
			// z is the forward axis toward the target, x is up × forward, and y is recomputed from
			// them so the basis stays orthonormal even when up is not perpendicular to the view
			// direction.
			Vector3 z = Vector3.Normalize (at - eye);
			Vector3 x = Vector3.Normalize (Vector3.Cross (up, z));
			Vector3 y = Vector3.Cross (z, x);

			// The basis vectors fill the columns and the fourth row holds the negated dot
			// products, so the point eye maps to the origin.
			Matrix m = new Matrix (
                x.X, y.X, z.X, 0,
                x.Y, y.Y, z.Y, 0,
                x.Z, y.Z, z.Z, 0,
                -Vector3.Dot (x, eye), -Vector3.Dot (y, eye), -Vector3.Dot (z, eye), 1);
			return m;
		}

		public static Matrix MatrixLookAtRH (Vector3 eye, Vector3 at, Vector3 up)
		{
			// Right-handed variant: z points from the target back to the eye, so the camera looks
			// down -z.
			Vector3 z = Vector3.Normalize (eye - at);
			Vector3 x = Vector3.Normalize (Vector3.Cross (up, z));
			Vector3 y = Vector3.Cross (z, x);

			return new Matrix (
                x.X, y.X, z.X, 0,
                x.Y, y.Y, z.Y, 0,
                x.Z, y.Z, z.Z, 0,
                -Vector3.Dot (x, eye), -Vector3.Dot (y, eye), -Vector3.Dot (z, eye), 1);
		}

		public static Matrix MatrixPerspectiveFovLH (float fov, float aspect, float near, float far)
		{
			// h is cot(fov/2); fov = π/2 gives h = 1, and aspect 2 then gives w = 0.5.
			float h = 1f / ((float)System.Math.Tan(fov / 2f));
			float w = h / aspect;
			// View z = near maps to depth 0 and z = far to depth 1, and the 1 in the fourth column
			// copies z into w for the perspective divide.
			return new Matrix (
                w,	0,	0,					0,
                0,	h,	0,					0,
                0,	0,	far / (far - near),	1,
                0,	0,	-near * far / (far - near), 0);
		}

		public static Matrix MatrixPerspectiveFovRH (float fov, float aspect, float near, float far)
		{
			float h = 1f / ((float)System.Math.Tan(fov / 2f));
			float w = h / aspect;
			// The same mapping for a camera looking down -z: z = -near gives depth 0, and the -1
			// puts -z into w.
			return new Matrix(
                w,	0,	0,					0,
                0,	h,	0,					0,
                0,	0,	far / (near - far),	-1,
                0,	0,	near * far / (near - far), 0);
		}

		public static Matrix RotationYawPitchRoll (float yaw, float pitch, float roll)
		{
			return Matrix.CreateFromYawPitchRoll (yaw, pitch, roll);
		}

		public static Vector3 Vec3TransformNormal(Vector3 v, Matrix m)
		{
			return Vector3.TransformNormal(v, m);
		}

		public static Vector3 Vec3TransformCoord(Vector3 v, Matrix m)
		{
			// The Vector3 is treated as a point with w = 1, then divided by the resulting w, so a
			// projection matrix yields normalized device coordinates.
			Vector4 target = Vector4.Transform(v, m);
			return new Vector3(target.X / target.W, target.Y / target.W, target.Z / target.W );
		}
	}
}
