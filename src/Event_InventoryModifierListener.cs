/*
 * Applies a list of inventory changes when triggered. Each EventsInventoryModifier names an actor,
 * an item and a change. OnInventoryModify resolves the actor by name, then edits matching slots in
 * the actor's Inventory_Manager, or edits the player component directly for the player's LIVES,
 * ARMOR and HEALTH. Each edit sets Game.Instance.RecheckInventories, and a missing actor or
 * inventory is reported through DevConsole.Error. Unregistering marks the owning object for
 * deletion.
 */
#region Using Statements
using System.Collections.Generic;
using GarageGames.Torque.Core;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.T2D;
using GarageGames.Torque.GFX;
#endregion

namespace PlatformerStarter
{
	[TorqueXmlSchemaType]
	[TorqueXmlSchemaField("OnTriggered", false)]
	[TorqueXmlSchemaField("ReTriggered", false)]
	[TorqueXmlSchemaField("UnTriggered", false)]
	[TorqueXmlSchemaField("TriggerWhenALLEventsRaised", false)]
	public class Event_InventoryModifierListener : Event_ListenerComponent
	{
		#region Variables

		/// <summary>
		/// Modifiers are applied in list order on every trigger and are exposed through
		/// InvModifiers.
		/// </summary>
		protected List<EventsInventoryModifier> _eInvModifier = new List<EventsInventoryModifier>();

		#endregion

		#region Nested Classes

		/// <summary>
		/// Wrapper class to contain the type of an InventoryUnit
		/// </summary>
		public class EventsInventoryModifier
		{
			#region Variables

			protected T2DSceneObject _eInvModActor;
			protected string _eInvModItem;
			protected _ModifierOptions _eInvModValue;
			#endregion

			#region Properties

			public T2DSceneObject Actor
			{
				get { return _eInvModActor; }
				set { _eInvModActor = value; }
			}
			public string ItemName
			{
				get { return _eInvModItem; }
				set { _eInvModItem = value; }
			}
			public _ModifierOptions Modifier
			{
				get { return _eInvModValue; }
				set { _eInvModValue = value; }
			}

			#endregion

			#region Types

			/// <summary>
			/// Values start at 1, so a modifier left at the default 0 matches no switch case and
			/// changes nothing.
			/// </summary>
			public enum _ModifierOptions
			{
				Plus1 = 1,
				Minus1,
				SetToMinimum,
				SetToMaximum
			}
			#endregion
		}
		#endregion

		#region Properties
		public static EventResponseDelegate ModifyInventory
		{
			get { return new EventResponseDelegate(OnInventoryModify); }
		}

		#endregion

		#region Public Functions

