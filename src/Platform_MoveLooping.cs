using System;
using System.Collections.Generic;
using GarageGames.Torque.Core;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.T2D;
using GarageGames.Torque.Util;
using Microsoft.Xna.Framework;

using GarageGames.Torque.Sim;
using Microsoft.Xna.Framework.Input;


namespace PlatformerStarter
{
   [TorqueXmlSchemaDependency(Type = typeof(T2DPhysicsComponent))]
   [TorqueXmlSchemaType]
   public class Platform_MoveLooping : MoveComponent, IEvent_ListenerComponent
    {
        #region Public Types

        public class PlatformPathNode
        {
            private Vector2 _position;
            private bool _relativeToPrevious;
            private float _timeToDestination;

            public Vector2 Position
            {
                set { _position = value; }
                get { return _position; }
            }

            [TorqueXmlSchemaType(DefaultValue="1")]
            public bool RelativeToPrevious
            {
                set { _relativeToPrevious = value; }
                get { return _relativeToPrevious; }
            }
            
            [TorqueXmlSchemaType(DefaultValue="5")]
            public float TimeToDestination
            {
                set { _timeToDestination = value; }
                get { return _timeToDestination; }
            }
        }

        /// <summary>
        /// Defines what our platform should do when they are initialized.
        /// </summary>
        public enum InitType
        {
            /// <summary>
            /// Start moving as soon as the scene is loaded.
            /// </summary>
            StartRunning = 1,
            
            /// <summary>
            /// Wait until an actor lands on the platform to begin moving.
            /// </summary>
            WaitForActorLand,
            
            /// <summary>
            /// Wait until an event tigger to begin moving.
            /// </summary>
            WaitForEventTrigger,
        }



        #endregion

        #region Public Properties

        /// <summary>
        /// The path through which the platform will travel.
        /// </summary>
        [TorqueCloneIgnore]
        public List<PlatformPathNode> Path
        {
            set { _path = value; }
            get { return _path; }
        }

        public InitType StartType
        {
            set { _startType = value; }
            get { return _startType; }
        }

        public bool ToggleOnTrigger
        {
            set { _toggle = value; }
            get { return _toggle; }
        }

	    public List<string> Events
	    {
		    get { return _listEvents; }
		    set { _listEvents = value; }
	    }

	    public bool TriggerWhenALLEventsRaised
	    {
		    get { return _triggerWhenAllEventsRaised; }
		    set { _triggerWhenAllEventsRaised = value; }
	    }


	    public bool IsRunning
        {
            get { return _running; }
        }

		#endregion



		#region Public Functions

		/// <summary>
		/// Until the first move, only WaitForEventTrigger platforms react to events. A passing
		/// trigger starts a stopped platform; with ToggleOnTrigger it also stops a running one.
		/// </summary>
		public virtual void RespondToEvents(Queue<string> raisedEvents)
		{
			if (_firstMove && _startType != InitType.WaitForEventTrigger)
				return;

			// In all-events mode the check starts true and fails on any missing event; otherwise
			// it starts false and passes on any match. With an empty Events list, all-events mode
			// passes on any non-empty queue and the other mode never passes.
			bool passed = _triggerWhenAllEventsRaised;


			// An empty queue never triggers.
			if (raisedEvents.Count > 0)
			{
				if (_triggerWhenAllEventsRaised)
				{
					// make sure each event is in the queue. If not, then we shouldn't be triggered
					foreach (string evtStr in _listEvents)
					{
						if (!raisedEvents.Contains(evtStr))
						{
							passed = false;
							break;
						}
					}
				}
				else
				{
					foreach (string evtStr in _listEvents)
					{
						// we only need to go through until we find one of our listener events is a match, then we know we should be triggered
						if (raisedEvents.Contains(evtStr))
						{
							passed = true;
							break;
						}
					}

				}
			}
			else
			{
				passed = false;
			}

			if (passed)
			{
				if (!IsRunning)
				{
					Start();
				}
				else if (_toggle)
				{
					Stop();
					this._paused = true;
				}
			}
		}



		public string[] GetRespondingEvents()
		{
			return _listEvents.ToArray();
		}

