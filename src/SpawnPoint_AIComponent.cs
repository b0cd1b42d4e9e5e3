using Microsoft.Xna.Framework;
using GarageGames.Torque.GameUtil;
using GarageGames.Torque.Core;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;

namespace PlatformerStarter
{
    /// <summary>
    /// This is the AI spawn point class, which also passes its world limits on to spawned objects.
    /// </summary>
    [TorqueXmlSchemaType]
    public class SpawnPoint_AIComponent : SpawnPoint_Component
    {
        /// <summary>
        /// A new empty scene object is created per instance and is replaced when a path node is
        /// assigned.
        /// </summary>
        protected T2DSceneObject _pathNode = new T2DSceneObject();

        #region Public Properties

        public T2DSceneObject PathNodeObject
        {
            get { return _pathNode; }
            set { _pathNode = value; }
        }
        #endregion

        /// <summary>
        /// ProcessTick
        /// </summary>
        /// <param name="move"></param>
        /// <param name="elapsed"></param>
        public override void ProcessTick(Move move, float elapsed)
        {
            if (Target == null)
                return;
            // Keeps the target aimed at the current player actor, the same as in the base spawn
            // point.
            if (Target.TestObjectType(PlatformerData.PlayerObjectType))
                Target = Game.Instance.GetPlayerActor(false);
            base.ProcessTick(move, elapsed);
        }

        /// <summary>
        /// Spawn
        /// Spawn objects if ready to spawn
        /// </summary>
        public override void Spawn()
        {
            if (SpawnObject == null)
                return;

            float curTime = GarageGames.Torque.XNA.TorqueEngineComponent.Instance.TorqueTime;
            // The same count and cooldown test as SpawnPoint_Component, using the milliseconds set
            // through SpawnTimeout.
            if ((_spawnCount < _spawnLimit) && (curTime - _lastSpawnTime > _spawnTimeout))
            {
                _lastSpawnTime = curTime;

                _spawnCount++;
                //Create a clone of our spawn template
                T2DSceneObject newSpawnObject = SpawnObject.Clone() as T2DSceneObject;

                // Move it to the spawn component location and give it a SpawnedObjectComponent.
                newSpawnObject.Position = SceneObject.Position;

                // If the spawn object component was not already added to the spawn object then create
                // one and add it before registering the object.  This can allow a designer to preset 
                // caching values in the spawned objects SpawnedObjectComponent that will then work across
                // all spawned instances.
                SpawnedObjectComponent comp = newSpawnObject.Components.FindComponent<SpawnedObjectComponent>();
                // The same component rule as the base Spawn: pooled or preset components are
                // reused, and otherwise one is added.
                if (newSpawnObject.PoolWithComponents || comp != null)
                {
                    Assert.Fatal(comp != null, "When using spawn points to spawn objects with PoolWithComponents turned on, the SpawnedObjectComponent " +
                        "must already be present on the temlate object.");

                    if (comp is CheckpointSystemSpawnedObjectComponent)
                        (comp as CheckpointSystemSpawnedObjectComponent).Recover = true;

                    comp.SpawnPoint = this;
                }
                else
                {
                    SpawnedObjectComponent spawnComp = _getSpawnedComponent();
                    newSpawnObject.Components.AddComponent(spawnComp);
                }

                //Copy over this-object's world limits to new object
                if (SceneObject.WorldLimit != null)
                {
                    // A new component holding a copy of this spawn point's world limit settings.
                    T2DWorldLimitComponent t2dwlcomp = new T2DWorldLimitComponent();
                    SceneObject.WorldLimit.CopyTo(t2dwlcomp);
                    if (newSpawnObject.WorldLimit != null)
                    {
                        // When the clone already has a world limit, only the move limits are
                        // copied into it, and its other limit settings are kept.
                        newSpawnObject.Components.FindComponent<T2DWorldLimitComponent>().MoveLimitMax = t2dwlcomp.MoveLimitMax;                        
                        newSpawnObject.Components.FindComponent<T2DWorldLimitComponent>().MoveLimitMin = t2dwlcomp.MoveLimitMin;
                    }
                    else
                    {
                        // Otherwise the copy is added to the spawned object.
                        newSpawnObject.Components.AddComponent(t2dwlcomp);
 
                    }
                }

                //Add the new spawnObject to the spawned list.
                SpawnedObjects.Add(newSpawnObject);

                // Set the ObjectType to SpawnedObject
                newSpawnObject.SetObjectType(PlatformerData.SpawnedObjectType, true);

                //Register our new object.
                TorqueObjectDatabase.Instance.Register(newSpawnObject);

            }
        }

        /// <summary>
        /// Registers this spawn point with the checkpoint manager.
        /// </summary>
        /// <param name="owner">The spawn point object.</param>
        /// <returns>True if the component was succesfully registered.</returns>
        protected override bool _OnRegister(TorqueObject owner)
        {
            // Call the base register.
            if (!base._OnRegister(owner))
                return false;

            // Register with checkpoint manager.
            CheckpointManager.Instance.RegisterSpawnPoint(this);

            return true;
        }
    }
}
