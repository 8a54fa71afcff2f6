/*
 * Entry point: runs Game1 until it exits, then disposes it.
 */
namespace SampleGame
{
    static class Program
    {
        static void Main(string[] str)
        {
            using (Game1 game = new Game1())
            {
                game.Run();
            }
        }
    }
}
