/*
 * Shows the stage jackets as a tilted 3D ring projected to screen sprites and turns it toward the
 * chosen stage. ChangeProfile sets a target angle and direction, and Hold spins the ring freely;
 * Update advances rotRadian each frame, reports each jacket passed during a hold through
 * CallBackRepeatRotate, and on reaching the target snaps to it and calls CallBackStopJacket. Draw
 * projects each jacket's ring point with the matrices built in Update and uses screen depth for
 * size, shade and draw order, adding a bounce on the selected jacket, rank icons in arcade mode
 * and a selection cursor. LoadContent throws unless AudioManager and GameInfoService are
 * registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Hound.Audio;
using Abi_2_Library.Menu;

namespace Abi_2.StageSelect.Objects {
	class JacketRing : DrawableGameComponent {
		private const int JacketWidth = 300;
		private const int JacketHeight = 300;

		private const int ArrangeRowNum = 6;

		public CallBackStopJacket CallBackStopJacket { get; set; }
		public RepeatRotateFunc CallBackRepeatRotate { get; set; }
		public enum State {
			Rotation,
			Stop,

			Max
		}

		/// <summary>
		/// Receives the selected index before and after a jacket is passed during a hold.
		/// </summary>
		public delegate void RepeatRotateFunc(int now, int next);

		private ContentManager content;

		private AudioManager audioManager;
		private StageSelectParameters parameters;
		private PlayGame.GameInfoService gameInfo;

		private GraphicsDevice graphicsDevice;
		private SpriteBatch spriteBatch;

		/// <summary>
		/// ジャケット
		/// </summary>
		private Texture2D[] jacketImages;

		/// <summary>
		/// ランクアイコン
		/// </summary>
		private Texture2D rankImage;

		private Texture2D selectImage;

		private List<StageInfo> stageInfos;

		/// <summary>
		/// srcJacketPoss are unit-circle points in the XZ plane, jacket i at i × 360° / count;
		/// dstJacketPoss holds their screen projections, refilled on every Draw.
		/// </summary>
		private Vector3[] srcJacketPoss;
		private Vector3[] dstJacketPoss;

		private Matrix worldMat = Matrix.Identity;
		private Matrix worldNoRotMat = Matrix.Identity;
		private Matrix viewMat = Matrix.Identity;
		private Matrix projMat = Matrix.Identity;

		/// <summary>
		/// Stays Max until the first Update runs.
		/// </summary>
		private State state = State.Max;

		/// <summary>
		/// リングの回転速度
		/// </summary>
		private float RingRotSpeed = 0.0005f;

		/// <summary>
		/// リングの現在角度
		/// </summary>
		private float rotRadian;
		
		/// <summary>
		/// 次のジャケットの角度
		/// </summary>
		private float nextRotRadian;

		/// <summary>
		/// ジャケット跳ねる表現が有効か
		/// </summary>
		private bool avoid;

		/// <summary>
		/// 跳ねているジャケットのインデックス
		/// </summary>
		private int avoidIdx;

		/// <summary>
		/// ジャケットが跳ねている時の現在角度
		/// </summary>
		private float avoidRadian;

		/// <summary>
		/// リングが右回りしているかどうか
		/// </summary>
		private bool rotRight;

		/// <summary>
		/// 回転加速度
		/// </summary>
		private float addPow = 1.0f;
		/// <summary>
		/// 回転抑制
		/// </summary>
		private float subPow;

		/// <summary>
		/// enableHold is true while Hold is on; enableHolded is set when a hold is released and
		/// stays set until the ring passes the next jacket.
		/// </summary>
		private bool enableHolded = false;
		private bool enableHold = false;

		/// <summary>
		/// 決定されるジャケットインデックス
		/// </summary>
		private int nextSongIdx;

		/// <summary>
		/// 更新の有効化
		/// </summary>
		public bool UpdateEnable { get; set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="game">ゲームクラス</param>
		/// <param name="stageInfos">ステージ情報</param>
		public JacketRing(Game game, List<StageInfo> stageInfos) : base(game) {
			graphicsDevice = game.GraphicsDevice;

			this.stageInfos = stageInfos;

			CallBackStopJacket = null;
			CallBackRepeatRotate = null;
			UpdateEnable = true;
		}

		protected override void LoadContent() {
			content = new ContentManager(Game.Services, Game.Content.RootDirectory);
			audioManager = Game.Services.GetService(typeof(AudioManager)) as AudioManager;
			if(audioManager == null)
				throw new Exception("オーディオマネージャが取得できませんでした。");
			parameters = content.Load<StageSelectParameters>("StageSelect/Param/Parameters");

			gameInfo = Game.Services.GetService(typeof(PlayGame.GameInfoService)) as PlayGame.GameInfoService;
			if(gameInfo == null) {
				throw new Exception("ゲームの進行管理が取得できませんでした。");
			}
			
			this.nextSongIdx = gameInfo.StageNo;

			// The ring starts facing the current stage; index k maps to (count − k) × 2π / count,
			// e.g. 8 stages and k = 2 give 1.5π.
			rotRadian = (((stageInfos.Count - (gameInfo.StageNo)) * MathHelper.TwoPi) / stageInfos.Count);
			nextRotRadian = (((stageInfos.Count - (gameInfo.StageNo)) * MathHelper.TwoPi) / stageInfos.Count);

			spriteBatch = new SpriteBatch(graphicsDevice);

			jacketImages = new Texture2D[stageInfos.Count];
			for(int i = 0; i < stageInfos.Count; i++) {
				jacketImages[i] = content.Load<Texture2D>("StageSelect/Texture/" + stageInfos[i].StageData.Jacket);
			}

			rankImage = content.Load<Texture2D>("UI/rank_logo");
			selectImage = content.Load<Texture2D>("StageSelect/Texture/select");

			srcJacketPoss = new Vector3[stageInfos.Count];
			dstJacketPoss = new Vector3[stageInfos.Count];

			for(int i = 0; i < stageInfos.Count; i++) {
				float angle = MathHelper.ToRadians((i * 360f) / stageInfos.Count);

				srcJacketPoss[i] = new Vector3((float)Math.Sin(angle), 0, (float)Math.Cos(angle));
			}

			viewMat = Matrix.CreateLookAt(new Vector3(0, 0, 10), new Vector3(0, 0, 0), new Vector3(0, 1, 0));
			projMat = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(60), graphicsDevice.Viewport.AspectRatio, 0.1f, 1000.0f);

			base.LoadContent();
		}

		protected override void UnloadContent() {
			if(selectImage != null) {
				selectImage.Dispose();
				selectImage = null;
			}
			if(rankImage != null) {
				rankImage.Dispose();
				rankImage = null;
			}
			if(jacketImages != null) {
				for(int i = 0; i < jacketImages.Length; i++) {
					jacketImages[i].Dispose();
					jacketImages[i] = null;
				}
				jacketImages = null;
			}
			if(spriteBatch != null) {
				spriteBatch.Dispose();
				spriteBatch = null;
			}
			if(content != null) {
				content.Unload();
				content.Dispose();
				content = null;
			}

			base.UnloadContent();
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
		}

		public override void Update(GameTime gameTime) {
			state = State.Stop;

			float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

			// The step is ±RingRotSpeed × elapsed ms, positive unless rotRight, and 0 once
			// rotRadian equals nextRotRadian; at 16.67 ms it is about 0.0083 rad.
			float rotRadianOld = AddRotRadian(rotRadian, nextRotRadian, elapsedTime);

			float subFitRotRadOld = (rotRadianOld * addPow + Math.Sign(rotRadianOld) * subPow);

			if(enableHolded || enableHold || subFitRotRadOld != 0) {
				state = State.Rotation;

				// addPow is multiplied by 0.084 × elapsed ms and capped at 7.5: at 16.67 ms it
				// goes 1, 1.4, 1.96 and so on, so the spin speeds up from the next frame, while at
				// frame times under about 11.9 ms the factor is below 1 and addPow shrinks.
				addPow = Math.Min(7.5f, addPow * 0.084f * elapsedTime);

				Vector2 beforVec = new Vector2((float)Math.Sin(rotRadian), (float)Math.Cos(rotRadian));
				// Adding 2π before the modulo keeps rotRadian in [0, 2π) for negative steps.
				rotRadian = (rotRadian + subFitRotRadOld + MathHelper.TwoPi) % MathHelper.TwoPi;
				Vector2 afterVec = new Vector2((float)Math.Sin(rotRadian), (float)Math.Cos(rotRadian));

				if(enableHolded || enableHold) {
					// A jacket counts as passed when the ring's facing direction is within 90° of
					// its slot both before and after the step and the cross product changes sign,
					// meaning the facing swept across it this frame.
					for(int cnt = 0; cnt < stageInfos.Count; cnt++) {
						float angle = MathHelper.ToRadians((360f * (stageInfos.Count - cnt)) / stageInfos.Count);
						Vector3 targetJacketPos = new Vector3((float)Math.Sin(angle), 0, (float)Math.Cos(angle));

						float beforDot = Vector2.Dot(beforVec, new Vector2(targetJacketPos.X, targetJacketPos.Z));
						float afterDot = Vector2.Dot(afterVec, new Vector2(targetJacketPos.X, targetJacketPos.Z));
						if(beforDot > 0 && afterDot > 0) {
							float beforCross = (beforVec.X * targetJacketPos.Z) - (beforVec.Y * targetJacketPos.X);
							float afterCross = (afterVec.X * targetJacketPos.Z) - (afterVec.Y * targetJacketPos.X);

							if(Math.Sign(beforCross) != Math.Sign(afterCross)) {
								audioManager.PlaySE("Common",parameters.SE_JacketRoll);

								int oldNextSong = nextSongIdx;
								// The selection moves one past the passed slot in the spin
								// direction, e.g. with 8 stages, slot 7 passed while rotRight
								// gives 0.
								nextSongIdx = (cnt + (rotRight ? 1 : -1) + stageInfos.Count) % stageInfos.Count;
								avoid = true;
								avoidRadian = 0;

								// After release, the first jacket passed becomes the target, and
								// with both flags now false, later frames take the stopping branch
								// below.
								if(enableHolded) {
									enableHolded = false;
									nextRotRadian = (((stageInfos.Count - (nextSongIdx)) * MathHelper.TwoPi) / stageInfos.Count);
								}
								if(CallBackRepeatRotate != null)
									CallBackRepeatRotate(oldNextSong, nextSongIdx);
							}
						}
					}
				}
				else {
					// Same sweep test against the target direction; on crossing, the ring snaps
					// exactly onto the target and the acceleration resets.
					Vector2 test = new Vector2((float)Math.Sin(nextRotRadian), (float)Math.Cos(nextRotRadian));

					float beforCross = (beforVec.X * test.Y) - (beforVec.Y * test.X);
					float afterCross = (afterVec.X * test.Y) - (afterVec.Y * test.X);
					if(Vector2.Dot(afterVec, test) > 0 && Math.Sign(beforCross) != Math.Sign(afterCross)) {
						rotRadian = nextRotRadian;
						addPow = 1.0f;
						subPow = 0;

						// The hold flags are cleared only when a stop callback is set.
						if(CallBackStopJacket != null) {
							CallBackStopJacket(nextSongIdx);
							enableHold = false;
							enableHolded = false;
						}

						state = State.Stop;
					}
				}
			}

			// The ring is scaled 5×, spun by rotRadian about Y, tilted 330° about Z and 10° about
			// X, then moved 2.5 left; worldNoRotMat is the same without the spin.
			worldMat = Matrix.CreateScale(5, 5, 5) * Matrix.CreateRotationY(rotRadian)
				* Matrix.CreateRotationZ(MathHelper.ToRadians(330))
				* Matrix.CreateRotationX(MathHelper.ToRadians(10))
				* Matrix.CreateTranslation(-2.5f, 0, 0);
			worldNoRotMat = Matrix.CreateScale(5) * Matrix.CreateRotationZ(MathHelper.ToRadians(330)) * Matrix.CreateRotationX(MathHelper.ToRadians(10)) * Matrix.CreateTranslation(-2.5f, 0, 0);

			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime) {
			float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

			float min = float.MaxValue;
			float max = float.MinValue;

			Vector2 v;

			Viewport viewport = graphicsDevice.Viewport;
			for(int i = 0; i < stageInfos.Count; i++) {
				// min and max track the nearest and farthest projected depth for BetweenRatio.
				dstJacketPoss[i] = viewport.Project(srcJacketPoss[i], projMat, viewMat, worldMat);
				if(min > dstJacketPoss[i].Z) {
					min = dstJacketPoss[i].Z;
				}
				if(max < dstJacketPoss[i].Z) {
					max = dstJacketPoss[i].Z;
				}
			}

			float angleA = MathHelper.ToRadians(45);
			float angleB = MathHelper.ToRadians(315);

			Vector3 sideA = new Vector3((float)Math.Sin(angleA), 0, (float)Math.Cos(angleA));
			Vector3 sideB = new Vector3((float)Math.Sin(angleB), 0, (float)Math.Cos(angleB));

			sideA = viewport.Project(sideA, projMat, viewMat, worldNoRotMat);
			sideB = viewport.Project(sideB, projMat, viewMat, worldNoRotMat);

			// Bounce direction: the screen vector from the fixed 315° ring point to the 45° point,
			// reversed unless rotRight.
			v = Vector2.Normalize(new Vector2(sideA.X, sideA.Y) - new Vector2(sideB.X, sideB.Y));
			if(!rotRight) {
				v *= -1;
			}

			spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.BackToFront, SaveStateMode.None);

			for(int i = 0; i < stageInfos.Count; i++) {
				// t is 0 for the nearest jacket and 1 for the farthest, so scale runs from 1.0
				// down to 0.125.
				float t = BetweenRatio(min, max, dstJacketPoss[i].Z);
				float scale = (1f - t) * 0.875f + 0.125f;

				Vector2 dstJacketPos = new Vector2(dstJacketPoss[i].X, dstJacketPoss[i].Y);

				if(avoid && i == nextSongIdx) {
					// avoidRadian advances 0.012 rad per ms up to π, so the sine bump peaks at 100
					// pixels and ends after about 262 ms; it only advances while Draw runs.
					avoidRadian = Math.Min(MathHelper.Pi, avoidRadian + 0.012f * elapsedTime);
					if(avoidRadian == MathHelper.Pi) {
						avoid = false;
					}

					dstJacketPos += v * ((float)Math.Sin(avoidRadian) * 100);
				}

				// With BackToFront sorting, larger layer depth is drawn first, so far jackets
				// (depth near 1.0) go under near ones (near 0.1).
				spriteBatch.Draw(
					jacketImages[i], //対象テクスチャ
					dstJacketPos, //描画位置
					null, //描画範囲
					GetJacketColor(i, t), //色
					0, //角度
					new Vector2(150, 150), //中心点
					scale, //拡大率
					SpriteEffects.None, //エフェクト
					t * 0.9f + 0.1f); //深度

				if(gameInfo.GameMode == PlayGame.GameMode.Arcade) {
					if(gameInfo.StageRank[i] != PlayGame.StageRankType.Unknown) {
						int rankIdx = (int)(gameInfo.StageRank[i]);
						
						Rectangle rankSrc = parameters.RankSrc[rankIdx];
						Vector3 rankColor = JacketBaseColorRGB(i, t);

						// The icon's depth is 0.05 less than its jacket's, keeping it drawn above
						// that jacket.
						spriteBatch.Draw(
							rankImage,
							dstJacketPos + parameters.RankDst * scale,
							rankSrc,
							new Color(rankColor.X, rankColor.Y, rankColor.Z),
							0,
							new Vector2(rankSrc.Width, rankSrc.Height) / 2,
							0.35f * scale, //拡大率
							SpriteEffects.None, //エフェクト
							t * 0.9f + 0.1f - 0.05f); //深度
					}
				}

				// The cursor pieces have depth 0, putting them above everything else; their tint
				// cycles through BaseColor by the selected index.
				if(i == nextSongIdx) {
					for(int cnt = 0; cnt < parameters.JacketCurSrc.Count; cnt++) {
						spriteBatch.Draw(
							selectImage,
							parameters.JacketCurDst[cnt],
							parameters.JacketCurSrc[cnt],
							parameters.BaseColor[(this.nextSongIdx % parameters.BaseColor.Count)],
							0,
							Vector2.Zero,
							1.0f,
							SpriteEffects.None,
							0);
					}
				}
			}

			spriteBatch.End();

			base.Draw(gameTime);
		}

		/// <summary>
		/// Clamps value into [min, max] and returns its position there from 0 to 1, e.g. min 0.2,
		/// max 0.6 and value 0.5 give 0.75; an empty range gives 0.
		/// </summary>
		private float BetweenRatio(float min, float max, float value) {
			value = Math.Max(min, Math.Min(max, value));

			float dLength = max - min;
			if(dLength == 0) {
				return 0;
			}

			float dValue = max - value;

			return 1.0f - (dValue / dLength);
		}

		/// <summary>
		/// Sets the target to songIdx, picks the spin direction from CheckRotDir and restarts the
		/// bounce; indexes below 0 or above the count throw.
		/// </summary>
		public void ChangeProfile(int oldSongIdx, int songIdx) {
			if(oldSongIdx < 0 || oldSongIdx > stageInfos.Count) {
				throw new ArgumentOutOfRangeException();
			}
			if(songIdx < 0 || songIdx > stageInfos.Count) {
				throw new ArgumentOutOfRangeException();
			}

			nextRotRadian = ((stageInfos.Count - songIdx) * MathHelper.TwoPi) / stageInfos.Count;
			float dir = CheckRotDir(stageInfos.Count, oldSongIdx, songIdx);
			if(dir < 0) {
				rotRight = true;
			}
			else {
				rotRight = false;
			}

			avoidIdx = songIdx;
			nextSongIdx = songIdx;
			avoidRadian = 0;
			avoid = true;
		}

		public float AddRotRadian(float now, float next, float d) {
			float subRadian = (RingRotSpeed * d);

			if(now != next) {
				if(!rotRight) {
					return subRadian;
				}
				else {
					return -subRadian;
				}
			}
			return 0;
		}

		/// <summary>
		/// Returns the sign of the turn from prev to next on a circle of max slots, or 0 when they
		/// match after wrapping. Example with max 8, prev 0, next 1: a = (0,0,1), b ≈
		/// (0.707,0,0.707), cross(b,a).Y ≈ −0.707, so it returns −1 and ChangeProfile sets
		/// rotRight.
		/// </summary>
		private float CheckRotDir(float max, float prev, float next) {
			if(prev < 0 || prev > max) {
				throw new ArgumentOutOfRangeException();
			}
			if(next < 0 || next > max) {
				throw new ArgumentOutOfRangeException();
			}

			prev %= max;
			next %= max;

			if(prev == next) {
				return 0;
			}

			float aAngle = BetweenRatio(0, max, prev) * MathHelper.TwoPi;
			float bAngle = BetweenRatio(0, max, next) * MathHelper.TwoPi;

			Vector3 a = new Vector3((float)Math.Sin(aAngle), 0, (float)Math.Cos(aAngle));
			Vector3 b = new Vector3((float)Math.Sin(bAngle), 0, (float)Math.Cos(bAngle));

			return Math.Sign(Vector3.Cross(b, a).Y);
		}

		public State GetState() {
			return state;
		}

		public void Hold(bool on, bool right) {
			if(on) {
				rotRight = right;
				// The value only has to differ from rotRadian, since AddRotRadian just compares
				// the two.
				nextRotRadian = (rotRight ? 1 : -1);
			}

			// Releasing a hold sets enableHolded, so Update stops at the next jacket passed.
			if(this.enableHold && !on) {
				this.enableHolded = true;
			}

			this.enableHold = on;
		}

		private float SongIndexToRadian(int index) {
			return (((stageInfos.Count - (index)) * MathHelper.TwoPi) / stageInfos.Count);
		}

		private Vector3 JacketBaseColorRGB(int index, float depthLevel) {
			// The gray level depends on depth alone: 1 for the nearest jacket, 0.5 for the
			// farthest.
			Vector3 result = new Vector3(1 - depthLevel * 0.5f);

			return result;
		}

		private Color GetJacketColor(int index, float depthLevel) {
			Vector3 color = (this.JacketBaseColorRGB(index, depthLevel));

			// Played stages are halved; otherwise disabled ones drop to 0.1875 of the base, e.g. a
			// nearest disabled jacket is 0.1875 gray.
			if(stageInfos[index].Played) {
				color *= 0.5f;
			}
			else if(!stageInfos[index].Enable) {
				color *= 0.1875f;
			}

			return new Color(
				color.X,
				color.Y,
				color.Z, 1.0f);
		}
	}
}
