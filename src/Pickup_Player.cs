using System;
using System.Collections.Generic;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using GarageGames.Torque.SceneGraph;
using GarageGames.Torque.Core;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.Platformer;
using Microsoft.Xna.Framework;
using GarageGames.Torque.MathUtil;
using Ray = GarageGames.Torque.MathUtil.Ray;


namespace PlatformerStarter
{
    /// <summary>
    /// Collectible that changes the player's health, armor or lives. It has no PlayerOnly check;
    /// only TriggerType.SelectedOnly limits which contacts collect it.
    /// </summary>
    [TorqueXmlSchemaType()]
    public class Pickup_Player : Trigger_EventComponent, ITickObject
    {
        public class PlayerInventoryModifier
        {
            /// <summary>
            /// Values start at 1, so 0 names no item; see Inventory_Manager.Update_PlayerInventory.
            /// </summary>
            public enum _playerPickupProperties
            {
                Health = 1,
                Armor = 2,
                Lives = 3
            }

            protected _playerPickupProperties _invItemName;
            protected float _invItemModifier;
            protected string _pickupSound;

            /// <summary>
            /// Specifies the name of the Player inventory item: Health, Armor or Lives 
            /// </summary>
            [TorqueXmlSchemaType(DefaultValue = "")]
            public _playerPickupProperties InventoryItem
            {
                get { return _invItemName; }
                set { _invItemName = value; }
            }
            /// <summary>
            /// Modifier to change the inventory item by.  Events may change this property
            /// in the case where the triggerWith is defined
            /// </summary>
            [TorqueXmlSchemaType(DefaultValue = "0")]
            public float Modifier
            {
                get { return _invItemModifier; }
                set { _invItemModifier = value; }
            }

            /// <summary>
            /// Sound to play when this object is collided with (should be short)
            /// </summary>
            public string PickupSound
            {
                get { return _pickupSound; }
                set
                {
                    // Null is stored as an empty string, which Update_PlayerInventory treats as no
                    // sound.
                    if (value == null)
                        value = "";
                    _pickupSound = value;
                }
            }
        }
        
        private static Pickup_Player _instance;
        public static Pickup_Player Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new Pickup_Player();

                return _instance;
            }
        }

        protected float _invItemModifier;

        /// <summary>
        /// How quickly to draw the object downwards, set this to 0 if you don't want the object to
        /// be drawn downwards any speed.  
        /// </summary>
        protected float _gravity;

        public float Gravity
        {
            get { return _gravity; }
            set { _gravity = value; }
        }

        /// <summary>
        /// Applied to the current player actor as a whole, whichever object touched the pickup.
        /// </summary>
        protected List<PlayerInventoryModifier> _PlayerInventory = new List<PlayerInventoryModifier>();
        public List<PlayerInventoryModifier> PlayerInventory
        {
            get { return _PlayerInventory; }
            set { _PlayerInventory = value; }
        }

        protected bool updatenow;

        public Pickup_Player()
        {
        }

        protected bool _falling = true;

        protected T2DSceneObject _pickup;

        public void InterpolateTick(float k)
        {
        }
        /// <summary>
        /// Every tick, make sure this object falls (if _falling) by adding _gravity to its vertical velocity
        /// </summary>
        public void ProcessTick(Move move, float elapsed)
        {
            // Fall if _falling is true
            if (_gravity != 0)
            {
                // Gravity is added per tick, not scaled by elapsed time. The owner must have
                // Physics.
                if (_falling == true)
                    _pickup.Physics.VelocityY = _pickup.Physics.VelocityY + _gravity;
            }
        }

        public virtual void ResolveCollision(T2DSceneObject ourObject, T2DSceneObject theirObject)
        {
            // Stops at most once, on the first platform contact while falling; a platform never
            // collects it.
            if (theirObject.TestObjectType(PlatformerData.PlatformObjectType))
            {
                if (_pickup.Physics != null)
                    if (_falling == true)
                    {
                        ourObject.Physics.Velocity = Vector2.Zero;
                        _falling = false;
                    }
                return;
            }

            // With SelectedOnly, only objects matching _triggerWith collect the item.
            if (_triggerType == TriggerType.SelectedOnly)
            {
                if (!theirObject.TestObjectType(_triggerWith))
                    return;
            }

            // Apply, then hide, stop collisions and unregister, so the pickup takes effect on a
            // single contact.
            Inventory_Manager.Instance.Update_PlayerInventory(PlayerInventory);
            ourObject.Visible = false;
            ourObject.CollisionsEnabled = false;

            if (ourObject.IsRegistered)
                TorqueObjectDatabase.Instance.Unregister(ourObject);
            ourObject = null;
        }

        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);
            Pickup_Player copy = obj as Pickup_Player;
            // The copy shares the same modifier list. _falling is not copied, so every copy starts
            // out falling.
            copy.PlayerInventory = this.PlayerInventory;
            copy.Gravity = this.Gravity;
        }

        /// <summary>
        /// Called when object loads (on load of actor .txml)
        /// </summary>
        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
                return false;

            _pickup = owner as T2DSceneObject;
            ProcessList.Instance.AddTickCallback(Owner, this);
            // Platform contacts must reach _onEnter for the landing check to run.
            _pickup.Collision.CollidesWith += PlatformerData.PlatformObjectType;
            _pickup.SetObjectType(PlatformerData.CollectibleObjectType, true);

            return true;
        }

        protected override void _onEnter(T2DSceneObject ourObject, T2DSceneObject theirObject, T2DCollisionInfo info)
        {
            base._onEnter(ourObject, theirObject, info);
            ResolveCollision(ourObject, theirObject);
        }
    }
}
