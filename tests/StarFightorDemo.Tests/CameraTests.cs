/*
 * Checks that PlayerCamera moves and turns from the speed and rotation values set on it, that
 * updateMovement walks a list of timed value pairs, and that Game1 built with true flies such a
 * path. Each free-camera step sets values, calls updateCamera, then reads back position, look
 * direction and view matrices.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace StarFightorDemo.Tests
{
    public class CameraTests
    {
        /// <summary>
        /// Builds a GameTime whose total real and game times both equal the given seconds, each
        /// with one 60th of a second elapsed.
        /// </summary>
        static GameTime At(double seconds)
        {
            TimeSpan t = TimeSpan.FromSeconds(seconds), step = TimeSpan.FromSeconds(1 / 60.0);
            return new GameTime(t, step, t, step);
        }

        [Fact]
        public void FreeCameraTurnsAndMovesAlongItsHeading()
        {
            PlayerCamera cam = new PlayerCamera(4f / 3);
            cam.Camerapos = new Vector3(0, 0, 10);
            Matrix view = cam.setupCamera();
            // At Z 10 looking down -Z, the point at Z 5 lies five units ahead, so view space puts
            // it at Z -5.
            Start.Near(new Vector3(0, 0, -5), Vector3.Transform(new Vector3(0, 0, 5), view));

            cam.MoveSpeedZ = -2;
            cam.updateCamera();
            Start.Near(new Vector3(0, 0, 8), cam.Camerapos);
            // updateCamera keeps the previous view in OldViewMatrix and clears the speed, so a
            // speed moves the camera for one update only.
            Assert.Equal(view, cam.OldViewMatrix);
            Assert.Equal(0f, cam.MoveSpeedZ);

            // A quarter turn left, then forward: -Z becomes -X, and turns add up.
            cam.RightLeftRot = MathHelper.PiOver2;
            cam.updateCamera();
            Start.Near(new Vector3(-1, 0, 0), cam.Lookat);
            cam.MoveSpeedZ = -1;
            cam.updateCamera();
            Start.Near(new Vector3(-1, 0, 8), cam.Camerapos);
            cam.RightLeftRot = MathHelper.PiOver2;
            cam.updateCamera();
            Start.Near(new Vector3(0, 0, 1), cam.Lookat);
            // After two quarter turns the camera faces +Z, and its own position maps to the
            // view-space origin.
            Start.Near(Vector3.Zero, Vector3.Transform(cam.Camerapos, cam.ViewMatrix));
            Assert.Contains("CamPos: " + cam.Camerapos, cam.CameraInfo());
        }

        [Fact]
        public void PathAdvancesWithGameTimeAndStaysOnItsLastPair()
        {
            PlayerCamera cam = new PlayerCamera(1);
            // updateMovement throws until a pair has been added.
            Assert.Throws<ArgumentOutOfRangeException>(() => cam.updateMovement(At(0)));
            cam.addPair = new CameraPathValuePair(0, 0, 0, 0.1f, 0, 0, 0, 0);
            // Arguments four to eight land in RightLeftRot, UpDownRot, RollRot, MoveSpeedX and
            // MoveSpeedZ, as the asserts below show.
            cam.addPair = new CameraPathValuePair(500, 1, 0, 0.2f, 0.01f, 0.02f, 1, -1);
            cam.addPair = new CameraPathValuePair(0, 2, 0, 0.3f, 0, 0, 0, 0);

            // At time 0 the camera already holds the second pair's values.
            cam.updateMovement(At(0));
            Assert.Equal(0.2f, cam.RightLeftRot);
            Assert.Equal(0.01f, cam.UpDownRot);
            Assert.Equal(0.02f, cam.RollRot);
            Assert.Equal(1f, cam.MoveSpeedX);
            Assert.Equal(-1f, cam.MoveSpeedZ);
            cam.updateMovement(At(0.5));
            Assert.Equal(0.2f, cam.RightLeftRot);
            cam.updateMovement(At(1.2));
            Assert.Equal(0.2f, cam.RightLeftRot);
            // 1.5 s has passed, though 2.2 s has the smaller millisecond part.
            cam.updateMovement(At(2.2));
            Assert.Equal(0.3f, cam.RightLeftRot);
            // Past the last pair the camera keeps that pair's values.
            cam.updateMovement(At(5));
            Assert.Equal(0.3f, cam.RightLeftRot);
        }

        [Fact]
        public void PathModeFliesTheGameCamera()
        {
            Game1 game = new Game1(true);
            game.Tick();
            Vector3 before = game.camera.Camerapos;
            game.Tick();
            // The second tick moves the camera 1.5 units along -Z.
            Assert.Equal(-1.5f, game.camera.Camerapos.Z - before.Z, 2);
        }
    }
}
