using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using GarageGames.Torque.Core;
using GarageGames.Torque.T2D;
using GarageGames.Torque.Util;
using GarageGames.Torque.Materials;
using GarageGames.Torque.XNA;
using GarageGames.Torque.PlatformerFramework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using System.Xml.Serialization;

namespace PlatformerStarter
{
    /// <summary>
    /// World Component:
    /// A modification of our Actor Component for use with Worlds
    /// </summary>
    
    
    //Attributes for serialization and Torquescript
    [TorqueXmlSchemaType]
    [TorqueXmlSchemaField("ClimbJumpCoefficient", false)]
    [TorqueXmlSchemaField("ActionAnim", true)]
    [TorqueXmlSchemaField("MinRunAnimSpeed", false)]
    [TorqueXmlSchemaField("JumpAnim", false)]
    [TorqueXmlSchemaField("MaxVelocity", false)]
    [TorqueXmlSchemaField("GroundAccel", false)]
    [TorqueXmlSchemaField("GroundDecel", false)]
    [TorqueXmlSchemaField("MaxMoveSpeed", false)]
    [TorqueXmlSchemaField("AirAccel", false)]
    [TorqueXmlSchemaField("AirDecel", false)]
    [TorqueXmlSchemaField("JumpForce", false)]
    [TorqueXmlSchemaField("JumpTimeThreshold", false)]
    [TorqueXmlSchemaField("AllowJumpDown", false)]
    [TorqueXmlSchemaField("JumpDownTimeout", false)]
    [TorqueXmlSchemaField("ClimbUpSpeed", false)]
    [TorqueXmlSchemaField("ClimbDownSpeed", false)]
    [TorqueXmlSchemaField("AnimationTransitions", false)]
    [TorqueXmlSchemaField("DamageTimeout", false)]
    [TorqueXmlSchemaField("RunAnim", false)]
    [TorqueXmlSchemaField("RunJumpAnim", false)]
    [TorqueXmlSchemaField("RunFallAnim", false)]
    [TorqueXmlSchemaField("SlideAnim", false)]
    [TorqueXmlSchemaField("ClimbIdleAnim", false)]
    [TorqueXmlSchemaField("ClimbUpAnim", false)]
    [TorqueXmlSchemaField("ClimbDownAnim", false)]
    [TorqueXmlSchemaField("ClimbJumpAnim", false)]
    [TorqueXmlSchemaField("RunStepAnimations", false)]
    [TorqueXmlSchemaField("GroundYBuffer", false)]
    [TorqueXmlSchemaField("LadderAttachXThreshold", false)]
    [TorqueXmlSchemaField("MaxGroundNormalY", false)]
    [TorqueXmlSchemaField("Armor", false)]
    [TorqueXmlSchemaField("AllowRespawn", false)]
    [TorqueXmlSchemaField("Lives", false)]
    [TorqueXmlSchemaField("GroundCheckYThreshold", false)]
    [TorqueXmlSchemaField("ScaleRunAnimBySpeed", false)]
    [TorqueXmlSchemaField("ClimbTimeout", false)]
    public class Actor_WorldComponent : ActorComponent
    {

    #region Protected Member Data

        
        protected string _shootLinkPoint = "";
        protected string _meleeLinkPoint = "";
        protected string _ammoInventory = "";
        protected string _deathScene = "";
        protected string _deathSpawnSound = "";
        protected string _grabSound = "";
        protected string _dropSound = "";
        protected string _grabLinkPoint = "";
        protected string _defaultSwapActorsSound = "";

        protected bool _abilityJump;
        protected bool _abilityClimb;
        protected bool _abilityCrouch;   
        protected bool _abilityShoot;
        protected bool _abilityMelee;
        protected bool _abilitySwapActors;
        protected bool _abilitySpawnOnDeath;
        protected bool _abilityChangeSceneOnDeath;
        protected bool _abilityParticleFX;
        protected bool _abilityGrab;
        protected bool _abilityReverseGravity;
        protected bool _abilityBoost;
        protected bool _abilityFallingDamage;

        protected bool _lastMoveRight = true;
        protected bool _meleeVisible = true;
        protected bool _isStanding = true;
        protected bool _allowJHorizontalMove = true;

        protected T2DAnimationData _crouchWalkAnim;
        protected T2DAnimationData _crouchAnim;
        protected T2DAnimationData _spawnAnim;
        protected T2DAnimationData _landAnim;
        protected T2DAnimationData _shootAnim;
        protected T2DAnimationData _meleeAnim;
        protected T2DAnimationData _swapActorsAnim;
        protected T2DAnimationData _defaultSwapActorsAnim;
        protected T2DAnimationData _boostAnim;
        
        protected T2DParticleEffect _deathEffect;
        protected T2DParticleEffect _damagedEffect;
        protected T2DParticleEffect _spawnEffect;
        protected string _deathFXLinkPoint;
        protected string _damagedFXLinkPoint;
        protected string _spawnFXLinkPoint;

        protected List<stepSound> _runStepAnimations = new List<stepSound>();
        protected List<soundList> _actorSounds = new List<soundList>(1);
        protected List<callEvents> _events = new List<callEvents>(1);

        protected T2DSceneObject _shootSpawnObject;
        protected T2DSceneObject _meleeSpawnObject;
        protected T2DSceneObject _swapActor;
        protected T2DSceneObject _defaultSwapActor;
        protected T2DSceneObject _currentSwapActor;
        protected T2DSceneObject _deathSpawnObject;
        protected T2DSceneObject _grabbedObject;  

        protected bool _crouching;
        protected bool _spawning;
        protected bool _meleeAttacking;
        protected bool _swappingActors;
        protected bool _shootAttacking;
        protected bool _shootInheritVelocity;
        protected bool _firstAttack;
        protected bool _grabCollide;
        protected bool _gravitySticky;
        protected bool _gravityStickyReady;
        protected bool _gravityFlipY;
        protected bool _gravityFlipped;
        protected bool _isJumping;
        protected bool _boosting;
        protected bool _isBoosted;

        protected float _maxCrouchWalkSpeed;
        protected float _lastShootSpawnTime;
        protected float _shootSpawnTimeout;
        protected float _shootForce;
        protected float _deathSpawnForce;
        protected float _shootAmmo; //cache value for saving
        protected float _baseAmmo;
        protected float _meleeAttackTimeout;
        protected float _lastMeleeTime;
        protected float _lastBoostTime;
        protected float _lastBoostEndTime;
        protected float _boostDuration;
        protected float _boostTimeout;
        protected float _fallDamageDistance;
        protected float _fallDamage;


        protected int _runStepFrame;
        protected int _climbStepFrame;
        
        protected Vector2 _boostForce;
        protected Vector2 _deathSpawnVector;
        protected Vector2 _shootVector;
        protected Vector2 _crouchCollisionPercent;
        protected Vector2 _startCollision; 
        protected Vector2 _fallPosition;
        
        protected TorqueObjectType _grabTypes;
        protected T2DCollisionImage _initCollisionImages;
        List<float> _initCrouchY = new List<float>();

        protected Cue _cueSound = null;
        protected float _ticker;

    #endregion

    #region Public Properties

        [XmlIgnore()]
        public bool AbilityBoost
        {
            get { return _abilityBoost; }
            set { _abilityBoost = value; }
        }

        [XmlIgnore()]
        public bool AbilityJump
        {
            get { return _abilityJump; }
            set { _abilityJump = value; }
        }

        [XmlIgnore()]
        public bool AbilityClimb
        {
            get { return _abilityClimb; }
            set { _abilityClimb = value; }
        }

        [XmlIgnore()]
        public bool AbilityCrouch
        {
            get { return _abilityCrouch; }
            set { _abilityCrouch = value; }
        }

        [XmlIgnore()]
        public bool AbilityGrab
        {
            get { return _abilityGrab; }
            set { _abilityGrab = value; }
        }

        [XmlIgnore()]
        public bool AbilityShoot
        {
            get { return _abilityShoot; }
            set { _abilityShoot = value; }
        }

        [XmlIgnore()]
        public bool AbilityMelee
        {
            get { return _abilityMelee; }
            set { _abilityMelee = value; }
        }

        [XmlIgnore()]
        public bool AbilityReverseGravity
        {
            get { return _abilityReverseGravity; }
            set { _abilityReverseGravity = value; }
        }

        [XmlIgnore()]
        public bool AbilitySwapActors
        {
            get { return _abilitySwapActors; }
            set { _abilitySwapActors = value; }
        }

        [XmlIgnore()]
        public bool AbilitySpawnOnDeath
        {
            get { return _abilitySpawnOnDeath; }
            set { _abilitySpawnOnDeath = value; }
        }

        [XmlIgnore()]
        public bool AbilityParticleFX
        {
            get { return _abilityParticleFX; }
            set { _abilityParticleFX = value; }
        }

        [XmlIgnore()]
        public bool AbilityChangeSceneOnDeath
        {
            get { return _abilityChangeSceneOnDeath; }
            set { _abilityChangeSceneOnDeath = value; }
        }

        [XmlIgnore()]
        public bool AbilityFallingDamage
        {
            get { return _abilityFallingDamage; }
            set { _abilityFallingDamage = value; }
        }

        [XmlIgnore()]
        public bool AllowHorizontalMove
        {

            get { return _allowJHorizontalMove; }
            set { _allowJHorizontalMove = value; }

        }

        [XmlIgnore()]
        public bool MeleeVisible
        {
            get { return _meleeVisible; }
            set { _meleeVisible = value; }
        }

        
        [XmlIgnore()]
        [TorqueXmlSchemaType(DefaultValue = "50")]
        public float MaxCrouchWalkSpeed
        {
            get { return _maxCrouchWalkSpeed; }
            set { _maxCrouchWalkSpeed = value; }
        }

        

        /// <summary>
        /// animation that plays when actor crouches
        /// </summary>
        [XmlIgnore()]
        public T2DAnimationData CrouchAnim
        {
            get { return _crouchAnim; }
            set { _crouchAnim = value; }
        }

        /// <summary>
        /// animation that plays when actor crouch walks.
        /// </summary>
        [XmlIgnore()]
        public T2DAnimationData CrouchWalkAnim
        {
            get { return _crouchWalkAnim; }
            set { _crouchWalkAnim = value; }
        }

        /// <summary>
        /// The animation that plays when the actor spawns into an overworld
        /// </summary>
        public T2DAnimationData SpawnAnim
        {
            get { return _spawnAnim; }
            set { _spawnAnim = value; }
        }

        /// <summary>
        /// The animation that plays when the actor goes from fall to idle
        /// </summary>
        public T2DAnimationData LandingAnim
        {
            get { return _landAnim; }
            set { _landAnim = value; }
        }


        /// <summary>
        /// animation that plays when actor shoots
        /// </summary>
        [XmlIgnore()]
        public T2DAnimationData ShootAnim
        {
            get { return _shootAnim; }
            set { _shootAnim = value; }
        }

        /// <summary>
        /// animation that plays when actor melee attacks
        /// </summary>
        [XmlIgnore()]
        public T2DAnimationData MeleeAnim
        {
            get { return _meleeAnim; }
            set { _meleeAnim = value; }
        }

        

        /// <summary>
        /// animation that plays when two actors swap
        /// </summary>
        [XmlIgnore()]
        public T2DAnimationData SwapActorsAnim
        {
            get { return _swapActorsAnim; }
            set { _swapActorsAnim = value; }
        }

        /// <summary>
        /// Object that is spawned when actor shoots.
        /// </summary>
        [XmlIgnore()]
        public T2DSceneObject ShootSpawnObject
        {
            get { return _shootSpawnObject; }
            set { _shootSpawnObject = value; }
        }

        /// <summary>
        /// Object that is spawned when actor melee attacks.
        /// </summary>
        [XmlIgnore()]
        public T2DSceneObject MeleeSpawnObject
        {
            get { return _meleeSpawnObject; }
            set { _meleeSpawnObject = value; }
        }

        /// <summary>
        /// Object that is spawned when actor dies.
        /// </summary>
        [XmlIgnore()]
        public T2DSceneObject DeathSpawnObject
        {
            get { return _deathSpawnObject; }
            set { _deathSpawnObject = value; }
        }

        /// <summary>
        /// Object that the actor swaps with.
        /// </summary>
        [XmlIgnore()]
        public T2DSceneObject SwapActor
        {
            get { return _swapActor; }
            set { _swapActor = value; }
        }
        
        /// <summary>
        /// Time between shots in milliseconds.  Enter seconds in script. value * 1000 translates to milliseconds.
        /// </summary>
        [XmlIgnore()]
        public float TimeBetweenShots
        {
            get { return _shootSpawnTimeout; }
            set { _shootSpawnTimeout = value * 1000f; }
        }

        /// <summary>
        /// Time between melee attacks in milliseconds.  Enter seconds in script. value * 1000 translates to milliseconds.
        /// </summary>
        [XmlIgnore()]
        public float TimeBetweenMeleeAttacks
        {
            get { return _meleeAttackTimeout; }
            set { _meleeAttackTimeout = value * 1000f; }
        }

        /// <summary>
        /// Name of the shoot link point, where the object that will be spawned will attach.
        /// </summary>
        [XmlIgnore()]
        public string ShootLinkPoint
        {
            get { return _shootLinkPoint; }
            set { _shootLinkPoint = value; }
        }

        /// <summary>
        /// Name of the melee link point, where the object that will be spawned will attach.
        /// </summary>
        [XmlIgnore()]
        public string MeleeLinkPoint
        {
            get { return _meleeLinkPoint; }
            set { _meleeLinkPoint = value; }
        }

        /// <summary>
        /// Name of inventory slot for consumption by shooting.  Enter inventory item in script.
        /// </summary>
        [XmlIgnore()]
        public string AmmoInventoryName
        {
            get { return _ammoInventory; }
            set { _ammoInventory = value; }
        }

