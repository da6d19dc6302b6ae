// Stand-in for the XNA Framework 3.1 input devices: each returns the state last set on it
// (SetState is the stand-in's own way in; the stand-in window feeds typed keys to Keyboard).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Input
{
    public enum Keys
    {
        None = 0, Escape = 27, Space = 32,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    [Flags]
    public enum Buttons
    {
        LeftShoulder = 256, RightShoulder = 512, A = 4096, B = 8192,
        RightTrigger = 4194304, LeftTrigger = 8388608
    }

    public struct KeyboardState
    {
        private Keys[] pressed;

        public KeyboardState(params Keys[] keys) { pressed = (Keys[])keys.Clone(); }

        public bool IsKeyDown(Keys key) { return pressed != null && pressed.Contains(key); }
        public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }
    }

    public static class Keyboard
    {
        private static KeyboardState state;

        public static KeyboardState GetState() { return state; }
        public static void SetState(KeyboardState keyboardState) { state = keyboardState; }
    }

    public struct MouseState
    {
        public MouseState(int x, int y) : this() { X = x; Y = y; }

        public int X { get; private set; }
        public int Y { get; private set; }

        public static bool operator ==(MouseState a, MouseState b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(MouseState a, MouseState b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is MouseState && this == (MouseState)obj; }
        public override int GetHashCode() { return HashCode.Combine(X, Y); }
    }

    public static class Mouse
    {
        private static MouseState state;

        public static MouseState GetState() { return state; }
        public static void SetPosition(int x, int y) { state = new MouseState(x, y); }
    }

    public struct GamePadThumbSticks
    {
        public GamePadThumbSticks(Vector2 left, Vector2 right) : this() { Left = left; Right = right; }

        public Vector2 Left { get; private set; }
        public Vector2 Right { get; private set; }
    }

    public struct GamePadState
    {
        private Buttons buttons;

        public GamePadState(Vector2 leftThumbStick, Vector2 rightThumbStick, float leftTrigger, float rightTrigger, params Buttons[] buttons) : this()
        {
            ThumbSticks = new GamePadThumbSticks(leftThumbStick, rightThumbStick);
            foreach (Buttons b in buttons) this.buttons |= b;
            // A trigger only sets its button flag when above 0.5; the analogue value is dropped,
            // and there is no Triggers property as on XNA's GamePadState.
            if (leftTrigger > 0.5f) this.buttons |= Buttons.LeftTrigger;
            if (rightTrigger > 0.5f) this.buttons |= Buttons.RightTrigger;
            IsConnected = true;
        }

        public bool IsConnected { get; private set; }
        public GamePadThumbSticks ThumbSticks { get; private set; }

        public bool IsButtonDown(Buttons button) { return (buttons & button) == button; }
    }

    public static class GamePad
    {
        private static Dictionary<PlayerIndex, GamePadState> states = new Dictionary<PlayerIndex, GamePadState>();
        private static Dictionary<PlayerIndex, Vector2> motors = new Dictionary<PlayerIndex, Vector2>();

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            GamePadState state;
            states.TryGetValue(playerIndex, out state);
            return state;
        }

        public static void SetState(PlayerIndex playerIndex, GamePadState state) { states[playerIndex] = state; }

        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            motors[playerIndex] = new Vector2(leftMotor, rightMotor);
            return GetState(playerIndex).IsConnected;
        }

        // The motor values last set: X the left, Y the right.
        public static Vector2 GetVibration(PlayerIndex playerIndex)
        {
            Vector2 value;
            motors.TryGetValue(playerIndex, out value);
            return value;
        }
    }
}