		public static void OnInventoryModify(IEvent_ListenerComponent self)
		{
			// Always true, so the player branch below runs whenever ActorisPlayer is true.
			bool ActorUsingPlayer = true;
			// An actor carrying Actor_PlayerComponent is swapped for the game's current player
			// actor. The swap is written back into the modifier, so later triggers use it as well.
			// The target is then found again by that actor's name.
			foreach (EventsInventoryModifier InvModifier in (self as Event_InventoryModifierListener).InvModifiers)
			{
				//check whether the actor is the scene object, or the player. 
				if (InvModifier.Actor.Components.FindComponent<Actor_PlayerComponent>() != null)
					InvModifier.Actor = Game.Instance.GetPlayerActor(false);

				//obtain the desired actor's name into component form.
				T2DSceneObject Target = TorqueObjectDatabase.Instance.FindObject<T2DSceneObject>(InvModifier.Actor.Name);

				//verify it
				if (Target != null)
				{
					#region Pre-Determine if it's the player or not
					// The player path is taken only for LIVES, ARMOR or HEALTH, compared
					// case-insensitively, on an object of the player type. Other item names on the
					// player go to its Inventory_Manager like any other actor's.
					bool ActorisPlayer = false;
					if (Target.TestObjectType(PlatformerData.PlayerObjectType))
					{
						if (InvModifier.ItemName.ToUpper() == "LIVES" || InvModifier.ItemName.ToUpper() == "ARMOR" || InvModifier.ItemName.ToUpper() == "HEALTH")
						{
							ActorisPlayer = true;
						}
					}
					#endregion

					if (ActorisPlayer == false)
					{
						Inventory_Manager IMTarget = Target.Components.FindComponent<Inventory_Manager>();
						if (IMTarget != null)
						{
							#region Check Inventory
							bool boolnamefound = false;
							// Every slot whose ItemName matches exactly is changed, so duplicate
							// slots with one name are all modified.
							foreach (Inventory_Manager.InventorySlot IS in IMTarget.Inventory)
							{
								if (IS.ItemName == InvModifier.ItemName)
								{
									boolnamefound = true;
									switch (InvModifier.Modifier)
									{
										// MinimumValue and MaximumValue are used here only by the
										// two Set cases. Plus1 and Minus1 just add or subtract 1.
										case (EventsInventoryModifier._ModifierOptions.Plus1): IS.CurrentValue += 1; break;
										case (EventsInventoryModifier._ModifierOptions.Minus1): IS.CurrentValue -= 1; break;
										case (EventsInventoryModifier._ModifierOptions.SetToMinimum): IS.CurrentValue = IS.MinimumValue; break;
										case (EventsInventoryModifier._ModifierOptions.SetToMaximum): IS.CurrentValue = IS.MaximumValue; break;
									}
									// Set once per matching slot, whatever the modifier was.
									Game.Instance.RecheckInventories = true;
								}
							}
							if (boolnamefound == false)
								DevConsole.Error("Event_InventoryModifierListener -> OnInventoryModify: " + InvModifier.ItemName + " not found on actor '" + InvModifier.Actor.Name + "'");
							#endregion
						}
						else
							DevConsole.Error("Event_InventoryModifierListener -> OnInventoryModify: '" + InvModifier.Actor.Name + "' has no Inventory");
					}
					else if (ActorisPlayer == ActorUsingPlayer)
					{
						Actor_PlayerComponent player = Target.Components.FindComponent<Actor_PlayerComponent>();
						#region Check Inventory
						bool boolnamefound = false;
						// The name was already upper-cased when this path was chosen. LIVES and
						// ARMOR react only to Plus1 and Minus1. HEALTH heals 1 on Plus1, takes 1
						// damage on Minus1, and heals by MaxHealth on SetToMaximum. Any other
						// modifier leaves the value alone but still sets RecheckInventories.
						switch (InvModifier.ItemName.ToUpper())
						{
							case ("LIVES"):
								boolnamefound = true;
								switch (InvModifier.Modifier)
								{
									case (EventsInventoryModifier._ModifierOptions.Plus1): player.Lives += 1; break;
									case (EventsInventoryModifier._ModifierOptions.Minus1): player.Lives -= 1; break;
								}
								Game.Instance.RecheckInventories = true;
								break;
							case ("ARMOR"):
								boolnamefound = true;
								switch (InvModifier.Modifier)
								{
									case (EventsInventoryModifier._ModifierOptions.Plus1): player.Armor += 1; break;
									case (EventsInventoryModifier._ModifierOptions.Minus1): player.Armor -= 1; break;
								}
								Game.Instance.RecheckInventories = true;
								break;
							case ("HEALTH"):
								boolnamefound = true;
								switch (InvModifier.Modifier)
								{
									case (EventsInventoryModifier._ModifierOptions.Plus1): player.HealDamage(1, null); break;
									case (EventsInventoryModifier._ModifierOptions.Minus1): player.TakeDamage(1, null); break;
									case (EventsInventoryModifier._ModifierOptions.SetToMaximum): player.HealDamage(player.MaxHealth, null); break;
								}
								Game.Instance.RecheckInventories = true;
								break;
						}
						if (boolnamefound == false)
							DevConsole.Error("Event_InventoryModifierListener -> OnInventoryModify: " + InvModifier.ItemName + " not found on actor '" + InvModifier.Actor.Name + "'");
						#endregion
					}
				}
				else
					DevConsole.Error("Event_InventoryModifierListener -> OnInventoryModify: cannot find actor called '" + InvModifier.Actor.Name + "'");
			}
		}
		#endregion

		#region Initialization

		/// <summary>
		/// Copies this class' information onto another object.
		/// </summary>
		/// <param name="obj">The object to copy this class' information to.</param>
		public override void CopyTo(TorqueComponent obj)
		{
			base.CopyTo(obj);
			Event_InventoryModifierListener copy = (Event_InventoryModifierListener)obj;
			// The copy shares the same list and modifier objects, so an actor swap written by one
			// listener is seen by the other.
			copy.InvModifiers = InvModifiers;
		}

		/// <summary>
		/// subscribes to update and event messages.
		/// </summary>
		/// <returns></returns>
		protected override bool _OnRegister(TorqueObject owner)
		{
			this.OnTriggered = ModifyInventory;
			return (base._OnRegister(owner));
		}

		/// <summary>
		/// remove the object we are attached to.
		/// </summary>
		protected override void _OnUnregister()
		{
			// Unregistering this component deletes its whole owner object.
			Owner.MarkForDelete = true;
			base._OnUnregister();
		}
		#endregion

		#region Property Access
		public List<EventsInventoryModifier> InvModifiers
		{
			get { return _eInvModifier; }
			set { _eInvModifier = value; }
		}
		#endregion
	}
}
