/*
 * Enemy actor driven by an Actor_AIController, which takes control of this component during
 * registration. _handleAttack compares the given distance with the configured melee and shoot
 * distances, chooses one attack, and falls back to the other ability when the preferred one is
 * absent. Registration also tags the owner as an enemy, adds enemy triggers to what it collides
 * with, and turns respawn off. When a world-limit component is present, it hooks OnWorldLimit and
 * caches the X bounds. On death, the controller is dropped unless the actor is about to respawn.
 */
using System;
using System.Collections.Generic;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.Core;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.T2D;
using GarageGames.Torque.XNA;
using GarageGames.Torque.Sim;

namespace PlatformerStarter
{
	/// <summary>
	/// Enemy actor that chooses between melee and shooting attacks based on distance.
	/// </summary>
	public class Actor_AIComponent : Actor_WorldComponent
	{
		#region Public Types

		/// <summary>
		/// Values start at 1, so Right is 2 and an unset field (value 0) matches neither member.
		/// </summary>
		public enum _enumAIDirection
		{
			  Left = 1,
		      Right
		}

		#endregion

		#region Public Props

		public bool MoveWhileAttacking
		{
			get { return _moveWhileAttacking; }
			set { _moveWhileAttacking = value; }
		}

		[TorqueXmlSchemaType(DefaultValue = "0")]
		public float MeleeAttackDistance
		{
			get { return _aiMeleeDistance; }
			set { _aiMeleeDistance = value; }
		}


		[TorqueXmlSchemaType(DefaultValue = "0")]
		public float ShootAttackDistance
		{
			get { return _aiShootDistance; }
			set { _aiShootDistance = value; }
		}

		/// <summary>
		/// Pathfinding direction
		/// </summary>
		[TorqueCloneIgnore,System.Xml.Serialization.XmlIgnore]
		public _enumAIDirection CurrentDirection
		{
			get { return _aiCurrentDirection; }
			set { _aiCurrentDirection = value; }
		}

		/// <summary>
		/// Pathfinding direction
		/// </summary>
		public _enumAIDirection InitialDirection
		{
			get { return _aiInitialDirection; }
			set { _aiInitialDirection = value; }
		}

		#endregion

		#region Protected Props

		/// <summary>
		/// Filled only when a T2DWorldLimitComponent is present at registration; otherwise both
		/// stay 0.
		/// </summary>
		protected float _WorldLimitMinX;
		protected float _WorldLimitMaxX;
		
		// AI States
		Actor_AIController _aiController = new Actor_AIController();

		protected _enumAIDirection _aiInitialDirection;
		protected _enumAIDirection _aiCurrentDirection;

		private T2DSceneObject _owner;
		protected float _aiMeleeDistance;
		protected float _aiShootDistance;
		protected bool _moveWhileAttacking;
		#endregion
		/// <summary>
		/// Empty by default, so reaching the world limit has no effect unless a subclass overrides
		/// this.
		/// </summary>
		public virtual void OnWorldLimit(T2DSceneObject ourObject, T2DSceneObject theirObject,
									 T2DCollisionInfo info, 
									 ref T2DResolveCollisionDelegate resolve, 
									 ref T2DCollisionMaterial physicsMaterial)
		{
		}

		/// <summary>
		/// Waits until engine time reaches the inherited _shootSpawnTimeout before letting the base
		/// class shoot.
		/// </summary>
		public override void Shoot()
		{
			float time = TorqueEngineComponent.Instance.TorqueTime;
			if (time < _shootSpawnTimeout) return;

			base.Shoot();
		}
		public override void OnCollision(T2DSceneObject ourObject, 
                                     T2DSceneObject theirObject,
                                     T2DCollisionInfo info,
                                     ref T2DResolveCollisionDelegate resolve, 
                                     ref T2DCollisionMaterial physicsMaterial)
		{
			// Collisions are ignored when our object has no Actor_WorldComponent.
			if (ourObject.Components.FindComponent<Actor_WorldComponent>() == null)
			{
				return;
			}

			base.OnCollision(ourObject, theirObject, info, ref resolve, ref physicsMaterial);

		}