        /// <summary>
        /// Velocity to apply to the object to be spawned on death
        /// </summary>
        [XmlIgnore()]
        public Vector2 DeathSpawnVector
        {
            get { return _deathSpawnVector; }
            set { _deathSpawnVector = value; }
        }

        /// <summary>
        /// Force of velocity applied to spawned object on death.
        /// </summary>
        [XmlIgnore()]
        public float DeathSpawnForce
        {
            get { return _deathSpawnForce; }
            set { _deathSpawnForce = value; }
        }

        /// <summary>
        /// Shooting direction
        /// </summary>
        [XmlIgnore()]
        public Vector2 ShootDirection
        {
            get { return _shootVector; }
            set { _shootVector = value; }
        }

        /// <summary>
        /// Shooting speed
        /// </summary>
        [XmlIgnore()]
        public float ShootForce
        {
            get { return _shootForce; }
            set { _shootForce = value; }
        }

        /// <summary>
        /// Next scene to go to, if the ChangeSceneOnDeath property is true.
        /// Enter scene name in script.
        /// </summary>
        [XmlIgnore()]
        public string DeathScene
        {
            get { return _deathScene; }
            set { _deathScene = value; }
        }

        /// <summary>
        /// The run step sound frames to apply to animations.  No duplicates.
        /// </summary>
        public List<stepSound> RunStepAnimations
        {
            get { return _runStepAnimations; }
            set { _runStepAnimations = value; }
        }

        /// <summary>
        /// The actor sounds to apply to actions
        /// </summary>
        public List<soundList> ActorSounds
        {
            get { return _actorSounds; }
            set { _actorSounds = value; }
        }

        public List<callEvents> CallEvents
        {
            get { return _events; }
            set { _events = value; }
        }

        /// <summary>
        /// The sound to be played when the spawned object is spawned on death.
        /// </summary>
        [XmlIgnore()]
        public string DeathSpawnSound
        {
            get { return _deathSpawnSound ; }
            set { _deathSpawnSound = value; }
        }

        /// <summary>
        /// If the object that is spawned when the actor shoots will inherit the actor's velocity.
        /// </summary>
        [XmlIgnore()]
        public bool InheritVelocityOnShoot
        {
            get { return _shootInheritVelocity; }
            set { _shootInheritVelocity = value; }
        }

        /// <summary>
        /// The T2DParticleEffect to be played when the actor dies.
        /// </summary>
        [XmlIgnore()]
        public T2DParticleEffect OnDeathEffect
        {
            get { return _deathEffect; }
            set { _deathEffect = value; }
        }
        
        /// <summary>
        /// The T2DParticleEffect to be played when the actor is damaged
        /// </summary>
        [XmlIgnore()]
        public T2DParticleEffect OnDamagedEffect
        {
            get { return _damagedEffect; }
            set { _damagedEffect = value; }
        }

        /// <summary>
        /// The T2DParticleEffect to be played when the actor spawns
        /// </summary>
        [XmlIgnore()]
        public T2DParticleEffect OnSpawnEffect
        {
            get { return _spawnEffect; }
            set { _spawnEffect = value; }
        }

        /// <summary>
        /// The linkPoint the particle effect is spawned from when the actor dies.
        /// </summary>
        [XmlIgnore()]
        public string OnDeathEffectLinkPoint
        {
            get { return _deathFXLinkPoint; }
            set { _deathFXLinkPoint = value; }
        }

        /// <summary>
        /// The linkPoint the particle effect is spawned from when the actor is damaged.
        /// </summary>
        [XmlIgnore()]
        public string OnDamagedEffectLinkPoint
        {
            get { return _damagedFXLinkPoint; }
            set { _damagedFXLinkPoint = value; }
        }

        /// <summary>
        /// The linkPoint the particle effect is spawned from when the actor spawns.
        /// </summary>
        [XmlIgnore()]
        public string OnSpawnEffectLinkPoint
        {
            get { return _spawnFXLinkPoint; }
            set { _spawnFXLinkPoint = value; }
        }

        /// <summary>
        /// Percentage of collision height to remain as we go from crouched to uncrouched.  
        /// Example:
        /// 0.2 will allow the actor to crouch to 20% of their actual height.
        /// 1 will allow the actor to keep their entire collision height, if they want.
        /// 0 will just remove the collision height entirely.  Not recommended.
        /// </summary>
        [XmlIgnore()]
        public Vector2 CrouchCollisionPercent
        {
            get { return _crouchCollisionPercent; }
            set { _crouchCollisionPercent = value; }

        }

        /// <summary>
        /// The object types the actor can grab
        /// </summary>
        [XmlIgnore()]
        public TorqueObjectType GrabTypes
        {
            get { return _grabTypes; }
            set { _grabTypes = value; }
        }

        /// <summary>
        /// The sound to play grabbing
        /// </summary>
        [XmlIgnore()]
        public string GrabSound
        {
            get { return _grabSound; }
            set { _grabSound = value; }
        }

        /// <summary>
        /// The sound to play dropping
        /// </summary>
        [XmlIgnore()]
        public string DropSound
        {
            get { return _dropSound; }
            set { _dropSound = value; }
        }

        /// <summary>
        /// The Link the actor will grab to.
        /// </summary>
        [XmlIgnore()]
        public string GrabLinkPoint
        {
            get { return _grabLinkPoint; }
            set { _grabLinkPoint = value; }
        }

        /// <summary>
        /// Actor grab flag - this governs if the actor is in the process of grabbing.
        /// </summary>
        [TorqueCloneIgnore()]
        [XmlIgnore()]
        public bool GrabCollide
        {
            get { return _grabCollide; }
            set { _grabCollide = value; }
        }

        /// <summary>
        /// Actor is sticky
        /// </summary>
        [XmlIgnore()]
        public bool GravitySticky
        {
            get { return _gravitySticky; }
            set { _gravitySticky = value; }
        }

        /// <summary>
        /// Actor's image Y will be flipped when gravity is reversed.
        /// </summary>
        [XmlIgnore()]
        public bool GravityFlipY
        {
            get { return _gravityFlipY; }
            set { _gravityFlipY = value; }
        }

        /// <summary>
        /// The actor's boost force (at x and y)
        /// </summary>
        [XmlIgnore()]
        public Vector2 BoostForce
        {
            get { return _boostForce; }
            set { _boostForce = value; }
        }

        /// <summary>
        /// How long the boost should last
        /// </summary>
        [XmlIgnore()]
        public float BoostDuration
        {
            get { return _boostDuration; }
            set { _boostDuration = value; }
        }

        /// <summary>
        /// The timeout period between boosts
        /// </summary>
        [XmlIgnore()]
        public float BoostTimeout
        {
            get { return _boostTimeout; }
            set { _boostTimeout = value; }
        }

        /// <summary>
        /// The actor's boost animation
        /// </summary>
        [XmlIgnore()]
        public T2DAnimationData BoostAnim
        {
            get { return _boostAnim; }
            set { _boostAnim = value; }
        }

        /// <summary>
        /// The distance the actor falls to be damaged
        /// </summary>
        [XmlIgnore()]
        public float FallDamageDistance
        {
            get { return _fallDamageDistance; }
            set { _fallDamageDistance = value; }
        }

        /// <summary>
        /// The amount of damage the actor prevents with fall damage.
        /// </summary>
        [XmlIgnore()]
        public float FallDamage
        {
            get { return _fallDamage; }
            set { _fallDamage = value; }

        }

        #endregion

        #region Public Script Methods
        /// <summary>
        /// Drop function
        /// </summary>
        public virtual void Drop()
        {
            if ((_grabbedObject == null) || (_grabCollide))
                return;

            _grabbedObject.Dismount();
            // Grab took the grab types out of the actor's collisions; they come back here.
            _actor.Collision.CollidesWith += _grabTypes;

            _grabbedObject = null;

            _playSound(_dropSound);
        }
        
        /// <summary>
        /// Grab function
        /// </summary>
        public virtual void Grab()
        {
            if ((_grabbedObject == null) || (!_grabCollide))
                return;

            _grabbedObject.Mount(_actor, _grabLinkPoint, true);  //gotta be dynamic
            _playSound(_grabSound);
            _actor.Collision.CollidesWith -= _grabTypes;
        }

        /// <summary>
        /// Call this when you want the actor to stop horizontal movement when they press jump.
        /// </summary>
        public virtual void CanMove()
        {
            if (_allowJHorizontalMove)  //don't stop - we're allowing "jetpack" style movement
                return;
            
            if ((_animationManager.PreviousState.StateName == "jump") || (_animationManager.PreviousState.StateName == "runJump") || (_animationManager.CurrentState.StateName == "jump") || (_animationManager.CurrentState.StateName == "runJump"))
            {
                _inheritedVelocity = new Vector2(0f, _inheritedVelocity.Y);
                _actor.Physics.Velocity = new Vector2(0f, _actor.Physics.Velocity.Y);
                HorizontalStop();
            }
        }

        /// <summary>
        /// Tell the actor to begin moving left
        /// </summary>
        public override void MoveLeft()
        {
            base.MoveLeft();
            // take care of run animation flip
            _moveLeft = true;
            _moveRight = false;
            _lastMoveRight = false;
         }

        /// <summary>
        /// Tell the actor to begin moving right
        /// </summary>
        public override void MoveRight()
        {
            base.MoveRight();

            _moveLeft = false;
            _moveRight = true;
            _lastMoveRight = true;
        }

        /// <summary>
        /// Tell the actor to start the jump process
        /// </summary>
        public override void Jump()
        {
            if ((!_abilityJump) || (_swappingActors))
                return;
            
            base.Jump();
        }

        /// <summary>
        /// Tell the actor to exit the jump process - this is usually called when the jump button is let up
        /// The amount of time the actor can jump up is determined by how long this method is _not_ called, up
        /// to the JumpTimeThreshold variable.
        /// </summary>
        public override void JumpDown()
        {
            if ((!_abilityJump) || (_swappingActors))
                return;

             if (!_allowJHorizontalMove)
                HorizontalStop();   //stops instantly - I prefer the true platformer style

            base.JumpDown();
        }

        /// <summary>
        /// Tell the actor to crouch.
        /// </summary>
        /// <param name="value">true: crouch.  false: don't crouch.</param>
        public virtual void Crouch (bool value)
        {
            if ((_abilityCrouch) && (!_swappingActors))
            {
                _crouching = value;
                
                // The standing branch restores Y values from _initCrouchY, and the crouching branch
                // sets _isStanding to false, so each branch runs once per transition.
                if ((!(_crouching)) && (!(_isStanding)))  //not crouching
                {
                    _isStanding = true;  //got here, so no longer crouching
                    
                    T2DPolyImage getImage;
                    //reset our collision poly image array
                    getImage = _actor.Collision.Images[0].Clone() as T2DPolyImage;
                    // The Y values kept when crouching are restored.
                    for (int i = 0; i < this._initCrouchY.Count; i++)
                    {
                        getImage.CollisionPoly[i].Y = this._initCrouchY[i];
                    }

                    // The collision image is replaced rather than edited in place: the clone is
                    // changed, the old image removed, and the clone installed.
                    _actor.Collision.RemoveImage(_actor.Collision.Images[0]);
                    _actor.Collision.InstallImage(getImage);
                    
                }
                else if ((_crouching) && (_isStanding))  
                {
                    _isStanding = false;  //got here, crouching, so we're no longer not crouching
                    float initYValue = 0;
                    T2DPolyImage getImage;

                    getImage = _actor.Collision.Images[0].Clone() as T2DPolyImage;
                    
                    // initYValue starts at 0, so the lowest point found is never above 0 in local
                    // space; a polygon lying entirely above 0 collapses toward 0 instead of toward
                    // its own bottom. The standing Y values are kept for standing up.
                    _initCrouchY.Clear();
                    for (int curVertex = 0; curVertex < getImage.CollisionPoly.Length; curVertex++)
                    {
                        _initCrouchY.Add(getImage.CollisionPoly[curVertex].Y);
                        if (getImage.CollisionPoly[curVertex].Y > initYValue)
                            initYValue = getImage.CollisionPoly[curVertex].Y;
                    }

                    for (int curVertex = 0; curVertex < getImage.CollisionPoly.Length; curVertex++)
                    {
                        if (getImage.CollisionPoly[curVertex].Y < initYValue)
                        {
                            // Crouching pulls every vertex above the lowest point toward it until
                            // CrouchCollisionPercent.Y of the gap remains; the lowest point (largest
                            // Y) stays fixed so the feet keep contact. Example: top at -10, bottom at
                            // 10, percent 0.2 gives -10 + 20 * 0.8 = 6.
                            float newY = getImage.CollisionPoly[curVertex].Y + (initYValue - getImage.CollisionPoly[curVertex].Y) * (1 - _crouchCollisionPercent.Y);
                            getImage.CollisionPoly[curVertex].Y = newY;                            
                        } 
                    }
                    _actor.Collision.RemoveImage(_actor.Collision.Images[0]);
                    _actor.Collision.InstallImage(getImage);
                

                }
            }
            else
            {
                _crouching = false;
            }
        }

        /// <summary>
        /// Tell the actor to reverse gravity
        /// </summary>
        public virtual void ReverseGravity(bool overrideAbility)
        {
            if ((!_abilityReverseGravity) && (!overrideAbility))
                return;

            // Reversing gravity negates gravity and the ground contact Y, and toggles
            // _gravityFlipped. Calling it twice restores the original state, which is how the
            // sticky logic and _die undo a flip.
            _gravity = -_gravity;
            _groundContactPosition.Y = -_groundContactPosition.Y;
            _gravityFlipped = !_gravityFlipped;

            // Jump force, max Y and the sprite's FlipY are mirrored only when GravityFlipY is set.
            // Otherwise gravity flips but jumps keep their original direction.
            if (_gravityFlipY)  
            {
                _jumpForce = -_jumpForce;
                _actorMaxY = -_actorMaxY;
                _actor.FlipY = !_actor.FlipY;
            }

            
            
        }

        //Attack methods -------------

