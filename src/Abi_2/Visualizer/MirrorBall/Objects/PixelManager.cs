/*
 * Covers a sphere with pixel points once, at construction. Each frame it runs a small state
 * machine that sets the ball's scale and spin from the music. The sphere is a stack of latitude
 * rings from pole to pole, each holding roughly as many pixels as fit around its circumference.
 * Update rebuilds the world matrix as a spin about Y placed at BasePos. SetParticle copies the
 * scaled pixels into a shared particle buffer at a caller-given offset and returns how many it
 * wrote.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Abi_2_Library.Utility;
using Abi_2_Library.Visualizer;
using Abi_2_Library.Media;
using Abi_2.Stage;

namespace Abi_2.Visualizer.MirrorBall.Objects {
	/// <summary>
	/// ピクセルマネージャー　pow:ピクセルの広がりを制御
	/// </summary>
	class PixelManager {
		Game game;
		float rotate;
		float rotateSpeed;
		Pixel[] pixels;
		Matrix world;
		int objIndex;

		float pixelSize;
		float ballRadius;

		private enum State : int {
			Start = 0,
			Wait,
			Expand,
			Shrink,
			Max
		}
		float rot;
		float rotSpeed;
		float scale = 1;
		Timer timer = new Timer();

		public Matrix World {
			get { return world; }
		}
		public float Radius {
			get;
			private set;
		}
		public Vector3 BasePos {
			get;
			set;
		}

		GamePadState oldGamePadState;

		public PixelManager(Game game, int index, float radius, float pixelSize, Vector3 pos) {
			this.game = game;
			this.objIndex = index;
			this.ballRadius = radius;
			this.pixelSize = pixelSize;
			this.Radius = radius;
			this.BasePos = pos;
			this.rotate = 0.0f;
			this.rotateSpeed = 0.0001f;

			pixels = CreatePixels();
		}

		/// <summary>
		/// 表面に張るための全ピクセルを作成
		/// </summary>
		Pixel[] CreatePixels() {
			int dataLen = 0;
			// 全ピクセルの総数を算出
			float loopCount = ((float)Math.PI * ballRadius) / pixelSize;
			for (int i = 0; i < loopCount; i++) {
				float y = ((float)Math.Sin(MathHelper.ToRadians(180.0f * i / loopCount)) * ballRadius);
				float loopCount2 = ((2.0f * y * (float)Math.PI) / pixelSize);
				dataLen += (int)Math.Ceiling(loopCount2);
			}

			Pixel[] pixels = new Pixel[dataLen];

			int ballCount = 0;
			for (int i = 0; i < loopCount; i++) {
				float len = ((float)Math.Sin(MathHelper.ToRadians(180.0f * i / loopCount)) * ballRadius);
				float loopCount2 = ((2.0f * len * (float)Math.PI) / pixelSize);
				for (int j = 0; j < (int)Math.Ceiling(loopCount2); j++) {
					Pixel pixel = pixels[ballCount];
					// x is the longitude in degrees around the ring and y is the polar angle from
					// +Y. u and v are those two fractions: j / ring size and i / loopCount.
					float x = 360.0f * j / (int)Math.Ceiling(loopCount2);
					float y = 180.0f * i / loopCount;
					Vector3 wPos = new Vector3((float)Math.Sin(MathHelper.ToRadians(x)) * len,
						(float)Math.Cos(MathHelper.ToRadians(y)) * ballRadius,
						(float)Math.Cos(MathHelper.ToRadians(x)) * len);
					Vector3 normal = wPos - new Vector3(0, 0, 0);
					normal.Normalize();
					Vector2 uv2 = new Vector2((float)j / (int)Math.Ceiling(loopCount2), i / loopCount);
					pixels[ballCount].Position = wPos;
					pixels[ballCount].Normal = normal;
					pixels[ballCount].SampleUv = uv2;

					ballCount++;
				}
			}
			return pixels;
		}

		public void Update(GameTime gameTime, VisualizationData visualizationData) {
			// Spin in radians per millisecond: 0.0001 normally, raised to 0.0005 during a burst.
			rotate += (float)gameTime.ElapsedGameTime.TotalMilliseconds * rotateSpeed;
			rot = (rot + rotSpeed + MathHelper.TwoPi) % MathHelper.TwoPi;
			if (Math.Abs(MathHelper.Pi - rot) <= Math.Abs(rot)) {
				rotSpeed = 0;
				rot = 0;
			}

			timer.Tick(gameTime);

			switch (state) {
				case State.Start:
					state = State.Wait;
					timer.Reset(0, 3000);
					timer.Start();
					break;
				case State.Wait:
					// 威力の高い曲かどうかを判断
					if (totalPow > 10) {
						totalPow = 0;
						state = State.Expand;
						timer.Reset(0, 250);
						timer.Start();
						rotateSpeed = 0.0005f;
					}
					else {
						// 音楽から得たレベルで大きさを調整
						if (objIndex > 0) {
							// Balls 1 to 4 each read one quarter of the bins. For example, 256
							// bins with objIndex 3 gives start 128 and length 64, and the sample
							// average uses the same range.
							int count = visualizationData.Frequencies.Count;
							int startIdx = (objIndex - 1) * count / 4;
							int length = count / 4;
							float fAve = VisualizationDataAnalyzer.Average(visualizationData.Frequencies, startIdx, length);
							float fAbsAve = VisualizationDataAnalyzer.AverageByAbs(visualizationData.Frequencies, startIdx, length);
							float sAve = VisualizationDataAnalyzer.Average(visualizationData.Samples, startIdx, length);
							float sAbsAve = VisualizationDataAnalyzer.AverageByAbs(visualizationData.Samples, startIdx, length);
							scale = sAbsAve * 2 + fAve * 2 + 0.5f;
							totalPow += fAbsAve;
						}
						else {
							// Ball 0 uses the whole spectrum with a larger base size (0.75). It
							// adds only half its absolute average to totalPow.
							int count = visualizationData.Frequencies.Count;
							float fAve = VisualizationDataAnalyzer.Average(visualizationData.Frequencies);
							float fAbsAve = VisualizationDataAnalyzer.AverageByAbs(visualizationData.Frequencies);
							float sAve = VisualizationDataAnalyzer.Average(visualizationData.Samples);
							float sAbsAve = VisualizationDataAnalyzer.AverageByAbs(visualizationData.Samples);
							scale = sAbsAve + fAve * 1 + 0.75f;
							totalPow += fAbsAve / 2;
						}
					}
					break;
				case State.Expand:
					// The scale eases from 1 to 2 with a sine curve as the timer advances. Shrink
					// mirrors this with a cosine curve, from 2 back to 1.
					scale = MathHelper.Lerp(1, 2, (float)Math.Sin(MathHelper.PiOver2 * (timer.NowTime / timer.EndTime)));
					if (timer.CheckTicked()) {
						state = State.Shrink;
						timer.Reset(0, 250);
						timer.Start();
					}
					break;
				case State.Shrink:
					scale = MathHelper.Lerp(1, 2, (float)Math.Cos(MathHelper.PiOver2 * (timer.NowTime / timer.EndTime)));
					if (timer.CheckTicked()) {
						state = State.Wait;
						timer.Reset(0, 3000);
						timer.Start();
						rotateSpeed = 0.0001f;
					}
					break;
			}


			GamePadState gamePadState = GamePad.GetState(PlayerIndex.One);
			oldGamePadState = gamePadState;
			// Rotates about Y first, then translates to BasePos (row-vector order).
			this.world = Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), rotate);

			world *= Matrix.CreateTranslation(this.BasePos);
		}

		/// <summary>
		/// state starts at Start, the zero value, so the first Update moves it to Wait.
		/// </summary>
		private State state;
		private float totalPow;

		/// <summary>
		/// The caller must leave room for pixels.Length entries from particleIdx on. Positions stay
		/// in ball-local space, scaled by the current scale; world placement comes from the
		/// PixelWorld entry chosen by MirrorBallIdx.
		/// </summary>
		public int SetParticle(Particle[] particle, int particleIdx, Vector3 camLook) {
			int idx = particleIdx;
			Matrix mtxInv = Matrix.Invert(world);
			Vector3.Transform(camLook, mtxInv);

			for (int i = 0; i < pixels.Length; i++) {
				particle[idx].Position = pixels[i].Position * scale;
				particle[idx].Normal = pixels[i].Normal;
				particle[idx].SampleU = pixels[i].SampleUv.X;
				particle[idx].SampleV = pixels[i].SampleUv.Y;
				particle[idx].Scale = pixelSize;
				particle[idx].Rotate = rot;

				particle[idx].MirrorBallIdx = objIndex;
				particle[idx].RotAxisRad = MathHelper.PiOver2;

				idx++;
			}

			return idx - particleIdx;
		}

	}
}
