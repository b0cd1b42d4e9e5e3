/*
 * Clones a template scene object at the owner's position when the listener's events newly trigger.
 * The trigger response only raises a flag. The component is also registered for ticks, and on the
 * next ProcessTick it clears the flag and spawns, so the clone is created during a tick rather
 * than during event dispatch. SpawnObject copies the owner's position and rotation onto the clone,
 * sets PlatformerData.SpawnedObjectType on it and registers it with the object database. It then
 * optionally launches the clone along SpawnDirection scaled by SpawnForce and plays the first
 * SpawnSound entry.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using GarageGames.Torque.Core;
using GarageGames.Torque.Core.Xml;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using GarageGames.Torque.PlatformerFramework;

namespace PlatformerStarter {
    [TorqueXmlSchemaType]
    [TorqueXmlSchemaField(Name = "ReTriggered", Export = false)]
    [TorqueXmlSchemaField(Name = "UnTriggered", Export = false)]
    [TorqueXmlSchemaField(Name = "OnTriggered", Export = false)]
    [TorqueXmlSchemaField(Name = "TriggerWhenALLEventsRaised", Export = false)]
    public class Event_SpawnObjectListener : Event_ListenerComponent, ITickObject {
        #region InternalData
        /// <summary>
        /// SpawnObject plays only index 0.
        /// </summary>
        protected List<string>      _spawnSound = new List<string>(1);
        /// <summary>
        /// The owner, set at registration. Each clone takes its position and rotation from it.
        /// </summary>
        protected T2DSceneObject   _sceneObject = null;
        protected T2DSceneObject   _spawnObject = null;
        protected Vector2          _spawnDirection;
        protected float            _spawnForce;
        /// <summary>
        /// Pending-spawn flag, set by StartSpawnObject and cleared by ProcessTick.
        /// </summary>
        protected bool             _bSpawn = false;
        #endregion

        /// <summary>
        /// What we are spawning
        /// </summary>
        public T2DSceneObject SceneObjectToSpawn { get { return _spawnObject; } set { _spawnObject = value; } }
        /// <summary>
        /// The direction of the object when spawned
        /// </summary>
        public Vector2 SpawnDirection { get { return _spawnDirection; } set { _spawnDirection = value; } }
        /// <summary>
        /// How fast to launch the object when spawned
        /// </summary>
        public float SpawnForce { get { return _spawnForce; } set { _spawnForce = value; } }
        /// <summary>
        /// The sound to play when the object spawns
        /// </summary>
        [TorqueXmlSchemaType(DefaultValue = "")]
        public List<string> SpawnSound { get { return _spawnSound; } set { _spawnSound = value; } }

        #region Response Delegates from stock events.
        public static EventResponseDelegate SpawnSceneObject { get { return OnSpawnSceneObject; } }

        public static void OnSpawnSceneObject(IEvent_ListenerComponent self) {
            T2DSceneObject obj = (self as Event_SpawnObjectListener).Owner as T2DSceneObject;
            // _sceneObject is the same owner cast, and SpawnObject dereferences it, so an owner
            // that is not a scene object gets no spawn.
            if (obj == null) { return; }
            (self as Event_SpawnObjectListener).StartSpawnObject();
        }
        #endregion

        public void StartSpawnObject() {
            // Only marks the spawn for the next ProcessTick, so several starts before it runs
            // spawn once.
            _bSpawn = true;
        }

        public void SpawnObject() {
            if (_spawnObject == null) { return; }

            T2DSceneObject scene_obj = _spawnObject.Clone() as T2DSceneObject;
            scene_obj.Position = _sceneObject.Position;
            scene_obj.Rotation = _sceneObject.Rotation;

            scene_obj.SetObjectType(PlatformerData.SpawnedObjectType, true);
            TorqueObjectDatabase.Instance.Register(scene_obj);

            // Both a nonzero direction and a nonzero force are needed. For example, direction
            // (1,0) with force 5 gives velocity (5,0), while force 0 leaves Velocity untouched.
            if (SpawnDirection != Vector2.Zero && SpawnForce != 0) {
                scene_obj.Physics.Velocity = (SpawnDirection * SpawnForce);
            }
            if (_spawnSound.Count == 0) { return; }
            if (_spawnSound[0] != "") { SoundManager.Instance.PlaySound("data\\sounds\\general", _spawnSound[0]); }
        }

        /// <summary>
        /// Copy this object
        /// </summary>
        /// <param name="obj"></param>
        public override void CopyTo(TorqueComponent obj) {
            base.CopyTo(obj);
            Event_SpawnObjectListener copy = obj as Event_SpawnObjectListener;
            copy.SceneObjectToSpawn = this.SceneObjectToSpawn;
            copy.SpawnForce = this.SpawnForce;
            // SceneObjectToSpawn and SpawnSound are assigned by reference, so copies clone the
            // same template and read the same sound list.
            copy.SpawnSound = this.SpawnSound;
            copy.SpawnDirection = this.SpawnDirection;
        }

        #region Internal Funcs
        protected override bool _OnRegister(TorqueObject owner) {
            _sceneObject = owner as T2DSceneObject;
            // Ticks for the life of the component; ProcessTick spawns only when started.
            ProcessList.Instance.AddTickCallback(Owner, this);
            // This replaces any configured OnTriggered before the base registration adds the
            // listener to the event manager.
            OnTriggered = SpawnSceneObject;
            return base._OnRegister(owner);
        }
        #endregion
        #region Public ITickObject
        public void InterpolateTick(float k) { }

        public void ProcessTick(Move move, float dt) {
            // The flag is cleared first, so this fires once per trigger.
            if (!_bSpawn) { return; }
            _bSpawn = false;
            SpawnObject();
        }
        #endregion
    }
}
