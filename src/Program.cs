using System;

namespace StarFightorDemo
{
    static class Program
    {
        /// <summary>
        /// Starts the game; the argument "path" flies the camera along its keyframe path.
        /// </summary>
        static void Main(string[] args)
        {
            using (Game1 game = new Game1(Array.IndexOf(args, "path") >= 0))
            {
                game.Run();
            }
        }
    }
}
