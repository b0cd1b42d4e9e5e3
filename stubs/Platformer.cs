// Stand-in for the engine's platformer framework (GarageGames.Torque.PlatformerFramework, and the
// GarageGames.Torque.Platformer namespace): the named-state machine (FSM), actors (movement flags,
// gravity, ground contact with platform-type objects, jump and jump-down, climbing, damage, death,
// lives and respawn), the actor animation manager and its states, controllers possessing movers,
// the AI controller and its states, solid platforms, ladders (the game names no ladder type: the
// LadderComponent is what a scene would add), triggers, spawn points and the checkpoint manager.
// Written from the game's calls only.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using GarageGames.Torque.Core;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using GarageGames.Torque.XNA;

namespace GarageGames.Torque.PlatformerFramework
{
    #region Object types

    /// <summary>The object types the platformer classes tag objects with, by name ("enemy" is the one Event_ClearObjectCache asks the database for).</summary>
    public static class PlatformerData
    {
        public static TorqueObjectType ActorObjectType { get { return _type("actor"); } }
        public static TorqueObjectType PlayerObjectType { get { return _type("player"); } }
        public static TorqueObjectType EnemyObjectType { get { return _type("enemy"); } }
        public static TorqueObjectType PlatformObjectType { get { return _type("platform"); } }
        public static TorqueObjectType CollectibleObjectType { get { return _type("collectible"); } }
        public static TorqueObjectType SpawnedObjectType { get { return _type("spawned"); } }
        public static TorqueObjectType ActorTriggerObjectType { get { return _type("actorTrigger"); } }
        public static TorqueObjectType PlayerTriggerObjectType { get { return _type("playerTrigger"); } }
        public static TorqueObjectType EnemyTriggerObjectType { get { return _type("enemyTrigger"); } }
        public static TorqueObjectType DamageTriggerObjecType { get { return _type("damageTrigger"); } }

        /// <summary>Objects with a LadderComponent: actors with climbing on climb them.</summary>
        public static TorqueObjectType LadderObjectType { get { return _type("ladder"); } }

        private static TorqueObjectType _type(string name)
        {
            return TorqueObjectDatabase.Instance.GetObjectType(name);
        }
    }

    #endregion

    #region State machine

    /// <summary>An object run by the FSM: it holds its current and previous state.</summary>
    public interface IFSMObject
    {
        FSMState CurrentState { get; set; }
        FSMState PreviousState { get; set; }
    }

    /// <summary>A named state. Execute returns the name of the state to switch to, or null to stay.</summary>
    public class FSMState
    {
        public string StateName { get; internal set; }

        public virtual void Enter(IFSMObject obj) { }
        public virtual string Execute(IFSMObject obj) { return null; }
        public virtual void Exit(IFSMObject obj) { }
    }

    /// <summary>Keeps each object's states by name and switches between them.</summary>
    public class FSM
    {
        private static readonly FSM _instance = new FSM();
        private readonly ConditionalWeakTable<IFSMObject, Dictionary<string, FSMState>> _states =
            new ConditionalWeakTable<IFSMObject, Dictionary<string, FSMState>>();

        public static FSM Instance { get { return _instance; } }

        /// <summary>Gives the object a new T under the name; a later registration of the name replaces it.</summary>
        public void RegisterState<T>(IFSMObject obj, string name) where T : FSMState, new()
        {
            T state = new T();
            state.StateName = name;
            _states.GetOrCreateValue(obj)[name] = state;
        }

        public FSMState GetState(IFSMObject obj, string name)
        {
            Dictionary<string, FSMState> states;
            FSMState state;
            if (name != null && _states.TryGetValue(obj, out states) && states.TryGetValue(name, out state))
                return state;
            return null;
        }

        /// <summary>Exits the current state and enters the named one (if the object has it).</summary>
        public void SetState(IFSMObject obj, string name)
        {
            FSMState next = GetState(obj, name);
            if (next == null)
                return;
            if (obj.CurrentState != null)
                obj.CurrentState.Exit(obj);
            obj.PreviousState = obj.CurrentState;
            obj.CurrentState = next;
            next.Enter(obj);
        }

        /// <summary>Runs the current state and switches to the state it names.</summary>
        public void Execute(IFSMObject obj)
        {
            if (obj.CurrentState == null)
                return;
            string next = obj.CurrentState.Execute(obj);
            if (next != null)
                SetState(obj, next);
        }
    }

    #endregion

    #region Movers and actors

    /// <summary>A component that moves its scene object: _preUpdate and _postUpdate run around each physics step.</summary>
    public class MoveComponent : TorqueComponent, IT2DPhysicsStep
    {
        protected T2DSceneObject _sceneObject;

        /// <summary>The controller that possesses this mover, or null.</summary>
        public ActorController Controller { get; internal set; }

        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
                return false;
            _sceneObject = owner as T2DSceneObject;
            return true;
        }

        protected virtual void _preUpdate(float elapsed) { }
        protected virtual void _postUpdate(float elapsed) { }

