using System;
using System.Collections.Generic;
using System.Xml;
using GarageGames.Torque.Core;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using GarageGames.Torque.SceneGraph;
using Microsoft.Xna.Framework;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.Util;
using GarageGames.Torque.Platformer;


namespace PlatformerStarter
{
    /// <summary>
    /// Component holding an actor's named stock counts. It keeps each count within its slot's
    /// limits and posts the slot's event names when a limit is hit.
    /// </summary>
    [TorqueXmlSchemaType()]
    public class Inventory_Manager : TorqueComponent, ITickObject
    {
        /// <summary>
        /// One named stock count. Limits are inclusive: a value equal to MinimumValue or
        /// MaximumValue counts as having reached it.
        /// </summary>
        public class InventorySlot
        {
            protected T2DSceneObject _Object;
            protected string _invItemName;
            protected float _invItemCurrentValue;
            protected float _invItemInitialValue;
            protected float _invItemMinValue;
            protected float _invItemMaxValue;
            protected string _onItemMinReached;
            protected string _onItemMaxReached;

            public T2DSceneObject Object
            {
                get { return _Object; }
                set { _Object = value; }
            }

            /// <summary>
            /// Specifies the name of the item 
            /// </summary>
            [TorqueXmlSchemaType(DefaultValue = "")]
            public string ItemName
            {
                get { return _invItemName; }
                set { _invItemName = value; }
            }

            /// <summary>
            /// Initial value to set the current value to when the game first starts
            /// CurrentValue is not initialized to a value
            /// </summary>
            [TorqueXmlSchemaType(DefaultValue = "0")]
            public float InitialValue
            {
                get { return _invItemInitialValue; }
                // Also resets CurrentValue, so a slot loaded from XML starts at its initial value.
                // Setting this at run time discards the current count.
                set { _invItemInitialValue = _invItemCurrentValue = value; }
            }

            /// <summary>
            /// Minimum value this inventory item may store, any modifications below
            /// this amount the CurrentValue will be set to this amount.
            /// </summary>
            [TorqueXmlSchemaType(DefaultValue = "0")]
            public float MinimumValue
            {
                get { return _invItemMinValue; }
                set { _invItemMinValue = value; }
            }

            /// <summary>
            /// Maximum value this inventory may store, any modifications above
            /// this amount will be set to this amount
            /// </summary>
            [TorqueXmlSchemaType(DefaultValue = "0")]
            public float MaximumValue
            {
                get { return _invItemMaxValue; }
                set { _invItemMaxValue = value; }
            }

            /// <summary>
            /// When an inventory reaches or becomes less that the minimum specified amount
            /// execute this event, typically used for player death.
            /// e.g. level.gameOver()
            /// </summary>
            [TorqueXmlSchemaType(DefaultValue = "")]
            public string OnMinimumReached
            {
                get { return _onItemMinReached; }
                set { _onItemMinReached = value; }
            }

            /// <summary>
            /// When an inventory reaches or become greater that the maximum specified amount
            /// execute this function, may be used to refil an object
            /// </summary>
            [TorqueXmlSchemaType(DefaultValue = "")]
            public string OnMaximumReached
            {
                get { return _onItemMaxReached; }
                set { _onItemMaxReached = value; }
            }

            /// <summary>
            /// holds the current value of an inventory item.  May be queries and written.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore()]
            public float CurrentValue
            {
                // Not written to XML; a slot loaded from XML takes its count from InitialValue
                // instead.
                get { return _invItemCurrentValue; }
                set { _invItemCurrentValue = value; }
            }

            /// <summary>
            /// A copy of this slot, with its limits, events and current count.
            /// </summary>
            public InventorySlot Copy()
            {
                return (InventorySlot)MemberwiseClone();
            }
        }

        protected List<InventorySlot> _Inventory = new List<InventorySlot>();
        public List<InventorySlot> Inventory
        {
            get { return _Inventory; }
            set { _Inventory = value; }
        }

        private static Inventory_Manager _instance;
        /// <summary>
        /// Created lazily on first access. Pickups make their updates through this instance. That
        /// works because those methods act on the target actor's own manager or on Game.Instance,
        /// not on fields of this instance.
        /// </summary>
        public static Inventory_Manager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new Inventory_Manager();

