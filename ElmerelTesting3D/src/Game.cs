using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.PositionUpdating;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Elmerel.Xna;
using Elmerel.Xna.FirstPerson;
using System.Collections.Generic;
using System;

namespace Elmerel.Testing3D
{
    /// <summary>
    /// Main game class
    /// </summary>
    public sealed class Game : Elmerel.Xna.Game
    {
        #region Properties

        /// <summary>
        /// The game's physics space.
        /// </summary>
        public Space Space { get; set; }

        /// <summary>
        /// The game's skybox.
        /// </summary>
        public Skybox Skybox { get; private set; }

        /// <summary>
        /// The game's heads-up display.
        /// </summary>
        public GameHud Hud { get; private set; }

        /// <summary>
        /// Every ball and crate fired is appended to this list as well as to the physics space.
        /// </summary>
        private List<Entity> spaceObjects = new List<Entity>();

        #endregion
        #region Constructor

        /// <summary>
        /// Creates a new game object.
        /// </summary>
        public Game() : base()
        {
            // Set-up the graphics device and window.
            Graphics = new GraphicsDeviceManager(this);
            // Terrain and Skybox use 32-bit indices, which need the HiDef profile.
            Graphics.GraphicsProfile = GraphicsProfile.HiDef;
            Content.RootDirectory = "Content";
        }

        #endregion
        #region Methods

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Set-up the window.
            Graphics.PreferredBackBufferWidth = 800;
            // The 800 by 450 window gives a 16:9 back buffer.
            Graphics.PreferredBackBufferHeight = 450;
            Graphics.PreferMultiSampling = false;
            Graphics.IsFullScreen = false;
            Graphics.ApplyChanges();

            Window.Title = "Testing3D";

            Skybox = new Skybox(this, "Skybox/Skybox", 500f);

            // Create the camera.
            Camera = new Camera(this);
            // The view starts turned 70 degrees in yaw and level in pitch.
            Camera.Yaw = MathHelper.ToRadians(70);
            Camera.Pitch = MathHelper.ToRadians(0);

            // Create the player.
            Player = new Player(this, Camera);
            Player.Position = new Vector3(230, 5, 160);

            // Create the game hud.
            Hud = new GameHud(this);

            // Create the terrain.
            Terrain terrain = new Terrain(this, Terrain.GetHeightData(Content.Load<Texture2D>("Heightmaps/Hm1"),
                0.1f), "Textures/Grass", 20f);

            // Add the components to the game
            Components.Add(Skybox);
            Components.Add(terrain); // Do this before Player...
            Components.Add(Camera);
            Components.Add(Player);
            Components.Add(Hud);

            IsMouseVisible = false;

            // Create the physics space and add the terrain and player.
            Space = new Space();
            Space.Add(terrain.PhysicsObject);
            Space.Add(Player.Body);
            // Gravity pulls down the Y axis at 9.81 units per second squared, so Y is up.
            Space.ForceUpdater.Gravity = new Vector3(0, -9.81f, 0.0f);

            // Create the big cube collidable across the terrain
            Vector3[] vertices;
            int[] indices;
            BEPUphysics.DataStructures.TriangleMesh.GetVerticesAndIndicesFromModel(Content.Load<Model>(
                "Models/Cube"), out vertices, out indices);
            // The cube model is scaled by 512 on every axis with no rotation or offset, which
            // makes one large solid block.
            BEPUphysics.MathExtensions.AffineTransform bigCubeTransform = new BEPUphysics.MathExtensions.AffineTransform(
            new Vector3(512, 512, 512),
            Quaternion.Identity,
            new Vector3(0, 0, 0));
            MobileMesh bigCube = new MobileMesh(vertices, indices, bigCubeTransform, BEPUphysics.CollisionShapes.MobileMeshSolidity.Solid);
            // Placed at 256 on X and Z, at ground level on Y.
            bigCube.Position = new Vector3(256, 0, 256);
            Space.Add(bigCube);

