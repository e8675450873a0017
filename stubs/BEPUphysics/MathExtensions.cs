// Stand-in for the BEPUphysics engine (see README.md): transforms, mesh data read from a model, and
// the options that entities take.
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BEPUphysics.MathExtensions
{
    public struct AffineTransform
    {
        internal Matrix Matrix;

        public static AffineTransform Identity
        {
            get { return new AffineTransform(Vector3.One, Quaternion.Identity, Vector3.Zero); }
        }

        public AffineTransform(Vector3 scaling, Quaternion orientation, Vector3 translation)
        {
            Matrix = Matrix.CreateScale(scaling) * Matrix.CreateFromQuaternion(orientation) * Matrix.CreateTranslation(translation);
        }
    }
}

namespace BEPUphysics.DataStructures
{
    public static class TriangleMesh
    {
        /// <summary>
        /// Every mesh part's vertex positions through the model's absolute bone transforms, and
        /// its indices, offset to the part's first vertex in the result.
        /// </summary>
        public static void GetVerticesAndIndicesFromModel(Model model, out Vector3[] vertices, out int[] indices)
        {
            List<Vector3> vertexList = new List<Vector3>();
            List<int> indexList = new List<int>();
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    VertexDeclaration declaration = part.VertexBuffer.VertexDeclaration;
                    int offset = declaration.GetVertexElements().First(e => e.VertexElementUsage == VertexElementUsage.Position).Offset;
                    Vector3[] positions = new Vector3[part.NumVertices];
                    part.VertexBuffer.GetData(part.VertexOffset * declaration.VertexStride + offset, positions, 0, part.NumVertices, declaration.VertexStride);

                    int[] partIndices = new int[part.PrimitiveCount * 3];
                    if (part.IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
                    {
                        short[] shorts = new short[partIndices.Length];
                        part.IndexBuffer.GetData(part.StartIndex * 2, shorts, 0, shorts.Length);
                        partIndices = shorts.Select(index => (int)(ushort)index).ToArray();
                    }
                    else
                    {
                        part.IndexBuffer.GetData(part.StartIndex * 4, partIndices, 0, partIndices.Length);
                    }

                    indexList.AddRange(partIndices.Select(index => index + vertexList.Count));
                    vertexList.AddRange(positions.Select(position => Vector3.Transform(position, transforms[mesh.ParentBone.Index])));
                }
            }

            vertices = vertexList.ToArray();
            indices = indexList.ToArray();
        }
    }
}

namespace BEPUphysics.CollisionShapes
{
    /// <summary>
    /// Only Solid exists in this stub, while BEPUphysics also offers Clockwise, Counterclockwise
    /// and DoubleSided.
    /// </summary>
    public enum MobileMeshSolidity
    {
        Solid
    }
}

namespace BEPUphysics.PositionUpdating
{
    /// <summary>
    /// This stub has no Passive mode, unlike BEPUphysics, which offers Discrete, Passive and
    /// Continuous.
    /// </summary>
    public enum PositionUpdateMode
    {
        Discrete,
        Continuous
    }
}
