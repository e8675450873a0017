using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using BEPUphysics.Entities;

namespace Elmerel.Xna
{
    /// <summary>
    /// Draws a model at its physics entity's transform, tinted by a single random-coloured texel.
    /// </summary>
    public class GameModel : DrawableGameComponent
    {
        private Texture2D texture;

        public Model Model { get; protected set; }
        protected string AssetName { get; set; }

        public Entity Entity { get; set; }

        public Matrix World { get; set; }

        public GameModel(Game game, string assetName, Entity entity) : base(game)
        {
            AssetName = assetName;
            World = Matrix.Identity;
            Entity = entity;
        }

        protected override void LoadContent()
        {
            Model = Game.Content.Load<Model>(AssetName);
            // A new Random per load; on .NET each one draws its own seed, so models loaded within
            // the same tick still get colours of their own.
            Random random = new Random();
            texture = new Texture2D(Game.GraphicsDevice, 1, 1);
            // A 1x1 texture makes the whole model that one colour under the default lighting.
            texture.SetData(new Color[1] { new Color(random.Next(256), random.Next(256), random.Next(256)) });

            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            Matrix[] transforms = new Matrix[Model.Bones.Count];
            Model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.Texture = texture;
                    effect.TextureEnabled = true;
                    effect.EnableDefaultLighting();
                    effect.AmbientLightColor = Color.White.ToVector3();

                    // The bone transform places the mesh in the model; World then acts in the
                    // entity's local space, before the entity transform.
                    effect.World = transforms[mesh.ParentBone.Index] * World * Entity.WorldTransform;
                    effect.View = (Game as Elmerel.Xna.Game).Camera.View;
                    effect.Projection = (Game as Elmerel.Xna.Game).Camera.Projection;
                }

                mesh.Draw();
            }

            base.Draw(gameTime);
        }

        private static Color[] colors = new Color[] { Color.LightBlue, Color.LightGray, Color.LightGreen, Color.LightYellow, Color.LightSalmon };

    }
}