        #region RangedAttack
        /// <summary>
        /// Shoot, man!
        /// </summary>
        public virtual void Shoot()
        {
            if ((!_abilityShoot) || (_shootSpawnObject == null) || (_meleeAttacking) || (!_alive) || (_swappingActors) || (_shootAttacking))
                return;

            float curTime = TorqueEngineComponent.Instance.TorqueTime;

            //checks to see if timeout period is over or if we're still in the initial timeout
            if (((curTime - _lastShootSpawnTime > _shootSpawnTimeout)) || (((curTime < _shootSpawnTimeout) && (!_firstAttack))))
            {
                // _firstAttack is shared by Shoot and MeleeAttack, so the first use of either one
                // ends the start-up allowance for both.
                if (!_firstAttack)
                    _firstAttack = true;

                // Reading ammo before stamping the time means an empty magazine still starts the
                // timeout, so a dry trigger is limited to the same rate as real shots.
                UpdateAmmo();  //get current ammo
                _lastShootSpawnTime = curTime; 
                // An empty or null AmmoInventoryName means unlimited shots. In that case
                // UpdateAmmo(-1) finds no matching slot and changes nothing.
                if ((_shootAmmo > 0) || (_ammoInventory == "") || (_ammoInventory == null))
                {
                    _shootAttacking = true;
                    FSM.Instance.SetState(_animationManager, "shoot");
                    UpdateAmmo(-1);
                
                    T2DSceneObject shootObj;
                    shootObj = _shootSpawnObject.Clone() as T2DSceneObject;
                    Vector2 shootLinkPos;
                    float shootLinkRot;

                    //checks linkpoint - if it doesn't exist, use center of actor
                    if ((!_actor.LinkPoints.HasLinkPoint(_shootLinkPoint)) || (_shootLinkPoint == null))
                    {
                        if ((_shootLinkPoint == null) || (_shootLinkPoint == ""))
                            _shootLinkPoint = "shootLink";

                        _actor.LinkPoints.AddLinkPoint(_shootLinkPoint, new Vector2(0.0f, 0.0f), 0.0f);
                    }

                   
                    //update position
                    _actor.LinkPoints.GetLinkPoint(_shootLinkPoint, out shootLinkPos, out shootLinkRot);
                    shootObj.Position = _actor.GetWorldLinkPosition(shootLinkPos, shootLinkRot, Vector2.Zero);

                    Vector2 spawnVelocity = _shootVector;
                    Vector2 actorMoveSpeed = _moveSpeed;

                    // The projectile faces the last move direction. The horizontal parts of
                    // ShootDirection and of the actor's move speed are mirrored to match, so
                    // shooting left turns (1,0) into (-1,0).
                    if (_lastMoveRight == false)
                    {
                        (shootObj.Components.FindComponent<Actor_WorldComponent>()).MoveLeft();
                        spawnVelocity.X = -spawnVelocity.X;

                        if (actorMoveSpeed.X > 0)
                            actorMoveSpeed.X = -actorMoveSpeed.X;
                    }
                    else
                    {
                        (shootObj.Components.FindComponent<Actor_WorldComponent>()).MoveRight();

                        if (actorMoveSpeed.X < 0)
                            actorMoveSpeed.X = -actorMoveSpeed.X;
                    }

                   
                    
                    
                    shootObj.Physics.Velocity = spawnVelocity * _shootForce;

                    if (_shootInheritVelocity)  //send a percentage of the actor's run speed, allow for extra fxnality
                        (shootObj.Components.FindComponent<Actor_WorldComponent>())._inheritedVelocity = actorMoveSpeed * 0.5f;

                    //set objecttype to the wildcard spawned objecttype
                    shootObj.SetObjectType(PlatformerData.SpawnedObjectType, true);
                    
                    //register the object:
                    TorqueObjectDatabase.Instance.Register(shootObj);
                }
            
            }
        }
        #endregion

        #region MeleeAttack
        /// <summary>
        /// Melee like a Boss! 
        /// </summary>
        public virtual void MeleeAttack()
        {
            if ((!_abilityMelee) || (_meleeSpawnObject == null) || (_meleeAttacking) || (!_alive) || (_swappingActors))
                return;

            float curTime = TorqueEngineComponent.Instance.TorqueTime;
            //checks to see if timeout period is over or if we're still in the initial timeout
            if (((curTime - _lastMeleeTime > _meleeAttackTimeout)) || ((curTime < _meleeAttackTimeout) && (!_firstAttack)))
            {
                if (!_firstAttack)
                    _firstAttack = true;

                // _meleeAttacking is set before the checks below return early; if the actor is
                // unregistered it stays true and blocks further melee until FinishMeleeAttack
                // runs.
                _meleeAttacking = true;
                _lastMeleeTime = curTime;

                T2DSceneObject meleeObj;
                meleeObj = _meleeSpawnObject.Clone() as T2DSceneObject;
                Vector2 meleeLinkPos;
                float meleeLinkRot;

                //checks linkpoint - if it doesn't exist, use center of actor
                if ((!_actor.LinkPoints.HasLinkPoint(_meleeLinkPoint)) || (_meleeLinkPoint == null))
                {
                    if ((_meleeLinkPoint == null) || (_meleeLinkPoint == ""))
                        _meleeLinkPoint = "meleeLink";

                    _actor.LinkPoints.AddLinkPoint(_meleeLinkPoint, new Vector2(0.0f, 0.0f), 0.0f);
                }

                //update position
                _actor.LinkPoints.GetLinkPoint(_meleeLinkPoint, out meleeLinkPos, out meleeLinkRot);
                meleeObj.Position = _actor.GetWorldLinkPosition(meleeLinkPos, meleeLinkRot, Vector2.Zero);
                //set objecttype to the wildcard spawned objecttype
                meleeObj.SetObjectType(PlatformerData.SpawnedObjectType, true);

                if (!_meleeVisible)  //invisible melee
                    meleeObj.VisibilityLevel = 0f;

                // Nothing is registered or mounted on an unregistered actor, and the animation
                // state is left unchanged.
                if (!_actor.IsRegistered)
                    return;

                //register the object:
                TorqueObjectDatabase.Instance.Register(meleeObj);

                //mount it:
                meleeObj.Mount(_actor, _meleeLinkPoint, true);

                //set melee animation state
                FSM.Instance.SetState(_animationManager, "melee");
            }
        }

        /// <summary>
        /// Call this when the actor stops playing melee animations.
        /// </summary>
        public virtual void FinishMeleeAttack()
        {
            // With nothing mounted (the hitbox already destroyed, or the second call: MeleeState
            // calls this from Execute and from Exit) the attack is only marked finished.
            if ((!_abilityMelee) || (_actor.GetMountedObject(_meleeLinkPoint) == null))
            {
                _meleeAttacking = false;
                return;
            }

            T2DSceneObject meleeObj;
            meleeObj = (_actor.GetMountedObject(_meleeLinkPoint));

            if (meleeObj != null)
            {
                //Kill Mojo - in an instant!  For science.
                meleeObj.Dismount();
                (meleeObj.Components.FindComponent<Actor_WorldComponent>()).Kill(_actor);
            }

            _meleeAttacking = false;
        }
        #endregion

        #region ActorSwapping
        /// <summary>
        /// Call this to change the actor to the next character.  Used mainly for cycling the player through characters.
        /// </summary>
        public virtual void SwapActors()
        {
            if ((!_abilitySwapActors) || (!_alive) || (_swapActor == null) || (_swappingActors))
                return;

            // Names are compared, not references, so a clone of the current character counts as
            // the same one. _currentSwapActor is null until a swap-in sets it
            // (_actorSwapAnimFinished).
            if (_currentSwapActor != null && _currentSwapActor.Name == _swapActor.Name)
                return;

            _currentSwapActor = _swapActor;

            // When a default is set, the next plain SwapActors() call goes back to it, along with
            // its animation and sound.
            if (_defaultSwapActor != null)   //swap back to default route
            {
                _swapActor = _defaultSwapActor;
                _swapActorsAnim = _defaultSwapActorsAnim;
                SetAnimSound(_swapActorsAnim, _defaultSwapActorsSound);
            }
            

            // Setting _swappingActors blocks jump, crouch, shoot, melee, boost and further swaps
            // until the swap animation finishes and this component is deleted.
            _swappingActors = true;

            FSM.Instance.SetState(_animationManager, "swapActors");
        }

        /// <summary>
        /// This version allows you to determine on the fly which character you want to cycle into.  
        /// Use this for constantly changing actors, and pass the T2DSceneObject into the method.
        /// </summary>
        /// <param name="swapActor">The T2DSceneObject you're going to cycle into.</param>
        /// <param name="swapAnim">The transitional animation to play.</param>
        /// <param name="swapSound">The transitional sound to play.</param>
        public virtual void SwapActors(T2DSceneObject swapActor, T2DAnimationData swapAnim, string swapSound)
        {
            if ((!_abilitySwapActors) || (!_alive) || (swapActor == null) || (_swappingActors))
                return;

            if (_currentSwapActor == swapActor)
                return;

            // Only targets that carry an Actor_WorldComponent are accepted, because
            // _actorSwapAnimFinished writes into that component on the clone.
            if (swapActor.Components.FindComponent<Actor_WorldComponent>() != null)
            {
                _swapActor = swapActor;
                _swapActorsAnim = swapAnim;
                SetAnimSound(_swapActorsAnim, swapSound);


                _swappingActors = true;
                FSM.Instance.SetState(_animationManager, "swapActors");
            }

        }

        /// <summary>
        /// This version allows you to set the current swapActor to default.  
        /// The next call to SwapActors() will cycle to default actor.
        /// </summary>
        /// <param name="swapActor">The T2DSceneObject you're going to cycle into.</param>
        /// <param name="swapAnim">The transitional animation to play.</param>
        /// <param name="swapSound">The transitional sound to play.</param>
        /// <param name="makeDefault">If this is the actor to set to default.</param>
        public virtual void SwapActors(T2DSceneObject swapActor, T2DAnimationData swapAnim, string swapSound, bool makeDefault)
        {
            if ((!_abilitySwapActors) || (!_alive) || (swapActor == null) || (_swappingActors))
                return;

            // This overload only records the default; it never starts a swap. If makeDefault is
            // false it does nothing.
            if (makeDefault)
            {
                _defaultSwapActor = swapActor;
                _defaultSwapActorsAnim = swapAnim;
                _defaultSwapActorsSound = swapSound;
            }
        }

        /// <summary>
        /// This is the method that actually handles the actor switch.  Call this method if you're wanting to script the actor switch stuff yourself.
        /// </summary>
        /// <param name="_swapControlActor">The actor to transfer control to.</param>
        public virtual void SwapControl(T2DSceneObject _swapControlActor)
        {           
               
            if ((_swapControlActor == null) || (!_alive))
                return;
            
            
            //control the other actor
            Controller.PossessMover(_swapControlActor);

            T2DSceneCamera _swapActorCamera;
            _swapActorCamera = (T2DSceneGraph.Instance.Camera as T2DSceneCamera);

            //mount camera to swapped object
            if (_swapActorCamera.MountedTo == _actor)
            {   
                _swapActorCamera.Dismount();
                _swapActorCamera.Mount(_swapControlActor, String.Empty, new Vector2(0.0f, -1.0f), 0.0f, true);
                _swapActorCamera.UseMountForce = true;
                _swapActorCamera.MountForce = 8f;
                _swapActorCamera.UseCameraWorldLimits = false;
            }
            
            //superclass call
            RevertPossession();
                   
            
        }

        #endregion

        #region ActorSpawning
        //not calling this spawn, because I want objects to spawn at default player actor start position

        /// <summary>
        /// Spawn an object at the actor
        /// </summary>
        /// <param name="spawnObject">The T2DSceneObject to spawn.</param>
        public virtual void SpawnObject(T2DSceneObject spawnObject)
        {
            if (spawnObject == null)
                return;

            // This overload spawns at the actor's transform with zero velocity.
            SpawnObject(spawnObject, new Vector2(0f), 0f);
        }

        /// <summary>
        /// Spawn an object at the actor with a given velocity vector and force
        /// </summary>
        /// <param name="spawnObject">T2DSceneObject to spawn</param>
        /// <param name="direction">Vector2, Direction to propel object</param>
        /// <param name="force">Scalar, force of propelling </param>
        public virtual void SpawnObject(T2DSceneObject spawnObject, Vector2 direction, float force)
        {
            if (spawnObject == null)
                return;
            
            T2DSceneObject spawnObj;
            spawnObj = spawnObject.Clone() as T2DSceneObject;

            spawnObj.Position = _actor.Position;
            spawnObj.Rotation = _actor.Rotation;
            spawnObj.FlipX = _actor.FlipX;
            spawnObj.FlipY = _actor.FlipY;

            //set objecttype to the wildcard spawned objecttype
            spawnObj.SetObjectType(PlatformerData.SpawnedObjectType, true);

            //register the object:
            TorqueObjectDatabase.Instance.Register(spawnObj);

            //add velocity - allow for vector and multiplier
            spawnObj.Physics.Velocity = direction * force;
            
        }

        /// <summary>
        /// Spawn an object at the actor, attached to a linkpoint
        /// </summary>
        /// <param name="spawnObject">T2DSceneObject to spawn</param>
        /// <param name="linkPoint">String, the name of the linkpoint to use</param>
        public virtual void SpawnObject(T2DSceneObject spawnObject, string linkPoint)
        {
            if (spawnObject == null)
                return;

            T2DSceneObject spawnObj;
            spawnObj = spawnObject.Clone() as T2DSceneObject;

            spawnObj.Position = _actor.Position;
            spawnObj.Rotation = _actor.Rotation;
            spawnObj.FlipX = _actor.FlipX;
            spawnObj.FlipY = _actor.FlipY;

            //set objecttype to the wildcard spawned objecttype
            spawnObj.SetObjectType(PlatformerData.SpawnedObjectType, true);

            //register the object:
            TorqueObjectDatabase.Instance.Register(spawnObj);

            //Spawn the object and mount it to a linkpoint
            spawnObj.Mount(_actor, linkPoint, true);
        }
         
