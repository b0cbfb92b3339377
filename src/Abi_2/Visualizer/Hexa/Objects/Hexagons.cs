/*
 * Runs a grid of Hexagon cells across which outlines and filled faces spread, while the whole grid
 * drifts and spins as one group. During Update, move patterns fire at grid coordinates and call
 * StartOutlines, which registers a cell and its RU, RD and DW neighbours in the update and draw
 * lists. Each registered cell advances every Update; when one finishes, CheckPrimive closes its
 * edges and may raise faces on nearby cells. Each cell stores only its UP, LU and LD edges, and
 * the other three edges are held by neighbours. SetParticle copies every cell in the draw list
 * into a caller's particle array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Visualizer.Hexa.Objects
{
  public class Hexagons
  {
    /// <summary>
    /// 同時に移動では行わせるパターンの上限数
    /// </summary>
    public const int MaxMovePattern = 32;

    /// <summary>
    /// 集合位置テーブル
    /// </summary>
    private static Vector3[] NextTbl = new Vector3[]
    {
      new Vector3(-100.0f,-100.0f,-500.0f),
      new Vector3(-100.0f, 100.0f,-500.0f),
      new Vector3( 100.0f,-100.0f,-500.0f),
      new Vector3( 100.0f, 100.0f,-500.0f),
    };

    /// <summary>
    /// X/Y座標から６方向のオフセット値
    /// </summary>
    public enum DIRECTION
    {
      DIRECTION_NN = 0,     // ここ
      DIRECTION_UP,         // →上
      DIRECTION_LU,         // →左上
      DIRECTION_LD,         // →左下
      DIRECTION_DW,         // →下
      DIRECTION_RD,         // →右下
      DIRECTION_RU,         // →右上
      DIRECTION_MAX,
    }

    /// <summary>
    /// Column and row offsets for each DIRECTION; ConvMapPosition also raises the row by one for
    /// even columns.
    /// </summary>
    private static int[,] mapOffsets = new int[(int)DIRECTION.DIRECTION_MAX,2]
    {
      { 0,  0 },		// DIRECTION_NN 変化なし
      { 0,  -1},		// DIRECTION_UP 上に
      { -1, 0 },		// DIRECTION_LU 左上に
      { -1, 1 },		// DIRECTION_LD 左下に
      { 0,  1 },		// DIRECTION_DW 下に
      { 1,  1 },		// DIRECTION_RD 右下に
      { 1,  0 },		// DIRECTION_RU 右上に
    };

    /// <summary>
    /// 初期出力表示
    /// </summary>
    struct SampleOutline
    {
      public int OfsX;
      public int OfsY;
      public Hexagon.OUTLINE Outline;
    }

    /// <summary>
    /// Indexed by edge slot 0=UP, 1=LU, 2=LD in CheckPrimive: the candidates for a new face are the
    /// cell itself and its neighbour across that edge.
    /// </summary>
    private static DIRECTION[][] sampleDirections = new DIRECTION[3][]
    {
      new DIRECTION[2]{DIRECTION.DIRECTION_NN, DIRECTION.DIRECTION_UP},
      new DIRECTION[2]{DIRECTION.DIRECTION_NN, DIRECTION.DIRECTION_LU},
      new DIRECTION[2]{DIRECTION.DIRECTION_NN, DIRECTION.DIRECTION_LD},
    };


    public System.Random Rand;

    public int MapWidth;
    public int MapHeight;
    public Hexagon[,] Map;

    private Vector3 position = new Vector3();
    public Vector3 Position { get => position; set { position = value; } }

    private float scale;

    private Color color;
    public Color Color { get => color; set { color = value; } }

    private Vector2 rectangle;

    public bool Enable;
    public Vector3 Next;
    public float RotationSpeed;
    public float rotation;

    private Vector3 move;

    private MovePattern[] movePatterns;

    private List<int> listUpdate;
    private List<int> listDraw;

    private SampleOutline[,] sampleOutline;

    public float UpdateTick { get; set; }
    public float UpdateTime { get; set; }

    /// <summary>
    /// コンストラクタ
    /// <param name="mapWidth">ハンドルするマップサイズ</param>
    /// <param name="mapHeight">ハンドルするマップサイズ</param>
    /// </summary>
    public Hexagons(int mapWidth, int mapHeight, System.Random rand)
    {
      this.Rand = rand;

      this.MapWidth = mapWidth;
      this.MapHeight = mapHeight;
      this.Map = new Hexagon[MapWidth,MapHeight];
      for (int y=0; y<MapHeight; y++)
      {
        for (int x=0; x<MapWidth; x++)
        {
          Map[x,y] = new Hexagon();
        }
      }

      float SinLength = (float)Math.Sin(MathHelper.ToRadians(60.0f));
      float CosLength = (float)Math.Cos(MathHelper.ToRadians(60.0f));
      rectangle.X = 2 * MapWidth - CosLength * (MapWidth - 1);
      rectangle.Y = 2.0f * SinLength * MapHeight;
      if (MapWidth > 1)
      {
        rectangle.Y += SinLength;
      }

      Enable = false;
      this.Next = new Vector3(0.0f,0.0f,-1000.0f);
      this.scale = 1.0f;

      // Random spin in [-0.0005, 0.0005), added to rotation once per elapsed millisecond.
      RotationSpeed = ((float)Rand.NextDouble() - 0.5f) * 0.001f;
      movePatterns = new MovePattern[MaxMovePattern];
      for (int i=0; i<movePatterns.Length; i++)
      {
        movePatterns[i] = new MovePattern(rand);
      }

      listUpdate = new List<int>(MapWidth * MapHeight);
      listDraw = new List<int>(MapWidth * MapHeight);

      UpdateTick = 0.0f;
      UpdateTime = 500.0f;
    }

    private void SampleOutlineSetting()
    {
      // 2個一組指定パターン   
      sampleOutline = new SampleOutline[3, 4]
      {
        {
          new SampleOutline { OfsX = 0, OfsY = -1, Outline = Hexagon.OUTLINE.OUTLINE_LD },
          new SampleOutline { OfsX = 1, OfsY = 0, Outline = Hexagon.OUTLINE.OUTLINE_LU },
          new SampleOutline { OfsX = 0, OfsY = 0, Outline = Hexagon.OUTLINE.OUTLINE_LU },
          new SampleOutline { OfsX = 1, OfsY = 0, Outline = Hexagon.OUTLINE.OUTLINE_LD },
        },
        {
          new SampleOutline { OfsX = 0, OfsY = -1, Outline = Hexagon.OUTLINE.OUTLINE_LD },
          new SampleOutline { OfsX = 0, OfsY = 0, Outline = Hexagon.OUTLINE.OUTLINE_UP },
          new SampleOutline { OfsX = -1, OfsY = 1, Outline = Hexagon.OUTLINE.OUTLINE_UP },
          new SampleOutline { OfsX = 0, OfsY = 0, Outline = Hexagon.OUTLINE.OUTLINE_LD },
        },
        {
          new SampleOutline { OfsX = 0, OfsY = 0, Outline = Hexagon.OUTLINE.OUTLINE_LU },
          new SampleOutline { OfsX = -1, OfsY = 1, Outline = Hexagon.OUTLINE.OUTLINE_UP },
          new SampleOutline { OfsX = 0, OfsY = 1, Outline = Hexagon.OUTLINE.OUTLINE_UP },
          new SampleOutline { OfsX = 0, OfsY = 1, Outline = Hexagon.OUTLINE.OUTLINE_LU },
        },
      };
    }

    public virtual void Initialize()
    {
      this.scale = 1.0f;

      // X magnitude is 5.0 to under 8.0 and Y magnitude is 3.0 to under 4.5, each with a random
      // sign; Z is 75 to 125.
      float px = (this.Rand.Next(5000,8000) / 1000.0f);
      float py = (this.Rand.Next(3000,4500) / 1000.0f);
      this.position = new Vector3(this.Rand.Next(2) == 0 ? px : -px,this.Rand.Next(2) == 0 ? py : -py,(float)this.Rand.NextDouble() * 50.0f + 75.0f);

      int pos = this.Rand.Next(NextTbl.Length);
      this.Next = NextTbl[pos] + new Vector3(((float)this.Rand.NextDouble() - 0.5f) * 2.0f * 10.0f,((float)this.Rand.NextDouble() - 0.5f) * 2.0f * 10.0f,0.0f);

      // The divisor is Rand.Next(5400,7200)*16 ms, and Update multiplies move by elapsed
      // milliseconds. For example, 5400*16 = 86400, so the group reaches Next after 86.4 seconds.
      this.move = (this.Next - this.position) * (1.0f / (this.Rand.Next(90 * 60, 120 * 60) * 16));

      // Random grey between 0.25 and 0.45.
      float cf = MathHelper.Lerp(0.25f,0.45f,(float)Rand.NextDouble());
      color = new Color(cf, cf, cf, 1.0f);

      for (int y=0; y<MapHeight; y++)
      {
        for (int x=0; x<MapWidth; x++)
        {
          this.Map[x,y].Initialize();
        }
      }

      for (int i=0; i<movePatterns.Length; i++)
      {
        movePatterns[i].Clear();
      }

      listUpdate.Clear();
      listDraw.Clear();
      UpdateTick = 0.0f;
    }

    public virtual void Update(GameTime gameTime)
    {
      // Drift and spin both scale with elapsed milliseconds, so their speed does not depend on
      // frame rate.
      position += move * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
      rotation += (float)gameTime.ElapsedGameTime.TotalMilliseconds * RotationSpeed;

      for (int i=0; i<movePatterns.Length; i++)
      {
        if (movePatterns[i].Update(gameTime,this))
        {
          StartOutlines(movePatterns[i].X, movePatterns[i].Y);
        }
      }

      // Walks backwards because UnregistUpdate removes entries during the loop, and earlier
      // indices stay valid.
      for (int i=listUpdate.Count-1; i>=0; i--)
      {
        int n = listUpdate[i];
        // Decodes the packed index; with MapWidth 10, n=23 gives x=3, y=2.
        int x = n % MapWidth;
        int y = n / MapWidth;
        if (Map[x,y].Update())
        {
          CheckPrimive(x, y);

          // 終了したらリストから削除
          UnregistUpdate(x, y);
        }
      }
    }

    /// <summary>
    /// Adds elapsed milliseconds and returns true once the total passes UpdateTime. The period is
    /// subtracted rather than reset, so 300+300 gives true with 100 left over. At most one true is
    /// returned per call.
    /// </summary>
    protected bool CheckUpdateTick(GameTime gameTime)
    {
      UpdateTick += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
      if (this.UpdateTick > UpdateTime)
      {
        UpdateTick -= UpdateTime;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Even columns sit half a row higher, so any sideways step from an even column also moves up a
    /// row. For example, RU from (2,5) gives (3,4), and from (3,5) it gives (4,5). No bounds check
    /// is done here.
    /// </summary>
    public static void ConvMapPosition(int x, int y, DIRECTION direction, out int px, out int py)
    {
      px = x + mapOffsets[(int)direction,0];
      py = y + mapOffsets[(int)direction,1];

      if ((x & 1) == 0 && mapOffsets[(int)direction,0] != 0)
      {
        py -= 1;
      }
    }

    /// <summary>
    /// Once a cell's face has ended, the cell's own three edges are closed, and the matching shared
    /// edges on its RU, RD and DW neighbours are marked ended with false.
    /// </summary>
    private void CheckPrimive(int x, int y)
    {
      // ポリゴンアウトライン終了時に
      if (Map[x,y].PrimitiveState == Hexagon.PRIMITIVESTATE.PRIMITIVESTATE_END)
      {
        int nx,ny;
        int ux,uy;
        int dx,dy;
        ConvMapPosition(x, y, DIRECTION.DIRECTION_RU, out nx, out ny);
        ConvMapPosition(x, y, DIRECTION.DIRECTION_RD, out ux, out uy);
        ConvMapPosition(x, y, DIRECTION.DIRECTION_DW, out dx, out dy);

        // 現在の枠を閉じる
        Map[x, y].EndOutline(Hexagon.OUTLINE.OUTLINE_UP, true);
        Map[x, y].EndOutline(Hexagon.OUTLINE.OUTLINE_LU, true);
        Map[x, y].EndOutline(Hexagon.OUTLINE.OUTLINE_LD, true);
        // 上と左下は終わったことにしておく
        Map[nx, ny].EndOutline(Hexagon.OUTLINE.OUTLINE_LD, false);
        Map[ux, uy].EndOutline(Hexagon.OUTLINE.OUTLINE_LU, false);
        Map[dx, dy].EndOutline(Hexagon.OUTLINE.OUTLINE_UP, false);
      }

      // 枠が枠を呼ぶ
      for (int i=0; i<3; i++)
      {
        if (Map[x, y].OutlineState[i] == Hexagon.OUTLINESTATE.OUTLINESTATE_STAY)
        {
          // 傾を調べ
          foreach (var direction in sampleDirections[i])
          {
            int nx,ny;
            ConvMapPosition(x, y, direction, out nx, out ny);
            if (MapPositionValuation(nx, ny) && Map[nx, ny].PrimitiveState == Hexagon.PRIMITIVESTATE.PRIMITIVESTATE_NONE)
            {
              int nnx,nny;
              int un_x, un_y;
              int ud_x, ud_y;

              ConvMapPosition(nx, ny, DIRECTION.DIRECTION_RU, out nnx, out nny);
              ConvMapPosition(nx, ny, DIRECTION.DIRECTION_RD, out un_x, out un_y);
              ConvMapPosition(nx, ny, DIRECTION.DIRECTION_DW, out ud_x, out ud_y);

              if (MapPositionValuation(nnx, nny) && MapPositionValuation(un_x,un_y) && MapPositionValuation(ud_x,ud_y))
              {
                if ( 
                  Map[nx,ny].OutlineState[0] == Hexagon.OUTLINESTATE.OUTLINESTATE_STAY &&
                  Map[nx,ny].OutlineState[1] == Hexagon.OUTLINESTATE.OUTLINESTATE_STAY &&
                  Map[nx,ny].OutlineState[2] == Hexagon.OUTLINESTATE.OUTLINESTATE_STAY &&
                  Map[nnx, nny].OutlineState[2] == Hexagon.OUTLINESTATE.OUTLINESTATE_STAY && 
                  Map[un_x, un_y].OutlineState[1] == Hexagon.OUTLINESTATE.OUTLINESTATE_STAY && 
                  Map[ud_x, ud_y].OutlineState[0] == Hexagon.OUTLINESTATE.OUTLINESTATE_STAY 
                )
                {
                  // 枠の上に面を起こす
                  Map[nx, ny].StartPrimitive();
                }
              }
            }
          }
        }
      }
    }

    public void StartOutlines(int x, int y)
    {
      // Only interior cells are accepted, which keeps the RU, RD and DW neighbours inside the map:
      // y>=1 covers the row lift and x<=MapWidth-2 covers x+1.
      if (DispMapPositionValuation(x, y))
      {
        int nx,ny;
        int ux,uy;
        int dx,dy;
        ConvMapPosition(x, y, DIRECTION.DIRECTION_RU, out nx, out ny);
        ConvMapPosition(x, y, DIRECTION.DIRECTION_RD, out ux, out uy);
        ConvMapPosition(x, y, DIRECTION.DIRECTION_DW, out dx, out dy);

        // RegistUpdate accepts only cells whose edges and face are all NONE, so it is called
        // before StartOutline touches these cells.
        RegistUpdate(x, y);
        RegistUpdate(nx, ny);
        RegistUpdate(ux, uy);
        RegistUpdate(dx, dy);

        Map[x, y].StartOutline(Hexagon.OUTLINE.OUTLINE_UP, true);
        Map[x, y].StartOutline(Hexagon.OUTLINE.OUTLINE_LU, true);
        Map[x, y].StartOutline(Hexagon.OUTLINE.OUTLINE_LD, true);
        // 上と左下はスタートしたことにして枠は作らない
        Map[nx, ny].StartOutline(Hexagon.OUTLINE.OUTLINE_LD, false);
        Map[ux, uy].StartOutline(Hexagon.OUTLINE.OUTLINE_LU, false);
        Map[dx, dy].StartOutline(Hexagon.OUTLINE.OUTLINE_UP, false);
      }
    }

    private void RegistUpdate(int x, int y)
    {
      if (
        Map[x, y].OutlineState[0] == Hexagon.OUTLINESTATE.OUTLINESTATE_NONE && Map[x, y].OutlineState[1] == Hexagon.OUTLINESTATE.OUTLINESTATE_NONE && Map[x, y].OutlineState[2] == Hexagon.OUTLINESTATE.OUTLINESTATE_NONE && Map[x, y].PrimitiveState == Hexagon.PRIMITIVESTATE.PRIMITIVESTATE_NONE
      )
      {
        // Both lists store y*MapWidth+x. Only Initialize clears listDraw, so finished cells keep
        // being drawn after they leave listUpdate.
        listUpdate.Add(y * MapWidth + x);
        listDraw.Add(y * MapWidth + x);
      }
    }

    private void UnregistUpdate(int x, int y)
    {
      if (
        Map[x, y].OutlineState[0] == Hexagon.OUTLINESTATE.OUTLINESTATE_END && Map[x, y].OutlineState[1] == Hexagon.OUTLINESTATE.OUTLINESTATE_END && Map[x, y].OutlineState[2] == Hexagon.OUTLINESTATE.OUTLINESTATE_END && Map[x, y].PrimitiveState == Hexagon.PRIMITIVESTATE.PRIMITIVESTATE_END
      )
      {
        // Only a cell whose three edges and face are all END is dropped; List.Remove deletes the
        // first matching value.
        listUpdate.Remove(y * MapWidth + x);
      }
    }

    public int SetParticle(ref HexagonParticle[] paticles, int index)
    {
      float SinLength = (float)Math.Sin(MathHelper.ToRadians(60.0f));
      float CosLength = (float)Math.Cos(MathHelper.ToRadians(60.0f));

      // Writing starts at index and is capped at the space left. An array of 100 with index 90 and
      // 20 cells writes 10 and returns 10. An index past the end writes nothing and returns 0.
      int pushIndex = index;
      int maxEnd = listDraw.Count;
      if (pushIndex + maxEnd > paticles.Count())
      {
        maxEnd = paticles.Count() - pushIndex;
      }

      // MathHelper.Lerp does not clamp, so Z=50 gives 1.0, Z=-50 gives 0.5 and Z=-150 gives 0.0.
      // The scale is not restored if Z rises again before Initialize.
      if (position.Z < 50.0f)
      {
        scale = MathHelper.Lerp(1.0f, 0.5f, (50.0f - position.Z) / 100.0f);
      }
      for (int i=0; i<maxEnd; i++)
      {
        int n = listDraw[i];
        int x = n % MapWidth;
        int y = n / MapWidth;

        paticles[pushIndex].Position = position;
        paticles[pushIndex].Scale = scale;
        paticles[pushIndex].Rotation = rotation;
        paticles[pushIndex].MapX = x;
        paticles[pushIndex].MapY = y;
        // Packs height and width into one float; an 8x6 map gives 6*256+8 = 1544, which can be
        // decoded while width is below 256.
        paticles[pushIndex].MapSize = MapHeight * 256.0f + MapWidth;
        paticles[pushIndex].PrimitiveAlpha = Map[x,y].PrimitiveAlpha;
        // Slot 2 is the LD edge, 1 is LU and 0 is UP.
        paticles[pushIndex].OutlineAlphaLD = Map[x,y].OutlineAlpha[2];
        paticles[pushIndex].OutlineAlphaLU = Map[x,y].OutlineAlpha[1];
        paticles[pushIndex].OutlineAlphaUP = Map[x,y].OutlineAlpha[0];
        paticles[pushIndex].Color = color;
        pushIndex++;
      }

      return pushIndex - index;
    }

    public int GetParticleNum()
    {
      return listDraw.Count;
    }

    public bool MapPositionValuation(int x, int y)
    {
      if (x < 0 || x >= MapWidth || y < 0 || y >= MapHeight)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// 改めて準備した二次元配列表示位置用である
    /// </summary>
    public bool DispMapPositionValuation(int x, int y)
    {
      // Excludes a one-cell border so that the neighbours StartOutlines touches stay inside the
      // map.
      if (x < 1 || x >= MapWidth - 1 || y < 1 || y >= MapHeight - 1)
      {
        return false;
      }
      return true;
    }

    public static bool DispMapPositionValuation(int x, int y, int width, int height)
    {
      if (x < 1 || x >= width - 1 || y < 1 || y >= height - 1)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// 移動パターンを空きのパターンにセットする
    /// </summary>
    public bool AddMovePattern(int x, int y, MovePattern.PATTERN pattern, DIRECTION direction)
    {
      // The first slot whose Pattern is PATTERN_NONE is taken. The method returns false when all
      // MaxMovePattern slots are busy.
      for (int i=0; i<movePatterns.Length; i++)
      {
        if (movePatterns[i].Pattern == MovePattern.PATTERN.PATTERN_NONE)
        {
          MovePatternInfo info = movePatterns[i].AddReserveMovePatternInfo(pattern);
          info.Direction = direction;
          // ChangeToCount is 3 or 4, since the upper bound of Next is exclusive; UpdateTime falls
          // between 1000 and 1500.
          info.ChangeToCount = Rand.Next(3, 5);
          movePatterns[i].UpdateTime = 1000 + (float)Rand.NextDouble() * 500.0f;
          movePatterns[i].X = x;
          movePatterns[i].Y = y;
          movePatterns[i].Initialize();
          return true;
        }
      }

      return false;
    }
  }
}
