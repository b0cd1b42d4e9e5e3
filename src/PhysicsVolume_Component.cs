/*
 * Gives objects a one-time push when they enter a trigger volume. _OnRegister turns the owner's
 * collision into a trigger that does not solve overlaps and tags it by Type. _onEnter adds
 * ForceDirection scaled by ForceIncrement to the velocity of each matching object that has
 * physics.
 */
using GarageGames.Torque.Core;
using GarageGames.Torque.T2D;
using GarageGames.Torque.PlatformerFramework;
using Microsoft.Xna.Framework;
using GarageGames.Torque.Sim;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

namespace PlatformerStarter
{
    [TorqueXmlSchemaType]
    public class PhysicsVolume_Component : DirectionalTriggerComponent
    {
        protected Trigger_EventComponent.TriggerType _triggerType;

        protected TorqueObjectType _triggerWith;

        protected Vector2 _direction;

        protected float _rampUpForce;

        public Trigger_EventComponent.TriggerType Type
        {
            get { return _triggerType; }
            set { _triggerType = value; }
        }

        public TorqueObjectType TriggerWith
        {
            get { return _triggerWith; }
            set { _triggerWith = value; }
        }

        [TorqueXmlSchemaType(DefaultValue="0 -1")]
        public Vector2 ForceDirection
        {
            get { return _direction; }
            set { _direction = value; }
        }

        [TorqueXmlSchemaType(DefaultValue = "10")]
        public float ForceIncrement
        {
            get { return _rampUpForce; }
            set { _rampUpForce = value; }
        }

        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);
            // Copies the four settings so cloned volumes push the same way; if obj is not a
            // PhysicsVolume_Component, rhs is null and the first assignment throws.
            PhysicsVolume_Component rhs = obj as PhysicsVolume_Component;
            rhs.Type = Type;
            rhs.TriggerWith = TriggerWith;
            rhs.ForceIncrement = ForceIncrement;
            rhs.ForceDirection = ForceDirection;
        }

        protected override void _onEnter(T2DSceneObject ourObject,
                                 T2DSceneObject theirObject,
                                 T2DCollisionInfo info)
        {
            // Skips objects outside our CollidesWith mask before the base handler runs; for
            // SelectedOnly that mask includes TriggerWith, which _OnRegister adds.
            if (!theirObject.TestObjectType(ourObject.Collision.CollidesWith)) { return; }

            base._onEnter(ourObject, theirObject, info);
            if (theirObject.Physics != null)
            {
                // Applied once per entry, not per tick: with the schema defaults "0 -1" and 10 the
                // velocity gains (0, -10). Objects without physics still reach the base handler
                // but get no push.
                theirObject.Physics.Velocity += _direction * _rampUpForce;
            }
        }

        /// <summary>
        /// Sets up the owner's collision itself and returns true without calling base._OnRegister.
        /// </summary>
        protected override bool _OnRegister(TorqueObject owner)
        {
            SceneObject = owner as T2DSceneObject;

            if (SceneObject.Collision == null)
            {
                DevConsole.Error("TriggerComponent requires a T2DCollisionComponent. Please add these components to your trigger.\n\nTrigger position: " + SceneObject.Position.ToString());
            }

            // A collision component with no images gets a polygon image, so the volume has a shape
            // to collide with.
            if (SceneObject.Collision.Images.Count == 0)
            {
                SceneObject.Collision.InstallImage(new T2DPolyImage());
            }

            SceneObject.Collision.OnCollision = new T2DOnCollisionDelegate(OnCollision);
            // With overlap solving off, entering objects pass through the volume instead of being
            // pushed out of it.
            SceneObject.Collision.SolveOverlap = false;
            SceneObject.CollisionsEnabled = true;

            // A Type outside these four cases leaves the object type untagged.
            switch (_triggerType)
            {
                case Trigger_EventComponent.TriggerType.Player:
                    {
                        SceneObject.SetObjectType(PlatformerData.PlayerTriggerObjectType, true);
                    } break;

                case Trigger_EventComponent.TriggerType.Enemy:
                    {
                        SceneObject.SetObjectType(PlatformerData.EnemyTriggerObjectType, true);
                    } break;

                case Trigger_EventComponent.TriggerType.AllActors:
                    {
                        SceneObject.SetObjectType(PlatformerData.ActorTriggerObjectType, true);
                    } break;

                case Trigger_EventComponent.TriggerType.SelectedOnly:
                    {
                        SceneObject.SetObjectType(PlatformerData.ActorTriggerObjectType, true);
                        // Only SelectedOnly widens the mask, which is what lets the check in
                        // _onEnter accept TriggerWith objects.
                        SceneObject.Collision.CollidesWith += _triggerWith;
                    } break;
            }

            return true;
        }
    }
}
