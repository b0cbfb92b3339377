namespace Abi_2.Visualizer.Butterfly.Objects
{
    /// <summary>
    /// 全14バリエーション
    /// </summary>
    internal enum ANIMETYPE
	{
		/// <summary>
		/// Max stays last and counts the variations.
		/// </summary>
		Ripple,		// 波紋
		Circle,		// 輪
		Flower,		// 花
		Flower0,	// 花0
		Flower1,	// 花1
		Flower2,	// 花2
		Flower3,	// 花3
		Flower4,	// 花4
		Flower5,	// 花5
		DotCircle,	// 輪点
		Keseran,	// けせらんぱそらん
		Spark,		// 煌き
		Star,		// 星
		Max
	};
}
