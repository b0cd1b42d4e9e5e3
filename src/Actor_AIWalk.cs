#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using GarageGames.Torque.Core;
using GarageGames.Torque.Util;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.Net;
using GarageGames.Torque.T2D;
using GarageGames.Torque.XNA;
using GarageGames.Torque.Sim;
using GarageGames.Torque.PlatformerFramework;

#endregion

namespace PlatformerStarter
{
    #region TorqueXmlSchemaType

    [TorqueXmlSchemaType]
    [TorqueXmlSchemaField("MaxMoveSpeed", true)]
    [TorqueXmlSchemaField("MaxVelocity", true)]
    [TorqueXmlSchemaField("MaxHealth", true)]
    [TorqueXmlSchemaField("Armor", true)]
    [TorqueXmlSchemaField("RunStepAnimations", true)]
    [TorqueXmlSchemaField("MaxVelocity", true)]

    #endregion

    /// <summary>
    /// Declare new class 
    /// </summary>
    public class Actor_AIWalk : Actor_AIComponent
    {
        #region Private variables

        private Actor_AIController _aiController = new Actor_AIController();

        #endregion

       #region Protected variables

        protected Actor_AIComponent _enemy; // Declare new object for actor
        protected T2DSceneObject _owner; // Declare new object for owner
        protected T2DSceneObject _target; // Declare new object for Target

        protected _aiStatesList _aiMyState; // Declare new object for states of AI walk

        #endregion

        #region Public variables

        /// <summary>
        /// Idle stands still and only turns and attacks; Patrol walks between the world limits.
        /// </summary>
        [TorqueXmlSchemaType(DefaultValue = "Idle")] // default of value Initial AI state
        public _aiStatesList InitialAIState // Initial ai state get and set property
        {
            get { return _aiMyState; }
            set { _aiMyState = value; }
        }
        public enum _aiStatesList // emum of ai states
        {
            Idle = 1,
            Patrol = 2
        }
        #endregion

        #region Collision

        public override void OnWorldLimit(T2DSceneObject ourObject, T2DSceneObject theirObject, T2DCollisionInfo info, ref T2DResolveCollisionDelegate resolve, ref T2DCollisionMaterial physicsMaterial)
        {
            base.OnWorldLimit(ourObject, theirObject, info, ref resolve, ref physicsMaterial);

            // calculate range of world
            float range1 = Math.Abs(_owner.Position.X - _WorldLimitMinX);
            float range2 = Math.Abs(_owner.Position.X - _WorldLimitMaxX);

            // Check if object is in world limit
            if (range2 < range1) // change direction
            {
                // FlipX true is the left-facing sprite throughout this class; FlipX,
                // CurrentDirection and the patrol state are always changed together.
                _owner.FlipX = true;
                CurrentDirection = _enumAIDirection.Left;
                _aiController.CurrentState = FSM.Instance.GetState(_aiController, "patrolleft");
            }

            else // or not
            {
                _owner.FlipX = false;
                CurrentDirection = _enumAIDirection.Right;
                _aiController.CurrentState = FSM.Instance.GetState(_aiController, "patrolright");
            }
        }

        public override void OnCollision(T2DSceneObject ourObject, T2DSceneObject theirObject, T2DCollisionInfo info, ref T2DResolveCollisionDelegate resolve, ref T2DCollisionMaterial physicsMaterial)
        {
            // Check object is attacked enemy
            if ((ourObject.Components.FindComponent<Actor_WorldComponent>() == null) || (!_owner.Components.FindComponent<Actor_AIComponent>().Alive))
                return;

            // when object is hitting player
            if (theirObject.TestObjectType(PlatformerData.PlayerObjectType))
            {
                // get ai shoot and melee attack mode
                if (_abilityMelee || _abilityShoot)
                {
                    // get direction of player
                    if ((!_getDirectionOfPlayer() && CurrentDirection == _enumAIDirection.Left || _getDirectionOfPlayer() && CurrentDirection == _enumAIDirection.Right))
                    {
                        _switchDirection();
                        return;
                    }

                    // Attack
                    else
                    {
                        _handleAttack();
                    }
                }
            }
            // Runs only after a facing attack or a non-player contact, since the turning branch
            // returns early.
            base.OnCollision(ourObject, theirObject, info, ref resolve, ref physicsMaterial);
        }


        #endregion

        #region Functions

        public override void FinishMeleeAttack() // Finish attacks of AI
        {
            base.FinishMeleeAttack();

            // Check AI owner is living
            if (_owner.Components.FindComponent<Actor_AIComponent>().Alive)
            {
                // if enemy is not idle = than return to state directions
                switch (InitialAIState)
                {
                    // if state is IDLE
                    case _aiStatesList.Idle:
                        {
                            _aiController.CurrentState = FSM.Instance.GetState(_aiController, "idle");
                        } break;

                    // If state is patrol
                    case _aiStatesList.Patrol:
                        {
                            // Patrol resumes in the direction currently faced, which may differ
                            // from the starting direction after turns.
                            _aiController.CurrentState = _enumAIDirection.Left == CurrentDirection ? FSM.Instance.GetState(_aiController, "patrolleft") : FSM.Instance.GetState(_aiController, "patrolright");
                        } break;
                }
            }
        }

