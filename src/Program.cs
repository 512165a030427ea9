/*
 * Program entry point: creates the game, runs its loop, then disposes it.
 */
namespace GaltaVik {
    static class Program
    {
        static void Main(string[] args)
        {
            using (GaltaVikGame game = new GaltaVikGame())
            {
                game.Run();
            }
        }
    }
}