        #endregion

        #region InventoryManagement

        /// <summary>
        /// Tell us how much ammo we have in the default shooting item.  
        /// Useful for script checks.
        /// </summary>
        public virtual void UpdateAmmo()  //default, doesn't change ammo
        {
            // A modifier of 0 means read-only: it refreshes _shootAmmo from the inventory.
            UpdateAmmo(0f);
        }

        /// <summary>
        /// Override this at your will to provide ammo control and checks.
        /// </summary>
        /// <param name="ammoMod">The number of ammo to change the actual inventory value by.</param>
        public virtual void UpdateAmmo(float ammoMod)  
        {
            Inventory_Manager invMan;
            invMan = _actor.Components.FindComponent<Inventory_Manager>();

            
            if (invMan == null)
                return;

            // Every slot whose name matches is visited. With duplicate names the read keeps the
            // last slot's value, while a modification changes every matching slot and adds to
            // _shootAmmo once per match.
            foreach (Inventory_Manager.InventorySlot objSlot in invMan.Inventory)
            {
                if (objSlot.ItemName == _ammoInventory)
                {
                    if (ammoMod == 0)
                    {
                        // The first non-zero ammo value read becomes _baseAmmo, the amount
                        // restored on respawn. If ammo is 0 at that first read, capture waits for
                        // a later non-zero value.
                        if ((_baseAmmo == 0) && (objSlot.CurrentValue != 0))
                            _baseAmmo = objSlot.CurrentValue;

                        _shootAmmo = objSlot.CurrentValue;
                    }
                    else
                    {
                        objSlot.CurrentValue += ammoMod;
                        _shootAmmo += ammoMod;
                    }
                }
            }

        }

        #endregion

        #region Scene

        /// <summary>
        /// Start the next scene - calls GUIScreenMgr to execute the fade and sceneswap
        /// </summary>
        /// <param name="nextScene">Next TGEA scene to load</param>
        public virtual void StartNextScene(string nextScene)
        {
            if (nextScene == null)
                return;

            // Fades are 0.1 s each way. Health is reset even if the scene change was refused
            // because a fade was already running.
            StartNextScene(nextScene, 0.1f,0.1f);
            _health = _startHealth;
        }

        /// <summary>
        /// Start the next scene - calls GUIScreenMgr to execute the fade and sceneswap
        /// </summary>
        /// <param name="nextScene">Next TGEA scene to load</param>
        /// <param name="fadeIn">Length, in seconds, of the fadein durration.</param>
        /// <param name="fadeOut">Length, in seconds, of the fadeout durration.</param>
        public virtual void StartNextScene(string nextScene, float fadeIn, float fadeOut)
        {
            if (nextScene == null)
                return;
            //end the current scene, inc the fade
            if (GUIScreenMgr.Instance.IsFading())
                return;

            GUIScreenMgr.Instance.FadeInDuration = fadeIn;
            GUIScreenMgr.Instance.FadeOutDuration = fadeOut;

            GUIScreenMgr.Instance.NextScene = nextScene;
            GUIScreenMgr.Instance.EndFade();
        }
        #endregion

        #region Sounds

        /// <summary>
        /// set the sound to the animation
        /// </summary>
        /// <param name="anim">The T2DAnimation to apply the sound to</param>
        /// <param name="sound">The soundcue name (string) to apply </param>
        public virtual void SetAnimSound(T2DAnimationData anim, string sound)
        {
            if ((anim == null) || (sound == "") || (sound == null))
                return;

            // Registering any sound turns on the animation manager's sound events for this actor.
            _useAnimationManagerSoundEvents = true;
            _animationManager.SetSoundEvent(anim, sound);
        }

        /// <summary>
        /// set the frame in the animation to play the sound
        /// </summary>
        /// <param name="list">The list of animations and corresponding sound</param>
        public virtual void SetStepAnimSound(List<stepSound> list)
        {
            if (list == null)
                return;

            foreach (stepSound item in list)
            {
                // Entries with no animation or an empty sound are skipped. Step sounds are turned
                // on only if at least one entry is valid.
                if ((item.Animation != null) && ((item.Sound != "") && (item.Sound != null)))
                {
                    _useAnimationStepSoundList = true;
                    _animationManager.AddStepSoundFrame(item.Animation, item.PlaySoundOnFrame, item.Sound);
                }
            }
        }
        
        #endregion

        #endregion

        #region Copy To

        //Copy To
        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);

            // obj is assumed to be an Actor_WorldComponent; the cast is not checked.
            Actor_WorldComponent copyComp = (obj as Actor_WorldComponent);

            copyComp.SpawnAnim = this.SpawnAnim;
            copyComp.LandingAnim = this.LandingAnim;
            // The lists are shared by reference, not copied, so clones read and write the same
            // step sounds, actor sounds and events.
            copyComp.RunStepAnimations = this.RunStepAnimations;
            copyComp.ActorSounds = this.ActorSounds;
            copyComp.CallEvents = this.CallEvents;
            

            copyComp.AbilityClimb = this.AbilityClimb;
            copyComp.ClimbDownAnim = this.ClimbDownAnim;
            copyComp.ClimbIdleAnim = this.ClimbIdleAnim;
            copyComp.ClimbJumpAnim = this.ClimbJumpAnim;
            copyComp.ClimbUpAnim = this.ClimbUpAnim;

            copyComp.AbilityChangeSceneOnDeath = this.AbilityChangeSceneOnDeath;
            copyComp.DeathScene = this.DeathScene;

            copyComp.AbilityJump = this.AbilityJump;
            copyComp.JumpAnim = this.JumpAnim;
            copyComp.JumpForce = this.JumpForce;
            copyComp.AllowHorizontalMove = this.AllowHorizontalMove;


            copyComp.AbilityCrouch = this.AbilityCrouch;
            copyComp.CrouchAnim = this.CrouchAnim;
            copyComp.CrouchWalkAnim = this.CrouchWalkAnim;
            copyComp.MaxCrouchWalkSpeed = this.MaxCrouchWalkSpeed;
            copyComp.CrouchCollisionPercent = this.CrouchCollisionPercent;

            copyComp.AbilityGrab = this.AbilityGrab;
            copyComp.GrabCollide = this.GrabCollide;
            copyComp.GrabLinkPoint = this.GrabLinkPoint;
            copyComp.GrabSound = this.GrabSound;
            copyComp.GrabTypes = this.GrabTypes;
            copyComp.DropSound = this.DropSound;
            

            copyComp.AbilityMelee = this.AbilityMelee;
            copyComp.MeleeAnim = this.MeleeAnim;
            copyComp.MeleeLinkPoint = this.MeleeLinkPoint;
            copyComp.MeleeVisible = this.MeleeVisible;
            copyComp.MeleeSpawnObject = this.MeleeSpawnObject;
            // The getters return milliseconds and the setters take seconds, so the times are
            // copied in seconds.
            copyComp.TimeBetweenMeleeAttacks = this.TimeBetweenMeleeAttacks / 1000f;

            copyComp.AbilityReverseGravity = this.AbilityReverseGravity;
            copyComp.GravitySticky = this.GravitySticky;
            copyComp.GravityFlipY = this.GravityFlipY;

            copyComp.AbilityShoot = this.AbilityShoot;
            copyComp.ShootAnim = this.ShootAnim;
            copyComp.ShootLinkPoint = this.ShootLinkPoint;
            copyComp.TimeBetweenShots = this.TimeBetweenShots / 1000f;
            copyComp.ShootSpawnObject = this.ShootSpawnObject;
            copyComp.ShootForce = this.ShootForce;
            copyComp.ShootDirection = this.ShootDirection;
            copyComp.AmmoInventoryName = this.AmmoInventoryName;
            copyComp.InheritVelocityOnShoot = this.InheritVelocityOnShoot;

            copyComp.AbilitySwapActors = this.AbilitySwapActors;
            copyComp.SwapActor = this.SwapActor;
            copyComp.SwapActorsAnim = this.SwapActorsAnim;

            copyComp.AbilitySpawnOnDeath = this.AbilitySpawnOnDeath;
            copyComp.DeathSpawnObject = this.DeathSpawnObject;
            copyComp.DeathSpawnVector = this.DeathSpawnVector;
            copyComp.DeathSpawnForce = this.DeathSpawnForce;

            copyComp.AbilityParticleFX = this.AbilityParticleFX;
            copyComp.OnDamagedEffect = this.OnDamagedEffect;
            copyComp.OnDamagedEffectLinkPoint = this.OnDamagedEffectLinkPoint;
            copyComp.OnDeathEffect = this.OnDeathEffect;
            copyComp.OnDeathEffectLinkPoint = this.OnDeathEffectLinkPoint;
            copyComp.OnSpawnEffect = this.OnSpawnEffect;
            copyComp.OnSpawnEffectLinkPoint = this.OnSpawnEffectLinkPoint;