        #endregion

        #region Copying ai component

        /// <summary>
        /// Copy to new object
        /// </summary>
        /// <param name="obj">torque component</param>
        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);

            Actor_AIWalk copy = obj as Actor_AIWalk; // declare new object
            // Only the initial state is copied here; fields copied by the base class are left to
            // it. The cast assumes the target is an Actor_AIWalk.
            copy.InitialAIState = InitialAIState; // copy object
        }

        #endregion

        #region Pre Update

        protected override void _preUpdate(float elapsed)
        {
            base._preUpdate(elapsed);

            // Checked before measuring distance so a dead enemy never turns, attacks or changes
            // state.
            if (!_owner.Components.FindComponent<Actor_AIComponent>().Alive)
                return;

            // get distance of player
            float distance = _getDistanceToPlayer();

            // Check if enemy is near player
            if ((_abilityMelee && _aiMeleeDistance != 0 && !_meleeAttacking && distance <= _aiMeleeDistance) ||
                (_abilityShoot && _aiShootDistance != 0 && !_shootAttacking && distance <= _aiShootDistance))
            {
                // get direction of player
                if ((!_getDirectionOfPlayer() && CurrentDirection == _enumAIDirection.Left) ||
                    (_getDirectionOfPlayer() && CurrentDirection == _enumAIDirection.Right))
                {
                    _switchDirection();
                }

                // Attack
                else
                {
                    _handleAttack(distance);
                }
            }

            // Return to original states after attacks, once the player is beyond both ranges
            else if ((_aiMeleeDistance < distance) && (_aiShootDistance < distance))
            {
                if (CurrentDirection == _enumAIDirection.Left) // to left
                {
                    _aiController.CurrentState = FSM.Instance.GetState(_aiController, "patrolleft");
                    _lastMoveRight = false;
                }

                else if (CurrentDirection == _enumAIDirection.Right) // or to Right
                {
                    _aiController.CurrentState = FSM.Instance.GetState(_aiController, "patrolright");
                    _lastMoveRight = true;
                }

                // Idle enemies first get the patrol state matching their facing and then have it
                // replaced by idle, so only the direction bookkeeping survives.
                if (InitialAIState == _aiStatesList.Idle) // Return to idle state
                {
                    _aiController.CurrentState = FSM.Instance.GetState(_aiController, "idle");
                }
            }
        }

        #endregion

        #region Change directions

        /// <summary>
        /// Function for switching directions
        /// </summary>
        protected virtual void _switchDirection()
        {
            if (CurrentDirection == _enumAIDirection.Left)
            {
                _owner.FlipX = false;
                _lastMoveRight = true;
                CurrentDirection = _enumAIDirection.Right;
                _aiController.CurrentState = FSM.Instance.GetState(_aiController, "patrolright");
            }

            else if (CurrentDirection == _enumAIDirection.Right)
            {
                _owner.FlipX = true;
                _lastMoveRight = false;
                CurrentDirection = _enumAIDirection.Left;
                _aiController.CurrentState = FSM.Instance.GetState(_aiController, "patrolleft");
            }

            // Check initial state was ai controller
            if (InitialAIState == _aiStatesList.Idle)
            {
                _aiController.CurrentState = FSM.Instance.GetState(_aiController, "idle");
            }
        }
        #endregion

        #region FSM

        /// <summary>
        /// Function register of FSM manager in AI
        /// </summary>
        /// <param name="owner">ai owner</param>
        /// <returns>true/false</returns>
        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
            {
                return false;
            }

            _owner = owner as T2DSceneObject; // Declare owner as T2DSceneObject
            // Controller must be an Actor_AIController; every state change in this class goes
            // through this field.
            _aiController = Controller as Actor_AIController; // Declare _aiController

            CurrentDirection = InitialDirection; // get initial directions
            switch (InitialAIState)
            {
                // IDLE states
                case _aiStatesList.Idle:
                    { 
                        // The patrol state and FlipX are set first so the idle enemy starts facing
                        // InitialDirection before the state is replaced by idle.
                        if (CurrentDirection == _enumAIDirection.Left) // when object is moving left
                        {
                            _aiController.CurrentState = FSM.Instance.GetState(_aiController, "patrolleft");
                            _owner.FlipX = true;
                        }

                        else _aiController.CurrentState = FSM.Instance.GetState(_aiController, "patrolright"); // when object is moving right

                        _aiController.CurrentState = FSM.Instance.GetState(_aiController, "idle"); // than return to idle states
                    } break;

                // Patrol state
                case _aiStatesList.Patrol:
                    {
                        _aiController.CurrentState = _enumAIDirection.Left == CurrentDirection ? FSM.Instance.GetState(_aiController, "patrolleft") : FSM.Instance.GetState(_aiController, "patrolright"); // start patrolling in the current direction
                        _owner.FlipX = _enumAIDirection.Left == CurrentDirection;
                    } break;
            }

            return true;
        }
        #endregion
    }
}
