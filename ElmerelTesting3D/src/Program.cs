/*
 * Starts the game, runs its loop until it exits, then disposes it.
 */
namespace Elmerel.Testing3D
{
    public static class Program
    {
        static void Main()
        {
            using (Game game = new Game())
                game.Run();
        }
    }
}
