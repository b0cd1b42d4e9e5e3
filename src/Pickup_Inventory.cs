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

#region Pickup_Inventory
namespace PlatformerStarter
{
    /// <summary>
    /// Collectible that falls under its own gravity until it meets a platform. When touched it
    /// applies InventoryMod to named inventory slots and removes itself.
    /// </summary>
    [TorqueXmlSchemaType()]
    public class Pickup_Inventory : Trigger_EventComponent, ITickObject
    {
        public class InventoryModifier
        {
            protected string _invItemName;
            protected float _invItemModifier;
            protected T2DSceneObject _Object;
            protected string _pickupSound;

            public T2DSceneObject Object
            {
                get { return _Object; }
                set { _Object = value; }
            }

            /// <summary>
            /// Specifies the name of the item 
            /// </summary>
            [TorqueXmlSchemaType(DefaultValue = "")]
            public string InventoryItem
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
                    // Null is stored as an empty string, which Update_Inventory treats as no
                    // sound.
                    if (value == null)
                        value = "";
                    _pickupSound = value;
                }
            }
        }


        private static Pickup_Inventory _instance;
        public static Pickup_Inventory Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new Pickup_Inventory();

                return _instance;
            }
        }

        [TorqueXmlSchemaType(DefaultValue = "true")]
        public bool PlayerOnly
        {
            get { return _playerOnly; }
            set { _playerOnly = value; }
        }

        protected float _invItemModifier;

        /// <summary>
        /// How quickly to draw the object downwards, set this to 0 if you don't want the object to
        /// be drawn downwards any speed.  
        /// </summary>
        protected float _gravity;

        public float Gravity
        {
            get { return _gravity;}
            set { _gravity = value;}
        }

        /// <summary>
        /// Each entry carries its own target actor; see Inventory_Manager.Update_Inventory.
        /// </summary>
        protected List<InventoryModifier> _InventoryMod = new List<InventoryModifier>();
        public List<InventoryModifier> InventoryMod
        {
            get { return _InventoryMod; }
            set { _InventoryMod = value; }
        }

        protected bool updatenow;

        public Pickup_Inventory()
        {
        }

        /// <summary>
        /// Starts true and is cleared once on landing; nothing here sets it back.
        /// </summary>
        protected bool _falling = true;
        protected bool _playerOnly = true;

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
                // Gravity is added once per tick regardless of elapsed time, so a Gravity of 0.5
                // adds 5 to VelocityY over 10 ticks. The owner must have Physics.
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
            // While PlayerOnly is set, every other contact that is not the player returns here,
            // before the trigger checks.
            if (!theirObject.TestObjectType(PlatformerData.PlayerObjectType))
                if (_playerOnly)
                    return;

            // With SelectedOnly, only objects matching _triggerWith collect the item.
            if (_triggerType == TriggerType.SelectedOnly)
            {
                if (!theirObject.TestObjectType(_triggerWith))
                    return;
            }

            // Apply, then hide, stop collisions and unregister, so a pickup takes effect on a
            // single contact.
            Inventory_Manager.Instance.Update_Inventory(InventoryMod);
            ourObject.Visible = false;
            ourObject.CollisionsEnabled = false;

            if (ourObject.IsRegistered)
                TorqueObjectDatabase.Instance.Unregister(ourObject);
            ourObject = null;
        }

        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);
            Pickup_Inventory copy = obj as Pickup_Inventory;
            // The copy shares the same InventoryMod list. _falling is not copied, so every copy
            // starts out falling.
            copy.InventoryMod = this.InventoryMod;
            copy.Gravity = this.Gravity;
            copy.PlayerOnly = this.PlayerOnly;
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
            // Adding the platform type lets platform contacts reach _onEnter, which is how a
            // falling pickup finds it has landed.
            _pickup.Collision.CollidesWith += PlatformerData.PlatformObjectType;
            _pickup.SetObjectType(PlatformerData.CollectibleObjectType, true);

            return true;
        }

        protected override void _onEnter(T2DSceneObject ourObject, T2DSceneObject theirObject, T2DCollisionInfo info)
        {
            base._onEnter(ourObject, theirObject, info);
            // Base trigger handling runs first, then the pickup logic.
            ResolveCollision(ourObject, theirObject);
        }
    }
}
#endregion
