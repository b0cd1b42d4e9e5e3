using Microsoft.Xna.Framework;
using GarageGames.Torque.GameUtil;
using GarageGames.Torque.Core;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;

namespace PlatformerStarter
{
    /// <summary>
    /// This is the spawn point class that works with the checkpoint system.
    /// </summary>
    [TorqueXmlSchemaType]
    public class SpawnPoint_Component : CheckpointSystemSpawnPointComponent
    {
        /// <summary>
        /// Held in milliseconds. The default of 500 equals a half-second timeout, and the
        /// SpawnTimeout setter overwrites it with seconds times 1000.
        /// </summary>
        protected float _spawnTimeout = 500.000f;
        /// <summary>
        /// Starts far in the past so the first Spawn call passes the timeout test at once.
        /// </summary>
        protected float _lastSpawnTime = -100000.000f;

        #region Public Properties

        [TorqueXmlSchemaType(DefaultValue = "1")]
        public int SpawnLimit
        {
            get { return _spawnLimit; }
            set { _spawnLimit = value; }
        }
        [TorqueXmlSchemaType(DefaultValue = "1")]
        public float SpawnTimeout
        {
            get { return _spawnTimeout; }
            set
            {
                // The setter takes seconds and stores milliseconds, so the getter returns
                // milliseconds and a value read back is 1000 times larger. For example, setting 2
                // makes the getter return 2000.
                _spawnTimeout = value * 1000;
                // Puts the last spawn exactly one timeout before time zero, so the first spawn is
                // ready as soon as TorqueTime is above zero. With 2 seconds this is -2000, and at
                // curTime 1 the difference 2001 exceeds 2000.
                _lastSpawnTime = - value * 1000;
            }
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
            // A player target is replaced each tick with the current player actor, so the spawn
            // point follows the live player after a respawn replaces the player object.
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
            // Both the count limit and the cooldown must allow it. With a limit of 1, only one
            // object is ever spawned until _spawnCount is reset elsewhere.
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
                // Pooled objects keep their components, so the template must already carry the
                // SpawnedObjectComponent. The existing component is reused and pointed at this
                // spawn point.
                if (newSpawnObject.PoolWithComponents || comp != null)
                {
                    Assert.Fatal(comp != null, "When using spawn points to spawn objects with PoolWithComponents turned on, the SpawnedObjectComponent " +
                        "must already be present on the temlate object.");

                    // Marks a checkpoint-aware spawned object as recoverable, so the checkpoint
                    // system can bring it back.
                    if (comp is CheckpointSystemSpawnedObjectComponent)
                        (comp as CheckpointSystemSpawnedObjectComponent).Recover = true;

                    comp.SpawnPoint = this;
                }
                else
                {
                    // Without a preset component, a fresh one is supplied by the base class and
                    // attached before registration.
                    SpawnedObjectComponent spawnComp = _getSpawnedComponent();
                    newSpawnObject.Components.AddComponent(spawnComp);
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
