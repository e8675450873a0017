using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Elmerel.Xna;
using Elmerel.Xna.FirstPerson;
using Xunit;

namespace Elmerel.Testing3D.Tests
{
    /// <summary>
    /// The rules that the jobs rest on, on parts that need no running game.
    /// </summary>
    public class RuleTests
    {
        private sealed class Grid : Terrain
        {
            public Grid(float[,] heights) : base(null, heights, "Textures/Grass")
            {
            }

            public VertexPositionNormalTexture[] Vertices { get { return vertices; } }
            public int[] Indices { get { return indices; } }
        }

        [Fact]
        public void TerrainMakesTwoTrianglesACellWithNormalsOffTheSlope()
        {
            // Three samples along x, two along z, rising one unit with each step in x.
            Grid grid = new Grid(new float[,] { { 0, 0 }, { 1, 1 }, { 2, 2 } });

            Assert.Equal(new Vector3(1, 1, 1), grid.Vertices[1 + 1 * 3].Position);
            Assert.Equal(new[] { 0, 1, 3, 1, 4, 3, 1, 2, 4, 2, 5, 4 }, grid.Indices);
            Vector3 up = Vector3.Normalize(new Vector3(-1, 1, 0));
            Assert.All(grid.Vertices, vertex => Assert.True(Vector3.Distance(up, vertex.Normal) < 1e-5f, vertex.Normal.ToString()));
        }

        [Fact]
        public void CameraWrapsYaw()
        {
            Camera camera = new Camera(null);
            camera.Yaw = MathHelper.ToRadians(270);
            Assert.Equal(MathHelper.ToRadians(-90), camera.Yaw, 5);
        }
    }
}
