using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Elmerel.Xna.FirstPerson;

namespace Elmerel.Xna
{
    /// <summary>
    /// Other components cast Game to this type to reach Camera and Player, so it must be the
    /// running game class.
    /// </summary>
    public class Game : Microsoft.Xna.Framework.Game
    {
        // Used by all things graphics
        protected GraphicsDeviceManager Graphics { get; set; }
        // basically everything here is a component
        public Camera Camera { get; protected set; }
        public Player Player { get; protected set; }

        // For keeping track of the mouse state
        public MouseState MouseState { get; protected set; }
        /// <summary>
        /// Previous-frame states allow edge detection by comparing with the current state.
        /// </summary>
        public MouseState LastMouseState { get; protected set; }

        // For keeping track of the keyboard state
        public KeyboardState KeyboardState { get; protected set; }
        public KeyboardState LastKeyboardState { get; protected set; }

        public Game()
        {
            
        }
    }
}
