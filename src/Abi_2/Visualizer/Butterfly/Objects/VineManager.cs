/*
 * Moves a head point across a 5×5 grid of cells on the XY plane and leaves decorations along its
 * path. The constructor creates the draw-object and stem managers, loads a flower texture and
 * picks the first target cell. Each Update advances both managers, picks a new target cell when
 * the head nears the current one or a timer fires, and steers the head with a smoothed, wobbling
 * step. Whenever the spawn timer fires, it adds flower-type objects, stems and sometimes stars at
 * the head. Draw copies the caller-set matrices and camera direction into both managers before
 * drawing them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Abi_2_Library.Utility;


namespace Abi_2.Visualizer.Butterfly.Objects
{
	/// <summary>
	/// 蔦マネージャ
	/// </summary>
	class VineManager : IDisposable
	{
		/// <summary>
		/// Shifts each new target by (sin·50, (cos−1)·25); at 0 there is no shift.
		/// </summary>
		public float CenterRadian { private get; set; }

		public Matrix World { private get; set; }
		public Matrix View { private get; set; }
		public Matrix Projection { private get; set; }
		public Vector3 CameraDir { private get; set; }
		public Texture2D Material { private get; set; }
		public Vector3 HeadPosition { get; private set; }

		const int MaxObjectNum = 10000;

		const int MapCntW = 5;
		const int MapCntH = 5;
		const float MapWidth = 100;
		const float MapHeight = 50;
		const float MoveSpeed = 0.15f;
		/// <summary>
		/// Eight neighbour steps in clockwise order, starting one row up (row 0 is the top in
		/// MapPos).
		/// </summary>
		static Point[] dirTbl = {
			new Point(0, -1),
			new Point(1, -1),
			new Point(1, 0),
			new Point(1, 1),
			new Point(0, 1),
			new Point(-1, 1),
			new Point(-1, 0),
			new Point(-1, -1),
		};

		Game game;
		ContentManager content;
		GraphicsDevice graphicsDevice;
		Random rand;
		ButterflyVisualizerParam visualizerParam;
		DrawObjectManager drawObjectManager;

		/// <summary>
		/// The two most recently visited cells; NextMap excludes them to avoid backtracking.
		/// </summary>
		int oldMapIdx1;
		int oldMapIdx2;
		int nowMapIdx;
		Vector3 prevPos;
		Vector3 nextPos;
		Vector3 moveNorm = new Vector3(0, 1, 0);

		Texture2D material;
		
		Timer addTimer;
		Timer NextPosTimer;
		StemManager stemManager;
		int stemAddCnt;
		float rad;

		public VineManager(Game game, ButterflyVisualizerParam visualizerParam)
		{

			this.game = game;
			this.graphicsDevice = game.GraphicsDevice;
			this.visualizerParam = visualizerParam;
			this.content = new ContentManager(game.Services, game.Content.RootDirectory);
			this.rand = new Random();

			this.drawObjectManager = new DrawObjectManager(game, visualizerParam.AnimeParam, MaxObjectNum);
			this.drawObjectManager.LoadContent(content);
			
			// All three start at 22, the bottom-middle cell (row 22/5 = 4, column 2), because
			// NextMap reads them.
			this.oldMapIdx1 = this.oldMapIdx2 = this.nowMapIdx = 22;
			this.nowMapIdx = NextMap();
			this.prevPos = this.HeadPosition = Vector3.Zero;
			this.nextPos = MapPos(nowMapIdx);
			// The spawn timer starts at 75 and is re-rolled after each firing; NextPosTimer forces
			// a new target if the head does not reach the current one in time.
			this.addTimer = new Timer(75);
			this.addTimer.Start();
			this.NextPosTimer = new Timer(10000);
			this.NextPosTimer.Start();
			this.material = content.Load<Texture2D>("Visualizer/Butterfly/Texture/flower");

			this.stemManager = new StemManager(game, visualizerParam);
		}

		public void Dispose()
		{
			if (stemManager != null)
			{
				stemManager.Dispose();
				stemManager = null;
			}
			if (material != null)
			{
				material.Dispose();
				material = null;
			}
			if (drawObjectManager != null)
			{
				drawObjectManager.Dispose();
				drawObjectManager = null;
			}
			if (content != null)
			{
				content.Unload();
				content.Dispose();
				content = null;
			}
		}

		public void Update(GameTime gameTime)
		{
			float elpsTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

			stemManager.Update(gameTime);
			drawObjectManager.Update(gameTime);

			//いまの場所近と次のポジションの誤差がほぼないとき
			if (Vector3.Distance(nextPos, HeadPosition) < 1.5f || NextPosTimer.Tick(gameTime))
			{
				// Shifts the visit history so the cell just left and the one before it are
				// excluded next time.
				int tmp = nowMapIdx;
				nowMapIdx = NextMap();
				this.oldMapIdx2 = oldMapIdx1;
				oldMapIdx1 = tmp;

				prevPos = nextPos;
				nextPos = MapPos(nowMapIdx);
				NextPosTimer.Reset();
			}

			rad += 0.01f;
			float sin = (float)Math.Sin(rad);
			// asin(sin(rad)) is a triangle wave within ±π/2 (rad 1 gives 1, rad 2 gives π−2 ≈
			// 1.14), used below to rotate each step about Z so the head weaves.
			float asin = (float)Math.Asin(sin);
			Vector3 toNorm = Vector3.Normalize(nextPos - HeadPosition);
			// Weighting the previous direction 7.5 to 1 makes the head turn gradually toward the
			// target.
			this.moveNorm = Vector3.Normalize(toNorm + 7.5f * this.moveNorm);
			Vector2 oldHead = new Vector2(HeadPosition.X, HeadPosition.Y);
			// A fixed 0.15 step per call, rotated by the wave angle.
			HeadPosition += Vector3.Transform(moveNorm, Matrix.CreateFromAxisAngle(Vector3.UnitZ, asin)) * MoveSpeed;
			Vector2 newHead = new Vector2(HeadPosition.X, HeadPosition.Y);

			Vector2 retNorm = Vector2.Normalize(newHead - oldHead);
			// Heading of the actual XY movement, used to orient spawned objects.
			float lineRad = this.GetLineRadian(retNorm);

			//追加タイマーがオーバーしていたら
			if (addTimer.Tick(gameTime))
			{
				this.addTimer.ResetOver();
				//次の追加時間を見積もる
				this.addTimer.EndTime = (float)rand.Next(75, 75 + 25 + 1);

				//追加する
				Vector3 rd = new Vector3((float)(rand.NextDouble() - 0.5f) * 5, (float)(rand.NextDouble() - 0.5f) * 5, 0);
				ANIMETYPE animeType = ANIMETYPE.Flower;
				// Replaces the initial Flower with an integer from 3 to 7 cast to ANIMETYPE.
				animeType = (ANIMETYPE)rand.Next(3, 8);
				drawObjectManager.Add(animeType, HeadPosition + rd, new Vector2(2 + 2 * (float)rand.NextDouble()), 3, lineRad);

				// Because stemAddCnt is set to 1 after each add and the next firing decrements it
				// back to 0, a stem is added on every spawn.
				stemAddCnt = Math.Max(0, stemAddCnt - 1);
				if (stemAddCnt == 0)
				{
					//１でたら次でる時は２。２でたら次でる時は１。というように交互に生成。
					stemAddCnt = 1;
					stemManager.Add(HeadPosition);
				}

				// Adds an unrotated star on about half of the spawns.
				if (rand.Next(2) == 0)
				{
					rd = new Vector3((float)(rand.NextDouble() - 0.5f) * 5, (float)(rand.NextDouble() - 0.5f) * 5, 0);
					drawObjectManager.Add(ANIMETYPE.Star, HeadPosition + rd, new Vector2(2, 2), 3, 0);
				}
			}
		}

		public void Draw(GameTime gameTime)
		{
			stemManager.World = this.World;
			stemManager.View = this.View;
			stemManager.Projection = this.Projection;
			stemManager.CamDir = this.CameraDir;
			stemManager.Draw(gameTime);

			drawObjectManager.World = this.World;
			drawObjectManager.View = this.View;
			drawObjectManager.Projection = this.Projection;
			drawObjectManager.CameraDir = this.CameraDir;
			drawObjectManager.Material = this.material;
			drawObjectManager.StemColor = visualizerParam.DefaultParam.StemColor;
			drawObjectManager.Draw(gameTime, "Vine");
		}

		/// <summary>
		/// Returns the neighbour cell index, or −1 if the move leaves the grid. E.g. now 4 with
		/// addw +1 gives 5, which lies in row 1, not row 0, so −1; now 2 with addh −1 gives −3, so
		/// −1.
		/// </summary>
		int ConvMap(int now, int addw, int addh)
		{
			if (now + addw < 0) return -1;

			int oldY = now / MapCntW;
			int newY = (now + addw) / MapCntW;

			//段が違ったら
			if (oldY != newY) return -1;

			if (now + addh * 5 < 0) return -1;

			int newMine = (now + addh * 5) / MapCntW;
			//はみ出てたら
			if (newMine < 0 || newMine >= MapCntH) return -1;

			return now + addw + addh * 5;
		}

		/// <summary>
		/// Records the usable directions as bits and then picks the t-th set bit, giving each
		/// usable neighbour equal chance. If none is usable, Next(0) returns 0, no bit matches, and
		/// the current cell is kept.
		/// </summary>
		int NextMap()
		{
			int validDir = 0;
			int cnt = 0;
			for (int d = 0; d < dirTbl.Length; ++d)
			{
				int next = ConvMap(nowMapIdx, dirTbl[d].X, dirTbl[d].Y);

				//前前前回のポイントじゃなかったら（反復しない）かつ、使える番号で且つ、はみ出してない
				if (next != oldMapIdx1 && next != oldMapIdx2 && next != -1)
				{
					cnt++;
					validDir |= 1 << d;
				}
			}

			//１～８のうちどの値を使うかを乱数して
			int t = rand.Next(cnt);

			for (int d = 0; d < dirTbl.Length; ++d)
			{
				if ((validDir & 1 << d) != 0)
				{
					if (t == 0)
					{
						int l = ConvMap(nowMapIdx, dirTbl[d].X, dirTbl[d].Y);

						return l;
					}
					t--;
				}
			}

			return nowMapIdx;
		}

		/// <summary>
		/// Column a spans 20 units of X in −50..50 and row b spans 10 units of Y from 50 down to 0;
		/// e.g. cell 22 gives X in −10..10 and Y in 0..10, and the point within is random.
		/// </summary>
		Vector3 MapPos(int map)
		{
			int a = map % MapCntW;
			int b = map / MapCntW;

			Vector3 ret;
			float minw = -MapWidth / 2 + MapWidth * a / MapCntW;
			float maxw = -MapWidth / 2 + MapWidth * (a + 1) / MapCntW;
			float minh = MapHeight - MapHeight * b / MapCntH;
			float maxh = MapHeight - MapHeight * (b + 1) / MapCntH;

			ret = new Vector3(minw + (maxw - minw) * (float)rand.NextDouble(), minh + (maxh - minh) * (float)rand.NextDouble(), 0);
			ret += new Vector3((float)Math.Sin(CenterRadian) * MapWidth * 0.5f, ((float)Math.Cos(CenterRadian) - 1f) * MapHeight * 0.5f, 0);

			return ret;
		}

		/// <summary>
		/// Angle from +Y in 0..2π: (1,0) gives π/2, and (−1,0) gives 2π − π/2 = 3π/2.
		/// </summary>
		private float GetLineRadian(Vector2 norm)
		{
			float radVerti = Vector2.Dot(norm, new Vector2(0, 1));
			float result = (float)Math.Acos(radVerti);
			if (norm.X < 0)
			{
				result = ((float)Math.PI * 2) - result;
			}

			return result;
		}
	}
}
