/*
 * Entry point: runs Game1 and disposes it when the loop ends.
 */
namespace KeyConfig
{
    static class Program
    {
        static void Main(string[] args)
        {
            using(Game1 game = new Game1())
                game.Run();
        }
    }
}