        /// <summary>
        /// Causes the platform to start moving along its path.
        /// </summary>
        public virtual void Start()
        {
            // An empty path leaves the platform idle with _firstMove still true.
            if (_path.Count == 0)
            {
                return;
            }

	        _firstMove = false;
	        _paused = false;
            _running = true;
            _travelToCurrentNode();

			if (!_sceneObject.TestObjectType(GarageGames.Torque.PlatformerFramework.PlatformerData.PlatformObjectType))
				return;



			GarageGames.Torque.PlatformerFramework.SolidPlatformComponent solidPlatformComponent = _sceneObject.Components.FindComponent<GarageGames.Torque.PlatformerFramework.SolidPlatformComponent>();
			if (solidPlatformComponent == null)
				return;
			if (solidPlatformComponent.PlatformInUse)
				solidPlatformComponent.PlatformWarped();
        }

        /// <summary>
        /// Causes the platform to stop moving.
        /// </summary>
        public virtual void Stop()
        {
            if (_path.Count == 0)
            {
                return;
            }

            _running = false;
            // _preUpdate skips a stopped platform, so without clearing the velocity here the
            // physics would keep moving it.
            _sceneObject.Physics.Velocity = Vector2.Zero;
        }

        /// <summary>
        /// Responds when an actor has landed on the platform.
        /// </summary>
        /// <param name="actor">The actor that has landed on this platform.</param>
        public virtual void ActorLanded(ActorComponent actor)
        {
            if (actor == null)
            {
                return;
            }

            // Only the player starts a WaitForActorLand platform, and only while it is stopped.
            // Without ToggleOnTrigger the platform then stops listening for events.
            if (actor.Actor.TestObjectType(PlatformerData.PlayerObjectType) && 
                _startType == InitType.WaitForActorLand && 
                !IsRunning)
            {
                Start();
                if (!_toggle)
                    Game.Instance.EventManager.UnregisterListener(this);
            }
        }

        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);

