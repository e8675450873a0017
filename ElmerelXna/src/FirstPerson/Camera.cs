/*
 * A mouse-look first-person camera that runs as a game component. Each Update reads how far the
 * mouse is from the viewport centre and turns that into yaw and pitch. It then eases Rotation
 * toward the new orientation, rebuilds Matrix from it and recentres the mouse. View is built from
 * Position and from Matrix's Forward and Up, so a Position set by another component between
 * updates appears at the next CreateLookAt. Projection is set only once, in Initialize, from the
 * viewport's aspect ratio at that moment.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Elmerel.Xna.FirstPerson
{
    public class Camera : GameComponent
    {
        public Vector3 Position { get; set; }
        public Vector3 Target { get; set; }

        public float Sensitivity { get; set; }

        // Matrices for drawcalls
        // View matrix - how do we look into something
        public Matrix View { get; protected set; }
        // Projection matrix - how do we see something
        public Matrix Projection { get; protected set; }

        public Quaternion Rotation { get; protected set; }
        public Matrix Matrix { get; protected set; }
        protected float yaw;
        protected float pitch;

        public float Yaw
        {
            get { return yaw; }
            // WrapAngle keeps yaw within -π to π, so the value stays bounded however long the
            // player keeps turning.
            set { yaw = MathHelper.WrapAngle(value); }
        }

        public float Pitch
        {
            get { return pitch; }
            // Clamping to ±π/2 stops the view from tipping past straight up or straight down and
            // flipping over.
            set { pitch = MathHelper.Clamp(value, -MathHelper.PiOver2, MathHelper.PiOver2); }
        }

        /// <summary>
        /// Direction vectors come from Matrix, which is set in Update, so before the first Update
        /// they use the identity matrix.
        /// </summary>
        public Vector3 Forward
        {
            get { return Matrix.Forward; }
        }

        public Vector3 Up
        {
            get { return Matrix.Up; }
        }

        public Vector3 Right
        {
            get { return Matrix.Right; }
        }
                
        public Vector3 Backward
        {
            get { return Matrix.Backward; }
        }

        public Vector3 Down
        {
            get { return Matrix.Down; }
        }

        public Vector3 Left
        {
            get { return Matrix.Left; }
        }

        public Camera(Game game) : base(game)
        {
            Position = Vector3.Zero;
            Target = Vector3.Zero;
            Rotation = Quaternion.Identity;
            Matrix = Matrix.Identity;
            Sensitivity = 0.1f;
        }

        public override void Initialize()
        {
            // Centring the mouse first makes the first Update measure its offset from the centre,
            // not from wherever the cursor happened to be.
            Mouse.SetPosition(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2);
            CreatePerspectiveFieldOfView(nearPlaneDistance: 0.1f, farPlaneDistance: 1000f);
            CreateLookAt();
            
            base.Initialize();
        }

        protected void CreatePerspectiveFieldOfView(float fieldOfView = MathHelper.PiOver4, float aspectRatio = 0, float nearPlaneDistance = 1f, float farPlaneDistance = 500f)
        {
            // Zero means "use the viewport's ratio"; a 1280x720 viewport gives about 1.78.
            if (aspectRatio.Equals(0))
            {
                aspectRatio = Game.GraphicsDevice.Viewport.AspectRatio;
            }

            Projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance);
        }

        protected void CreateLookAt()
        {
            // Target is not used here; the look-at point is one unit along Forward from Position.
            View = Matrix.CreateLookAt(Position, Position + Forward, Up);
        }

        public override void Update(GameTime gameTime)
        {
            // While the window is inactive, the mouse is neither read nor recentred, and View is
            // not rebuilt.
            if (!Game.IsActive)
                return;

            // Each pixel of offset turns Sensitivity degrees.
            Yaw -= MathHelper.ToRadians((Mouse.GetState().X - Game.GraphicsDevice.Viewport.Width / 2) * Sensitivity);
            // Screen Y grows downward, so a mouse 20 pixels below centre lowers Pitch by 2 degrees
            // at the default Sensitivity of 0.1, and the view tilts down.
            Pitch -= MathHelper.ToRadians((Mouse.GetState().Y - Game.GraphicsDevice.Viewport.Height / 2) * Sensitivity);

            // A blend factor of 0.85 moves 85% of the way to the target orientation each active
            // frame, which smooths the motion slightly.
            Rotation = Quaternion.Lerp(Rotation, Quaternion.CreateFromYawPitchRoll(Yaw, Pitch, 0), 0.85f);
            Matrix = Matrix.CreateFromQuaternion(Rotation);

            // The mouse is recentred after it is read, so next frame's offset holds only the new
            // movement.
            Mouse.SetPosition(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2);
            CreateLookAt();

            base.Update(gameTime);
        } 
    }
}
