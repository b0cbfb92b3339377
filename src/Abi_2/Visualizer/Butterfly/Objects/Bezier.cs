/*
 * Evaluates a Bezier curve through PCnt control points at parameter t as a Bernstein sum, for 2D
 * and 3D points alike. Each term weights a control point by a binomial coefficient, built from the
 * recursive factorial helper, times t^i(1-t)^(n-1-i).
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Visualizer.Butterfly.Objects
{
	class Bezier
	{
		public static Vector2 GetBezier(float t, Vector2[] P, int PCnt)
		{
			Vector2 result = new Vector2();
			// With fewer than two control points the zero vector is returned.
			if (PCnt >= 2)
			{
				for (int i = 0; i < PCnt; i++)
				{
					float coefficient = 1.0f;
					// End terms take weight 1 directly because GetFactorial returns 0 for 0. For
					// PCnt 3 and i 1 the weight is 2!/1!/1! = 2.
					if (i != 0 && i != PCnt - 1)
					{
						coefficient = (float)GetFactorial(PCnt - 1) / (float)GetFactorial(i) / GetFactorial(PCnt - 1 - i);
					}

					// Math.Pow(0, 0) is 1, so at t 0 only P[0] contributes and at t 1 only the
					// last point does.
					float tt = (float)Math.Pow(t, (float)i) * (float)Math.Pow(1.0f - t, (float)(PCnt - 1 - i));

					result += (float)coefficient * tt * P[i];
				}
			}

			return result;
		}

		public static Vector3 GetBezier(float t, Vector3[] P, int PCnt)
		{
			Vector3 result = new Vector3();
			if (PCnt >= 2)
			{
				for (int i = 0; i < PCnt; i++)
				{
					float coefficient = 1.0f;
					if (i != 0 && i != PCnt - 1)
					{
						coefficient = (float) GetFactorial(PCnt - 1) / (float) GetFactorial(i) / GetFactorial(PCnt - 1 - i);
					}

					float tt = (float)Math.Pow(t, (float)i) * (float)Math.Pow(1.0f - t, (float)(PCnt - 1 - i));

					result.X += (float)coefficient * tt * P[i].X;
					result.Y += (float)coefficient * tt * P[i].Y;
					result.Z += (float)coefficient * tt * P[i].Z;
				}
			}

			return result;
		}

		/// <summary>
		/// Returns n! for n of 1 or more and 0 for anything smaller.
		/// </summary>
		static int GetFactorial(int n)
		{
			if (n > 1)
			{
				return n * GetFactorial(n - 1);
			}
			else if (n == 1)
			{
				return 1;
			}

			return 0;
		}
	}
}
