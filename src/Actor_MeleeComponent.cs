/*
 * Makes an actor into a melee hitbox that rides on a mount. When registered, it follows its
 * mount's rotation and flip, turns off respawn and starts in the idle state. When it collides, it
 * deals MeleeDamage to any other actor that is not a damage trigger. When it dies, it unregisters
 * itself. The inherited world-actor schema fields, such as sounds, gravity and health, are hidden
 * from export.
 */
using System;
using System.Collections.Generic;
using GarageGames.Torque;

using GarageGames.Torque.Core;
using GarageGames.Torque.GameUtil;
using GarageGames.Torque.T2D;
using GarageGames.Torque.PlatformerFramework;

namespace PlatformerStarter
{
    [TorqueXmlSchemaType]
    [TorqueXmlSchemaField(Name = "FallingSound", Export = false)]
    [TorqueXmlSchemaField(Name = "Gravity", Export = false)]
    [TorqueXmlSchemaField(Name = "SpawnAnim", Export = false)]
    [TorqueXmlSchemaField(Name = "LandingAnim", Export = false)]
    [TorqueXmlSchemaField(Name = "DamageAnim", Export = false)]
    [TorqueXmlSchemaField(Name = "IdleAnim", Export = false)]
    [TorqueXmlSchemaField(Name = "MaxHealth", Export = false)]
    [TorqueXmlSchemaField(Name = "FallAnim", Export = false)]
    [TorqueXmlSchemaField(Name = "RunningSound", Export = false)]
    [TorqueXmlSchemaField(Name = "IdleSound", Export = false)]
    [TorqueXmlSchemaField(Name = "DamagedSound", Export = false)]
    class Actor_MeleeComponent : Actor_WorldComponent
    {
        #region Public properties

        /// <summary>
        /// Backing field for MeleeDamage, which defaults to 50 in the schema. It is the amount
        /// passed to TakeDamage on each collision that qualifies.
        /// </summary>
        protected float _meleeDamage;

        [TorqueXmlSchemaType(DefaultValue = "50")]
        public float MeleeDamage
        {
            get
            {
                return _meleeDamage;
            }
            set
            {
                _meleeDamage = value;
            }
        }


        #endregion

        #region Component overrides

        public T2DAnimationData AttackAnim
        {
            get
            {
                return _idleAnim;
            }
            set
            {
                _idleAnim = value;
            }
        }


        public override void OnCollision(T2DSceneObject ourObject, T2DSceneObject theirObject, T2DCollisionInfo info, ref T2DResolveCollisionDelegate resolve, ref T2DCollisionMaterial physicsMaterial)
        {
            base.OnCollision(ourObject, theirObject, info, ref resolve, ref physicsMaterial);

            // Ignore our owner and missing objects!
            if (this.Owner == theirObject || ourObject == null || theirObject == null)
            {
                return;
            }

            // Damage actors that are not damage triggers.
            if (!theirObject.TestObjectType(PlatformerData.DamageTriggerObjecType) &&
                theirObject.Components.FindComponent<ActorComponent>() != null)
            {
                // Our scene object is passed as the damage source, so each qualifying contact
                // deals the full amount, for example 50 per hit with the default.
                theirObject.Components.FindComponent<ActorComponent>().TakeDamage(_meleeDamage, ourObject);
            }
        }

        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);

            // Runs after the base copy and adds the damage and attack animation to the clone.
            Actor_MeleeComponent to = obj as Actor_MeleeComponent;
            to.MeleeDamage = this.MeleeDamage;
            to.AttackAnim = this.AttackAnim;
        }


        protected override bool _OnRegister(TorqueObject owner)
        {
            base._OnRegister(owner);

            // Rotates, flips and is owned with the mount, but keeps its own visibility and applies
            // no force to the mount.
            Actor.TrackMountRotation = true;
            Actor.IsOwnedByMount = true;
            Actor.InheritMountFlip = true;
            Actor.InheritMountVisibility = false;
            Actor.UseMountForce = false;

            // Respawn is off, and _die unregisters the actor instead.
            _allowRespawn = false;

            // Starts the animation state machine in idle and tags the object as spawned.
            FSM.Instance.SetState(_animationManager, "idle");
            _sceneObject.SetObjectType(PlatformerData.SpawnedObjectType, true);

            // Reports success whatever the base call returned.
            return true;
        }

        protected override void _die(float damage, T2DSceneObject sourceObject)
        {
            // Base death handling runs first, and then the actor is removed from the object
            // database.
            base._die(damage, sourceObject);

            // Unregister!
            TorqueObjectDatabase.Instance.Unregister(_actor);

        }


        #endregion
    }
}
