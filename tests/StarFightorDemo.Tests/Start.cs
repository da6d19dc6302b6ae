using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using StarFightorDemo;
using Xunit;

// The stand-in devices are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StarFightorDemo.Tests
{
    static class Start
    {
        // The game as Program makes it, after one frame, with no input held.
        internal static Game1 Game()
        {
            Keyboard.SetState(new KeyboardState());
            GamePad.SetState(PlayerIndex.One, new GamePadState());
            Game1 game = new Game1(false);
            game.Tick();
            return game;
        }

        internal static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        internal static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).Length() < 1e-4f, "expected " + expected + ", got " + actual);
        }
    }
}
