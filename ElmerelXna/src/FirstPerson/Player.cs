/*
 * Drives a physics box from the keyboard and keeps the camera above it. Each Update builds a
 * velocity change from the W, A, S, D, Shift, Space and LeftAlt keys, relative to the camera's
 * heading. It takes away most of the change it added last frame and then adds the new one, so
 * holding a key gives a steady speed instead of a growing one. The body's resulting position is
 * then copied into Position and, raised by 5 units, into the camera.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.PositionUpdating;

namespace Elmerel.Xna.FirstPerson
{
    public class Player : GameComponent
    {
        public Vector3 Position { get; set; }

        public Box Body { get; set; }

        public Camera Camera { get; set; }

        public KeyboardState CurrentKeyboardState { get; protected set; } // Helpers for keyboard input
        public KeyboardState LastKeyboardState { get; protected set; }

        Vector3 lastMovement = Vector3.Zero;

        public Player(Game game, Camera camera) : base(game)
        {

            Position = Vector3.Zero;
            Camera = camera;

            // A 2x2x2 box of mass 1000, centred on the starting Position.
            Body = new Box(Position, 2, 2, 2, 1000);
        }

        public override void Initialize()
        {
            // Copying Position here means that a Position set after construction but before
            // Initialize is still used.
            Body.Position = Position;
            Body.CollisionInformation.Shape.CollisionMargin = 0.1f;
            Body.PositionUpdateMode = PositionUpdateMode.Continuous;
            Body.LinearDamping = 0.5f;

            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            CurrentKeyboardState = Keyboard.GetState();

            // Time dependend amount of translation that is applied to the physics body
            float translation = 1000f * (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Forward is built from the camera's yaw alone, so looking up or down does not tilt
            // the walking direction.
            Vector3 frontwards = Vector3.Normalize(Vector3.Transform(Vector3.Forward, Matrix.CreateFromAxisAngle(Vector3.Up, Camera.Yaw)));
            // Up crossed with Forward gives the camera's left, which stays level because roll is
            // always zero; A therefore moves left.
            Vector3 sidewards = Vector3.Normalize(Vector3.Cross(Camera.Up, Camera.Forward));

            // Forward, back, left, right
            if (CurrentKeyboardState.IsKeyDown(Keys.LeftShift))
                translation *= 2;

            Vector3 force = Vector3.Zero; 
            
            if (CurrentKeyboardState.IsKeyDown(Keys.W))
                force = force + frontwards;
            if (CurrentKeyboardState.IsKeyDown(Keys.S))
                force = force - frontwards;

            if (CurrentKeyboardState.IsKeyDown(Keys.A))
                force = force + sidewards;
            if (CurrentKeyboardState.IsKeyDown(Keys.D))
                force = force - sidewards;

            // Normalising keeps diagonal moves at the same speed as straight ones: at 60 fps
            // translation is about 16.7, and W+A gives length 16.7, not 23.6. The zero check
            // avoids normalising a zero vector.
            force = force == Vector3.Zero ? Vector3.Zero : Vector3.Normalize(force) * translation;

            // Jump / Gravity
            if (CurrentKeyboardState.IsKeyDown(Keys.Space))
                force += Vector3.Up * translation;

            // Vertical input is added after normalising, so it adds its full amount on top of any
            // horizontal movement.
            if (CurrentKeyboardState.IsKeyDown(Keys.LeftAlt))
                force -= Vector3.Up * translation;

            // Example: holding W at 60 fps adds 16.7, and the next frame removes 15.8 before
            // adding 16.7 again.
            if (lastMovement.Length() > 0)
                Body.LinearVelocity -= lastMovement * 0.95f;

            Body.LinearVelocity += force;
            lastMovement = force;

            // Update position
            Position = Body.Position;
            // The camera sits 5 units above the body's centre.
            Camera.Position = Position + Vector3.Up * 5; // Offset for the camera Height above ground level

            LastKeyboardState = CurrentKeyboardState;

            base.Update(gameTime);
        }
    }
}
