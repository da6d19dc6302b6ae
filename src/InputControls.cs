/*
 * Turns keyboard, gamepad and mouse input into per-frame movement and rotation values on a
 * PlayerCamera, and keeps engine sound and gamepad vibration in step with movement. The camera
 * clears those values in updateCamera, so these methods have to run every frame before it.
 * processMouseInput needs initMouse to centre the pointer and record the reference state first.
 */
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;


namespace StarFightorDemo
{
    public class InputControls
    {
        MouseState originalMouseState;
        PlayerCamera camera;
        GraphicsDevice device;
        float rotationSpeed;
        float travelSpeed;
        SoundBank soundBank;
        Cue engineCue;
        private float vibrationAmount = 0.0f;
        private float basicSpeed = 0.0f;
        private float limit = 300.0f;
        public InputControls(ref PlayerCamera cam, ref GraphicsDevice dRef, ref SoundBank soundBank)
        {
            camera = cam;
            travelSpeed = 1.5f;
            rotationSpeed = 0.1f;
            device = dRef;
            this.soundBank = soundBank;
            engineCue = soundBank.GetCue("engine");
            // Starting the cue and pausing it at once leaves it paused, so the input methods only
            // ever need Resume and Pause.
            engineCue.Play();
            engineCue.Pause();
        }
        public void invoke()
        {
            KeyboardState keybState = Keyboard.GetState();
            // Resets forward speed to the cruise value on each call. With basicSpeed at 0, the
            // camera stands still unless W or S is held.
            camera.MoveSpeedZ = -basicSpeed;
            if (keybState.IsKeyDown(Keys.W))
            {
                if (engineCue.IsPaused) engineCue.Resume();
                // Forward is negative Z in camera space, so W adds travelSpeed on top of the
                // cruise speed in that direction.
                camera.MoveSpeedZ = -basicSpeed - travelSpeed;
            }
            // Releasing W pauses the engine, but any of S, A, D, Q or E checked below resumes it
            // within the same call.
            if (keybState.IsKeyUp(Keys.W))
                if (engineCue.IsPlaying) engineCue.Pause();
            if (keybState.IsKeyDown(Keys.S))
            {
                if (engineCue.IsPaused) engineCue.Resume();
                // Checked after W, so holding both keys ends with S: backwards at half speed.
                camera.MoveSpeedZ = travelSpeed / 2;
            }
            if (keybState.IsKeyDown(Keys.A))
            {
                if (engineCue.IsPaused) engineCue.Resume();
                camera.MoveSpeedX = -travelSpeed;
            }
            if (keybState.IsKeyDown(Keys.D))
            {
                if (engineCue.IsPaused) engineCue.Resume();
                camera.MoveSpeedX = travelSpeed;
            }
            if (keybState.IsKeyDown(Keys.Q))
            {
                if (engineCue.IsPaused) engineCue.Resume();
                camera.RollRot = rotationSpeed;
            }
            if (keybState.IsKeyDown(Keys.E))
            {
                if (engineCue.IsPaused) engineCue.Resume();
                camera.RollRot = -rotationSpeed;
            }
        }
        public void initMouse()
        {
            Mouse.SetPosition(device.Viewport.Width / 2, device.Viewport.Height / 2);
            originalMouseState = Mouse.GetState();
        }
        public void processControllerInput(float timeDiff)
        {
            // Later checks overwrite earlier ones: B overrides A's speed, and a trigger's
            // vibration of 1.0 overrides that of A or B.
            GamePadState gState = GamePad.GetState(PlayerIndex.One);
            bool moved = false;
            if (gState.IsButtonDown(Buttons.A))
            {
                moved = true;
                vibrationAmount = 0.5f;
                camera.MoveSpeedZ = -travelSpeed;
            }
            if (gState.IsButtonDown(Buttons.B))
            {
                moved = true;
                vibrationAmount = 0.3f;
                camera.MoveSpeedZ = travelSpeed / 2;
            }
            if (gState.IsButtonDown(Buttons.LeftShoulder))
            {
                moved = true;
                camera.MoveSpeedX = -travelSpeed;
            }
            if (gState.IsButtonDown(Buttons.RightShoulder))
            {
                moved = true;
                camera.MoveSpeedX = travelSpeed;
            }
            if (gState.IsButtonDown(Buttons.LeftTrigger))
            {
                moved = true;
                vibrationAmount = 1.0f;
                camera.RollRot = (3.0f * rotationSpeed / 8.0f);
            }
            if (gState.IsButtonDown(Buttons.RightTrigger))
            {
                moved = true;
                vibrationAmount = 1.0f;
                camera.RollRot = -(3.0f * rotationSpeed / 8.0f);
            }
            // Vibration is sent on every call, so it drops to zero on the first call with no
            // movement button held.
            if (!moved)
            {
                if (engineCue.IsPlaying)
                {
                    engineCue.Pause();
                }
                vibrationAmount = 0.0f;
                GamePad.SetVibration(PlayerIndex.One, vibrationAmount, vibrationAmount);
            }
            else
            {
                if (engineCue.IsPaused) engineCue.Resume();
                GamePad.SetVibration(PlayerIndex.One, vibrationAmount, vibrationAmount);
            }
            float xVal = gState.ThumbSticks.Left.X;
            float yVal = gState.ThumbSticks.Left.Y;
            // Full stick deflection adds 0.1 / 4 = 0.025 rad of pitch or yaw per call. Pushing the
            // stick up lowers UpDownRot because of the minus sign.
            camera.UpDownRot -= rotationSpeed * yVal / 4;
            camera.RightLeftRot -= rotationSpeed * xVal / 4;
        }
        public void processMouseInput(float timeDiff)
        {
            MouseState currentMouseState = Mouse.GetState();
            // Compares the whole state, so a button or wheel change also passes even when the
            // pointer hasn't moved.
            if (currentMouseState != originalMouseState)
            {
                float xDifference = currentMouseState.X - originalMouseState.X;
                float yDifference = currentMouseState.Y - originalMouseState.Y;
                // The offset from the centre is scaled by time: 10 pixels right with timeDiff
                // 0.016 subtracts 0.1 × 10 × 0.016 = 0.016 from RightLeftRot. Re-centring
                // afterwards makes the next call measure only new movement.
                camera.UpDownRot -= rotationSpeed * yDifference *timeDiff;
                camera.RightLeftRot -= rotationSpeed * xDifference *timeDiff;
                Mouse.SetPosition(device.Viewport.Width / 2, device.Viewport.Height / 2);
            }
        }
    }
}
