/*
 * Counts Draw calls and, about once per second of game time, publishes the count as FrameRate.
 * Update adds up elapsed time, while Draw increments the counter, so the figure counts frames
 * actually drawn.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Elmerel.Xna.Util
{
    public sealed class FramerateCounter : DrawableGameComponent
    {
        public int FrameRate { get; private set; }
        TimeSpan elapsedTime;

        int counter = 0;

        public FramerateCounter(Microsoft.Xna.Framework.Game game) : base(game) { }

        public override void Initialize()
        {
            FrameRate = 0;
            elapsedTime = TimeSpan.Zero;
            counter = 0;

            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            elapsedTime += gameTime.ElapsedGameTime;

            if (elapsedTime > TimeSpan.FromSeconds(1))
            {
                // Subtracting one second instead of resetting keeps the leftover time, so the
                // one-second windows don't drift. FrameRate stays 0 until the first window closes.
                elapsedTime -= TimeSpan.FromSeconds(1);
                FrameRate = counter;
                counter = 0;
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            counter++;

            base.Draw(gameTime);
        }
    }
}