            copyComp.MaxGroundNormalY = this.MaxGroundNormalY;
            


            
        }
        #endregion

        #region Accessors

        /// <summary>
        /// returns the max y of the actor collision
        /// </summary>
        /// <returns>float, max y</returns>
        public float GetActorMaxY()
        {
            return _ActorMaxY;
        }

        /// <summary>
        /// apply boost to actor
        /// </summary>
        /// <param name="value">value to apply.  not utilized, but just in case we need in future.</param>
        public virtual void ApplyBoost(bool value)
        {
            // When a precondition fails, boost is forced off but _isBoosted and the timestamps are
            // left unchanged.
            if ((!_abilityBoost) || (!_alive) || (_boostForce == Vector2.Zero) || (_swappingActors))
            {
                _boosting = false;
                return;
            }

            float curTime = TorqueEngineComponent.Instance.TorqueTime;

            // A boost may start or change only when the cooldown since the last boost end has
            // passed and the last boost's duration has run out. A time of 0 means no boost yet,
            // and a setting of 0 turns that limit off. Durations are in seconds and compared in
            // milliseconds, for example 1.5 s becomes 1500.
            if (((curTime - _lastBoostEndTime > _boostTimeout * 1000f)||(_boostTimeout == 0f) || (_lastBoostTime == 0f)) && ((curTime - _lastBoostTime > _boostDuration * 1000f) || (_lastBoostTime == 0f) || (_boostDuration == 0f)))
            {
                _boosting = value;

                if (_boosting && (!_isBoosted))
                {
                    
                    _isBoosted = true;
                    _lastBoostTime = curTime;
                }
                else if (_isBoosted && ((curTime - _lastBoostTime > _boostDuration * 1000f)) && (_boostDuration != 0f))
                {
                    _boosting = false;
                    _isBoosted = false;
                    _lastBoostEndTime = curTime;
                    
                }
                else if (!_boosting && _isBoosted && (_boostDuration == 0f)) //turn off boost
                {
                    _boosting = false;
                    _isBoosted = false;
                    _lastBoostEndTime = curTime;
                    
                }
            }
            
           
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Resolves collisions with actors.  Temporary override
        /// </summary>
        /// <param name="ourObject"></param>
        /// <param name="theirObject"></param>
        /// <param name="info"></param>
        /// <param name="physicsMaterial"></param>
        /// <param name="handleBoth"></param>
        public override void ResolveActorCollision(T2DSceneObject ourObject, T2DSceneObject theirObject, ref T2DCollisionInfo info, T2DCollisionMaterial physicsMaterial, bool handleBoth)
        {
            // make sure this object is an actor
            if (ourObject.TestObjectType(PlatformerData.ActorObjectType) == false)
                return;

            // get the ActorComponent
            ActorComponent ac = ourObject.Components.FindComponent<ActorComponent>();
            if (ac == null)
                return;

            // we need to have physics for this actor to resolve the collision
            if (_actor.Physics == null)
                return;

            // determine the velocity difference
            Vector2 vDiff = Vector2.Zero;
            if (theirObject.Physics != null)
                vDiff = theirObject.Physics.Velocity;

            // determine whether the collision normal indicates this is a ground contact
            bool isGroundCollision = (_gravityFlipped) ? (info.Normal.Y >= _maxGroundNormalY) : (info.Normal.Y <= _maxGroundNormalY);

            // determine how much the of the collision is aligned with the collision normal
            Vector2 velocityDiff = _actor.Physics.Velocity - vDiff;
            float dot = Vector2.Dot(velocityDiff, info.Normal);

            // While on the ground, a wall normal has its ground-surface part removed and
            // horizontal move speed is zeroed, so a wall cannot push the actor up a slope.
            if (_onGround == true)
            {
                if (isGroundCollision == false)
                {
                     // decompose the collision normal

                    float d = Vector2.Dot(info.Normal, this._groundSurfaceNormal);

                    info.Normal = info.Normal - (d * this._groundSurfaceNormal);

                    // don't allow the collision to impart a horizontal move speed
                    _moveSpeed.X = 0.0f;
                }
            }

            // early out if the collision is already resolving (moving away at or faster than our velocity)
            // 44.7 - updated to allow for 0 velocity (where if collision with object is really fast, the game would be unsure of velocity because velocity was reduced to 0, resulting on a collision failure.  Eg a jump into a wall may cause collision to not be resolved).
            if (dot >= 0.0f)
                return;

            if (!isGroundCollision)
            {
                // ground requires lower magnitude normal

                if ((_abilityReverseGravity) && (_gravitySticky))
                {
                    // Sticky reversal: hitting a ceiling (normal Y > 0) while unflipped flips
                    // gravity, moves the actor by its max Y and nudges it off the surface. Hitting
                    // a floor (normal Y < 0) while flipped flips it back.
                    if ((_gravityStickyReady == false) && (_gravityFlipped == false) && (info.Normal.Y > 0))
                    {
                        ReverseGravity(false);
                        _actor.Position -= new Vector2(0f, _actorMaxY);
                        _platformError -= info.Normal * 0.1f;
                        _gravityStickyReady = true;   
                    }
                    else if ((_gravityStickyReady == true) && (_gravityFlipped == true) && (info.Normal.Y < 0))
                    {
                        ReverseGravity(false);
                        _gravityStickyReady = false;                        
                    }
                }

                // notify controller the ground stops us
                if (Controller is ActorController)
                    Controller.ActorHitWall(this, info, dot);

                // A wall hit cancels any speed inherited from a shooter or platform.
                _inheritedVelocity = Vector2.Zero;
                
            }
            else
            {
                // ground resolves
                _platformError += info.Normal * 0.1f;
                
            }
            // adjust velocity
            _actor.Physics.Velocity -= dot * info.Normal;
            
            
            // kill our move speed if the objects are omni-directional
            // 44.7
            if (!_onGround)
                _moveSpeed.X = _actor.Physics.Velocity.X;
        }

        /// <summary>
        /// Handle collisions
        /// </summary>
        /// <param name="ourObject">Object this component is attached to.</param>
        /// <param name="theirObject">Object we collided with.</param>
        /// <param name="info">Collision info.</param>
        /// <param name="resolve">Collision resolve delegate.</param>
        /// <param name="physicsMaterial">Physics material (technically no longer used).</param>
        public override void OnCollision(T2DSceneObject ourObject, T2DSceneObject theirObject, T2DCollisionInfo info, ref T2DResolveCollisionDelegate resolve, ref T2DCollisionMaterial physicsMaterial)
        {
            base.OnCollision(ourObject, theirObject, info, ref resolve, ref physicsMaterial);

            //special cases - override onCollision, for now
            if ((_abilityGrab) && (theirObject.TestObjectType(_grabTypes)) && (!_grabCollide) && (ourObject.GetMountedObject(_grabLinkPoint) == null))
            {
                //temporary grab/drop
                _grabbedObject = theirObject;
                // _grabCollide is set here, but nothing in this class ever clears it. Drop()
                // returns early while it is set.
                _grabCollide = true;
            }
            
        }

        /// <summary>
        /// Set our health after swapping actors
        /// </summary>
        /// <param name="health">int: actor health</param>
        public void SetHealth(float health)
        {
            _health = health;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Plays a sound at the actor - prevents being deafened when we get close
        /// </summary>
        /// <param name="sound"></param>
        protected virtual void _playSound (string sound)
        {
            if ((sound == null) || (sound == ""))
                return; //oops, we want sound
           
            //always full volume
            if (_actor.Components.FindComponent<Actor_PlayerComponent>() != null)
                SoundManager.Instance.PlaySound("data\\sounds\\general", sound);
            //distance factored
            else
                SoundManager.Instance.PlaySound("data\\sounds\\general", sound, _getDistanceToPlayer());

        }

        protected virtual void _playSound (string sound, bool loop)
        {
            if ((sound == null) || (sound == ""))
                return;

           if (loop)
           {
                // A looping sound that is already playing is not restarted. A different loop stops
                // the current one first, so only one cue is tracked at a time.
                if (_cueSound != null)
                {
                    if (sound == _cueSound.Name)
                        return;
                    else
                        _stopSound();
                }
                
                //always full volume
                if (_actor.Components.FindComponent<Actor_PlayerComponent>() != null)
                    _cueSound = SoundManager.Instance.PlaySound("data\\sounds\\general", sound);
                //distance factored
                else
                    _cueSound = SoundManager.Instance.PlaySound("data\\sounds\\general", sound, _getDistanceToPlayer());
           }
           else
           {
                //always full volume
                if (_actor.Components.FindComponent<Actor_PlayerComponent>() != null)
                    SoundManager.Instance.PlaySound("data\\sounds\\general", sound);
                //distance factored
                else
                    SoundManager.Instance.PlaySound("data\\sounds\\general", sound, _getDistanceToPlayer());
           }
        }

        protected virtual void _stopSound()
        {
            if (_cueSound != null)
                _cueSound.Stop(AudioStopOptions.AsAuthored);

            _cueSound = null;
        }

        /// <summary>
        /// Gets the percent distance of actorobject from playeractor
        /// </summary>
        /// <returns></returns>
        protected virtual float _getDistanceToPlayer()
        {
            if (Game.Instance.GetPlayerActor(false) == null)
                return 1000f;

            return Vector2.Distance(_actor.Position,Game.Instance.GetPlayerActor(false).Position);
        }

        /// <summary>
        /// Handle when the actor dies
        /// </summary>
        /// <param name="damage">Damage from damage component</param>
        /// <param name="sourceObject">The object that damaged actor</param>
        protected override void _die(float damage, T2DSceneObject sourceObject)
        {
            base._die(damage, sourceObject);
            // Motion and the fall-damage start point are cleared on death, so a later fall
            // measures from a fresh position.
            _actor.Physics.Velocity = Vector2.Zero;
            _moveSpeed = Vector2.Zero;
            _fallPosition = Vector2.Zero;
              

            if ((_abilitySpawnOnDeath) && (_deathSpawnObject != null))
            {
                _playSound(_deathSpawnSound);
                SpawnObject(this._deathSpawnObject, this._deathSpawnVector, _deathSpawnForce);
            }

            if (_abilityParticleFX)
            {
                if (_deathEffect != null)
                {
                    SpawnObject(this._deathEffect, _deathFXLinkPoint);
                    DevConsole.Log("Spawning deathEffect " + _deathEffect);
                }
            }

            // _events[0] always exists, because _OnRegister adds an entry when the list is empty.
            if (_events[0].OnDeathEvent != "")
            {
                Game.Instance.EventManager.PostEvent(_events[0].OnDeathEvent);
                DevConsole.Log("Posting event: " + _events[0].OnDeathEvent);
            }

            // A flipped actor is returned to normal gravity before the die animation, so it
            // respawns with normal gravity.
            if (_gravityFlipped)
                ReverseGravity(true);
            
            if (_abilityGrab)
                Drop();

            FSM.Instance.SetState(_animationManager, "die");
        }

        /// <summary>
        /// Handle when the actor is respawned
        /// </summary>
        protected override void _respawn()
        {
            
            // Respawn resets every inventory slot: the ammo slot goes back to _baseAmmo and all
            // others to their initial values. This needs an Inventory_Manager on the actor; the
            // lookup is not null-checked.
            if ((_abilityShoot) && (_ammoInventory != string.Empty))
            {
                Inventory_Manager invMan;
                invMan = _actor.Components.FindComponent<Inventory_Manager>();

                foreach(Inventory_Manager.InventorySlot objSlot in invMan.Inventory)
                {
                    if (objSlot.ItemName == _ammoInventory)
                        objSlot.CurrentValue = _baseAmmo;
                    else
                        objSlot.CurrentValue = objSlot.InitialValue;
                }
            }

            // When lives run out and scene change is enabled, the actor never respawns: it loads
            // the death scene, or exits the game if none is set.
            if ((_abilityChangeSceneOnDeath) && (_lives <= 0))
            {
                if ((_deathScene != "") && (_deathScene != null))
                    StartNextScene(_deathScene);
                else
                    Game.Instance.Exit();
            }
            else
                base._respawn();
        }

        /// <summary>
        /// Executed when the spawn animation state finished
        /// </summary>
        protected virtual void _respawnAnimFinished()
        {
            _spawning = false;
            _actor.CollisionsEnabled = true;
            // Collisions and the actor object type are restored only here, at the end of the spawn
            // animation.
            _actor.SetObjectType(PlatformerData.ActorObjectType, true);  //we did this in the dying state

            if (Controller != null)
            {
                Controller.ActorSpawned(this);
            }

            if (_abilityParticleFX)
            {
                if (_spawnEffect != null)
                {
                    SpawnObject(this._spawnEffect, _spawnFXLinkPoint);
                    DevConsole.Log("Spawning spawnEffect " + _spawnEffect);
                }
            }

            if (_events[0].OnSpawnedEvent != "")
            {
                Game.Instance.EventManager.PostEvent(_events[0].OnSpawnedEvent);
                DevConsole.Log("Posting event: " + _events[0].OnSpawnedEvent);
            }

           
        }

        /// <summary>
        /// Executed when the actor swap animation state finished
        /// </summary>
        protected virtual void _actorSwapAnimFinished()
        {
            T2DSceneObject swapObj;
            swapObj = _swapActor.Clone() as T2DSceneObject;
            // The replacement takes the old name, facing, velocity, lives, ammo and respawn point,
            // so other code that looks it up by name keeps working.
            swapObj.Name = _actor.Name;
            swapObj.Rotation = _actor.Rotation;
            swapObj.FlipX = _actor.FlipX;
            swapObj.Physics.Velocity = _actor.Physics.Velocity;
            (swapObj.Components.FindComponent<ActorComponent>()).Lives = this.Lives;
            //continue facing the direction we were before.
            (swapObj.Components.FindComponent<Actor_WorldComponent>())._lastMoveRight = _lastMoveRight;
            (swapObj.Components.FindComponent<Actor_WorldComponent>())._shootAmmo = _shootAmmo;
            (swapObj.Components.FindComponent<Actor_WorldComponent>())._currentSwapActor = _swapActor;

            //Inventory updating
            if (_actor.Components.FindComponent<Inventory_Manager>() != null) //old actor has items - pull to new actor
            {
                Inventory_Manager swapActorInv;
                swapActorInv = _actor.Components.FindComponent<Inventory_Manager>();

                // If the new actor has no inventory, the old Inventory_Manager component is moved
                // over as it is. Otherwise matching slots are overwritten and missing ones are
                // added.
                if (swapObj.Components.FindComponent<Inventory_Manager>() == null)
                {
                    swapObj.Components.AddComponent(swapActorInv);
                }
                else
                {
                    foreach (Inventory_Manager.InventorySlot objSlot in swapActorInv.Inventory)
                    {   //check to see if the old actor inventory contains a matching item
                        
                        //flag
                        bool matchingSlotsFound = false;

                        foreach (Inventory_Manager.InventorySlot invslot in swapObj.Components.FindComponent<Inventory_Manager>().Inventory)
                        {
                            if (invslot.ItemName == objSlot.ItemName)
                            {
                                invslot.InitialValue = objSlot.InitialValue;
                                invslot.MaximumValue = objSlot.MaximumValue;
                                invslot.MinimumValue = objSlot.MinimumValue;
                                invslot.CurrentValue = objSlot.CurrentValue;
                                matchingSlotsFound = true;
                                break;
                            }
                        }

                        if (!matchingSlotsFound)   //no items found - add new one
                            swapObj.Components.FindComponent<Inventory_Manager>().Inventory.Add(objSlot);
                    }
                }
                

            }

            TorqueObjectDatabase.Instance.Register(swapObj);

            float swapFootDiff;
            // Foot alignment: when the new actor's max Y is larger, it is raised by the
            // difference. Example: 10 vs 14 gives -4, so it spawns 4 units higher. A smaller one
            // keeps the same position.
            swapFootDiff = (_ActorMaxY - swapObj.Components.FindComponent<Actor_WorldComponent>().GetActorMaxY());
            //foot level position
            if (swapFootDiff < 0)
                swapObj.Position = new Vector2(_actor.Position.X, _actor.Position.Y + (swapFootDiff));
            else
                swapObj.Position = _actor.Position;

            //persistent respawn position between actors
            (swapObj.Components.FindComponent<ActorComponent>()).RespawnPosition = RespawnPosition;
            //we want our inventory items to all have the same host
            if (swapObj.Components.FindComponent<Inventory_Manager>() != null)
            {
                // Every slot is pointed at the new actor, including slots copied from the old one,
                // so inventory effects act on the new actor.
                foreach (Inventory_Manager.InventorySlot objSlot in swapObj.Components.FindComponent<Inventory_Manager>().Inventory)
                {
                    objSlot.Object = swapObj;
                }
            }
            
            //health persistence
            swapObj.Components.FindComponent<Actor_WorldComponent>().SetHealth(this.Health);

            //we want to be able to control the other actor 
            if (_actor.TestObjectType(PlatformerData.PlayerObjectType))
                swapObj.SetObjectType(PlatformerData.PlayerObjectType, true);
            else
                SwapControl(swapObj);

            // The old actor is deleted and unpossessed only after the replacement is registered
            // and set up.
            _actor.MarkForDelete = true;

            if (Controller != null)
            {
                Controller.UnpossessMover(this);
            }
        }

        /// <summary>
        /// Update Climbing
        /// </summary>
        protected override void _updateClimbing()
        {
            if (!_abilityClimb)
                return;

            base._updateClimbing();
        }
        
        /// <summary>
        ///  register states with the FSM engine
        ///  override this in your component class if you have additional states
        /// </summary>
        protected override void _registerPhysicsStates()
        {
        	base._registerPhysicsStates();

            FSM.Instance.RegisterState<worldActorOnGroundState>(this, "onGround");
            FSM.Instance.RegisterState<worldActorDeadState>(this, "dead");
            FSM.Instance.RegisterState<worldInAirState>(this, "inAir");

        }


        /// <summary>
        /// create a new animation manager
        /// </summary>
        protected override void _createAnimationManager()
        {
            _animationManager = new Actor_WorldAnimationManager(this);
        }

        //Set up the animation manager with our animations, and register animation states
        //with the FSM.
        protected override void _initAnimationManager()
        {
            //superclass
            base._initAnimationManager();

            // The landing animation, if set, plays on every landing transition from fall or
            // runFall into idle or run.
            if (_landAnim != null)
            {
                _animationManager.SetTransition("fall", "idle", this._landAnim);
                _animationManager.SetTransition("fall", "run", this._landAnim);
                _animationManager.SetTransition("runFall", "run", this._landAnim);
                _animationManager.SetTransition("runFall", "idle", this._landAnim);
            }



            _soundBank = "data\\sounds\\general";

            // ActorSounds[0] must exist, which _OnRegister guarantees.
            SetAnimSound(_idleAnim, ActorSounds[0].IdleSound);
            SetAnimSound(_damageAnim, ActorSounds[0].DamagedSound);
            SetAnimSound(_dieAnim, ActorSounds[0].DyingSound);
            SetAnimSound(_fallAnim, ActorSounds[0].FallingSound);
            SetAnimSound(_landAnim, ActorSounds[0].LandingSound);

            SetStepAnimSound(_runStepAnimations);

        }

        /// <summary>
        /// Handle when the actor takes damage
        /// </summary>
        /// <param name="damage">The amount given by damage component</param>
        /// <param name="sourceObject">The object that did the damage</param>
        protected override void _tookDamage(float damage, T2DSceneObject sourceObject)
        {
            if (_damageAnim != null)
                FSM.Instance.SetState(_animationManager, "damage");

            if (Controller != null)
            {
                //superclass
                Controller.ActorDamaged(this, damage, sourceObject);
            }

            if (_abilityParticleFX)
            {
                if (_damagedEffect != null)
                {
                    SpawnObject(this._damagedEffect, _damagedFXLinkPoint);
                    DevConsole.Log("Spawning damagedEffect " + _damagedEffect);
                }
            }

            if (_events[0].OnDamagedEvent != "")
            {
                 Game.Instance.EventManager.PostEvent(_events[0].OnDamagedEvent);
                 DevConsole.Log("Posting event: " + _events[0].OnDamagedEvent);
            }

           
        }

        /// <summary>
        /// runs when the component is attached to a parent - initialize our local vars here
        /// </summary>
        /// <param name="owner">The TorqueObject this component is attached to.</param>
        /// <returns>bool, if the component attached successfully.</returns>
        protected override bool _OnRegister(TorqueObject owner)
        {
            // Respawn is turned off here; the dead state starts it instead once the sprite is
            // hidden.
            _allowRespawn = false;  //Moved to worldactorondeath state
            _health = _startHealth;
            // A ground normal Y up to -0.707 counts as ground, which is about a 45 degree slope.
            _maxGroundNormalY = -0.707f; //lets allow for a bit more room to slide down/up angled ground
            _cueSound = null;

            if (_actorSounds.Count == 0)
            {
                soundList actorSound = new soundList();
                _actorSounds.Add(actorSound);
            }

            // The run animation becomes the first step-sound entry that has an animation, which
            // replaces any configured RunAnim.
            foreach (stepSound item in _runStepAnimations)
            {
                if (item.Animation != null)
                {
                    _runAnim = item.Animation;
                    break;
                }
            }

            if (_events.Count < 1)
            {
                callEvents callEvent = new callEvents();
                _events.Add(callEvent);
            }

            return base._OnRegister(owner);
        }

        protected override void _postUpdate(float elapsed)
        {
            base._postUpdate(elapsed);
            
           if (_cueSound != null)
                _cueSound.SetVariable("Distance", _getDistanceToPlayer());    
        }

        /// <summary>
        /// Executed when we are Unregister from parent object
        /// </summary>
        protected override void _OnUnregister()
        {
            if (_cueSound != null)
                _stopSound();

            if (Controller != null)
            {
                Controller.UnpossessMover(this);
            }

            base._OnUnregister();
        }

        #endregion

        #region Additional Classes

        /// <summary>
        /// the current state machine type for this character - OnGround
        /// </summary>
        protected class worldActorOnGroundState : OnGroundState
        {
            /// <summary>
            /// Update Animations, Physics
            /// </summary>
            /// <param name="actor">This ActorComponent.</param>
            /// <param name="elapsed">The time (in ms) since the last frame.</param>
            public override void UpdatePhysics(ActorComponent actor, float elapsed)
            {
                Actor_WorldComponent _ourActor;
                _ourActor = actor as Actor_WorldComponent;

                // _ourActor is dereferenced before its null check, so a component of another type
                // fails here instead of returning.
                if (!_ourActor._actor.IsRegistered)
                    return;

                if (_ourActor == null)
                    return;

                base.UpdatePhysics(actor, elapsed);

                // During a swap or a shot, movement input is zeroed after the base physics run, so
                // the actor stays in place.
                if (_ourActor._swappingActors || _ourActor._shootAttacking)  //swapping actors logic will handle things here - stop movement
                {
                    _ourActor._moveSpeed = Vector2.Zero;
                }
                else if (_ourActor._boosting)  //boost animations cancel out all other motion
                {
                    if (_ourActor.AnimationManager.CurrentState.StateName != "boost")
                    {
                        _ourActor.Actor.Physics.VelocityY = 0; //kill the y velocity.  Eeew.  Wait....
                        FSM.Instance.SetState(_ourActor._animationManager, "boost");
                    }


                    //set velocity
                    _ourActor.Actor.Physics.VelocityX += (_ourActor._lastMoveRight) ? (_ourActor._boostForce.X) : (-_ourActor._boostForce.X);
                    // The vertical boost is added against gravity and then damped by _airDecel
                    // every frame. It points the other way only when both gravity and the sprite
                    // are flipped.
                    _ourActor.Actor.Physics.VelocityY = (_ourActor.Actor.Physics.VelocityY + ((_ourActor._gravityFlipped) && (_ourActor._gravityFlipY) ? _ourActor._boostForce.Y : -_ourActor._boostForce.Y)) * _ourActor._airDecel;
                    
                }
                else if (_ourActor._crouching)
                {
                    // Crouch-walk speed is clamped to ±MaxCrouchWalkSpeed. Example: 120 with a
                    // limit of 50 becomes 50.
                    _ourActor._moveSpeed.X = MathHelper.Clamp(_ourActor._moveSpeed.X, -_ourActor._maxCrouchWalkSpeed, _ourActor._maxCrouchWalkSpeed);

                    if ((_ourActor.AnimationManager.CurrentState.StateName != "crouch") && (_ourActor.Actor.Physics.Velocity == Vector2.Zero))
                    {
                        FSM.Instance.SetState(_ourActor._animationManager, "crouch");
                    }
                    else if ((_ourActor.AnimationManager.CurrentState.StateName != "crouchWalk") && (_ourActor.Actor.Physics.Velocity != Vector2.Zero))
                    {
                        FSM.Instance.SetState(_ourActor._animationManager, "crouchWalk");
                    }

                }

                // Leaving sticky-ready once back on normal gravity lets the next ceiling contact
                // trigger another flip.
                if (_ourActor._gravityFlipped == false)
                    _ourActor._gravityStickyReady = false;

            }
        }

        /// <summary>
        /// the current state machine type for this character - Dead state
        /// </summary>
        protected class worldActorDeadState : DeadState
        {

            /// <summary>
            /// Update Physics
            /// </summary>
            /// <param name="actor">this ActorComponent, the parent.</param>
            /// <param name="elapsed">time elapsed since the last frame in MS</param>
            public override void UpdatePhysics(ActorComponent actor, float elapsed)
            {
                Actor_WorldComponent _ourActor = actor as Actor_WorldComponent;

                if (_ourActor == null)
                    return;

                if (_ourActor._spawning)
                {
                    _ourActor._actor.Physics.Velocity = Vector2.Zero;
                    return;
                }

                // Respawn starts once the die state has hidden the sprite. Velocity is held at
                // zero for the whole time the actor is dead.
                if (!_ourActor.AnimatedSprite.Visible)
                {
                    _ourActor._respawn();
                }

                _ourActor._actor.Physics.Velocity = Vector2.Zero;
            }

               
            /// <summary>
            /// Check to see if we should respawn when dead
            /// </summary>
            /// <param name="obj">The FSM state controlling this actor</param>
            /// <returns>string, the next state to execute</returns>
            public override string Execute(IFSMObject obj)
            {
                Actor_WorldComponent actorComponent = (obj as Actor_WorldComponent);

                // The dead state ends only when the actor is alive and its spawn animation has
                // finished.
                if (actorComponent.Alive == true  && !actorComponent._spawning)
                    return "inAir";
                else
                    return null;
            }
        }

        /// <summary>
        /// the current state machine type for this character - InAir State
        /// </summary>
        protected class worldInAirState : InAirState
        {
            /// <summary>
            /// Update Physics
            /// </summary>
            /// <param name="actor">this ActorComponent, the parent.</param>
            /// <param name="elapsed">time elapsed since the last frame in MS</param>
            public override void UpdatePhysics(ActorComponent actor, float elapsed)
            {
                Actor_WorldComponent _ourActor = actor as Actor_WorldComponent;

                if (_ourActor == null)
                    return;

                base.UpdatePhysics(actor, elapsed);

                if (_ourActor._boosting)  //boost animations cancel out all other aerial motion
                {
                    if (_ourActor.AnimationManager.CurrentState.StateName != "boost")
                    {
                        _ourActor.Actor.Physics.VelocityY = 0; //kill the y velocity.  Eeew.  Wait....
                        _ourActor.Actor.Physics.VelocityX = 0; //kill the x velocity.  Eeew.  Wait....
                        FSM.Instance.SetState(_ourActor._animationManager, "boost");
                    }

                    _ourActor._moveSpeed = Vector2.Zero;

                    //set velocity
                    _ourActor.Actor.Physics.VelocityX = ((_ourActor._lastMoveRight) ? (_ourActor._boostForce.X) : (-1f * _ourActor._boostForce.X));
                    _ourActor.Actor.Physics.VelocityY = (_ourActor.Actor.Physics.VelocityY + ((_ourActor._gravityFlipped) && (_ourActor._gravityFlipY) ? _ourActor._boostForce.Y : -_ourActor._boostForce.Y)) * _ourActor._airDecel;

                }

                // Runs every air frame, so with AllowHorizontalMove off horizontal motion stays
                // stopped throughout a jump.
                _ourActor.CanMove();

            }
        }

        /// <summary>
        /// Animation state machine for this character.
        /// </summary>
        public class Actor_WorldAnimationManager : ActorAnimationManager
        {
            /// <summary>
            /// Actor Reference
            /// </summary>
            Actor_WorldComponent _actorComponent;

            /// <summary>
            /// Construct the animation manager, set the actor's component reference.
            /// </summary>
            /// <param name="actorComponent">The instance of the parent object</param>
            public Actor_WorldAnimationManager(Actor_WorldComponent actorComponent)
                : base(actorComponent)
            {
                _actorComponent = actorComponent;  //this is instance of the parent component
            }

            /// <summary>
            /// Registers all the animation states.
            /// </summary>
            protected override void _registerAnimStates()
            {
                base._registerAnimStates();

                FSM.Instance.RegisterState<SpawnState>(this, "spawn");
                FSM.Instance.RegisterState<WorldDieState>(this, "die");
                FSM.Instance.RegisterState<CrouchState>(this, "crouch");
                FSM.Instance.RegisterState<BoostState>(this, "boost");
                FSM.Instance.RegisterState<CrouchWalkState>(this, "crouchWalk");
                FSM.Instance.RegisterState<ShootState>(this, "shoot");
                FSM.Instance.RegisterState<MeleeState>(this, "melee");
                FSM.Instance.RegisterState<SwapActorState>(this, "swapActors");
                FSM.Instance.RegisterState<WorldJumpState>(this, "jump");
                FSM.Instance.RegisterState<WorldFallState>(this, "fall");
                FSM.Instance.RegisterState<WorldIdleState>(this, "idle");
                FSM.Instance.RegisterState<WorldRunState>(this, "run");
                FSM.Instance.RegisterState<WorldRunJumpState>(this, "runJump");
                FSM.Instance.RegisterState<WorldRunFallState>(this, "runFall");
                FSM.Instance.RegisterState<WorldClimbIdleState>(this, "climbIdle");
                FSM.Instance.RegisterState<WorldClimbUpState>(this, "climbUp");
                FSM.Instance.RegisterState<WorldClimbDownState>(this, "climbDown");
                FSM.Instance.RegisterState<WorldClimbJumpState>(this, "climbJump");


                // set the start state for this actor
                _currentState = FSM.Instance.GetState(this, "spawn");
            }
            
            #region Public animation states
            
            /// <summary>
            /// the base crouch animation state for this component
            /// </summary>
            public class CrouchState : AnimationState
            {
                public override void Enter(IFSMObject obj)
                {
                    base.Enter(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return;


                    am._transitioningTo = am._actorComponent.CrouchAnim;
                    // start animation
                    if (!am._transitioning)
                        am._playAnimation(am._transitioningTo);
                 }

                public override string Execute(IFSMObject obj)
                {

                    base.Execute(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return null;

                    if (am._actorComponent._alive == false)
                        return "die";

                    if (am._actorComponent._Climbing)
                    {
                        if (am._actorComponent._moveSpeed.Y < 0)
                            return "climbUp";
                        if (am._actorComponent._moveSpeed.Y > 0)
                            return "climbDown";

                        // we get to here, and we haven't updated our velocity -- so we're not
                        // climbing after all:
                        return "climbIdle";
                    }

                    if (am._actorComponent._onGround == false)  //falling
                    {

                        if (am._actorComponent._gravityStickyReady)
                        {
                            // With sticky gravity flipped the velocity sign is mirrored, so
                            // "falling" means moving away from the reversed ground.
                            if (-am._actorComponent.Actor.Physics.Velocity.Y > am._actorComponent._ActorMaxY * am._actorComponent._gravity)  //am we falling down?
                                return "fall";
                        }
                        else if (am._actorComponent.Actor.Physics.Velocity.Y > am._actorComponent._ActorMaxY * am._actorComponent._gravity)  //am we falling down?
                            return "fall";
                    }
                    else
                    {
                        if ((am._actorComponent._moveLeft) || (am._actorComponent._moveRight))  //are we moving?
                        {
                            // on the ground, and moving
                            if (am._actorComponent._crouching)
                                return "crouchWalk";
                            else
                                return "run";
                        }
                        else
                        {
                            // on the ground, and not moving 
                            if (am._actorComponent._crouching)
                                return null;
                            else
                                return "idle";
                        }
                    }
                    return null;
                }                    
            }

            /// <summary>
            /// the crouch walk animation state for this component
            /// </summary>
            public class CrouchWalkState : AnimationState
            {
                public override void Enter(IFSMObject obj)
                {
                    base.Enter(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return;

                    am._transitioningTo = am._actorComponent.CrouchWalkAnim;
                    // start animation
                    if (!am._transitioning)
                        am._playAnimation(am._transitioningTo);
                }

                public override string Execute(IFSMObject obj)
                {

                    base.Execute(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return null;



                    if (am._actorComponent._alive == false)
                        return "die";

                    if (am._actorComponent._Climbing)
                    {
                        if (am._actorComponent._moveSpeed.Y < 0)
                            return "climbUp";
                        if (am._actorComponent._moveSpeed.Y > 0)
                            return "climbDown";

                        // we get to here, and we haven't updated our velocity -- so we're not
                        // climbing after all:
                        return "climbIdle";
                    }

                    if (am._actorComponent._onGround == false)  //falling
                    {
                        if (am._actorComponent._gravityStickyReady)
                        {
                            if (-am._actorComponent.Actor.Physics.Velocity.Y > am._actorComponent._ActorMaxY * am._actorComponent._gravity)  //am we falling down?
                                return "runFall";  
                        }
                        else if (am._actorComponent.Actor.Physics.Velocity.Y > am._actorComponent._ActorMaxY * am._actorComponent._gravity)  //am we falling down?
                            return "runFall";  //runFall
                    }
                    else
                    {
                        if ((am._actorComponent._moveLeft) || (am._actorComponent._moveRight))  //are we moving?
                        {
                            // on the ground, and moving
                            if (am._actorComponent._crouching)
                                return null;
                            else
                                return "run";
                        }
                        else
                        {
                            // on the ground, and not moving 
                            if (am._actorComponent._crouching)
                                return "crouch";
                            else
                                return "idle";
                        }
                    }
                    return null;
                }
            }

            /// <summary>
            /// the boost animation state for this component
            /// </summary>
            public class BoostState : AnimationState
            {
                public override void Enter(IFSMObject obj)
                {
                    base.Enter(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return;

                    am._transitioningTo = am._actorComponent._boostAnim;
                    // start animation
                    if (!am._transitioning)
                        am._playAnimation(am._transitioningTo);
                }

                public override string Execute(IFSMObject obj)
                {

                    base.Execute(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return null;

                    if (am._actorComponent._alive == false)
                        return "die";

                    if (am._actorComponent._Climbing)
                    {
                        if (am._actorComponent._moveSpeed.Y < 0)
                            return "climbUp";
                        if (am._actorComponent._moveSpeed.Y > 0)
                            return "climbDown";

                        // we get to here, and we haven't updated our velocity -- so we're not
                        // climbing after all:
                        return "climbIdle";
                    }
                    //stop boosting
                    if (!am._actorComponent._boosting)
                    {
                        if (am._actorComponent._onGround == false)  //falling
                        {

                            if (am._actorComponent._gravityStickyReady ? (-am._actorComponent.Actor.Physics.Velocity.Y > am._actorComponent._ActorMaxY * am._actorComponent._gravity) : (am._actorComponent.Actor.Physics.Velocity.Y > am._actorComponent._ActorMaxY * am._actorComponent._gravity))  //am we falling down?
                            {
                                // Ending a boost while falling fast clears vertical velocity, so
                                // the actor drops from rest.
                                am._actorComponent.Actor.Physics.VelocityY = 0;
                                return "runFall";
                            }

                            return "fall";
                        }
                        else  //we're on the ground
                        {
                            if ((am._actorComponent._moveLeft) || (am._actorComponent._moveRight))  //are we moving?
                            {
                                // on the ground, and moving
                                return "run";
                            }
                            else
                            {
                                // on the ground, and not moving 
                                return "idle";
                            }
                        }
                    }
                    return null;
                }
            }


            /// <summary>
            /// the jump state machine state - set the jump animation here
            /// </summary>
            public class WorldJumpState : AnimationState
            {
                public override void Enter(IFSMObject obj)
                {
                    base.Enter(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return;

                    am._transitioningTo = am._actorComponent.JumpAnim;
                    // start animation
                    if (!am._transitioning)
                        am._playAnimation(am._transitioningTo);
                }

                public override string Execute(IFSMObject obj)
                {

                    base.Execute(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return null;

                    if (am._actorComponent._alive == false)
                        return "die";


                    if (am._actorComponent._Climbing)
                    {
                        if ((am._actorComponent._gravityFlipped) ? (-am._actorComponent._moveSpeed.Y < 0) : (am._actorComponent._moveSpeed.Y < 0))
                            return "climbUp";
                        if ((am._actorComponent._gravityFlipped) ? (-am._actorComponent._moveSpeed.Y > 0) : (am._actorComponent._moveSpeed.Y > 0))
                            return "climbDown";

                        // we get to here, and we haven't updated our velocity -- so we're not
                        // climbing after all:
                        return "climbIdle";
                    }

                    if (am._actorComponent._onGround == false)  //falling
                    {

                        if (am._actorComponent._gravityStickyReady)
                        {
                            if (-am._actorComponent.Actor.Physics.Velocity.Y > am._actorComponent._ActorMaxY * am._actorComponent._gravity)  //am we falling down?
                                return "fall";
                        }
                        else
                            if (am._actorComponent.Actor.Physics.Velocity.Y > am._actorComponent._ActorMaxY * am._actorComponent._gravity)  //am we falling down?
                                return "fall";
                    }
                    else
                    {
                        if ((am._actorComponent._moveLeft) || (am._actorComponent._moveRight))  //are we moving?
                        {
                            // on the ground, and moving
                            return "run";
                        }
                        else
                        {
                            // on the ground, and not moving
                            return "idle";
                        }
                    }
                    return null;
                }

                public override void Exit(IFSMObject obj)
                {
                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    // Leaving a jump cancels the permanent "#playerJump" event, but only for the
                    // player.
                    if (am._actorComponent._actor.TestObjectType(PlatformerData.PlayerObjectType))
                        Game.Instance.EventManager.KillPermanentEvent("#playerJump");
                    base.Exit(obj);
                }

            }
            #endregion

            #region Generic animation states

            //generic state that defines the spawn animation
            public class SpawnState : AnimationState
            {
                public override void Enter(IFSMObject obj)
                {
                    base.Enter(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return;

                    am._transitioningTo = am._actorComponent.SpawnAnim;
                    // start animation
                    if (!am._transitioning)
                        am._playAnimation(am._transitioningTo);
                }

                public override string Execute(IFSMObject obj)
                {
                    base.Execute(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    //check to see that the animation is complete
                    if (am._actorComponent.SpawnAnim == null || (!am._actorComponent._animatedSprite.IsAnimationPlaying))
                    {
                        // The spawn is completed here (events, effect, controller), once alive.
                        if (am._actorComponent._alive)
                            am._actorComponent._respawnAnimFinished();
                        return "fall";
                    }

                    return null;
                }

            }

            /// <summary>
            /// the shoot animation state
            /// </summary>
            public class ShootState : AnimationState
            {
                /// <summary>
                /// Force shoot animation to play.
                /// </summary>
                /// <param name="obj">This animation manager component.</param>
                public override void Enter(IFSMObject obj)
                {
                    base.Enter(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return;

                    am._transitioningTo = am._actorComponent.ShootAnim;
                    // start animation
                    if (!am._transitioning)
                        am._playAnimation(am._transitioningTo);
                }

                /// <summary>
                /// update shoot state
                /// </summary>
                /// <param name="obj">FSM</param>
                /// <returns>string, the state we're revertined to when shooting is finished</returns>
                public override string Execute(IFSMObject obj)
                {
                    base.Execute(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return null;

                    if (am._actorComponent._alive == false)
                        return "die";

                    //check to see that the animation is complete
                    if (!(am._actorComponent._animatedSprite.IsAnimationPlaying) || (am._actorComponent.ShootAnim == null))
                        return "idle";   //revert back to idle state
                    
                    return null;
                }

                /// <summary>
                /// Exits the shoot state, restores movement ability.
                /// </summary>
                /// <param name="obj"></param>
                public override void Exit(IFSMObject obj)
                {
                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    am._actorComponent._shootAttacking = false;

                    base.Exit(obj);
                }

            }

            /// <summary>
            /// the melee attack animation state
            /// </summary>
            public class MeleeState : AnimationState
            {
                /// <summary>
                /// Force melee animation to play.
                /// </summary>
                /// <param name="obj">This animation manager component.</param>
                public override void Enter(IFSMObject obj)
                {
                    base.Enter(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return;

                    am._transitioningTo = am._actorComponent.MeleeAnim;
                    // start animation
                    if (!am._transitioning)
                        am._playAnimation(am._transitioningTo);
                }

                /// <summary>
                /// Update Melee
                /// </summary>
                /// <param name="obj">FSM</param>
                /// <returns>Either die or idle</returns>
                public override string Execute(IFSMObject obj)
                {
                    base.Execute(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return null;

                    if (am._actorComponent._alive == false)
                        return "die";

                    //check to see that the animation is complete
                    if (!(am._actorComponent._animatedSprite.IsAnimationPlaying))
                    {
                        am._actorComponent.FinishMeleeAttack();
                        return "idle";   //revert back to idle state
                    }
                    return null;
                }

                /// <summary>
                /// Exit the melee state
                /// </summary>
                /// <param name="obj">FSM</param>
                public override void Exit(IFSMObject obj)
                {
                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return;


                    am._transitioning = false;
                    am._actorComponent.FinishMeleeAttack();
                    _targetFrame = 0;
                }
            }

            /// <summary>
            /// the die animation state
            /// </summary>
            public class WorldDieState : DieState
            {
                public override void Enter(IFSMObject obj)
                {
                    base.Enter(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return;

                    am._transitioningTo = am._actorComponent.DieAnim;
                    // start animation
                    if (!am._transitioning)
                        am._playAnimation(am._transitioningTo);
                }

                public override string Execute(IFSMObject obj)
                {
                    base.Execute(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return null;

                    // die animation finished
                    if ((am._actorComponent.DieAnim == null)  ||  (!am._actorComponent._animatedSprite.IsAnimationPlaying))
                    {
                        // Once the die animation ends the actor is hidden. That hiding is what the
                        // dead physics state waits for to call _respawn.
                        am._actorComponent._actor.Visible = false;
                        if (am._actorComponent._allowRespawn)
                            return "spawn";

                        if (am._actorComponent._abilityChangeSceneOnDeath)
                        {
                            if ((am._actorComponent._deathScene != "") && (am._actorComponent._deathScene != null))
                                am._actorComponent.StartNextScene(am._actorComponent._deathScene, 0.1f, 4f);
                        }

                        // Without respawn the actor is marked for deletion even when a scene
                        // change has been queued.
                        am._actorComponent._actor.MarkForDelete = true;  //gets rid of object if we don't have respawn abilities.
                    }

                    if (am._actorComponent._alive)
                        return "idle";

                    return null;
                }
            }

            /// <summary>
            /// the swap actors animation state
            /// </summary>
            public class SwapActorState : AnimationState
            {
                public override void Enter(IFSMObject obj)
                {
                    base.Enter(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return;

                    am._transitioningTo = am._actorComponent.SwapActorsAnim;
                    // start animation
                    if (!am._transitioning)
                        am._playAnimation(am._transitioningTo);
                }

                /// <summary>
                /// Updates swapactor
                /// </summary>
                /// <param name="obj">FSM</param>
                /// <returns>string:  idle</returns>
                public override string Execute(IFSMObject obj)
                {

                    base.Execute(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return null;

                    if (am._actorComponent._alive == false)
                        return "die";

                    if ((am._actorComponent.SwapActorsAnim == null) || (!am._actorComponent._animatedSprite.IsAnimationPlaying))
                    {
                        // The swap is completed here, at the end of the animation or at once when
                        // there is no animation.
                        am._actorComponent._actorSwapAnimFinished();
                        return "idle";
                    }


                    return null;
                }
            }
            /// <summary>
            /// the idle animation state
            /// </summary>
            public class WorldIdleState : AnimationState
            {
                /// <summary>
                /// Execute the idle state.
                /// </summary>
                /// <param name="obj">FSM</param>
                /// <returns>returns our current state</returns>
                public override string Execute(IFSMObject obj)
                {

                    base.Execute(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);
                    
                    //do nothing if our component isn't valid
                    if (am._actorComponent == null)
                        return null;

                    if (am._actorComponent._alive == false)
                        return "die";

                    if (am._actorComponent._Climbing)
                    {
                        if (am._actorComponent._moveSpeed.Y < 0)
                            return "climbUp";
                        if (am._actorComponent._moveSpeed.Y > 0)
                            return "climbDown";

                        // we get to here, and we haven't updated our velocity -- so we're not
                        // climbing after all:
                        return "climbIdle";
                    }

                    float oldTSTFVal = am._standToFallThreshold;

                    if (am._actorComponent._gravityStickyReady)
                        am._standToFallThreshold = 0.075f;  //a little buffer between hitting ground and entering fall state - helps with transitioning between reversed gravity
                    

                    //am falling from ground?
                    if (am.FallingFromGround)
                    {
                        am._standToFallThreshold = oldTSTFVal;
                        if (am._actorComponent._gravityStickyReady ? (-am._actorComponent.Actor.Physics.Velocity.Y > 0) : (am._actorComponent.Actor.Physics.Velocity.Y > 0))
                            return "fall";  //fallingfromground
                    }

                    am._standToFallThreshold  = oldTSTFVal;

                    if ((am._actorComponent._moveLeft) || (am._actorComponent._moveRight))
                    {
                        if (am._actorComponent._gravityStickyReady ? (-am._actorComponent.Actor.Physics.Velocity.Y > 0) : (am._actorComponent.Actor.Physics.Velocity.Y > 0))
                            return "runFall";  //runFall
                        else 
                            return "run";
                    }
                    
                    return null;
                }
            }
            /// <summary>
            /// the falling animation state
            /// </summary>
            public class WorldFallState : FallState
            {
                /// <summary>
                /// Enter the fall state.  Initialize fall position if we're falling from the ground.
                /// </summary>
                /// <param name="obj">FSM</param>
                public override void Enter(IFSMObject obj)
                {
                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    //do nothing if our component isn't valid
                    if (am._actorComponent == null)
                        return;

                    //kill sticky to initiate state reset
                    if (am._actorComponent._gravityStickyReady)
                    {   
                        // Entering a fall while sticky-ready flips gravity back first, so the fall
                        // uses normal gravity.
                        am._actorComponent.ReverseGravity(false);  
                        am._actorComponent._gravityStickyReady = false;
                        
                    }

                    //Just entered fall state, remember where the fall started

                    if ((am._actorComponent._fallPosition == Vector2.Zero) && (am._actorComponent.AbilityFallingDamage))
                        am._actorComponent._fallPosition = am._actorComponent.Actor.Position;

                    base.Enter(obj);
                }

           }

            /// <summary>
            /// the falling and running animation state
            /// </summary>
            public class WorldRunFallState : RunFallState
            {
                /// <summary>
                /// Enter the runfall state.  Initialize fall position if we're falling from the ground.
                /// </summary>
                /// <param name="obj">FSM</param>
                public override void Enter(IFSMObject obj)
                {
                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    //do nothing if our component isn't valid
                    if (am._actorComponent == null)
                        return;


                    //kill sticky to initiate state reset
                    if (am._actorComponent._gravityStickyReady)
                    {
                        am._actorComponent.ReverseGravity(false);
                        am._actorComponent._gravityStickyReady = false;
                        
                    }

                    //Just entered fall state, remember where the fall started

                    if ((am._actorComponent._fallPosition == Vector2.Zero) && (am._actorComponent.AbilityFallingDamage))
                        am._actorComponent._fallPosition = am._actorComponent.Actor.Position;

                    base.Enter(obj);
                }
            }

            /// <summary>
            /// the run animation state
            /// </summary>
            public class WorldRunState : AnimationState
            {
                public override string Execute(IFSMObject obj)
                {
                    base.Execute(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    // no animset, nothing to do.
                    if (am._actorComponent == null)
                        return null;

                    if (am._actorComponent._alive == false)
                        return "die";

                    if (am._actorComponent._Climbing)
                    {
                        if (am._actorComponent._moveSpeed.Y < 0)
                            return "climbUp";
                        if (am._actorComponent._moveSpeed.Y > 0)
                            return "climbDown";

                        // we get to here, and we haven't updated our velocity -- so we're not
                        // climbing after all:
                        return "climbIdle";
                    }

                    float oldTSTFVal = am._standToFallThreshold;

                    if (am._actorComponent._gravityStickyReady)    
                        am._standToFallThreshold = 0.075f;  //a little buffer between hitting ground and entering fall state - helps with transitioning between reversed gravity


                    // are we falling from the ground?
                    if (am.FallingFromGround)
                    {
                        am._standToFallThreshold = oldTSTFVal;
                        if (am._actorComponent._gravityStickyReady ? (-am._actorComponent.Actor.Physics.Velocity.Y > am._actorComponent._actorMaxY * am._actorComponent._gravity) : (am._actorComponent.Actor.Physics.Velocity.Y > am._actorComponent._actorMaxY * am._actorComponent._gravity))
                            return "runFall";  //runFall
                    }

                    am._standToFallThreshold = oldTSTFVal;

                    // are we sliding?
                    if (am._actorComponent._slideAnim != null)
                    {
                        // check for sliding
                        if ((am._actorComponent._moveSpeed.X > 0 && am._actorComponent._moveLeft) ||
                            (am._actorComponent._moveSpeed.X < 0 && am._actorComponent._moveRight))
                        {
                            return "slide";
                        }
                    }

                    // Without speed scaling, idle means no direction is held. With scaling, it
                    // means the scaled run speed is at or below MinRunAnimSpeed times
                    // MaxMoveSpeed.
                    if ((!(am._actorComponent._scaleRunAnimBySpeed)) ?
                        ((!(am._actorComponent._moveLeft)) && (!(am._actorComponent._moveRight))) :
                        (am._actorComponent._runAnimSpeedScale <= am._actorComponent._minRunAnimSpeedScale *
                        am._actorComponent._maxMoveSpeed))
                    {
                        // we've stopped
                        return "idle";
                    }

                    // run animation
                    if ((am._actorComponent._scaleRunAnimBySpeed))
                    {
                        // The playback rate follows the speed fraction. Example: 150 of 300 plays
                        // at half speed. Exit sets it back to 1.
                        am._actorComponent._animatedSprite.AnimationTimeScale =
                                    am._actorComponent._runAnimSpeedScale / am._actorComponent._maxMoveSpeed;
                    }

                    return null;
                }

                public override void Exit(IFSMObject obj)
                {
                    base.Exit(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return;

                    am._actorComponent._animatedSprite.AnimationTimeScale = 1f;
                }
            }

            /// <summary>
            /// the jump state machine state - set the jump animation here
            /// </summary>
            public class WorldRunJumpState : AnimationState
            {
                public override void Enter(IFSMObject obj)
                {
                    base.Enter(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return;

                    am._transitioningTo = am._actorComponent.RunJumpAnim;
                    // start animation
                    if (!am._transitioning)
                        am._playAnimation(am._transitioningTo);
                }

                public override string Execute(IFSMObject obj)
                {
                    

                    base.Execute(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return null;

                    if (am._actorComponent._alive == false)
                        return "die";

                    if (am._actorComponent._Climbing)
                    {
                        if (am._actorComponent._moveSpeed.Y < 0)
                            return "climbUp";
                        if (am._actorComponent._moveSpeed.Y > 0)
                            return "climbDown";

                        // we get to here, and we haven't updated our velocity -- so we're not
                        // climbing after all:
                        return "climbIdle";
                    }

                   if (am._actorComponent._onGround == false)  //falling
                   {

                       if (am._actorComponent._gravityStickyReady)
                       {
                           if (-am._actorComponent.Actor.Physics.Velocity.Y > am._actorComponent._ActorMaxY * am._actorComponent._gravity)  //am we falling down?
                               return "runFall";
                       }
                       else if(am._actorComponent.Actor.Physics.Velocity.Y > am._actorComponent._ActorMaxY * am._actorComponent._gravity)  //am we falling down?
                           return "runFall";  //runFall
                    }
                   else
                   {
                       if ((am._actorComponent._moveLeft) || (am._actorComponent._moveRight))  //are we moving?
                       {
                           // on the ground, and moving
                           return "run";
                       }
                       else
                       {
                           // on the ground, and not moving 
                           return "idle";
                       }
                   }
                   return null;
                }

            }

            /// <summary>
            /// the climb idle animation state
            /// </summary>
            public class WorldClimbIdleState : AnimationState
            {
                public override void Enter(IFSMObject obj)
                {
                    base.Enter(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return;

                    am._transitioningTo = am._actorComponent.ClimbIdleAnim;
                    // start animation
                    if (!am._transitioning)
                        am._playAnimation(am._transitioningTo);
                }

                /// <summary>
                /// Stop climb and return to idle if we're on ground.
                /// </summary>
                /// <param name="obj"></param>
                /// <returns></returns>
                public override string Execute(IFSMObject obj)
                {
                    base.Execute(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    // no animset, nothing to do.
                    if (am._actorComponent == null)
                        return null;

                    if (am._actorComponent._alive == false)
                        return "die";

                    // go to the climb up state if we've been given an upward vertical speed
                    if (am._actorComponent._Climbing)
                    {
                        if (am._actorComponent._moveSpeed.Y < 0)
                            return "climbUp";
                        if (am._actorComponent._moveSpeed.Y > 0)
                            return "climbDown";
                    }
                    else
                    {
                        if (!am._actorComponent._onGround)
                            return "fall";
                        else
                            return "idle";
                    }
                    return null;
                }
            }

            /// <summary>
            /// the climb up animation state
            /// </summary>
            public class WorldClimbUpState : AnimationState
            {
                public override void Enter(IFSMObject obj)
                {
                    base.Enter(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return;

                    am._transitioningTo = am._actorComponent.ClimbUpAnim;
                    // start animation
                    if (!am._transitioning)
                        am._playAnimation(am._transitioningTo);
                }

                public override string Execute(IFSMObject obj)
                {
                    base.Execute(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    // no animset, nothing to do.
                    if (am._actorComponent == null)
                        return null;

                    if (am._actorComponent._alive == false)
                        return "die";

                    // go to the climb down state if we've been given an down vertical speed
                    if (am._actorComponent._Climbing)
                    {
                        if (am._actorComponent._moveSpeed.Y > 0)
                            return "climbDown";
                        if (am._actorComponent._moveSpeed.Y == 0)
                            return "climbIdle";
                    }
                    else
                    {
                        if (!am._actorComponent._onGround)
                            return "fall";
                        else
                            return "idle";
                    }
                    return null;
                }
            }

            /// <summary>
            /// the climb down animation state
            /// </summary>
            public class WorldClimbDownState : AnimationState
            {
                public override void Enter(IFSMObject obj)
                {
                    base.Enter(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return;

                    am._transitioningTo = am._actorComponent.ClimbDownAnim;
                    // start animation
                    if (!am._transitioning)
                        am._playAnimation(am._transitioningTo);
                }

                public override string Execute(IFSMObject obj)
                {
                    base.Execute(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    // no animset, nothing to do.
                    if (am._actorComponent == null)
                        return null;

                    if (am._actorComponent._alive == false)
                        return "die";

                    // go to the climb up state if we've been given an upward vertical speed
                    if (am._actorComponent._Climbing)
                    {
                        if (am._actorComponent._moveSpeed.Y < 0)
                            return "climbUp";
                        if (am._actorComponent._moveSpeed.Y == 0)
                            return "climbIdle";
                    }
                    else
                    {
                        if (!am._actorComponent._onGround)
                            return "fall";
                        else
                            return "idle";
                    }
                    return null;
                }
            }

            /// <summary>
            /// the climb jump animation state
            /// </summary>
            public class WorldClimbJumpState : AnimationState
            {
                public override void Enter(IFSMObject obj)
                {
                    base.Enter(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    if (am._actorComponent == null)
                        return;

                    am._transitioningTo = am._actorComponent.ClimbJumpAnim;
                    // start animation
                    if (!am._transitioning)
                        am._playAnimation(am._transitioningTo);
                }

                public override string Execute(IFSMObject obj)
                {
                    base.Execute(obj);

                    Actor_WorldAnimationManager am = (obj as Actor_WorldAnimationManager);

                    // no animset, nothing to do.
                    if (am._actorComponent == null)
                        return null;

                    if (am._actorComponent._alive == false)
                        return "die";

                    // go to the climb up state if we've been given an upward vertical speed
                    if (am._actorComponent._Climbing)
                    {
                        if (am._actorComponent._moveSpeed.Y < 0)
                            return "climbUp";
                        if (am._actorComponent._moveSpeed.Y > 0)
                            return "climbDown";
                        else
                            return "climbIdle";
                    }
                    else
                    {
                        if (!am._actorComponent._onGround)
                        {
                            // After a climb jump the state moves to a fall only once vertical
                            // velocity is positive, that is after the peak.
                            if (am._actorComponent._actor.Physics.VelocityY > 0)
                            {
                                // throttle
                                if ((am._actorComponent._moveLeft) || (am._actorComponent._moveRight))
                                {
                                    return "runFall";
                                }
                                else
                                    return "fall";
                            }
                        }
                        else
                        {
                            if ((am._actorComponent._moveLeft) || (am._actorComponent._moveRight))  //are we moving?
                            {
                                // on the ground, and moving
                                return "run";
                            }
                            else
                            {
                                // on the ground, and not moving 
                                return "idle";
                            }
                        }
                    }
                    return null;
                }
            }

  
            #endregion

        }
        #endregion

        #region Subclasses - Private

        // One step sound: the animation, the frame number at which the sound plays, and the sound
        // cue name.
        public class stepSound
        {
            public T2DAnimationData Animation
            {
                get { return _animation; }
                set { _animation = value; }
            }
            public string Sound
            {
                get { return _sound; }
                set { _sound = value; }
            }
            public int PlaySoundOnFrame
            {
                get { return _frame; }
                set { _frame = value; }
            }

            protected T2DAnimationData _animation;
            protected int _frame;
            protected string _sound = "";
        }

        // Per-actor sound cue names. Empty strings mean no sound, since SetAnimSound skips them.
        public class soundList
        {
            public string DyingSound
            {
                get { return _dieSound; }
                set { _dieSound = value; }
            }

            public string DamagedSound
            {
                get { return _damagedSound; }
                set { _damagedSound = value; }
            }
            public string FallingSound
            {
                get { return _fallSound; }
                set { _fallSound = value; }
            }
            public string LandingSound
            {
                get { return _landSound; }
                set { _landSound = value; }
            }
            public string SpawningSound
            {
                get { return _spawnSound; }
                set { _spawnSound = value; }
            }
            public string IdleSound
            {
                get { return _idleSound; }
                set { _idleSound = value; }
            }

            protected string _dieSound = "";
            protected string _spawnSound = "";
            protected string _idleSound = "";
            protected string _damagedSound = "";
            protected string _fallSound = "";
            protected string _landSound = "";
        }

        // Event names posted on spawn, damage and death. An empty string means nothing is posted.
        public class callEvents
        {
            public string OnSpawnedEvent
            {
                get { return _spawnedEvent; }
                set { _spawnedEvent = value; }
            }

            public string OnDamagedEvent
            {
                get { return _damagedEvent; }
                set { _damagedEvent = value; }
            }

            public string OnDeathEvent
            {
                get { return _deathEvent; }
                set { _deathEvent = value; }
            }

            protected string _spawnedEvent = "";
            protected string _damagedEvent = "";
            protected string _deathEvent = "";
        }
        #endregion

    }
}
