// Stand-in for the BEPUphysics engine (see README.md): entities as axis-aligned boxes that move
// without rotation.
using System.Linq;

using Microsoft.Xna.Framework;

using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionShapes;
using BEPUphysics.MathExtensions;
using BEPUphysics.PositionUpdating;

namespace BEPUphysics.Entities
{
    public class Entity
    {
        public Vector3 Position { get; set; }
        public Vector3 LinearVelocity { get; set; }
        public float LinearDamping { get; set; }
        public PositionUpdateMode PositionUpdateMode { get; set; }
        public object Tag { get; set; }
        public EntityCollidable CollisionInformation { get; private set; }

        // An entity without mass is not moved by the space.
        internal float Mass { get; private set; }
        // The bounds relative to Position.
        internal BoundingBox LocalBounds { get; private set; }

        internal BoundingBox Bounds
        {
            get { return new BoundingBox(Position + LocalBounds.Min, Position + LocalBounds.Max); }
        }

        public Matrix WorldTransform
        {
            get { return Matrix.CreateTranslation(Position); }
        }

        protected Entity(Vector3 position, BoundingBox localBounds, float mass)
        {
            Position = position;
            LocalBounds = localBounds;
            Mass = mass;
            CollisionInformation = new EntityCollidable(this);
        }
    }
}

namespace BEPUphysics.Entities.Prefabs
{
    public class Box : Entity
    {
        public Box(Vector3 position, float width, float height, float length, float mass)
            : base(position, new BoundingBox(new Vector3(width, height, length) / -2, new Vector3(width, height, length) / 2), mass)
        {
        }
    }

    public class Sphere : Entity
    {
        /// <summary>
        /// In this stub the sphere collides as a cube with sides of twice the radius, unlike
        /// BEPUphysics, which gives it a round shape.
        /// </summary>
        public Sphere(Vector3 position, float radius, float mass)
            : base(position, new BoundingBox(new Vector3(-radius), new Vector3(radius)), mass)
        {
        }
    }

    public class MobileMesh : Entity
    {
        /// <summary>
        /// The indices and the solidity are ignored here, and collision uses only the box around
        /// the transformed vertices, unlike BEPUphysics, which collides against the mesh's
        /// triangles.
        /// </summary>
        public MobileMesh(Vector3[] vertices, int[] indices, AffineTransform localTransform, MobileMeshSolidity solidity)
            : base(Vector3.Zero, BoundingBox.CreateFromPoints(vertices.Select(v => Vector3.Transform(v, localTransform.Matrix))), 0)
        {
        }
    }
}
