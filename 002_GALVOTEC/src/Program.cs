namespace GALVOTEC
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main(string[] args)
        {
            if (0 < args.Length && args[0] == "debug") { DebugManager.EnableDebugMode(); }
            using (Game1 game = new Game1())
            {
                game.Run();
            }
        }
    }
#endif
}