        void IT2DPhysicsStep.PrePhysics(float dt) { _preUpdate(dt); }
        void IT2DPhysicsStep.PostPhysics(float dt) { _postUpdate(dt); }
    }

    /// <summary>
    /// A platformer character. Each physics step it takes ground and ladder contact from the last
    /// collisions with platform- and ladder-type objects, runs its physics state (onGround, inAir:
    /// horizontal speed toward MaxMoveSpeed by the accel / decel fractions, gravity, jump, climbing;
    /// dead, once a dying actor's sprite is hidden) and then its animation manager. Speeds are in
    /// world units per second, Gravity in units per second squared, DamageTimeout and
    /// JumpDownTimeout in seconds.
    /// </summary>
    public class ActorComponent : MoveComponent, IFSMObject
    {
        protected T2DSceneObject _actor;
        protected internal T2DAnimatedSprite _animatedSprite;
        protected ActorAnimationManager _animationManager;

        protected bool _alive;
        protected bool _allowRespawn = true;
        protected float _health;
        protected float _startHealth = 100f;
        protected float _maxHealth = 100f;
        protected float _armor;
        protected int _lives = 3;
        protected float _damageTimeout;
        protected Vector2 _respawnPosition;

        protected internal bool _moveLeft;
        protected internal bool _moveRight;
        protected internal Vector2 _moveSpeed;
        protected internal Vector2 _inheritedVelocity;
        protected internal bool _onGround;
        protected bool _Jumping;
        protected internal bool _Climbing;
        protected Vector2 _platformError;
        protected Vector2 _groundSurfaceNormal = new Vector2(0f, -1f);
        protected Vector2 _groundContactPosition;
        protected float _maxGroundNormalY = -0.707f;

        protected float _maxMoveSpeed = 50f;
        protected float _groundAccel = 0.3f;
        protected float _groundDecel = 0.5f;
        protected float _airAccel = 0.15f;
        protected float _airDecel = 0.05f;
        protected float _gravity = 300f;
        protected float _jumpForce = 135f;
        protected float _climbUpSpeed = 30f;
        protected float _climbDownSpeed = 40f;
        protected float _jumpTimeThreshold = 0.1f;
        protected bool _allowJumpDown;
        protected float _jumpDownTimeout = 0.18f;
        protected float _actorMaxY;

        protected bool _scaleRunAnimBySpeed;
        protected float _minRunAnimSpeedScale;
        protected float _runAnimSpeedScale;

        protected internal T2DAnimationData _idleAnim;
        protected internal T2DAnimationData _runAnim;
        protected T2DAnimationData _jumpAnim;
        protected T2DAnimationData _runJumpAnim;
        protected internal T2DAnimationData _fallAnim;
        protected internal T2DAnimationData _runFallAnim;
        protected internal T2DAnimationData _slideAnim;
        protected internal T2DAnimationData _damageAnim;
        protected T2DAnimationData _dieAnim;
        protected T2DAnimationData _climbIdleAnim;
        protected T2DAnimationData _climbUpAnim;
        protected T2DAnimationData _climbDownAnim;
        protected T2DAnimationData _climbJumpAnim;

        protected internal string _soundBank = "";
        protected internal bool _useAnimationManagerSoundEvents;
        protected internal bool _useAnimationStepSoundList;

        private FSMState _physicsState;
        private FSMState _previousPhysicsState;
        private bool _jumpRequested;
        private T2DSceneObject _groundContact;
        private T2DSceneObject _ladderContact;
        private T2DSceneObject _groundObject;
        private T2DSceneObject _jumpDownPlatform;
        private float _jumpDownTime;
        private bool _jumpDownOverlap;
        private float _lastDamageTime = float.MinValue;
        internal float _lastGroundTime;
        private SolidPlatformComponent _ridingPlatform;

        public ActorComponent()
        {
            _registerPhysicsStates();
            _createAnimationManager();
        }

        #region Properties

        public T2DSceneObject Actor { get { return _actor; } }
        public T2DAnimatedSprite AnimatedSprite { get { return _animatedSprite; } }
        public ActorAnimationManager AnimationManager { get { return _animationManager; } }
        public bool Alive { get { return _alive; } }
        public float Health { get { return _health; } }
        public float StartHealth { get { return _startHealth; } set { _startHealth = value; } }
        public float MaxHealth { get { return _maxHealth; } set { _maxHealth = value; } }
        public float Armor { get { return _armor; } set { _armor = value; } }
        public int Lives { get { return _lives; } set { _lives = value; } }
        public bool AllowRespawn { get { return _allowRespawn; } set { _allowRespawn = value; } }
        public float DamageTimeout { get { return _damageTimeout; } set { _damageTimeout = value; } }

        /// <summary>Where the actor respawns; the position it was registered at unless set.</summary>
        public Vector2 RespawnPosition { get { return _respawnPosition; } set { _respawnPosition = value; } }

        public float MaxMoveSpeed { get { return _maxMoveSpeed; } set { _maxMoveSpeed = value; } }

        /// <summary>Fractions (0..1) of the gap to the target speed closed each step, on the ground and in the air.</summary>
        public float GroundAccel { get { return _groundAccel; } set { _groundAccel = value; } }
        public float GroundDecel { get { return _groundDecel; } set { _groundDecel = value; } }
        public float AirAccel { get { return _airAccel; } set { _airAccel = value; } }
        public float AirDecel { get { return _airDecel; } set { _airDecel = value; } }

        public float Gravity { get { return _gravity; } set { _gravity = value; } }
        public float JumpForce { get { return _jumpForce; } set { _jumpForce = value; } }
        public float ClimbUpSpeed { get { return _climbUpSpeed; } set { _climbUpSpeed = value; } }
        public float ClimbDownSpeed { get { return _climbDownSpeed; } set { _climbDownSpeed = value; } }
        public float JumpTimeThreshold { get { return _jumpTimeThreshold; } set { _jumpTimeThreshold = value; } }
        public bool AllowJumpDown { get { return _allowJumpDown; } set { _allowJumpDown = value; } }
        public float JumpDownTimeout { get { return _jumpDownTimeout; } set { _jumpDownTimeout = value; } }

        /// <summary>The largest contact normal Y (Y grows down) that counts as standing on ground.</summary>
        public float MaxGroundNormalY { get { return _maxGroundNormalY; } set { _maxGroundNormalY = value; } }

        public bool ScaleRunAnimBySpeed { get { return _scaleRunAnimBySpeed; } set { _scaleRunAnimBySpeed = value; } }
        public float MinRunAnimSpeed { get { return _minRunAnimSpeedScale; } set { _minRunAnimSpeedScale = value; } }

        public T2DAnimationData IdleAnim { get { return _idleAnim; } set { _idleAnim = value; } }
        public T2DAnimationData RunAnim { get { return _runAnim; } set { _runAnim = value; } }
        public T2DAnimationData JumpAnim { get { return _jumpAnim; } set { _jumpAnim = value; } }
        public T2DAnimationData RunJumpAnim { get { return _runJumpAnim; } set { _runJumpAnim = value; } }
        public T2DAnimationData FallAnim { get { return _fallAnim; } set { _fallAnim = value; } }
        public T2DAnimationData RunFallAnim { get { return _runFallAnim; } set { _runFallAnim = value; } }
        public T2DAnimationData SlideAnim { get { return _slideAnim; } set { _slideAnim = value; } }
        public T2DAnimationData DamageAnim { get { return _damageAnim; } set { _damageAnim = value; } }
        public T2DAnimationData DieAnim { get { return _dieAnim; } set { _dieAnim = value; } }
        public T2DAnimationData ClimbIdleAnim { get { return _climbIdleAnim; } set { _climbIdleAnim = value; } }
        public T2DAnimationData ClimbUpAnim { get { return _climbUpAnim; } set { _climbUpAnim = value; } }
        public T2DAnimationData ClimbDownAnim { get { return _climbDownAnim; } set { _climbDownAnim = value; } }
        public T2DAnimationData ClimbJumpAnim { get { return _climbJumpAnim; } set { _climbJumpAnim = value; } }

        /// <summary>The actor's half height in world units (the foot level below its centre).</summary>
        protected float _ActorMaxY { get { return _actorMaxY; } }

        FSMState IFSMObject.CurrentState { get { return _physicsState; } set { _physicsState = value; } }
        FSMState IFSMObject.PreviousState { get { return _previousPhysicsState; } set { _previousPhysicsState = value; } }

        #endregion

        #region Movement

        public virtual void MoveLeft()
        {
            _moveLeft = true;
            _moveRight = false;
        }

        public virtual void MoveRight()
        {
            _moveRight = true;
            _moveLeft = false;
        }

        public void HorizontalStop()
        {
            _moveLeft = false;
            _moveRight = false;
        }

        /// <summary>Vertical intent (negative up): grabs and climbs a ladder, read by the climb states.</summary>
        public void MoveUp() { _moveSpeed.Y = -_maxMoveSpeed; }
        public void MoveDown() { _moveSpeed.Y = _maxMoveSpeed; }
        public void VerticalStop() { _moveSpeed.Y = 0f; }

        /// <summary>Jumps at the next physics step if the actor stands on ground or climbs.</summary>
        public virtual void Jump()
        {
            if (_alive && (_onGround || _Climbing))
                _jumpRequested = true;
        }

        /// <summary>With AllowJumpDown, drops through the platform stood on instead of jumping: it is not solid for JumpDownTimeout and while the actor still overlaps it.</summary>
        public virtual void JumpDown()
        {
            if (!_allowJumpDown || !_onGround || _groundObject == null)
                return;
            _jumpRequested = false;
            _jumpDownPlatform = _groundObject;
            _jumpDownTime = TorqueEngineComponent.Instance.TorqueTime;
        }

        /// <summary>Releases the actor from its controller.</summary>
        public void RevertPossession()
        {
            if (Controller != null)
                Controller.UnpossessMover(this);
        }

        #endregion

        #region Damage and death

        public virtual bool TakeDamage(float damage, T2DSceneObject sourceObject)
        {
            return TakeDamage(damage, sourceObject, false);
        }

        /// <summary>Armor soaks up damage first unless ignoreArmor; false when dead or within DamageTimeout of the last hit.</summary>
        public virtual bool TakeDamage(float damage, T2DSceneObject sourceObject, bool ignoreArmor)
        {
            float now = TorqueEngineComponent.Instance.TorqueTime;
            if (!_alive || now - _lastDamageTime < _damageTimeout * 1000f)
                return false;
            _lastDamageTime = now;

            if (!ignoreArmor && damage > 0f && _armor > 0f)
            {
                float absorbed = Math.Min(_armor, damage);
                _armor -= absorbed;
                damage -= absorbed;
            }

            _health -= damage;
            if (_health <= 0f)
            {
                _health = 0f;
                _die(damage, sourceObject);
            }
            else
            {
                _tookDamage(damage, sourceObject);
            }
            return true;
        }

        /// <summary>Adds to health, up to MaxHealth (a negative amount lowers it).</summary>
        public void HealDamage(float amount, T2DSceneObject sourceObject)
        {
            if (_alive)
                _health = Math.Min(_health + amount, _maxHealth);
        }

        public virtual void Kill(T2DSceneObject sourceObject)
        {
            if (!_alive)
                return;
            float damage = _health;
            _health = 0f;
            _die(damage, sourceObject);
        }

        protected virtual void _tookDamage(float damage, T2DSceneObject sourceObject) { }

        /// <summary>The actor stops and loses a life; its physics state turns to dead at the next step.</summary>
        protected virtual void _die(float damage, T2DSceneObject sourceObject)
        {
            _alive = false;
            _lives--;
            _moveSpeed = Vector2.Zero;
            _jumpRequested = false;
        }

        /// <summary>Back alive, visible and at full start health at RespawnPosition while lives remain; with none left respawning is turned off.</summary>
        protected virtual void _respawn()
        {
            if (!_allowRespawn)
                return;
            if (_lives <= 0)
            {
                _allowRespawn = false;
                return;
            }
            _alive = true;
            _health = _startHealth;
            _actor.Position = _respawnPosition;
            _actor.Physics.Velocity = Vector2.Zero;
            _moveSpeed = Vector2.Zero;
            _inheritedVelocity = Vector2.Zero;
            _actor.Visible = true;
        }

        #endregion

        #region Collision

        /// <summary>
        /// Only platform-type objects are solid: their contact is resolved by ResolveActorCollision
        /// and gives ground contact when the normal points up. Anything else (actors, spawned
        /// hitboxes and shots, triggers, pickups) is passed through, so its own callbacks see the overlap.
        /// </summary>
        public virtual void OnCollision(T2DSceneObject ourObject, T2DSceneObject theirObject, T2DCollisionInfo info, ref T2DResolveCollisionDelegate resolve, ref T2DCollisionMaterial physicsMaterial)
        {
            resolve = null;
            if (theirObject.TestObjectType(PlatformerData.LadderObjectType))
                _ladderContact = theirObject;
            if (!theirObject.TestObjectType(PlatformerData.PlatformObjectType))
                return;
            if (theirObject == _jumpDownPlatform)
            {
                _jumpDownOverlap = true;
                return;
            }
            resolve = ResolveActorCollision;
            bool ground = _gravity >= 0f ? info.Normal.Y <= _maxGroundNormalY : info.Normal.Y >= -_maxGroundNormalY;
            if (ground)
            {
                _groundContact = theirObject;
                _groundSurfaceNormal = info.Normal;
            }
        }

        /// <summary>Removes the part of the velocity that moves into the other object.</summary>
        public virtual void ResolveActorCollision(T2DSceneObject ourObject, T2DSceneObject theirObject, ref T2DCollisionInfo info, T2DCollisionMaterial physicsMaterial, bool handleBoth)
        {
            float dot = Vector2.Dot(_actor.Physics.Velocity, info.Normal);
            if (dot < 0f)
                _actor.Physics.Velocity -= dot * info.Normal;
        }

        #endregion

        #region Update

        protected override void _preUpdate(float elapsed)
        {
            base._preUpdate(elapsed);
            _updateGround();
            _updateClimbing();
            FSM.Instance.Execute(this);
            ActorPhysicsState state = _physicsState as ActorPhysicsState;
            if (state != null)
                state.UpdatePhysics(this, elapsed);
            if (_alive && _moveLeft)
                _actor.FlipX = true;
            else if (_alive && _moveRight)
                _actor.FlipX = false;
        }

        protected override void _postUpdate(float elapsed)
        {
            base._postUpdate(elapsed);
            FSM.Instance.Execute(_animationManager);
            _animationManager._updateStepSounds();
        }

        /// <summary>
        /// On a ladder touched in the last collisions, up (or down off the ground) grabs it; the
        /// actor lets go when it leaves the ladder, dies, or reaches the ground climbing down.
        /// </summary>
        protected virtual void _updateClimbing()
        {
            T2DSceneObject ladder = _ladderContact;
            _ladderContact = null;
            if (ladder == null || !_alive)
                _Climbing = false;
            else if (_moveSpeed.Y < 0f || (_moveSpeed.Y > 0f && !_onGround))
                _Climbing = true;
            else if (_onGround)
                _Climbing = false;
        }

        /// <summary>Takes ground contact from the last collisions: riding platforms, inherited velocity, landing.</summary>
        private void _updateGround()
        {
            bool wasOnGround = _onGround;
            T2DSceneObject ground = _groundContact;
            _groundContact = null;
            if (!_jumpDownOverlap && TorqueEngineComponent.Instance.TorqueTime - _jumpDownTime >= _jumpDownTimeout * 1000f)
                _jumpDownPlatform = null;
            _jumpDownOverlap = false;
            if (ground == null && wasOnGround && _standsOn(_groundObject))
                ground = _groundObject;
            _onGround = ground != null;

            SolidPlatformComponent platform = ground != null ? ground.Components.FindComponent<SolidPlatformComponent>() : null;
            if (platform != _ridingPlatform)
            {
                if (_ridingPlatform != null)
                    _ridingPlatform._actors.Remove(this);
                if (platform != null)
                    platform._actors.Add(this);
                _ridingPlatform = platform;
            }

            if (!_onGround)
                return;
            _groundObject = ground;
            _lastGroundTime = TorqueEngineComponent.Instance.TorqueTime;
            _inheritedVelocity = ground.Physics != null ? ground.Physics.Velocity : Vector2.Zero;
            if (!wasOnGround)
            {
                _Jumping = false;
                if (Controller != null)
                    Controller.ActorLanded(this, ground);
            }
        }

        /// <summary>An actor standing still on ground does not sink into it: it stays on it while its feet touch its top.</summary>
        private bool _standsOn(T2DSceneObject ground)
        {
            if (ground == null || !ground.IsRegistered || !ground.CollisionsEnabled || ground == _jumpDownPlatform)
                return false;
            float gap = _gravity >= 0f ? (ground.Position.Y - ground.Size.Y / 2f) - (_actor.Position.Y + _actor.Size.Y / 2f)
                                       : (_actor.Position.Y - _actor.Size.Y / 2f) - (ground.Position.Y + ground.Size.Y / 2f);
            return Math.Abs(gap) < 0.05f && Math.Abs(ground.Position.X - _actor.Position.X) < (ground.Size.X + _actor.Size.X) / 2f;
        }

        /// <summary>
        /// The move speed the step starts with (as the game's states left it) sets the horizontal
        /// velocity; then the move speed closes on the held direction (none while dead) for the
        /// next step. Gravity, though the ground holds an actor on it at the ground's vertical speed;
        /// on the ground the jump; on a ladder the climb speeds.
        /// </summary>
        internal void _updateMovement(float elapsed, bool onGround)
        {
            T2DPhysicsComponent physics = _actor.Physics;
            float vertical = physics.Velocity.Y + _gravity * elapsed;
            if (onGround && (vertical - _inheritedVelocity.Y) * _gravity >= 0f)
                vertical = _inheritedVelocity.Y;
            if (_Climbing)
                vertical = _moveSpeed.Y < 0f ? -_climbUpSpeed : (_moveSpeed.Y > 0f ? _climbDownSpeed : 0f);
            physics.Velocity = new Vector2(_moveSpeed.X + _inheritedVelocity.X, vertical);

            float target = !_alive ? 0f : (_moveRight ? _maxMoveSpeed : (_moveLeft ? -_maxMoveSpeed : 0f));
            float rate = onGround ? (target != 0f ? _groundAccel : _groundDecel) : (target != 0f ? _airAccel : _airDecel);
            _moveSpeed.X += (target - _moveSpeed.X) * MathHelper.Clamp(rate, 0f, 1f);
            _runAnimSpeedScale = Math.Abs(_moveSpeed.X);

            if (_jumpRequested && _Climbing)
            {
                _Climbing = false;
                physics.VelocityY = -_jumpForce;
                _Jumping = true;
                FSM.Instance.SetState(_animationManager, "climbJump");
            }
            else if (_jumpRequested && onGround)
            {
                physics.VelocityY = -_jumpForce;
                _onGround = false;
                _Jumping = true;
                FSM.Instance.SetState(_animationManager, (_moveLeft || _moveRight) ? "runJump" : "jump");
            }
            _jumpRequested = false;
        }

        internal void _platformWarped(Vector2 platformVelocity)
        {
            _inheritedVelocity = platformVelocity;
        }

        #endregion

        #region Setup

        /// <summary>Registers the onGround, inAir and dead physics states.</summary>
        protected virtual void _registerPhysicsStates()
        {
            FSM.Instance.RegisterState<OnGroundState>(this, "onGround");
            FSM.Instance.RegisterState<InAirState>(this, "inAir");
            FSM.Instance.RegisterState<DeadState>(this, "dead");
        }

        protected virtual void _createAnimationManager()
        {
            _animationManager = new ActorAnimationManager(this);
        }

        protected virtual void _initAnimationManager() { }

        /// <summary>
        /// Tags the owner as an actor, hooks OnCollision (which hands out the resolve per contact),
        /// makes it collide with platforms and starts it in the air. Health is left as the subclass set it.
        /// </summary>
        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
                return false;
            _actor = owner as T2DSceneObject;
            _animatedSprite = owner as T2DAnimatedSprite;
            _alive = true;
            _actorMaxY = _actor.Size.Y / 2f;
            if (_respawnPosition == Vector2.Zero)
                _respawnPosition = _actor.Position;
            if (_actor.Physics != null)
                _moveSpeed.X = _actor.Physics.Velocity.X;

            _actor.SetObjectType(PlatformerData.ActorObjectType, true);
            _actor.Collision.OnCollision = OnCollision;
            _actor.Collision.ResolveCollision = null;
            _actor.Collision.CollidesWith += PlatformerData.PlatformObjectType;

            _initAnimationManager();
            FSM.Instance.SetState(this, "inAir");
            return true;
        }

        protected override void _OnUnregister()
        {
            if (_ridingPlatform != null)
                _ridingPlatform._actors.Remove(this);
            _ridingPlatform = null;
            base._OnUnregister();
        }

        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);
            ActorComponent a = (ActorComponent)obj;
            a.StartHealth = StartHealth;
            a.MaxHealth = MaxHealth;
            a.Armor = Armor;
            a.Lives = Lives;
            a.AllowRespawn = AllowRespawn;
            a.DamageTimeout = DamageTimeout;
            a.RespawnPosition = RespawnPosition;
            a.MaxMoveSpeed = MaxMoveSpeed;
            a.GroundAccel = GroundAccel;
            a.GroundDecel = GroundDecel;
            a.AirAccel = AirAccel;
            a.AirDecel = AirDecel;
            a.Gravity = Gravity;
            a.JumpForce = JumpForce;
            a.ClimbUpSpeed = ClimbUpSpeed;
            a.ClimbDownSpeed = ClimbDownSpeed;
            a.JumpTimeThreshold = JumpTimeThreshold;
            a.AllowJumpDown = AllowJumpDown;
            a.JumpDownTimeout = JumpDownTimeout;
            a.MaxGroundNormalY = MaxGroundNormalY;
            a.ScaleRunAnimBySpeed = ScaleRunAnimBySpeed;
            a.MinRunAnimSpeed = MinRunAnimSpeed;
            a.IdleAnim = IdleAnim;
            a.RunAnim = RunAnim;
            a.JumpAnim = JumpAnim;
            a.RunJumpAnim = RunJumpAnim;
            a.FallAnim = FallAnim;
            a.RunFallAnim = RunFallAnim;
            a.SlideAnim = SlideAnim;
            a.DamageAnim = DamageAnim;
            a.DieAnim = DieAnim;
            a.ClimbIdleAnim = ClimbIdleAnim;
            a.ClimbUpAnim = ClimbUpAnim;
            a.ClimbDownAnim = ClimbDownAnim;
            a.ClimbJumpAnim = ClimbJumpAnim;
        }

        #endregion
    }

    #endregion

    #region Physics states

    /// <summary>A physics state of an actor: UpdatePhysics runs each physics step. A dying actor keeps moving (no input) until its die animation hides it; then it is "dead".</summary>
    public class ActorPhysicsState : FSMState
    {
        public virtual void UpdatePhysics(ActorComponent actor, float elapsed) { }
    }

    public class OnGroundState : ActorPhysicsState
    {
        public override void UpdatePhysics(ActorComponent actor, float elapsed)
        {
            actor._updateMovement(elapsed, true);
        }

        public override string Execute(IFSMObject obj)
        {
            ActorComponent actor = (ActorComponent)obj;
            if (!actor.Alive && !actor.Actor.Visible)
                return "dead";
            return actor._onGround ? null : "inAir";
        }
    }

    public class InAirState : ActorPhysicsState
    {
        public override void UpdatePhysics(ActorComponent actor, float elapsed)
        {
            actor._updateMovement(elapsed, false);
        }

        public override string Execute(IFSMObject obj)
        {
            ActorComponent actor = (ActorComponent)obj;
            if (!actor.Alive && !actor.Actor.Visible)
                return "dead";
            return actor._onGround ? "onGround" : null;
        }
    }

    public class DeadState : ActorPhysicsState
    {
        public override void UpdatePhysics(ActorComponent actor, float elapsed)
        {
            actor.Actor.Physics.Velocity = Vector2.Zero;
        }

        public override string Execute(IFSMObject obj)
        {
            return ((ActorComponent)obj).Alive ? "inAir" : null;
        }
    }

    #endregion

    #region Animation

    /// <summary>
    /// The actor's animation states. A state plays its animation on the actor's sprite when entered;
    /// a transition animation set for (previous state, new state) plays first, and the state's own
    /// animation follows when it ends. Sounds tied to an animation play when it starts, step sounds
    /// on their frame.
    /// </summary>
    public class ActorAnimationManager : IFSMObject
    {
        internal readonly ActorComponent _component;
        private readonly Dictionary<string, T2DAnimationData> _transitions = new Dictionary<string, T2DAnimationData>();
        private readonly Dictionary<T2DAnimationData, string> _soundEvents = new Dictionary<T2DAnimationData, string>();
        private readonly Dictionary<T2DAnimationData, List<KeyValuePair<int, string>>> _stepSounds = new Dictionary<T2DAnimationData, List<KeyValuePair<int, string>>>();
        private T2DAnimationData _lastStepAnim;
        private int _lastStepFrame = -1;

        protected FSMState _currentState;
        protected FSMState _previousState;
        protected internal T2DAnimationData _transitioningTo;
        protected internal bool _transitioning;

        /// <summary>Seconds off the ground before the actor counts as falling.</summary>
        protected float _standToFallThreshold = 0.05f;

        public ActorAnimationManager(ActorComponent actorComponent)
        {
            _component = actorComponent;
            _registerAnimStates();
            _previousState = _currentState;
        }

        public FSMState CurrentState { get { return _currentState; } set { _currentState = value; } }
        public FSMState PreviousState { get { return _previousState; } set { _previousState = value; } }

        /// <summary>True once the actor has been off the ground longer than the stand-to-fall threshold.</summary>
        public bool FallingFromGround
        {
            get { return !_component._onGround && TorqueEngineComponent.Instance.TorqueTime - _component._lastGroundTime > _standToFallThreshold * 1000f; }
        }

        public void SetTransition(string fromState, string toState, T2DAnimationData animation)
        {
            _transitions[fromState + "\n" + toState] = animation;
        }

        public void SetSoundEvent(T2DAnimationData animation, string sound)
        {
            _soundEvents[animation] = sound;
        }

        public void AddStepSoundFrame(T2DAnimationData animation, int frame, string sound)
        {
            List<KeyValuePair<int, string>> frames;
            if (!_stepSounds.TryGetValue(animation, out frames))
                _stepSounds[animation] = frames = new List<KeyValuePair<int, string>>();
            frames.Add(new KeyValuePair<int, string>(frame, sound));
        }

        /// <summary>Registers the damage and slide states.</summary>
        protected virtual void _registerAnimStates()
        {
            FSM.Instance.RegisterState<DamageState>(this, "damage");
            FSM.Instance.RegisterState<SlideState>(this, "slide");
        }

        /// <summary>Plays the animation from its start (null leaves the sprite with none, not playing).</summary>
        protected void _playAnimation(T2DAnimationData animation)
        {
            T2DAnimatedSprite sprite = _component._animatedSprite;
            if (sprite == null)
                return;
            sprite.AnimationData = animation;
            sprite.PlayAnimation();
            string sound;
            if (animation != null && _component._useAnimationManagerSoundEvents && _soundEvents.TryGetValue(animation, out sound))
                SoundManager.Instance.PlaySound(_component._soundBank, sound);
        }

        /// <summary>The animation a state plays by its name (the game's states set their own).</summary>
        internal T2DAnimationData _stateAnimation(string name)
        {
            switch (name)
            {
                case "idle": return _component._idleAnim;
                case "run": return _component._runAnim;
                case "fall": return _component._fallAnim;
                case "runFall": return _component._runFallAnim;
                case "slide": return _component._slideAnim;
                case "damage": return _component._damageAnim;
                default: return null;
            }
        }

        internal void _enterState(FSMState state)
        {
            _transitioningTo = _stateAnimation(state.StateName);
            T2DAnimationData transition = null;
            if (_previousState != null)
                _transitions.TryGetValue(_previousState.StateName + "\n" + state.StateName, out transition);
            _transitioning = transition != null;
            _playAnimation(_transitioning ? transition : _transitioningTo);
        }

        /// <summary>When the transition animation has ended, plays the state's own animation.</summary>
        internal void _updateTransition()
        {
            T2DAnimatedSprite sprite = _component._animatedSprite;
            if (_transitioning && (sprite == null || !sprite.IsAnimationPlaying))
            {
                _transitioning = false;
                _playAnimation(_transitioningTo);
            }
        }

        internal void _updateStepSounds()
        {
            T2DAnimatedSprite sprite = _component._animatedSprite;
            if (!_component._useAnimationStepSoundList || sprite == null || sprite.AnimationData == null)
                return;
            if (sprite.AnimationData == _lastStepAnim && sprite.CurrentFrame == _lastStepFrame)
                return;
            _lastStepAnim = sprite.AnimationData;
            _lastStepFrame = sprite.CurrentFrame;
            List<KeyValuePair<int, string>> frames;
            if (!_stepSounds.TryGetValue(_lastStepAnim, out frames))
                return;
            foreach (KeyValuePair<int, string> f in frames)
                if (f.Key == _lastStepFrame)
                    SoundManager.Instance.PlaySound(_component._soundBank, f.Value);
        }
    }

    /// <summary>An animation state: Enter plays its animation (after any transition), Execute finishes the transition.</summary>
    public class AnimationState : FSMState
    {
        protected int _targetFrame;

        public override void Enter(IFSMObject obj)
        {
            ((ActorAnimationManager)obj)._enterState(this);
        }

        public override string Execute(IFSMObject obj)
        {
            ((ActorAnimationManager)obj)._updateTransition();
            return null;
        }
    }

    public class DieState : AnimationState
    {
    }

    /// <summary>Falling: on landing goes to run or idle.</summary>
    public class FallState : AnimationState
    {
        public override string Execute(IFSMObject obj)
        {
            base.Execute(obj);
            ActorComponent actor = ((ActorAnimationManager)obj)._component;
            if (!actor.Alive)
                return "die";
            if (actor._Climbing)
                return "climbIdle";
            if (!actor._onGround)
                return null;
            return (actor._moveLeft || actor._moveRight) ? "run" : "idle";
        }
    }

    public class RunFallState : FallState
    {
    }

    /// <summary>Plays the damage animation, then goes back to idle or fall.</summary>
    internal class DamageState : AnimationState
    {
        public override string Execute(IFSMObject obj)
        {
            base.Execute(obj);
            ActorComponent actor = ((ActorAnimationManager)obj)._component;
            if (!actor.Alive)
                return "die";
            if (actor.AnimatedSprite != null && actor.AnimatedSprite.IsAnimationPlaying)
                return null;
            return actor._onGround ? "idle" : "fall";
        }
    }

    /// <summary>Turning against the run: back to run, idle or fall once the speed follows the input.</summary>
    internal class SlideState : AnimationState
    {
        public override string Execute(IFSMObject obj)
        {
            base.Execute(obj);
            ActorComponent actor = ((ActorAnimationManager)obj)._component;
            if (!actor.Alive)
                return "die";
            if (!actor._onGround)
                return "fall";
            if ((actor._moveSpeed.X > 0f && actor._moveLeft) || (actor._moveSpeed.X < 0f && actor._moveRight))
                return null;
            return (actor._moveLeft || actor._moveRight) ? "run" : "idle";
        }
    }

    #endregion

    #region Controllers

    /// <summary>Drives the actors it possesses (its movers) by setting their movement flags.</summary>
    public class ActorController : TorqueObject
    {
        private readonly List<MoveComponent> _movers = new List<MoveComponent>();

        public List<MoveComponent> Movers { get { return _movers; } }

        /// <summary>Takes the mover from its old controller. The controller is registered (findable by name) on its first possession.</summary>
        public void PossessMover(MoveComponent mover)
        {
            if (mover == null || _movers.Contains(mover))
                return;
            if (mover.Controller != null)
                mover.Controller.UnpossessMover(mover);
            _movers.Add(mover);
            mover.Controller = this;
            if (!IsRegistered)
                TorqueObjectDatabase.Instance.Register(this);
            _possessedMover(mover);
        }

        public void PossessMover(T2DSceneObject obj)
        {
            if (obj != null)
                PossessMover(obj.Components.FindComponent<MoveComponent>());
        }

        public void UnpossessMover(MoveComponent mover)
        {
            if (_movers.Remove(mover) && mover.Controller == this)
                mover.Controller = null;
        }

        protected virtual void _possessedMover(MoveComponent mover) { }

        public virtual void ActorLanded(ActorComponent actor, T2DSceneObject platform) { }
        public virtual void ActorHitWall(ActorComponent actor, T2DCollisionInfo info, float dot) { }
        public virtual void ActorSpawned(ActorComponent actor) { }
        public virtual void ActorDamaged(ActorComponent actor, float damage, T2DSceneObject sourceObject) { }

        protected void _moveLeft() { _each(a => a.MoveLeft()); }
        protected void _moveRight() { _each(a => a.MoveRight()); }
        protected void _horizontalStop() { _each(a => a.HorizontalStop()); }
        protected void _moveUp() { _each(a => a.MoveUp()); }
        protected void _moveDown() { _each(a => a.MoveDown()); }
        protected void _verticalStop() { _each(a => a.VerticalStop()); }
        protected void _jump() { _each(a => a.Jump()); }
        protected void _jumpDown() { _each(a => a.JumpDown()); }

        private void _each(Action<ActorComponent> action)
        {
            foreach (MoveComponent mover in _movers.ToArray())
            {
                ActorComponent actor = mover as ActorComponent;
                if (actor != null)
                    action(actor);
            }
        }
    }

    /// <summary>A controller ticked by the process list: each tick its current AIState runs (Execute may switch it), then Update moves the movers.</summary>
    public class ActorAIController : ActorController, IFSMObject, ITickObject
    {
        public ActorAIController()
        {
            _registerAIStates();
            ProcessList.Instance.AddTickCallback(this, this);
        }

        public FSMState CurrentState { get; set; }
        FSMState IFSMObject.PreviousState { get; set; }

        protected virtual void _registerAIStates() { }

        public void ProcessTick(Move move, float dt)
        {
            if (Movers.Count == 0)
                return;
            FSM.Instance.Execute(this);
            AIState state = CurrentState as AIState;
            if (state != null)
                state.Update(this);
        }

        public void InterpolateTick(float k) { }
    }

    public class AIState : FSMState
    {
        public virtual void Update(ActorAIController AI) { }
    }

    #endregion

    #region Platforms and triggers

    /// <summary>Makes its owner a solid platform and keeps the actors standing on it.</summary>
    public class SolidPlatformComponent : TorqueComponent
    {
        internal readonly List<ActorComponent> _actors = new List<ActorComponent>();

        public bool PlatformInUse { get { return _actors.Count > 0; } }

        /// <summary>The platform jumped or changed speed: the actors on it take its velocity now.</summary>
        public void PlatformWarped()
        {
            T2DPhysicsComponent physics = ((T2DSceneObject)Owner).Physics;
            foreach (ActorComponent actor in _actors)
                actor._platformWarped(physics != null ? physics.Velocity : Vector2.Zero);
        }

        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
                return false;
            T2DSceneObject platform = (T2DSceneObject)owner;
            platform.SetObjectType(PlatformerData.PlatformObjectType, true);
            platform.CollisionsEnabled = true;
            return true;
        }
    }

    /// <summary>Makes its owner a ladder: an actor with climbing on that touches it climbs it (not solid).</summary>
    public class LadderComponent : TorqueComponent
    {
        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
                return false;
            ((T2DSceneObject)owner).SetObjectType(PlatformerData.LadderObjectType, true);
            ((T2DSceneObject)owner).CollisionsEnabled = true;
            return true;
        }
    }

    /// <summary>A platform behaviour; the game's behaviours react to actors landing on the platform.</summary>
    public class PlatformBehavior : TorqueComponent
    {
        protected T2DSceneObject _platform;
        protected SolidPlatformComponent _platformComponent;

        public virtual void ActorLanded(ActorComponent actor) { }
    }

    /// <summary>A trigger: OnCollision (which the game hooks on the owner's collision) calls _onEnter every tick an object overlaps it, and never pushes it.</summary>
    public class DirectionalTriggerComponent : TorqueComponent
    {
        public T2DSceneObject SceneObject { get; set; }

        public void OnCollision(T2DSceneObject ourObject, T2DSceneObject theirObject, T2DCollisionInfo info, ref T2DResolveCollisionDelegate resolve, ref T2DCollisionMaterial physicsMaterial)
        {
            resolve = null;
            _onEnter(ourObject, theirObject, info);
        }

        protected virtual void _onEnter(T2DSceneObject ourObject, T2DSceneObject theirObject, T2DCollisionInfo info) { }
    }

    #endregion

    #region Spawn points and checkpoints

    /// <summary>
    /// Spawns (Spawn, written by the game) while its Target is between MinSpawnDistance and
    /// MaxSpawnDistance of it, each tick, up to the spawn limit. Spawned objects are kept; a
    /// checkpoint load gives back the spawns of those still marked Recover.
    /// </summary>
    public abstract class CheckpointSystemSpawnPointComponent : TorqueComponent, ITickObject
    {
        private readonly List<T2DSceneObject> _spawnedObjects = new List<T2DSceneObject>();
        private T2DSceneObject _sceneObject;

        protected int _spawnCount;
        protected int _spawnLimit = 1;

        public T2DSceneObject SceneObject { get { return _sceneObject; } }
        public T2DSceneObject Target { get; set; }
        public T2DSceneObject SpawnObject { get; set; }
        public float MinSpawnDistance { get; set; }
        public float MaxSpawnDistance { get; set; } = 100f;
        public List<T2DSceneObject> SpawnedObjects { get { return _spawnedObjects; } }

        public virtual void ProcessTick(Move move, float elapsed)
        {
            if (Target == null || _sceneObject == null)
                return;
            float distance = Vector2.Distance(Target.Position, _sceneObject.Position);
            if (distance >= MinSpawnDistance && distance <= MaxSpawnDistance)
                Spawn();
        }

        public void InterpolateTick(float k) { }

        public abstract void Spawn();

        /// <summary>The component added to a spawned object whose template has none.</summary>
        protected virtual SpawnedObjectComponent _getSpawnedComponent()
        {
            CheckpointSystemSpawnedObjectComponent component = new CheckpointSystemSpawnedObjectComponent();
            component.SpawnPoint = this;
            component.Recover = true;
            return component;
        }

        internal void _loadCheckPoint()
        {
            foreach (T2DSceneObject obj in _spawnedObjects.ToArray())
            {
                CheckpointSystemSpawnedObjectComponent component = obj.Components.FindComponent<CheckpointSystemSpawnedObjectComponent>();
                if (component != null && component.Recover)
                {
                    _spawnedObjects.Remove(obj);
                    _spawnCount--;
                }
            }
        }

        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
                return false;
            _sceneObject = owner as T2DSceneObject;
            ProcessList.Instance.AddTickCallback(owner, this);
            return true;
        }

        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);
            CheckpointSystemSpawnPointComponent sp = (CheckpointSystemSpawnPointComponent)obj;
            sp.Target = Target;
            sp.SpawnObject = SpawnObject;
            sp.MinSpawnDistance = MinSpawnDistance;
            sp.MaxSpawnDistance = MaxSpawnDistance;
            sp._spawnLimit = _spawnLimit;
        }
    }

    /// <summary>Marks an object as spawned by a spawn point.</summary>
    public class SpawnedObjectComponent : TorqueComponent
    {
        public CheckpointSystemSpawnPointComponent SpawnPoint { get; set; }

        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);
            ((SpawnedObjectComponent)obj).SpawnPoint = SpawnPoint;
        }
    }

    /// <summary>A spawned object the checkpoint system may bring back: Recover false (an enemy killed) keeps it gone.</summary>
    public class CheckpointSystemSpawnedObjectComponent : SpawnedObjectComponent
    {
        public bool Recover { get; set; }

        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);
            ((CheckpointSystemSpawnedObjectComponent)obj).Recover = Recover;
        }
    }

    /// <summary>Knows the level's spawn points; loading the checkpoint lets them spawn again what is to be recovered.</summary>
    public class CheckpointManager
    {
        private static readonly CheckpointManager _instance = new CheckpointManager();
        private readonly List<CheckpointSystemSpawnPointComponent> _spawnPoints = new List<CheckpointSystemSpawnPointComponent>();

        public static CheckpointManager Instance { get { return _instance; } }

        public void RegisterSpawnPoint(CheckpointSystemSpawnPointComponent spawnPoint)
        {
            if (!_spawnPoints.Contains(spawnPoint))
                _spawnPoints.Add(spawnPoint);
        }

        public void LoadCheckPoint()
        {
            _spawnPoints.RemoveAll(sp => sp.Owner == null || !sp.Owner.IsRegistered);
            foreach (CheckpointSystemSpawnPointComponent spawnPoint in _spawnPoints)
                spawnPoint._loadCheckPoint();
        }
    }

    #endregion
}

namespace GarageGames.Torque.Platformer
{
    // Nothing from this namespace is used; the type only lets `using` it compile.
    internal class PlatformerNamespace
    {
    }
}
