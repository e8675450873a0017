// Stand-in for the BEPUphysics engine (see README.md): collidables, the terrain's ground height and
// the collision event that the space raises.
using System;

using Microsoft.Xna.Framework;

using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities;
using BEPUphysics.MathExtensions;
using BEPUphysics.NarrowPhaseSystems.Pairs;

namespace BEPUphysics.Collidables
{
    public abstract class Collidable
    {
    }

    /// <summary>
    /// Height heights[i, j] stands at x = i, z = j, placed in the world by the transform.
    /// </summary>
    public class Terrain : Collidable
    {
        private readonly float[,] heights;
        private readonly AffineTransform transform;

        public Terrain(float[,] heights, AffineTransform transform)
        {
            this.heights = heights;
            this.transform = transform;
        }

        /// <summary>
        /// The world height of the ground under a point, interpolated between the four heights
        /// around it; null outside the terrain.
        /// </summary>
        internal float? GetGroundHeight(Vector3 position)
        {
            Vector3 local = Vector3.Transform(position, Matrix.Invert(transform.Matrix));
            int width = heights.GetLength(0), length = heights.GetLength(1);
            if (local.X < 0 || local.Z < 0 || local.X > width - 1 || local.Z > length - 1)
                return null;

            int i = Math.Min((int)local.X, width - 2), j = Math.Min((int)local.Z, length - 2);
            float u = local.X - i, v = local.Z - j;
            float height = MathHelper.Lerp(MathHelper.Lerp(heights[i, j], heights[i + 1, j], u),
                MathHelper.Lerp(heights[i, j + 1], heights[i + 1, j + 1], u), v);
            return Vector3.Transform(new Vector3(local.X, height, local.Z), transform.Matrix).Y;
        }
    }
}

namespace BEPUphysics.Collidables.MobileCollidables
{
    public delegate void InitialCollisionDetectedEventHandler(EntityCollidable sender, Collidable other, CollidablePairHandler pair);

    public class ContactEventManager
    {
        public event InitialCollisionDetectedEventHandler InitialCollisionDetected;

        /// <summary>
        /// In this stub the event is raised only by Space.Update, once for each pair of entities
        /// whose bounding boxes start to overlap, rather than from narrow-phase contact detection
        /// as in BEPUphysics.
        /// </summary>
        internal void RaiseInitialCollisionDetected(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            InitialCollisionDetected?.Invoke(sender, other, pair);
        }
    }

    public class EntityCollidable : Collidable
    {
        public Entity Entity { get; private set; }
        public ConvexShape Shape { get; } = new ConvexShape();
        public ContactEventManager Events { get; } = new ContactEventManager();

        public EntityCollidable(Entity entity)
        {
            Entity = entity;
        }
    }
}

namespace BEPUphysics.CollisionShapes.ConvexShapes
{
    public class ConvexShape
    {
        /// <summary>
        /// The margin starts at zero in this stub, whereas BEPUphysics gives a convex shape a small
        /// nonzero default margin.
        /// </summary>
        public float CollisionMargin { get; set; }
    }
}

namespace BEPUphysics.NarrowPhaseSystems.Pairs
{
    public class CollidablePairHandler
    {
        public Collidable CollidableA { get; private set; }
        public Collidable CollidableB { get; private set; }

        public CollidablePairHandler(Collidable collidableA, Collidable collidableB)
        {
            CollidableA = collidableA;
            CollidableB = collidableB;
        }
    }
}
