/*
 * Each fact hands a private iterator script to Play.Run, which runs the game and steps the script
 * inside its loop. A step that yields null waits one Update, and a step that yields a double waits
 * that many seconds at 60 Updates a second. Scripts queue xdotool input through X, which goes out
 * at the next Draw, and then assert on the game's components, camera, player and physics space.
 * DropCrate and Crates are shared helpers, and a script uses DropCrate by yielding each of its
 * steps in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;
using Elmerel.Xna;
using Elmerel.Xna.Util;
using Xunit;
using Xunit.Sdk;
using static Elmerel.Testing3D.Tests.Play;

namespace Elmerel.Testing3D.Tests
{
    /// <summary>
    /// One test a job, each through the running game.
    /// </summary>
    public class GameTests
    {
        [Fact]
        public void StartsWithTheWorldAndTheHud()
        {
            Run(Start);
        }

        private static IEnumerable Start(Game game)
        {
            // The first step ends here, so the assertions below run on the next Update, once the
            // game has loaded and updated.
            yield return null;
            Assert.Equal("Testing3D", game.Window.Title);
            Assert.Equal(new Point(800, 450), game.Window.ClientBounds.Size);
            Assert.Single(game.Components.OfType<Skybox>());
            Assert.Single(game.Components.OfType<Terrain>());
            Assert.Contains(game.Camera, game.Components);
            Assert.Contains(game.Player, game.Components);
            Assert.Contains(game.Hud, game.Components);
            Assert.Single(game.Components.OfType<FramerateCounter>());
            // Only two entities exist at the start, the player's body and a single mobile mesh, so
            // no ball or crate is present yet.
            Assert.Equal(2, game.Space.Entities.Count);
            Assert.Contains(game.Player.Body, game.Space.Entities);
            Assert.Single(game.Space.Entities.OfType<MobileMesh>());
        }

        [Fact]
        public void PlayerFallsOntoTheGroundAndStandsThere()
        {
            Run(Fall);
        }

        private static IEnumerable Fall(Game game)
        {
            // The heightmap is black, so the ground is at 0 and the 2-high body rests at 1.
            yield return 2.0;
            // After 2 s (120 Updates) the player must have settled at x 230, z 160 and height 1,
            // within 1e-4.
            Assert.True(Vector3.Distance(new Vector3(230, 1, 160), game.Player.Position) < 1e-4f, game.Player.Position.ToString());
            yield return 1.0;
            // One more second must leave it in the same place, so resting on the ground neither
            // sinks nor drifts.
            Assert.True(Vector3.Distance(new Vector3(230, 1, 160), game.Player.Position) < 1e-4f, game.Player.Position.ToString());

            // The 2×3 texture checks the layout of GetHeightData: the first index runs along the
            // width and the second along the height. Each pixel gives its red value times the
            // scale, e.g. the fourth pixel, Color(4, 9, 9), lands at [1, 1] as 4 × 0.5 = 2, and
            // green and blue have no effect.
            Texture2D map = new Texture2D(game.GraphicsDevice, 2, 3);
            map.SetData(new[] { new Color(1, 9, 9), new Color(2, 9, 9), new Color(3, 9, 9), new Color(4, 9, 9), new Color(5, 9, 9), new Color(6, 9, 9) });
            float[,] heights = Terrain.GetHeightData(map, 0.5f);
            Assert.Equal(new[] { 2, 3 }, new[] { heights.GetLength(0), heights.GetLength(1) });
            Assert.Equal(new[] { 0.5f, 1, 1.5f, 2, 2.5f, 3 }, new[] { heights[0, 0], heights[1, 0], heights[0, 1], heights[1, 1], heights[0, 2], heights[1, 2] });
        }

        [Fact]
        public void WalksAlongTheYawFasterWithShiftAndSpaceLifts()
        {
            Run(Walk);
        }

        private static IEnumerable Walk(Game game)
        {
            yield return 2.0;
            Vector3 start = game.Player.Position;
            X("keydown w");
            yield return 0.5;
            X("keyup w");
            // The wait after release is measured too, so any coasting counts in the distance
            // walked.
            yield return 0.5;
            Vector3 walked = game.Player.Position - start;
            // The expected heading is Forward turned 70° about Y, the starting yaw that this test
            // relies on. A dot product above 0.99 allows about 8° of drift.
            Vector3 frontwards = Vector3.Transform(Vector3.Forward, Matrix.CreateRotationY(MathHelper.ToRadians(70)));
            Assert.True(Vector3.Dot(Vector3.Normalize(walked), frontwards) > 0.99, walked.ToString());

            start = game.Player.Position;
            // Shift is held for the same half second, and the run must cover more than 1.5 times
            // the walk.
            X("keydown Shift_L");
            X("keydown w");
            yield return 0.5;
            X("keyup w");
            X("keyup Shift_L");
            yield return 0.5;
            Vector3 ran = game.Player.Position - start;
            Assert.True(ran.Length() > walked.Length() * 1.5, ran + " against " + walked);

            X("keydown space");
            yield return 0.5;
            X("keyup space");
            // The check runs in the same Update as the queued keyup, after half a second of space,
            // and needs the player more than two units above its resting height of 1.
            Assert.True(game.Player.Position.Y > 3, game.Player.Position.ToString());
        }

        [Fact]
        public void MouseTurnsTheCameraBySensitivity()
        {
            Run(Look);
        }

        private static IEnumerable Look(Game game)
        {
            yield return 0.5;
            float yaw = game.Camera.Yaw;
            // The move is 100 pixels right and 50 up. At the default sensitivity this must turn
            // yaw by −10° and pitch by +5°, i.e. 0.1° a pixel, with yaw falling as the mouse goes
            // right.
            X("mousemove_relative -- 100 -50");
            yield return 0.2;
            Assert.Equal(yaw - MathHelper.ToRadians(10), game.Camera.Yaw, 4);
            Assert.Equal(MathHelper.ToRadians(5), game.Camera.Pitch, 4);

            // At 0.2 the next 100 pixels turn a further 20°, so the yaw ends 30° below where it
            // started.
            game.Camera.Sensitivity = 0.2f;
            X("mousemove_relative -- 100 0");
            yield return 0.2;
            Assert.Equal(yaw - MathHelper.ToRadians(30), game.Camera.Yaw, 4);

            // Three moves of 200 pixels up at 0.2° a pixel add 120° to the 5° pitch, well past
            // 90°, so the pitch must be clamped to exactly π/2.
            for (int i = 0; i < 3; i++)
            {
                X("mousemove_relative -- 0 -200");
                yield return 0.2;
            }
            Assert.Equal(MathHelper.PiOver2, game.Camera.Pitch);
            // Five moves down take 200° off π/2, which would reach −110°, so the pitch must be
            // clamped to exactly −π/2.
            for (int i = 0; i < 5; i++)
            {
                X("mousemove_relative -- 0 200");
                yield return 0.2;
            }
            Assert.Equal(-MathHelper.PiOver2, game.Camera.Pitch);
        }

        [Fact]
        public void ClicksFireOneBallOrCrateEachOrOneAFrameWithControl()
        {
            Run(Fire);
        }

        private static IEnumerable Fire(Game game)
        {
            yield return 0.5;
            // Holding the left button for half a second without Control must fire exactly one
            // ball.
            X("mousedown 1");
            yield return 0.5;
            X("mouseup 1");
            yield return null;
            Sphere ball = Assert.Single(game.Space.Entities.OfType<Sphere>());
            // The ball's Tag is the GameModel that draws it, and that model must also be a game
            // component.
            Assert.Contains((GameModel)ball.Tag, game.Components);

            X("mousedown 3");
            yield return 0.5;
            X("mouseup 3");
            yield return null;
            Box crate = Assert.Single(Crates(game));
            GameModel model = (GameModel)crate.Tag;
            Assert.Contains(model, game.Components);

            // A mesh one unit up in the model is drawn three up from the crate, the model being scaled by 3.
            model.Model.Root.Transform = Matrix.CreateTranslation(0, 1, 0);
            // Draw is called directly with a null GameTime. The check reads the World matrix that
            // it leaves on the first effect of the first mesh.
            model.Draw(null);
            Matrix world = ((BasicEffect)model.Model.Meshes[0].Effects[0]).World;
            Assert.True(Vector3.Distance(crate.Position + new Vector3(0, 3, 0), world.Translation) < 1e-3f, world.Translation.ToString());

            // With Control held, the left button fires one ball every frame, so 30 Updates of
            // holding give well over 10 balls.
            X("keydown Control_L");
            X("mousedown 1");
            yield return 0.5;
            X("mouseup 1");
            X("keyup Control_L");
            yield return null;
            Assert.True(game.Space.Entities.OfType<Sphere>().Count() > 10);
        }

        [Fact]
        public void BallRemovesTheCrateItHits()
        {
            Run(HitCrate);
        }

        private static IEnumerable HitCrate(Game game)
        {
            // Each of DropCrate's steps is yielded again, so its waits run within this script.
            foreach (object step in DropCrate(game))
                yield return step;
            Box crate = Assert.Single(Crates(game));
            GameModel model = (GameModel)crate.Tag;

            // The camera still looks straight down from DropCrate, so the ball goes toward the
            // crate at the player's feet.
            X("mousedown 1");
            yield return 0.1;
            X("mouseup 1");
            yield return 0.2;
            // 0.2 s later the ball is still there, but the crate and its model are gone.
            Assert.Single(game.Space.Entities.OfType<Sphere>());
            Assert.DoesNotContain(crate, game.Space.Entities);
            Assert.DoesNotContain(model, game.Components);
        }

        [Fact]
        public void CrateAtRestMovesTowardThePlayer()
        {
            Run(CrateFollows);
        }

        private static IEnumerable CrateFollows(Game game)
        {
            foreach (object step in DropCrate(game))
                yield return step;
            // Walking away for half a second and then waiting opens a gap between the player and
            // the crate at rest.
            X("keydown w");
            yield return 0.5;
            X("keyup w");
            yield return 0.5;

            // Compared on the ground plane: the crate's centre stands half a unit above the player's.
            Box crate = Assert.Single(Crates(game));
            // This holds the starting distance, and fastest tracks the crate's peak speed over the
            // next 40 Updates.
            float distance = Vector3.Distance(crate.Position, game.Player.Position), fastest = 0;
            for (int i = 0; i < 40; i++)
            {
                Vector3 toPlayer = game.Player.Position - crate.Position;
                toPlayer = Vector3.Normalize(new Vector3(toPlayer.X, 0, toPlayer.Z));
                // In every frame the crate's velocity must point within about 8° of the player's
                // direction on the ground plane.
                Assert.True(Vector3.Dot(Vector3.Normalize(crate.LinearVelocity), toPlayer) > 0.99, crate.LinearVelocity.ToString());
                fastest = Math.Max(fastest, crate.LinearVelocity.Length());
                yield return null;
            }
            // The peak speed must be 10 to three decimals.
            Assert.Equal(10, fastest, 3);
            // In 40 frames (about 0.67 s) the crate must close more than 3 units, a fair share of
            // the at most 6.7 units it can cover at speed 10.
            Assert.True(Vector3.Distance(crate.Position, game.Player.Position) < distance - 3);
        }

        [Fact]
        public void RRemovesEveryBall()
        {
            Run(RemoveBalls);
        }

        private static IEnumerable RemoveBalls(Game game)
        {
            yield return 0.5;
            // Each click is held for 0.1 s without Control, so each fires one ball, three in all.
            for (int i = 0; i < 3; i++)
            {
                X("mousedown 1");
                yield return 0.1;
                X("mouseup 1");
                yield return 0.1;
            }
            // The right click adds one crate, which R must leave in place.
            X("mousedown 3");
            yield return 0.1;
            X("mouseup 3");
            yield return 0.1;
            Assert.Equal(3, game.Space.Entities.OfType<Sphere>().Count());

            X("keydown r");
            yield return 0.5;
            X("keyup r");
            // The check runs in the same Update as the queued keyup: every sphere must be gone
            // from the space, every sphere's model must be gone from the components, and the
            // single crate must remain.
            Assert.Empty(game.Space.Entities.OfType<Sphere>());
            Assert.DoesNotContain(game.Components.OfType<GameModel>(), model => model.Entity is Sphere);
            Assert.Single(Crates(game));
        }

        [Fact]
        public void FSwitchesToFullScreenAndEscapeEndsTheGame()
        {
            Run(FullScreenThenEscape);
        }

        private static IEnumerable FullScreenThenEscape(Game game)
        {
            yield return 0.5;
            X("keydown f");
            yield return 0.1;
            X("keyup f");
            yield return 0.5;
            // After F, the back buffer must fill the display's width.
            Assert.True(game.GraphicsDevice.PresentationParameters.IsFullScreen);
            Assert.Equal(game.GraphicsDevice.DisplayMode.Width, game.GraphicsDevice.PresentationParameters.BackBufferWidth);

            // Under Xvfb no window manager gives the full-screen window the keyboard focus back.
            X("search --name Testing3D windowfocus");
            // If Escape ends the game, Run returns and the script is never resumed. Reaching the
            // throw after 1 s makes Main return 1, so the test fails.
            X("keydown Escape");
            yield return 1.0;
            throw new XunitException("Escape did not end the game");
        }

        [Fact]
        public void FrameRateIsTheFramesDrawnInTheLastSecond()
        {
            Run(CountFrames);
        }

        private static IEnumerable CountFrames(Game game)
        {
            // After 1.5 s at least one whole second has been counted, so the reported rate must be
            // above zero.
            yield return 1.5;
            Assert.True(game.Components.OfType<FramerateCounter>().Single().FrameRate > 0);

            // A counter of its own, stepped by hand: the overshoot past a second counts toward the next.
            FramerateCounter counter = new FramerateCounter(game);
            counter.Initialize();
            // The trace runs as follows. Three draws and 0.6 s report 0. One more draw and 0.6 s
            // (1.2 s) report 4 and carry 0.2 s. Two draws and 0.8 s make exactly one second, which
            // still reports 4. A further 0.01 s closes that second and reports its 2 frames.
            Draw(counter, 3);
            counter.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.6)));
            Assert.Equal(0, counter.FrameRate);
            Draw(counter, 1);
            counter.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.6)));
            Assert.Equal(4, counter.FrameRate);
            Draw(counter, 2);
            counter.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.8)));
            Assert.Equal(4, counter.FrameRate);
            counter.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.01)));
            Assert.Equal(2, counter.FrameRate);
        }

        /// <summary>
        /// Draw is given a null GameTime, so the counter's Draw must not read it.
        /// </summary>
        private static void Draw(FramerateCounter counter, int frames)
        {
            for (int i = 0; i < frames; i++)
                counter.Draw(null);
        }

        /// <summary>
        /// Looks straight down and fires a crate, which lands at the player's feet.
        /// </summary>
        private static IEnumerable DropCrate(Game game)
        {
            // Waits for the player to land, then turns the camera straight down and waits 0.2 s
            // for the view to follow.
            yield return 1.0;
            game.Camera.Pitch = -MathHelper.PiOver2;
            yield return 0.2;
            // The right click fires a crate, and the last half second lets it land at the player's
            // feet.
            X("mousedown 3");
            yield return 0.1;
            X("mouseup 3");
            yield return 0.5;
        }

        private static IEnumerable<Box> Crates(Game game)
        {
            // The player's body is also a Box, so it is left out of the crates.
            return game.Space.Entities.OfType<Box>().Where(box => box != game.Player.Body);
        }
    }
}
