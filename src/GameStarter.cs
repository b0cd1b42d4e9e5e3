using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlatformerStarter
{
    class GameStarter
    {
        /// <summary>
        /// Entry point of the program.
        /// </summary>
        public static void Main(string[] args)
        {
            // Create the game here and run it.
            Game game = new Game();
            game.Run();
        }


    }
}
