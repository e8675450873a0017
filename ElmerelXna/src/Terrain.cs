/*
 * Turns a 2D height grid into a lit, textured triangle mesh and a matching physics terrain. The
 * constructor builds vertices, then indices, then normals on the CPU; normals must come last
 * because they need the other two. LoadContent uploads the mesh and loads the texture, and Draw
 * renders it with the camera's view and projection. Grid cell (i, j) becomes vertex i + j*width at
 * position (i, height, j). GetHeightData produces such a grid from an image's red channel.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Collidables;
using BEPUphysics.MathExtensions;

namespace Elmerel.Xna
{
    public class Terrain : DrawableGameComponent
    {
        protected VertexPositionNormalTexture[] vertices;
        protected int[] indices;

        /// <summary>
        /// The first index runs along X and the second along Z.
        /// </summary>
        protected float[,] heightData;

        protected IndexBuffer indexBuffer;
        protected VertexBuffer vertexBuffer;

        protected BasicEffect effect;

        protected Texture2D texture;
        protected string textureAssetName;

        /// <summary>
        /// Texture coordinates run from 0 up to about this value along each axis, so with a
        /// wrapping sampler the texture repeats about this many times.
        /// </summary>
        protected float stretchFactor;

        public BEPUphysics.Collidables.Terrain PhysicsObject { get; set; }

        public Terrain(Game game, float[,] heightData, string textureAssetName, float stretchFactor = 1f) : base(game)
        {
            // Pass parameters
            this.heightData = heightData;
            this.textureAssetName = textureAssetName;
            this.stretchFactor = stretchFactor;

            // Physics
            PhysicsObject = new BEPUphysics.Collidables.Terrain(heightData, AffineTransform.Identity);

            // Graphics
            SetUpVertices();
            SetUpIndices();
            // Must run after SetUpIndices, because it walks the triangles.
            CalculateNormals();
        }

        protected override void LoadContent()
        {
            effect = new BasicEffect(GraphicsDevice);

            vertexBuffer = new VertexBuffer(GraphicsDevice, VertexPositionNormalTexture.VertexDeclaration, vertices.Length, BufferUsage.WriteOnly);
            vertexBuffer.SetData(vertices);

            indexBuffer = new IndexBuffer(GraphicsDevice, typeof(int), indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);

            texture = Game.Content.Load<Texture2D>(textureAssetName);

            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            // Basic effect
            effect.World = Matrix.Identity;
            effect.View = (Game as Elmerel.Xna.Game).Camera.View;
            effect.Projection = (Game as Elmerel.Xna.Game).Camera.Projection;
            effect.EnableDefaultLighting();

            effect.Texture = texture;
            effect.TextureEnabled = true;

            effect.SpecularPower = 100;
            effect.PreferPerPixelLighting = false;

            // Draw terrain
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                GraphicsDevice.Indices = indexBuffer;
                GraphicsDevice.SetVertexBuffer(vertexBuffer);
                // Example: a 100x100 grid draws 99*99*2 = 19602 triangles.
                GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertices.Length, 0, indices.Length / 3);
            }

            base.Draw(gameTime);
        }

        protected void SetUpVertices()
        {
            // Length counts every cell, width times height.
            vertices = new VertexPositionNormalTexture[heightData.Length];

            for (int i = 0; i < heightData.GetLength(0); i++)
            {
                for (int j = 0; j < heightData.GetLength(1); j++)
                {
                    vertices[i + j * heightData.GetLength(0)].Position = new Vector3(i, heightData[i, j], j);
                    // Example: with width 100 and stretchFactor 4, i=30 gives u = 30/25 = 1.2. The
                    // largest i, 99, gives 3.96, so the modulo never changes the value.
                    vertices[i + j * heightData.GetLength(0)].TextureCoordinate = new Vector2((i / (heightData.GetLength(0) / stretchFactor)) % stretchFactor, (j / (heightData.GetLength(1) / stretchFactor)) % stretchFactor);
                }
            }
        }

        protected void SetUpIndices()
        {
            // Example: (width-1)*(height-1) cells, each with two triangles of three indices, so a
            // 3x3 grid needs 24.
            indices = new int[(heightData.GetLength(0) - 1) * (heightData.GetLength(1) - 1) * 2 * 3];

            int counter = 0;

            for (int j = 0; j < heightData.GetLength(1) - 1; j++)
            {
                for (int i = 0; i < heightData.GetLength(0) - 1; i++)
                {
                    int topLeft = i + j * heightData.GetLength(0);
                    int topRight = i + 1 + j * heightData.GetLength(0);
                    int lowerLeft = i + (j + 1) * heightData.GetLength(0);
                    int lowerRight = i + 1 + (j + 1) * heightData.GetLength(0);

                    // Both triangles of a cell list their corners in the same winding order.
                    indices[counter++] = topLeft;
                    indices[counter++] = topRight;
                    indices[counter++] = lowerLeft;

                    indices[counter++] = topRight;
                    indices[counter++] = lowerRight;
                    indices[counter++] = lowerLeft;
                }
            }
        }

        /// <summary>
        /// Each triangle's unnormalised cross product is added to its three vertices, and the sums
        /// are normalised. Shared vertices therefore get smooth normals in which larger triangles
        /// count more. Example for a flat cell: side1 = (0,0,-1) and side2 = (-1,0,0) give a normal
        /// of (0,1,0), pointing up.
        /// </summary>
        protected void CalculateNormals()
        {
            for (int i = 0; i < vertices.Length; i++)
            {
                // The sums below use +=, so the normals must start at zero.
                vertices[i].Normal = new Vector3(0, 0, 0);
            }

            for (int i = 0; i < indices.Length / 3; i++)
            {
                int index1 = indices[i * 3];
                int index2 = indices[i * 3 + 1];
                int index3 = indices[i * 3 + 2];

                Vector3 side1 = vertices[index1].Position - vertices[index3].Position;
                Vector3 side2 = vertices[index1].Position - vertices[index2].Position;
                Vector3 normal = Vector3.Cross(side1, side2);

                vertices[index1].Normal += normal;
                vertices[index2].Normal += normal;
                vertices[index3].Normal += normal;
            }

            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i].Normal.Normalize();
            }
        }

        // Helpers to extract height data from map-images
        public static float[,] GetHeightData(Texture2D map, float ratio = 1f)
        {
            // Get the map data (single dimension)
            Color[] heights = new Color[map.Width * map.Height];
            // GetData fills the array row by row, so pixel (x, y) lands at x + y*Width.
            map.GetData<Color>(heights);

            // Allocate our array that we will return
            float[,] heightMap = new float[map.Width, map.Height];

            // Pull from that array and put it into our map
            for (int x = 0; x < map.Width; x++)
                for (int y = 0; y < map.Height; y++)
                {
                    // Only the red channel is used; for example R = 128 with ratio 0.5 gives a
                    // height of 64.
                    heightMap[x, y] = heights[x + (y * map.Width)].R * ratio;
                }

            // All done!
            return heightMap;
        }
    }
}
