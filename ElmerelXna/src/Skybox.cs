/*
 * Draws a textured cube that follows the player and serves as the sky. LoadContent builds a unit
 * cube whose texture is laid out as an unfolded cross. The middle third of the image holds the
 * four side faces, and the top and bottom faces sit above and below its second quarter. The
 * vertices and indices are uploaded to GPU buffers. Draw scales the cube by Ratio and centres it
 * on the player, turning off depth writes while it draws. Afterwards it resets the sampler and
 * depth state so that components drawn later use the usual settings.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Elmerel.Xna
{
    public class Skybox : DrawableGameComponent
    {
        protected Texture2D texture;

        protected string assetNameTexture;

        protected BasicEffect effect;

        protected VertexBuffer vertexBuffer;
        protected IndexBuffer indexBuffer;

        protected VertexPositionTexture[] vertices;
        protected int[] indices;

        /// <summary>
        /// The cube's edge length in world units; the default is 500.
        /// </summary>
        public float Ratio { get; set; }

        public Skybox(Game game, string assetNameTexture, float ratio = 500) : base(game)
        {
            this.assetNameTexture = assetNameTexture;
            Ratio = ratio;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            effect = new BasicEffect(GraphicsDevice);
            texture = Game.Content.Load<Texture2D>(assetNameTexture);

            // Create vertices and indices
            vertices = new VertexPositionTexture[14];
            vertices[0] = new VertexPositionTexture(new Vector3(0, 1, 0), new Vector2(0.25f, 0));
            vertices[1] = new VertexPositionTexture(new Vector3(1, 1, 0), new Vector2(0.5f, 0));

            // Vertices 2 and 6 share vertex 0's position but have different texture coordinates.
            // The same corner has to map to several spots in the cross, such as both ends of the
            // side band at u=0 and u=1.
            vertices[2] = new VertexPositionTexture(new Vector3(0, 1, 0), new Vector2(0, (1f / 3f)));
            vertices[3] = new VertexPositionTexture(new Vector3(0, 1, 1), new Vector2(0.25f, (1f / 3f)));
            vertices[4] = new VertexPositionTexture(new Vector3(1, 1, 1), new Vector2(0.5f, (1f / 3f)));
            vertices[5] = new VertexPositionTexture(new Vector3(1, 1, 0), new Vector2(0.75f, (1f / 3f)));

            vertices[6] = new VertexPositionTexture(new Vector3(0, 1, 0), new Vector2(1, (1f / 3f)));
            vertices[7] = new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(0, (2f / 3f)));
            vertices[8] = new VertexPositionTexture(new Vector3(0, 0, 1), new Vector2(0.25f, (2f / 3f)));
            vertices[9] = new VertexPositionTexture(new Vector3(1, 0, 1), new Vector2(0.5f, (2f / 3f)));
            vertices[10] = new VertexPositionTexture(new Vector3(1, 0, 0), new Vector2(0.75f, (2f / 3f)));
            vertices[11] = new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(1, (2f / 3f)));

            vertices[12] = new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(0.25f, 1f));
            vertices[13] = new VertexPositionTexture(new Vector3(1, 0, 0), new Vector2(0.5f, 1f));
            
            // Each pair of triangles covers one face: first the four sides taken from the middle
            // band, then the top, then the bottom.
            indices = new int[] {
                3, 2, 7,
                7, 8, 3,

                4, 3, 8,
                8, 9, 4,

                5, 4, 9, 
                9, 10, 5,

                6, 5, 10,
                10, 11, 6,

                1, 0, 3,
                3, 4, 1,
                
                9, 8, 12,
                12, 13, 9
            };

            vertexBuffer = new VertexBuffer(GraphicsDevice, VertexPositionTexture.VertexDeclaration, vertices.Length, BufferUsage.WriteOnly);
            vertexBuffer.SetData(vertices);

            // typeof(int) makes these 32-bit indices.
            indexBuffer = new IndexBuffer(GraphicsDevice, typeof(int), indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);

            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            // Clamp stops coordinates at the edges of the texture from wrapping around and
            // sampling the opposite side.
            GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
            // DepthRead tests depth but writes none, so geometry drawn later is not hidden behind
            // the cube.
            GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            // Example: with Ratio 500 and the player at (10, 0, 20), the 0..1 cube is scaled to
            // 0..500, moved by the player's position and then shifted by -250. It ends up spanning
            // x -240..260, y -250..250 and z -230..270, centred on the player.
            effect.World = Matrix.Identity * Matrix.CreateScale(Ratio) * Matrix.CreateTranslation((Game as Elmerel.Xna.Game).Player.Position) * Matrix.CreateTranslation(new Vector3(-Ratio / 2, -Ratio / 2, -Ratio / 2));
            effect.View = (Game as Elmerel.Xna.Game).Camera.View;
            effect.Projection = (Game as Elmerel.Xna.Game).Camera.Projection;

            effect.TextureEnabled = true;
            effect.Texture = texture;

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                GraphicsDevice.Indices = indexBuffer;
                GraphicsDevice.SetVertexBuffer(vertexBuffer);
                // 12 primitives use up all 36 indices.
                GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertices.Length, 0, 12);
            }

            // Resets to LinearWrap sampling and default depth so the next components are not drawn
            // with the skybox's settings.
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            base.Draw(gameTime);
        }
    }
}
