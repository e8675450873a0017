using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elmerel.Testing3D.Tests
{
    /// <summary>
    /// Runs the real game and plays a script inside its loop, one step an Update (a step that
    /// yields a double waits that many seconds); input goes to the Xvfb display as a user's would.
    /// </summary>
    public static class Play
    {
        // Input waits for the next Draw, so that the game takes it at its next Update: sent during
        // an Update, a mouse move could come before the camera's recentring and be lost.
        private static readonly List<string> input = new List<string>();

        private sealed class Driver : DrawableGameComponent
        {
            private readonly IEnumerator steps;
            private int wait;

            public Driver(Game game, IEnumerator steps) : base(game)
            {
                this.steps = steps;
            }

            public override void Update(GameTime gameTime)
            {
                // Nothing goes on while input waits, so the game takes each input in an Update.
                if (input.Count > 0)
                    return;
                if (wait > 0)
                    wait--;
                else if (!steps.MoveNext())
                    Game.Exit();
                else if (steps.Current is double seconds)
                    wait = (int)(seconds * 60);
            }

            public override void Draw(GameTime gameTime)
            {
                input.ForEach(Xdotool);
                input.Clear();
            }
        }

        /// <summary>
        /// Plays the script in a process of its own: a second game in one process crashes in SDL
        /// and Mesa.
        /// </summary>
        public static void Run(Func<Game, IEnumerable> script)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(typeof(Play).Assembly.Location);
            start.ArgumentList.Add(script.Method.DeclaringType.FullName);
            start.ArgumentList.Add(script.Method.Name);
            using (Process process = Process.Start(start))
            {
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                bool ended = process.WaitForExit(120000);
                if (!ended)
                    process.Kill(true);
                Assert.True(ended && process.ExitCode == 0, (ended ? "exit code " + process.ExitCode : "timed out") + "\n" + output.Result);
            }
        }

        public static int Main(string[] args)
        {
            try
            {
                using (Game game = new Game())
                {
                    object[] arguments = { game };
                    IEnumerable script = (IEnumerable)typeof(Play).Assembly.GetType(args[0]).GetMethod(args[1],
                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, arguments);
                    game.Components.Add(new Driver(game, script.GetEnumerator()));
                    game.Run();
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return 1;
            }
            finally
            {
                Xdotool("keyup w Shift_L space r f Escape Control_L mouseup 1 mouseup 3");
            }
        }

        /// <summary>
        /// Sends xdotool's command to the display at the next Draw, e.g. "keydown w" or
        /// "mousemove_relative 10 0".
        /// </summary>
        public static void X(string command)
        {
            input.Add(command);
        }

        private static void Xdotool(string command)
        {
            Process.Start("xdotool", command).WaitForExit();
        }
    }
}