        public override void CopyTo(TorqueComponent obj)
        {
            

            base.CopyTo(obj);

            Actor_AIComponent actor = obj as Actor_AIComponent;

            actor.MeleeAttackDistance = MeleeAttackDistance;
            actor.ShootAttackDistance = ShootAttackDistance;
            actor.MoveWhileAttacking = MoveWhileAttacking;
            actor.CurrentDirection = CurrentDirection;
            actor.InitialDirection = InitialDirection;
        }
        #region protected funcs
		/// <summary>
		/// True when the player is to our left, that is, when our X is greater than the player's.
		/// </summary>
		protected virtual bool _getDirectionOfPlayer()
		{
			if(this._actor.Position.X > Game.Instance.GetPlayerActor(false).Position.X )
			{
				return true;
			}
			return false;
		}

		protected virtual void _handleAttack()
		{
			// A distance of 0 always takes the second branch of the overload, which prefers melee.
			_handleAttack(0);
		}
		/// <summary>
		/// Example with melee 50 and shoot 200: a distance of 120 chooses attackshoot, and 30
		/// chooses attackmelee. There is no upper bound, so 500 still chooses attackshoot. When the
		/// two distances are equal (for example, both at the default 0) and distance is nonzero,
		/// neither branch matches and the state is left unchanged.
		/// </summary>
		protected virtual void _handleAttack(float distance)
		{
			// An attack already in progress blocks any new choice.
			if(_meleeAttacking || _shootAttacking)

				return;

			if(_aiShootDistance > _aiMeleeDistance
				&&  _aiMeleeDistance < distance 
			  )
			{
				if( _abilityShoot)
				{
					this._aiController.CurrentState = FSM.Instance.GetState(this._aiController, "attackshoot");
					return;

				}
				else if(_abilityMelee )
				{
					this._aiController.CurrentState = FSM.Instance.GetState(this._aiController, "attackmelee");
					return;

				}

			}
			else if((_aiShootDistance > _aiMeleeDistance
				&&  _aiMeleeDistance >=distance) ||

			        (_aiShootDistance < _aiMeleeDistance ||distance ==0))
			{
				if(_abilityMelee)
				{
					this._aiController.CurrentState = FSM.Instance.GetState(this._aiController, "attackmelee");
					return;
				}
				else if(_abilityShoot)
				{
					this._aiController.CurrentState = FSM.Instance.GetState(this._aiController, "attackshoot");
					return;

				}

			}
			


		}
		protected override void _die(float damage, T2DSceneObject sourceObject)
		{


			base._die(damage, sourceObject);

			// A spawned enemy is marked so the checkpoint system does not bring it back.
			if (_actor.TestObjectType(PlatformerData.SpawnedObjectType))
			{
				CheckpointSystemSpawnedObjectComponent component = 
					_actor.Components.FindComponent<CheckpointSystemSpawnedObjectComponent>();
				if (component != null)
				{
					component.Recover = false;
				}
			}

			if (_abilityChangeSceneOnDeath && _deathScene != "")
			{
				// Returning here also skips clearing _aiController, so an actor that respawns
				// keeps its controller.
				if ((AllowRespawn) && (Lives > 0))
				{
					return;
				}


				StartNextScene(_deathScene, 0.1f, 4.0f);
			}

			// Dropped last, after the base death handling and the scene change have run.
			_aiController = null;
			

		}
		protected override bool _OnRegister(TorqueObject owner)
		{
			if (!base._OnRegister(owner))
				return false;


			_owner = owner as T2DSceneObject;

			// Runs only after base registration has succeeded.
			this._aiController.PossessMover(this);

			if (_actor.Components.FindComponent<T2DWorldLimitComponent>() != null)
			{
				_owner.WorldLimit.OnWorldLimit = OnWorldLimit;


				_WorldLimitMinX = _owner.WorldLimit.MoveLimitMin.X;
				_WorldLimitMaxX = _owner.WorldLimit.MoveLimitMax.X;

				// Clears the resolve callback, so collisions with this enemy are not resolved
				// through it.
				_owner.Collision.ResolveCollision = null;

			}

			owner.SetObjectType(PlatformerData.EnemyObjectType, true);
			// Adds the enemy trigger type to the collision mask rather than replacing it.
			_actor.Collision.CollidesWith += PlatformerData.EnemyTriggerObjectType;
			_allowRespawn = false;

			return true;
		}
		#endregion
	}
}