            // Call super.Initialize to enumerate through components.
            base.Initialize();
        }


        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
        }


        /// <summary>
        /// Called when the game determines it is time to update logic.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // Get the current keyboard state and update the current game state.
            KeyboardState = Keyboard.GetState();
            // The mouse is read every frame so that LastMouseState can detect the moment a button
            // goes down.
            MouseState = Mouse.GetState();

            // Allows the game to exit when Escape is pressed.
            if (this.KeyboardState.IsKeyDown(Keys.Escape))
            {
                this.Exit();
            }

            // Toggle full-screen mode once a press.
            if (this.KeyboardState.IsKeyDown(Keys.F) && this.LastKeyboardState.IsKeyUp(Keys.F))
            {
                // The back buffer is sized to the display before the switch, so full screen runs
                // at the monitor's resolution.
                this.Graphics.PreferredBackBufferWidth = this.GraphicsDevice.DisplayMode.Width;
                this.Graphics.PreferredBackBufferHeight = this.GraphicsDevice.DisplayMode.Height;
                // The camera is initialized again after the switch so that it is set up for the
                // new back buffer.
                this.Graphics.ToggleFullScreen();
                this.Camera.Initialize();
            }

            // Update the physics simulation.
            Space.Update();

            // A ball fires once per click: the button is down now and was up last frame. While
            // LeftControl is held, one fires every frame the button is down.
            if ((MouseState.LeftButton == ButtonState.Pressed && (KeyboardState.IsKeyDown(Keys.LeftControl)
                || LastMouseState.LeftButton == ButtonState.Released)))
            {
                // Create a new physics ball.
                Sphere newSphere = new Sphere(Camera.Position, 0.5f, 1);
                spaceObjects.Add(newSphere);
                // Continuous position updating keeps a fast ball from passing through thin
                // geometry between steps.
                newSphere.PositionUpdateMode = PositionUpdateMode.Continuous;
                // The player's velocity is added so the ball leaves at 250 units per second
                // relative to the moving player.
                newSphere.LinearVelocity = Camera.Forward * 250 + Player.Body.LinearVelocity;
                newSphere.Tag = new GameModel(this, "Models/Sphere", newSphere);
                Space.Add(newSphere);
                Components.Add(newSphere.Tag as GameModel);
                newSphere.CollisionInformation.Events.InitialCollisionDetected += delegate(BEPUphysics.Collidables.MobileCollidables.EntityCollidable sender, BEPUphysics.Collidables.Collidable other, BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair)
                {
                    BEPUphysics.Collidables.MobileCollidables.EntityCollidable otherCollidable = other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable;

                    try
                    {
                        // Remove boxes if hit by spheres
                        if (otherCollidable != null)
                        {
                            // Only balls and crates carry a GameModel tag, so untagged entities
                            // such as the big block are never removed here.
                            GameModel gameModel = otherCollidable.Entity.Tag as GameModel;

                            // Only crates are removed. A ball hitting another ball or untagged
                            // geometry has no effect.
                            if (gameModel != null && gameModel.Entity is Box && otherCollidable.Entity != null)
                            {
                                Components.Remove(gameModel);
                                Space.Remove(otherCollidable.Entity);
                            }
                        }
                    }
                    catch
                    {
                        // Assume the object was already removed.
                    }
                };
            }

            // Crates use the same once-per-click rule as balls, with LeftControl giving one per
            // frame.
            if (MouseState.RightButton == ButtonState.Pressed && (KeyboardState.IsKeyDown(Keys.LeftControl)
                || LastMouseState.RightButton == ButtonState.Released))
            {
                // Create a new physics box.
                Box newBox = new Box(Camera.Position, 3, 3, 3, 1);
                spaceObjects.Add(newBox);
                newBox.PositionUpdateMode = PositionUpdateMode.Continuous;
                newBox.LinearVelocity = Camera.Forward * 100 + Player.Body.LinearVelocity;
                newBox.Tag = new GameModel(this, "Models/Cube", newBox);
                (newBox.Tag as GameModel).World *= Matrix.CreateScale(3);
                Space.Add(newBox);
                Components.Add(newBox.Tag as GameModel);
            }

            // Any exception here ends this frame's pass over the entities and is ignored.
            try
            {
                // Move boxes toward player; a copy is walked, as balls are removed on the way.
                foreach (Entity e in new List<Entity>(Space.Entities))
                {
                    if (e is Box && e.Tag != null)
                    {
                        // A crate slower than 5 units per second is set moving toward the player
                        // at 10. For example, a resting crate 20 units east of the player gets a
                        // velocity of 10 pointing west.
                        if (e.LinearVelocity.Length() < 5)
                        {
                            e.LinearVelocity = (Vector3.Normalize(Player.Position - e.Position) * 10);
                        }
                    }
                    else if (e is Sphere)
                    {
                        // While R is held, every ball is removed along with its drawn model.
                        if (KeyboardState.IsKeyDown(Keys.R))
                        {
                            Components.Remove(e.Tag as GameModel);
                            Space.Remove(e);
                        }
                    }
                }
            }
            catch
            {
            }

            // Set drawOrder of hud to be very front
            Hud.DrawOrder = Components.Count;

            // Update the last game state.
            LastKeyboardState = KeyboardState;
            // The states are saved after all the checks, so next frame's click detection compares
            // against this frame.
            LastMouseState = MouseState;

            // Call the base method.
            base.Update(gameTime);
        }


        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            // Clear the background.
            GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.DarkSlateBlue, 1, 0);

            // Call the base method.
            base.Draw(gameTime);
        }
    }

    #endregion
}
