/*
 * Tests whether two cylinder-shaped regions with their axis along Z overlap. It first compares the
 * Z spans as one-dimensional intervals, then compares the centres on the XY plane against the
 * summed radii.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Visualizer.Gear.Objects
{
  public struct GearRegion
  {
    /// <summary>
    /// 当たり判定状態。円筒型であることにし、Yの表示座標はそのままでOK.
    /// </summary>

    /// <summary>中心位置を設定する</summary>
    public Vector3 Position;

    /// <summary>直径を設定</summary>
    public float Diameter;

    /// <summary>奥行きを設定</summary>
    public float Depth;

    /// <summary>
    /// この範囲オブジェクトに対する衝突検査を行うことである。
    /// </summary>
    /// <param name="region">検査する対象</param>
    /// <returns>true当たった/false当たっていない</returns>
    public bool Collision(GearRegion region)
    {
      // ざっくりと縦幅で調べます.
      float highViewerZ = this.Position.Z + this.Depth / 2;
      float lowViewerZ = this.Position.Z - this.Depth / 2;

      float highTargetZ = region.Position.Z + region.Depth / 2;
      float lowTargetZ = region.Position.Z - region.Depth / 2;

      // Spans that only touch count as overlapping: Z 0 with depth 2 spans -1..1, Z 2 with depth 2
      // spans 1..3, and 1 < 1 is false.
      if (highViewerZ < lowTargetZ || lowViewerZ > highTargetZ)
      {
        return false;
      }
      
      // ざっくりと横幅で調べます.
      float radVi = this.Diameter / 2;
      float radTa = region.Diameter / 2;

      Vector2 subXY = new Vector2(
        this.Position.X - region.Position.X,
        this.Position.Y - region.Position.Y
      );

      // Centres exactly radVi+radTa apart count as a hit: with diameters 2 and 2 and centres 2
      // apart, the length is 2, which is not greater than 2.
      if (subXY.Length() > (radVi + radTa))
      {
        return false;
      }

      // それでも当たっていそうだったら.
      return true;
    }
  }
}
