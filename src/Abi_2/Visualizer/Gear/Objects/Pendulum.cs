/*
 * Moves a point along a swinging arc below a center, advancing a phase angle by speed for every 60
 * Hz frame of elapsed time.
 */
using System;
using Microsoft.Xna.Framework;

namespace Abi_2.Visualizer.Gear.Objects
{
	class Pendulum
	{
		Vector2	center;
		float	rad;
		float	speed;
		float	radius;

		public Vector2 Position
		{
			get;
			private set;
		}

		public Pendulum(Vector2 center,float radius,float speed)
		{
			this.center	= center;
			this.radius	= radius;
			this.speed	= speed;
		}

		public void Update( GameTime gameTime )
		{
			// m is elapsed time measured in 60 Hz frames: 16.67 ms gives m = 1.
			float	m	= (float)gameTime.ElapsedGameTime.TotalMilliseconds*60.0f/1000.0f;
			rad	= (rad+speed*m + (float)Math.PI*2)%((float)Math.PI*2);

			float	s	= (float)Math.Sin(rad);
				// Scaling by 0.95 before Asin caps the swing near ±1.25 rad, so X stays within
				// center.X ± 0.95·radius.
				s	= (float)Math.Asin(s - s*0.05f );
			Position	= new Vector2( center.X + (float)Math.Sin(s)*radius,
									   center.Y + (float)Math.Abs(Math.Cos(s))*radius);
		}
	}
}
