// Stand-in for the BEPUphysics engine (see README.md): a plain fixed step with gravity, damping,
// ground contact on terrains and overlap events between entities, written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using BEPUphysics.Collidables;
using BEPUphysics.Entities;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.PositionUpdating;

namespace BEPUphysics
{
    public class ForceUpdater
    {
        public Vector3 Gravity { get; set; }
    }

    public class Space
    {
        private const float TimeStep = 1f / 60f;
        // Coefficient of the friction that slows an entity resting on a terrain.
        private const float Friction = 1f;

        private readonly List<Entity> entities = new List<Entity>();
        private readonly List<Terrain> terrains = new List<Terrain>();
        private HashSet<(Entity, Entity)> overlapping = new HashSet<(Entity, Entity)>();

        public IReadOnlyList<Entity> Entities { get { return entities; } }

        public ForceUpdater ForceUpdater { get; } = new ForceUpdater();

        public void Add(Entity entity) { entities.Add(entity); }

        public void Add(Terrain terrain) { terrains.Add(terrain); }

        public void Remove(Entity entity) { entities.Remove(entity); }

        /// <summary>
        /// Advances the space by one step of 1/60 s.
        /// </summary>
        public void Update()
        {
            Dictionary<Entity, BoundingBox> swept = new Dictionary<Entity, BoundingBox>();
            foreach (Entity entity in entities)
            {
                BoundingBox start = entity.Bounds;
                if (entity.Mass > 0)
                    Integrate(entity);
                swept[entity] = entity.PositionUpdateMode == PositionUpdateMode.Continuous
                    ? BoundingBox.CreateMerged(start, entity.Bounds) : entity.Bounds;
            }

            HashSet<(Entity, Entity)> now = new HashSet<(Entity, Entity)>();
            for (int a = 0; a < entities.Count; a++)
                for (int b = a + 1; b < entities.Count; b++)
                    if (swept[entities[a]].Intersects(swept[entities[b]]))
                        now.Add((entities[a], entities[b]));

            // Raised after the step, so that a handler may remove entities from the space.
            List<(Entity, Entity)> begun = now.Except(overlapping).ToList();
            overlapping = now;
            foreach ((Entity a, Entity b) in begun)
            {
                CollidablePairHandler pair = new CollidablePairHandler(a.CollisionInformation, b.CollisionInformation);
                a.CollisionInformation.Events.RaiseInitialCollisionDetected(a.CollisionInformation, b.CollisionInformation, pair);
                b.CollisionInformation.Events.RaiseInitialCollisionDetected(b.CollisionInformation, a.CollisionInformation, pair);
            }
        }

        private void Integrate(Entity entity)
        {
            Vector3 velocity = (entity.LinearVelocity + ForceUpdater.Gravity * TimeStep)
                * (float)Math.Pow(1 - entity.LinearDamping, TimeStep);
            entity.Position += velocity * TimeStep;

            foreach (Terrain terrain in terrains)
            {
                float? ground = terrain.GetGroundHeight(entity.Position);
                float bottom = entity.Position.Y + entity.LocalBounds.Min.Y;
                if (ground == null || bottom > ground)
                    continue;

                // Lifted onto the ground, without its downward speed; friction slows it there.
                entity.Position += Vector3.Up * (ground.Value - bottom);
                velocity.Y = Math.Max(velocity.Y, 0);
                Vector3 sliding = new Vector3(velocity.X, 0, velocity.Z);
                float loss = Friction * ForceUpdater.Gravity.Length() * TimeStep;
                sliding = sliding.Length() > loss ? sliding * (1 - loss / sliding.Length()) : Vector3.Zero;
                velocity = new Vector3(sliding.X, velocity.Y, sliding.Z);
            }

            entity.LinearVelocity = velocity;
        }
    }
}
