/*
 * Keeps a free-flying camera as an accumulated quaternion orientation plus a position, and
 * rebuilds its view matrix each frame. Rotation and speed values are written for one frame only,
 * either by input code or by updateMovement from a timed list of CameraPathValuePair keyframes.
 * updateCamera consumes those values and sets them back to zero. It also keeps the previous
 * frame's view and projection, so callers can get both old and current view-projection products.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace StarFightorDemo
{
    /// <summary>
    /// One keyframe of a scripted path: the game time (minutes, seconds, milliseconds) at which it
    /// is left, and the per-frame rotation and movement amounts applied until then.
    /// </summary>
    public class CameraPathValuePair
    {
        public int ms;
        public int seconds;
        public int minutes;
        public float rightLeft;
        public float upDown;
        public float roll;
        public float moveX;
        public float moveZ;

        public CameraPathValuePair(int ms, int sec, int min, float rl, float ud, float ro, float x, float z)
        {
            this.ms = ms;
            seconds = sec;
            minutes = min;
            rightLeft = rl;
            upDown = ud;
            roll = ro;
            moveX = x;
            moveZ = z;
        }
    }
    public class PlayerCamera
    {
        /// <summary>
        /// moveVecZ and moveVecX are the camera's local forward-back and sideways axes before
        /// rotation; lookat holds a direction, not a point.
        /// </summary>
        private Vector3 moveVecZ,
                        moveVecX,
                        camerapos,
                        lookat;
        private float rollRot;
        private float upDownRot;
        private float rightLeftRot;
        private float moveSpeedZ,
                      moveSpeedX;
        private Vector3 cameraup;
        private Matrix viewMatrix;
        private Matrix projectionMatrix;
        /// <summary>
        /// Matrices from the previous frame, saved at the start of updateCamera.
        /// </summary>
        private Matrix oldviewMatrix;
        private Matrix oldprojectionMatrix;
        private Quaternion currentRotation;
        private List<CameraPathValuePair> pathList;
        /// <summary>
        /// Index of the active keyframe; it only moves forward.
        /// </summary>
        private int currentPathPair = 0;

        public PlayerCamera(float aspectRatio)
        {
            pathList = new List<CameraPathValuePair>();
            // 45° field of view; geometry closer than 0.5 or farther than 700 units is clipped.
            float fieldOfView = MathHelper.PiOver4;
            float nearClipPlane = 0.5f;
            float farClipPlane = 700.0f;

            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                fieldOfView, aspectRatio,
                nearClipPlane, farClipPlane);
            oldprojectionMatrix = projectionMatrix;
            moveVecZ = new Vector3(0, 0, 1);
            moveVecX = new Vector3(1, 0, 0);
            camerapos = new Vector3(0.0f, 0.0f, 1f);
            lookat = new Vector3(0.0f, 0.0f, -1f);
            cameraup = new Vector3(0, 1, 0);
            upDownRot = 0.0f;
            rightLeftRot = 0.0f;
            rollRot = 0.0f;
            moveSpeedZ = 0.0f;
            moveSpeedX = 0.0f;
            currentRotation = Quaternion.Identity;
        }
        /// <summary>
        /// Write-only property: each assignment appends a keyframe, and updateMovement steps
        /// through keyframes in list order.
        /// </summary>
        public CameraPathValuePair addPair
        {
            set
            {
                pathList.Add(value);
            }
        }
        public Vector3 Camerapos
        {
            get
            {
                return camerapos;
            }
            set
            {
                camerapos = value;
            }
        }
        public Matrix ProjectionMatrix
        {
            get
            {
                return projectionMatrix;
            }
        }
        public Matrix OldProjectionMatrix
        {
            get
            {
                return oldprojectionMatrix;
            }
        }
        public Matrix OldViewProjectionMatrix
        {
            get
            {
                // XNA uses row vectors, so view times projection transforms world space to clip
                // space in that order.
                return oldviewMatrix * oldprojectionMatrix;
            }
        }
        public Matrix ViewProjectionMatrix
        {
            get
            {
                return viewMatrix * projectionMatrix;
            }
        }
        public Vector3 Lookat
        {
            get
            {
                return lookat;
            }
            set
            {
                lookat = value;
            }
        }
        public Vector3 Cameraup
        {
            get
            {
                return cameraup;
            }
            set
            {
                cameraup = value;
            }
        }
        public Matrix ViewMatrix
        {
            get
            {
                return viewMatrix;
            }
            private set
            {
                viewMatrix = value;
            }
        }
        public Matrix OldViewMatrix
        {
            get
            {
                return oldviewMatrix;
            }
        }
        public float UpDownRot
        {
            get
            {
                return upDownRot;
            }
            set
            {
                upDownRot = value;
            }
        }
        public float RightLeftRot
        {
            get
            {
                return rightLeftRot;
            }
            set
            {
                rightLeftRot = value;
            }
        }
        public float RollRot
        {
            get
            {
                return rollRot;
            }
            set
            {
                rollRot = value;
            }
        }
        public Quaternion CurrentRotation
        {
            get
            {
                return currentRotation;
            }
            set
            {
                currentRotation = value;
            }
        }
        public float MoveSpeedZ
        {
            get
            {
                return moveSpeedZ;
            }
            set
            {
                moveSpeedZ = value;
            }
        }
        public float MoveSpeedX
        {
            get
            {
                return moveSpeedX;
            }
            set
            {
                moveSpeedX = value;
            }
        }
        /// <summary>
        /// Looks straight down −Z from the current position, ignoring CurrentRotation. It copies
        /// the view into the old view so the first previous-frame matrix matches.
        /// </summary>
        public Matrix setupCamera()
        {
            Vector3 target = camerapos + new Vector3(0, 0, -1);
            viewMatrix = Matrix.CreateLookAt(
                camerapos,
                target,
                Cameraup);
            oldviewMatrix = viewMatrix;
            return viewMatrix;
        }
        public String CameraInfo()
        {
            String ret;
            ret = "RightLeftRot: " + RightLeftRot + " UpDownRot: " + UpDownRot + " RollRot: " + RollRot + "\n";
            ret += "MoveSpeedX: " + MoveSpeedX + " MoveSpeedZ: " + MoveSpeedZ + "\n";
            ret += "CamPos: " + Camerapos;
            return ret;
        }
        public void updateMovement(GameTime gT)
        {
            //Command: hier findet die Auswahl der einzelnen Vektoren statt, je nach ZeitWert

            //Commands: Springt zum nächsten Punkt, wenn Zeit im gewünschten Zeitraum ist! if statement

            if (gT.TotalGameTime >= new TimeSpan(0, 0, pathList[currentPathPair].minutes,
                pathList[currentPathPair].seconds, pathList[currentPathPair].ms))
            {
                //Command: Wechselt nur dann zu nächstem Index der Liste, wenn es einen nächsten Index gibt
                if (currentPathPair < pathList.Count - 1)
                {
                    // Advances at most one step per call, and the last keyframe stays active once
                    // its time has passed. Example: keyframes at 0:02 and 0:05 give keyframe 0's
                    // values before 2 s and keyframe 1's from then on.
                    currentPathPair++;
                }
            }
            // pathList needs at least one keyframe by now. The copied values act for one frame
            // only, since updateCamera zeroes them.
            rightLeftRot = pathList[currentPathPair].rightLeft;
            rollRot = pathList[currentPathPair].roll;
            upDownRot = pathList[currentPathPair].upDown;
            moveSpeedX = pathList[currentPathPair].moveX;
            moveSpeedZ = pathList[currentPathPair].moveZ;
        }
        public Matrix updateCamera()
        {
            // Saved before anything changes, so OldViewMatrix and OldViewProjectionMatrix describe
            // the frame before this call.
            oldviewMatrix = viewMatrix;
            oldprojectionMatrix = projectionMatrix;
            Quaternion upDownRotation = Quaternion.CreateFromAxisAngle(new Vector3(1, 0, 0), UpDownRot); //Geht nach oben/unten
            Quaternion rightLeftRotation = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), RightLeftRot);//geht nach rechts/links
            Quaternion rollRotation = Quaternion.CreateFromAxisAngle(new Vector3(0, 0, 1), RollRot);//rotiert sich ws/gs

            // The three per-frame increments are multiplied into CurrentRotation, so orientation
            // accumulates across frames while the increments themselves stay small.
            Quaternion combination = upDownRotation * rightLeftRotation * rollRotation;
            CurrentRotation *= combination;

            //Command: Bewegung wird hier errechnet
            Vector3 moveVecZrotated = Vector3.Transform(moveVecZ, CurrentRotation);
            Vector3 moveVecXrotated = Vector3.Transform(moveVecX, CurrentRotation);
            // Moves along the rotated local axes. Negative MoveSpeedZ goes toward the direction
            // the camera faces, since the look direction is −Z.
            Camerapos = Camerapos + moveVecXrotated * MoveSpeedX + moveVecZrotated * MoveSpeedZ;

            Vector3 lp = new Vector3(0, 0, -1);

            lp = Vector3.Transform(lp, CurrentRotation);
            // Lookat gets the unit look direction before the position is added; lp then becomes
            // the target point for CreateLookAt.
            Lookat = lp;
            lp = Camerapos + lp;

            // The up vector is rotated too, so roll tilts the view.
            Vector3 up = Vector3.Transform(Cameraup, CurrentRotation);

            viewMatrix = Matrix.CreateLookAt(Camerapos, lp, up);

            // Clearing the increments means each value set by input or updateMovement is applied
            // once; without this, the camera would keep spinning and drifting.
            UpDownRot = 0.0f;
            RollRot = 0.0f;
            RightLeftRot = 0.0f;
            MoveSpeedX = 0.0f;
            MoveSpeedZ = 0.0f;
            return viewMatrix;
        }
    }
}
