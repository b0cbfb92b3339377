namespace Abi_2.Visualizer.Butterfly.Objects
{
    /// <summary>
    /// 全3バリエーション
    /// </summary>
    internal enum STATE
	{
		/// <summary>
		/// Appear is zero, so a default state is Appear.
		/// </summary>
		Appear = 0,
		Alive,
		Dead
	};
}
