/*
 * Specializes the platformer actor for the player character. It adds a score and a camera adhesion
 * value, ignores damage and death while the developer console's god mode is on, and posts a jump
 * event. On registration it tags the owner as the player, adds player triggers to what it collides
 * with, attaches the controller named "controller" and switches the HUD on. On death the player is
 * launched vertically. On respawn it restores the last checkpoint, deletes objects tagged as
 * spawned, warps back to RespawnPosition and re-enters the "spawn" animation state.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GarageGames.Torque.Core;
using GarageGames.Torque.T2D;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.GameUtil;
using GarageGames.Torque.PlatformerFramework;
#endregion

namespace PlatformerStarter
{
    /// <summary>
    /// Player Dynamic Component - Handles player specific actions
    /// </summary>
    [TorqueXmlSchemaField(Name = "MaxMoveSpeed", Export = true)]
    [TorqueXmlSchemaField(Name = "MaxHealth", Export = true)]
    [TorqueXmlSchemaDependency(Type = typeof(Inventory_Manager))]
    [TorqueXmlSchemaField(Name = "Armor", Export = true)]
    [TorqueXmlSchemaField(Name = "MaxVelocity", Export = true)]
    [TorqueXmlSchemaField(Name = "GroundAccel", Export = true)]
    [TorqueXmlSchemaField(Name = "GroundDecel", Export = true)]
    [TorqueXmlSchemaField(Name = "DamageTimeout", Export = true)]
    [TorqueXmlSchemaField(Name = "Lives", Export = true)]
    [TorqueXmlSchemaField(Name = "MaxHealth", Export = true)]
    [TorqueXmlSchemaField(Name = "StartHealth", Export = true)]
    [TorqueXmlSchemaField(Name = "AnimationTransitions", Export = true)]
    [TorqueXmlSchemaField(Name = "Score", Export = true)]
    [TorqueXmlSchemaField(Name = "Health", Export = true)]
    [TorqueXmlSchemaType]
    [TorqueXmlSchemaField(Name = "RunStepAnimations", Export = true)]
    [TorqueXmlSchemaField(Name = "MaxVelocity", Export = true)]
    public class Actor_PlayerComponent : Actor_WorldComponent
    {
        

        /// <summary>
        /// Backing value for Camera_Adehesion; its initial 8 matches that property's schema
        /// default.
        /// </summary>
        protected int _cameraMountForce = 8;

        /// <summary>
        /// Player's current score
        /// </summary>
        protected int _score = 0;

        /// <summary>
        /// Ignored entirely while the jump ability is off or actors are being swapped, so neither
        /// the event nor the base jump runs in those cases.
        /// </summary>
        public override void Jump()
        {
            if(!_abilityJump || _swappingActors)
                return;

            // Posts "#playerJump" only when not already jumping, and before base.Jump runs, so a
            // repeated press mid-air sends no second event.
            if (!_Jumping)
            {
                Game.Instance.EventManager.PostEvent("#playerJump", true);
            }
            
            base.Jump();
        }

        [TorqueXmlSchemaType(DefaultValue = "0")]
        public int Score
        {
            get { return _score; }
            set { _score = value; }
        }

        [TorqueXmlSchemaType(DefaultValue = "8")]
        public int Camera_Adehesion
        {
            get { return _cameraMountForce; }
            set { _cameraMountForce = value; }
        }
        

        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);

            // The cast assumes the target is a player component; any other type gives null, and
            // the next line throws.
            Actor_PlayerComponent actorPlayerComponent = obj as Actor_PlayerComponent;
            actorPlayerComponent.Camera_Adehesion = Camera_Adehesion;
        }

        public override bool TakeDamage(float damage, T2DSceneObject sourceObject)
        {
            // In god mode the base class is never reached, so health is untouched and false is
            // returned as if no damage landed.
            if (DevConsole.IsGodMode)
                return false;
            return base.TakeDamage(damage, sourceObject);
        }

        public override bool TakeDamage(float damage, T2DSceneObject sourceObject, bool ignoreArmor)
        {
            if (DevConsole.IsGodMode)
                return false;
            return base.TakeDamage(damage, sourceObject, ignoreArmor);
        }

        public override void Kill(T2DSceneObject sourceObject)
        {
            // Skipping the base call in god mode means neither the death logic nor anything it
            // triggers runs.
            if (!DevConsole.IsGodMode)
                base.Kill(sourceObject);
        }

        protected override void _die(float damage, T2DSceneObject sourceObject)
        {
            base._die(damage, sourceObject);

            // Runs after the base death handling and replaces the vertical velocity with the
            // negated jump force, so the dying body is thrown with a jump's strength.
            _actor.Physics.VelocityY = -_jumpForce;
        }

        /// <summary>
        /// Restores the checkpoint and clears spawned objects before the base respawn and the
        /// _allowRespawn check, so these happen even when the player is not brought back.
        /// </summary>
        protected override void _respawn()
        {
            // Restore Last Checkpoint Data
            CheckpointManager.Instance.LoadCheckPoint();

            // Clear the Objects Spawned During the Level
            foreach (TorqueObject spawnedObject in TorqueObjectDatabase.Instance.CurrentFolder)
            {
                // Only objects carrying the spawned-object type are marked; level objects that
                // were placed without that type stay.
                if (spawnedObject.TestObjectType(PlatformerData.SpawnedObjectType))
                    spawnedObject.MarkForDelete = true;
            }

            // Respawn the Player at the Beginning of the Level
            base._respawn();

            if (!_allowRespawn)
                return;

            // Fetches the player actor again rather than reusing the old reference, and every
            // reset below applies to that actor.
            _actor = Game.Instance.GetPlayerActor(true);

            _actor.FlipX = false;
            // All three velocity sources are zeroed before the warp so no leftover motion or
            // platform momentum carries into the new life.
            _actor.Physics.Velocity = Vector2.Zero;
            _moveSpeed = Vector2.Zero;
            _inheritedVelocity = Vector2.Zero;
            _actor.WarpToPosition(RespawnPosition, _actor.Rotation);

            // Reset the Player
            _alive = true;
            // Health returns to the configured start value, not to the maximum.
            _health = _startHealth;
            _swappingActors = false;
            _shootAttacking = false;
            _meleeAttacking = false;
            _crouching = false;
            _lastMoveRight = true;
            _spawning = false;

            // Spawn the Player onto the screen
            FSM.Instance.SetState(_animationManager, "spawn");
        }

        protected override bool _OnRegister(TorqueObject owner)
        {
            base._OnRegister(owner);
            // Set on every registration so a freshly registered player can always respawn.
            _allowRespawn = true;

            // Setup Player Collision
            Actor.Collision.CollidesWith += PlatformerData.PlayerTriggerObjectType;

            // Set Player Object Type
            owner.SetObjectType(PlatformerData.PlayerObjectType, true);

            // Give the Player a Controller
            if (TorqueObjectDatabase.Instance.FindObject<Actor_PlayerController>("controller") == null)
            {
                // Create a Player Controller (One Not Loaded Above)
                Actor_PlayerController controller = new Actor_PlayerController();
                // Only a newly created controller is named and made the game's player actor; the
                // branch below reuses an existing controller without calling SetPlayerActor.
                controller.Name = "controller";
                controller.PossessMover(this);
                Game.Instance.SetPlayerActor(_actor);
            }
            else
            {
                // Possess the Player Controller (Found Previously)
                Actor_PlayerController controller = TorqueObjectDatabase.Instance.FindObject<Actor_PlayerController>("controller");
                controller.PossessMover(this);
            }

            //Make the Player Spawn
            FSM.Instance.SetState(_animationManager, "spawn");

            // Turns the HUD on after possession and the spawn state, so the HUD appears once the
            // player is in place.
            Game.Instance._hudLoader.HUDIsActive(true);
            Game.Instance._hudIsAlive = true;
            return true;
        }

    }
}