            Platform_MoveLooping component = obj as Platform_MoveLooping;
            component.Events = this.Events;
            component.TriggerWhenALLEventsRaised = this.TriggerWhenALLEventsRaised;
            component.StartType = this.StartType;
            component.ToggleOnTrigger = this.ToggleOnTrigger;
            //Ok, the reason we do this deep copy here, rather then the _path = ((PlatformMoveLooping)obj).Path is because
            //two different instances of our level file could end up with a reference toward the same actual list - so if we
            //are doing any kind of runtime modification of our values that does a clone like this, we want to make sure that
            //we are actually creating a new list.
            component.Path = new List<PlatformPathNode>(this._path);
        }

        #endregion

        #region Protected Member Functions

        protected override void _preUpdate(float elapsed)
        {
            if (!_running)
            {
                return;
            }

            // Arrival means within 1 unit of the destination, or within this tick's step so a fast
            // platform cannot pass it; _reachedNode then snaps the position exactly.
            if (Vector2.Distance(_destination, _sceneObject.Position) < Math.Max(1f, _sceneObject.Physics.Velocity.Length() * elapsed))
            {
                _arrived = true;
            }
        }

        protected override void _postUpdate(float elapsed)
        {
            // Arrival flagged in _preUpdate is handled here.
            if (_arrived)
            {
                _reachedNode();
            }
        }

        /// <summary>
        /// Causes the platform to start traveling toward the next path node that it has been assigned.
        /// </summary>
        protected virtual void _travelToCurrentNode()
        {
            if (!_running)
            {
                return;
            }

            _arrived = false;

            // -1 means no node has been reached yet, so the first trip leaves from the registered
            // start position.
            if (_lastPathNode == -1)
            {
                _source = _startPosition;
            }
            else
            {
                _source = _lastNodePosition();
            }

            _destination = _currentNodePosition();

            // A zero time places the platform at once and avoids dividing by zero. With the
            // distance now 0, _preUpdate flags arrival on the next tick and the path advances.
            if (_path[_currentPathNode].TimeToDestination == 0.0f)
            {
                // Instant move
                _sceneObject.Position = _destination;
                return;
            }

            // Assign the appropriate velocity.
            _sceneObject.Physics.Velocity = (_destination - _source) / _path[_currentPathNode].TimeToDestination;
        }

        /// <summary>
        /// Returns the position of the current path node.
        /// </summary>
        /// <returns></returns>
        protected virtual Vector2 _currentNodePosition()
        {
            // Absolute nodes are offsets from the registered start. Relative nodes are offsets
            // from _source, so _source must hold this trip's start before this is called. An index
            // past the end yields Vector2.Zero.
            if (_currentPathNode >= _path.Count)
            {
                return Vector2.Zero;
            }
                
            if (_path[_currentPathNode].RelativeToPrevious == false)
            {
                return ( _startPosition + _path[_currentPathNode].Position);
            }
            
            return (_source + _path[_currentPathNode].Position);
        }
        
        /// <summary>
        /// Returns the position of the last path node.
        /// </summary>
        /// <returns></returns>
        protected virtual Vector2 _lastNodePosition()
        {
            if (_lastPathNode >= _path.Count)
            {
                return Vector2.Zero;
            }
                
            if (_path[_lastPathNode].RelativeToPrevious == false)
            {
                return (_startPosition + _path[_lastPathNode].Position);
            }
            
            return _source;
        }

        /// <summary>
        /// Responds when the platform reaches a target node in its path.
        /// </summary>
        protected virtual void _reachedNode()
        {
            if (!_running)
            {
                return;
            }

            // Zero out our velocity, set our position to be appropriate, and go back into the "PreUpdate" state.
            _sceneObject.Physics.Velocity = Vector2.Zero;
            _sceneObject.Position = _destination;
            // Recorded before advancing so the next trip can take its source from this node.
            _lastPathNode = _currentPathNode;
            _source = _destination;

            // Advance the appropriate path node (accounting for our wrapping).
	        if (_currentPathNode < _path.Count - 1)
	        {
				_currentPathNode++;
				_travelToCurrentNode();
			}
	        else if (_currentPathNode >= _path.Count - 1)
	        {
				_currentPathNode = 0;
		        _travelToCurrentNode();
	        }
            else
            {
                _running = false;
            }

			if (!_sceneObject.TestObjectType(GarageGames.Torque.PlatformerFramework.PlatformerData.PlatformObjectType))
				return;



			GarageGames.Torque.PlatformerFramework.SolidPlatformComponent solidPlatformComponent = _sceneObject.Components.FindComponent<GarageGames.Torque.PlatformerFramework.SolidPlatformComponent>();
			if (solidPlatformComponent == null)
				return;
			if (solidPlatformComponent.PlatformInUse)
				solidPlatformComponent.PlatformWarped();
        }
        
        /// <summary>
        /// Registers our callback set.
        /// </summary>
        /// <returns></returns>
        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
                return false;

            _platform = owner as T2DSceneObject;
            _platform.CreateWithPhysics = true;
            // InverseMass 0 makes the physics treat the platform as immovable, so collisions
            // cannot push it off its path.
            _platform.Physics.InverseMass = 0;
            _platform.Physics.Velocity = Vector2.Zero;


            // All absolute node positions are measured from where the platform sits at
            // registration.
            _startPosition = _sceneObject.Position;

            if (_platform.Components.FindComponent<SolidPlatformComponent>() == null)
            {
                _platform.CollisionsEnabled = false;
                _platform.Collision.CollidesWith = TorqueObjectType.NoObjects;
            }

            _platform.Collision.ResolveCollision = null;
         
            _currentPathNode = 0;
            _destination = _startPosition;

            // Any start type other than StartRunning waits instead of starting. Those types, and
            // any toggling platform, listen for events. Example: StartRunning with ToggleOnTrigger
            // starts at once and also listens, so an event can pause it.
            if (_startType != InitType.StartRunning || _toggle)
            {
                if (_startType != InitType.StartRunning)
                {
                    _runOnInit = false;
                }

                Game.Instance.EventManager.RegisterListener(this);
            }

            if (_runOnInit)
            {
                Start();
            }
            else
            {
                _running = false;
            }

            return true;
        }

        #endregion

        #region Protected Members

        protected T2DSceneObject _platform;
        protected List<PlatformPathNode> _path = new List<PlatformPathNode>();
        protected int _currentPathNode;
        protected Vector2 _source = Vector2.Zero;
        protected Vector2 _destination = Vector2.Zero;
        protected Vector2 _startPosition = Vector2.Zero;
        protected bool _arrived;
        protected bool _running;
        /// <summary>
        /// Stays -1 until the first node is reached.
        /// </summary>
        protected int _lastPathNode = -1;

        protected List<string> _listEvents = new List<string>();
        protected bool _triggerWhenAllEventsRaised;
        protected InitType _startType;

        protected bool _runOnInit = true;
        protected bool _toggle;
	    protected bool _paused;
	    protected bool _firstMove = true;
        #endregion
    }
}