                return _instance;
            }
        }

        public Inventory_Manager()
        {
        }

        protected float _elapsed;
        public void InterpolateTick(float k)
        {
        }
        /// <summary>
        /// Called every game 'Tick'.  Used primarily when Game.Instance.RecheckInventories
        /// is set to check if Min/Max events have been reached.
        /// </summary>
        public void ProcessTick(Move move, float elapsed)
        {
            // Time builds up every tick but is reset only when a check runs. Once more than 0.1 s
            // has passed, a RecheckInventories request is handled on the very next tick.
            _elapsed += elapsed;
            if (_elapsed > 0.1f)
            {
                if (Game.Instance.RecheckInventories)
                {
                    // Clear the request first so each request triggers a single pass.
                    Game.Instance.RecheckInventories = false;
                    _elapsed = 0;
                    T2DSceneObject p = Game.Instance.GetPlayerActor(false);
                    if (p != null)
                    {
                        // Checks the player's inventory from Game.Instance, whichever component
                        // this tick runs on.
                        Inventory_Manager inv = Game.Instance.GetPlayerInventory(false);
                        if (inv != null)
                        {
                            foreach (InventorySlot o in inv.Inventory)
                            {
                                // At most one event per slot per pass. The maximum test runs
                                // first, so a slot whose limits are equal posts only
                                // OnMaximumReached.
                                if (o.CurrentValue >= o.MaximumValue)
                                {
                                    // Clamp before posting: with Max 3, a Current of 5 becomes 3
                                    // and OnMaximumReached is posted.
                                    o.CurrentValue = o.MaximumValue;
                                    Game.Instance.EventManager.PostEvent(o.OnMaximumReached);
                                }
                                else if (o.CurrentValue <= o.MinimumValue)
                                {
                                    o.CurrentValue = o.MinimumValue;
                                    Game.Instance.EventManager.PostEvent(o.OnMinimumReached);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Change the modifiers on an actor after collision with a Pickup object (Pickup_Inventory Component).
        /// </summary>
        public void Update_Inventory(List<Pickup_Inventory.InventoryModifier> invMod)
        {
            // Each modifier names its own target actor, so one pickup can change several actors'
            // inventories.
            foreach (Pickup_Inventory.InventoryModifier p in invMod)
            {
                bool skip = false;
                T2DSceneObject tActor = p.Object;
                // A modifier without an actor is skipped with a warning; the rest of the list
                // still runs.
                if (tActor == null)
                {
                    DevConsole.Warning("No actor specified, cannot alter a nonexistant actor's inventory");
                    skip = true;
                }

                // An actor carrying Actor_PlayerComponent is swapped for the game's current player
                // actor, so the change lands on that actor's inventory.
                if (tActor != null && tActor.Components.FindComponent<Actor_PlayerComponent>() != null)
                    tActor = Game.Instance.GetPlayerActor(false);

                Inventory_Manager invMan = null;
                if (!skip)
                {
                    invMan = tActor.Components.FindComponent<Inventory_Manager>();

                    if (invMan == null)
                    {
                        DevConsole.Warning("No Inventory_Manager component found on actor '" + tActor.Name + "'.");
                        skip = true;
                    }
                }

                if (!skip)
                {
                    bool foundItem = false;
                    foreach (InventorySlot i in invMan.Inventory)
                    {
                        // Only the first slot with a matching name changes; later duplicates are
                        // left alone. Names compare case-sensitively. If no slot matches, nothing
                        // changes and no sound plays.
                        if ((!foundItem) && (i.ItemName == p.InventoryItem))
                        {
                            foundItem = true;
                            i.CurrentValue = i.CurrentValue + p.Modifier;
                            if (p.PickupSound != "")
                                SoundManager.Instance.PlaySound("data\\sounds\\general", p.PickupSound);

                            // Clamp before testing for events, so overshoot still fires: Current
                            // 2, Modifier -5 and Minimum 0 give 0 and post OnMinimumReached. A
                            // value already sitting at a limit posts again on every pickup.
                            if (i.CurrentValue <= i.MinimumValue)
                                i.CurrentValue = i.MinimumValue;
                            if (i.CurrentValue >= i.MaximumValue)
                                i.CurrentValue = i.MaximumValue;
                            // Events with an empty name are not posted. If MinimumValue equals
                            // MaximumValue, both events post.
                            if (i.CurrentValue <= i.MinimumValue && i.OnMinimumReached.Length > 0)
                                Game.Instance.EventManager.PostEvent(i.OnMinimumReached);
                            if (i.CurrentValue >= i.MaximumValue && i.OnMaximumReached.Length > 0)
                                Game.Instance.EventManager.PostEvent(i.OnMaximumReached);
                        }
                    }
                }
            }
        }

        public void Update_PlayerInventory(List<Pickup_Player.PlayerInventoryModifier> playerInvMod)
        {
            // When no player actor exists, no modifier is applied and no sound plays.
            T2DSceneObject tActor = Game.Instance.GetPlayerActor(false);

            if (tActor == null)
            {
                DevConsole.Warning("Cannot update inventory, player actor *must* be called Player");
                return;
            }

            foreach (Pickup_Player.PlayerInventoryModifier p in playerInvMod)
            {
                // The sound plays once per modifier, before its change is applied.
                if (p.PickupSound != "")
                    SoundManager.Instance.PlaySound("data\\sounds\\general", p.PickupSound);

                // The enum starts at 1. An InventoryItem left at its default 0 matches no case and
                // changes nothing, though its sound still plays.
                switch (p.InventoryItem)
                {
                    case Pickup_Player.PlayerInventoryModifier._playerPickupProperties.Health:
                        // Negative modifiers go to TakeDamage as a positive amount, zero and
                        // positive ones to HealDamage.
                        if (p.Modifier < 0)
                            tActor.Components.FindComponent<ActorComponent>().TakeDamage(-p.Modifier, null);
                        else
                            tActor.Components.FindComponent<ActorComponent>().HealDamage(p.Modifier, null);
                        break;
                    case Pickup_Player.PlayerInventoryModifier._playerPickupProperties.Armor:
                        // Armor is changed here without clamping.
                        tActor.Components.FindComponent<Actor_PlayerComponent>().Armor += p.Modifier;
                        break;
                    case Pickup_Player.PlayerInventoryModifier._playerPickupProperties.Lives:
                        // Convert.ToInt16 rounds to the nearest whole number, halves to even: 1.5
                        // adds 2, 2.5 adds 2, -0.6 subtracts 1. Values outside the Int16 range
                        // throw OverflowException.
                        tActor.Components.FindComponent<Actor_PlayerComponent>().Lives += System.Convert.ToInt16(p.Modifier);
                        break;
                }
            }
        }

        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);
            Inventory_Manager copy = obj as Inventory_Manager;
            // The copy gets its own copy of each slot, so a count changed on one does not show on
            // the other.
            copy.Inventory = new List<InventorySlot>();
            foreach (InventorySlot slot in this.Inventory)
                copy.Inventory.Add(slot.Copy());
        }

        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
                return false;

            // Start the 0.1 s recheck timer from zero and join the tick list so ProcessTick runs.
            _elapsed = 0;
            ProcessList.Instance.AddTickCallback(Owner, this);
            return true;
        }
    }
}
