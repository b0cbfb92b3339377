namespace Abi_2
{
    /// <summary>
    /// ゲーム
    /// </summary>
    static class Program
    {
        /// <summary>
        /// ゲームを実行
        /// </summary>
        /// <param name="args">未使用</param>
        static void Main(string[] args)
        {
            // Disposes the game when Run returns.
            using (GameMain game = new GameMain())
            {
                game.Run();
            }
        }
    }
}
