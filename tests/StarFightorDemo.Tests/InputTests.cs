/*
 * Drives InputControls with set keyboard, mouse and gamepad states, and reads the speeds and
 * rotations it writes into a PlayerCamera, plus the engine cue it plays and pauses. xUnit builds
 * the class again for each test, so each test starts with a new camera and new controls. The
 * private engineCue is read by name through Start.Field.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace StarFightorDemo.Tests
{
    public class InputTests
    {
        PlayerCamera cam = new PlayerCamera(1);
        InputControls controls;
        Cue engine;

        public InputTests()
        {
            GraphicsDevice device = Start.Game().GraphicsDevice;
            SoundBank soundBank = new SoundBank(new AudioEngine("Content/Audio/engine.xgs"), "Content/Audio/Sound Bank.xsb");
            controls = new InputControls(ref cam, ref device, ref soundBank);
            engine = Start.Field<Cue>(controls, "engineCue");
        }

        [Fact]
        public void KeysMoveAndRollTheCameraWithTheEngineCue()
        {
            // The engine cue starts out paused.
            Assert.True(engine.IsPaused);
            Keyboard.SetState(new KeyboardState(Keys.W));
            controls.invoke();
            Assert.Equal(-1.5f, cam.MoveSpeedZ);
            Assert.True(engine.IsPlaying);

            Keyboard.SetState(new KeyboardState(Keys.W, Keys.S, Keys.D, Keys.E));
            controls.invoke();
            // With W and S both held, the Z speed ends at 0.75 rather than W's -1.5. D sets the X
            // speed to 1.5 and E rolls by -0.1.
            Assert.Equal(0.75f, cam.MoveSpeedZ);
            Assert.Equal(1.5f, cam.MoveSpeedX);
            Assert.Equal(-0.1f, cam.RollRot);

            Keyboard.SetState(new KeyboardState(Keys.A, Keys.Q));
            controls.invoke();
            // No updateCamera call runs between these invokes, so invoke itself sets the Z speed
            // back to 0 when neither W nor S is held.
            Assert.Equal(0f, cam.MoveSpeedZ);
            Assert.Equal(-1.5f, cam.MoveSpeedX);
            Assert.Equal(0.1f, cam.RollRot);
            Assert.True(engine.IsPlaying);

            Keyboard.SetState(new KeyboardState());
            controls.invoke();
            // With no key held, the engine cue pauses again.
            Assert.True(engine.IsPaused);
        }

        [Fact]
        public void MouseTurnsByItsOffsetFromTheCentreAndIsRecentred()
        {
            controls.initMouse();
            Assert.Equal(400, Mouse.GetState().X);
            controls.processMouseInput(0.5f);
            Assert.Equal(0f, cam.RightLeftRot);

            Mouse.SetPosition(410, 280);
            controls.processMouseInput(0.5f);
            // The offset (+10, -20) from the centre (400, 300) gives -0.5 and 1, matching minus
            // the offset times 0.5 times 0.1.
            Assert.Equal(-0.5f, cam.RightLeftRot, 5);
            Assert.Equal(1f, cam.UpDownRot, 5);
            // The pointer is put back at the centre after each read.
            Assert.Equal(new MouseState(400, 300), Mouse.GetState());
        }

        [Fact]
        public void GamepadSteersAndRumblesWhileAButtonIsHeld()
        {
            GamePad.SetState(PlayerIndex.One, new GamePadState(new Vector2(0.5f, -1), Vector2.Zero, 0, 0, Buttons.A, Buttons.RightShoulder));
            controls.processControllerInput(0.016f);
            // With A and RightShoulder held, the speeds are -1.5 along Z and 1.5 along X.
            Assert.Equal(-1.5f, cam.MoveSpeedZ);
            Assert.Equal(1.5f, cam.MoveSpeedX);
            // The left stick (0.5, -1) gives -0.0125 and 0.025, which here is minus the stick
            // times 0.025.
            Assert.Equal(-0.0125f, cam.RightLeftRot, 5);
            Assert.Equal(0.025f, cam.UpDownRot, 5);
            // Holding A gives half-strength rumble in both motors.
            Assert.Equal(new Vector2(0.5f, 0.5f), GamePad.GetVibration(PlayerIndex.One));
            Assert.True(engine.IsPlaying);

            GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 1, 0));
            controls.processControllerInput(0.016f);
            Assert.Equal(0.0375f, cam.RollRot, 5);
            // A full left trigger rolls by 0.0375 and raises the rumble to full in both motors.
            Assert.Equal(new Vector2(1, 1), GamePad.GetVibration(PlayerIndex.One));

            GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0));
            controls.processControllerInput(0.016f);
            Assert.Equal(Vector2.Zero, GamePad.GetVibration(PlayerIndex.One));
            Assert.True(engine.IsPaused);
        }

        [Fact]
        public void GameSteersByGamepadWhenOneIsConnected()
        {
            Game1 game = Start.Game();
            Vector3 before = game.camera.Camerapos;
            Keyboard.SetState(new KeyboardState(Keys.S));
            GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A));
            game.Tick();
            // Resetting the pad keeps its state from reaching later tests.
            GamePad.SetState(PlayerIndex.One, new GamePadState());
            // The -1.5 step along Z matches the gamepad result above, not the held S key.
            Start.Near(before + new Vector3(0, 0, -1.5f), game.camera.Camerapos);
        }
    }
}
