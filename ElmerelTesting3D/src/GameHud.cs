using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Elmerel.Xna;
using Elmerel.Xna.Util;

namespace Elmerel.Testing3D
{
    /// <summary>
    /// This is a screen overlay showing frame rate, view angles, position, entity count and a
    /// centered crosshair. It casts Game to the Testing3D Game, so it only works with that game
    /// type.
    /// </summary>
    public class GameHud : DrawableGameComponent
    {
        protected SpriteBatch spriteBatch;
        protected SpriteFont font;
        protected Texture2D crosshair;

        private FramerateCounter framerateCounter;

        /// <summary>
        /// Sprites focused on showing things on the screen, like a gui
        /// or a top-level HUD.
        /// </summary>
        /// <param name="game">the surround game</param>
        public GameHud(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Creates the frame rate counter and adds it to the game's components.
        /// </summary>
        public override void Initialize()
        {
            // The counter is its own component, created here so it exists before the first Draw
            // reads FrameRate.
            framerateCounter = new FramerateCounter(Game);
            Game.Components.Add(framerateCounter);

            base.Initialize();
        }

        /// <summary>
        /// Called once per game.  Load Content, you know, graphical files.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw sprites.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Load the font and crosshair
            font = Game.Content.Load<SpriteFont>("Fonts/Default");
            crosshair = Game.Content.Load<Texture2D>("Graphics/Crosshair");

            // Call super.LoadGrahpicsContent
            base.LoadContent();
        }

        /// <summary>
        /// Draws the HUD text and crosshair, then restores the graphics state.
        /// </summary>
        /// <param name="gameTime">scale-neutral time information</param>
        public override void Draw(GameTime gameTime)
        {
            // Start the sprite batch for drawing.
            spriteBatch.Begin();

            // Draw the text.
            spriteBatch.DrawString(font, string.Format("FPS:      {0}", framerateCounter.FrameRate), new Vector2(10, 10), Color.Black);
            // The positive format section starts with a space and the negative one with a minus,
            // so 5.5 shows as " 05.50" and -5.5 as "-05.50". This keeps the column aligned.
            spriteBatch.DrawString(font, string.Format("Yaw:      {0: 00.00;-00.00}°", MathHelper.ToDegrees((Game as Game).Camera.Yaw)), new Vector2(10, 50), Color.Black);
            spriteBatch.DrawString(font, string.Format("Pitch:    {0: 00.00;-00.00}°", MathHelper.ToDegrees((Game as Game).Camera.Pitch)), new Vector2(10, 80), Color.Black);
            spriteBatch.DrawString(font, string.Format("Position: {0}", (Game as Game).Player.Position.ToString()), new Vector2(10, 120), Color.Black);

            // This counts every entity in the physics space, including the player's body and the
            // big block.
            spriteBatch.DrawString(font, string.Format("Entities: {0}", (Game as Game).Space.Entities.Count), new Vector2(10, 160), Color.Gray);

            // Draw the crosshair.
            spriteBatch.Draw(crosshair, new Rectangle(GraphicsDevice.Viewport.Width / 2 - 25, GraphicsDevice.Viewport.Height / 2 - 25, 50, 50), Color.White);

            // Stop the sprite batch.
            spriteBatch.End();

            // SpriteBatch changes the blend, depth, rasterizer and sampler states. They are reset
            // here to 3D defaults, or the next frame's models would draw without depth testing.
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

            // draw next.
            base.Draw(gameTime);
        }
    }
}
