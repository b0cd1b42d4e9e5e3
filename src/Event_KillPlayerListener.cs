/*
 * Kills the current player actor when triggered. Registration points OnTriggered at the Kill
 * delegate, whose OnKill handler fetches the player actor from the game and calls Kill on its
 * ActorComponent. When no player is found, it logs an error instead. There are no settings of its
 * own, so CopyTo adds nothing beyond the base copy.
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using GarageGames.Torque.Core;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.GFX;
using GarageGames.Torque.T2D;
using System;
#endregion

namespace PlatformerStarter
{
	[TorqueXmlSchemaType]
	[TorqueXmlSchemaField("OnTriggered", false)]
	[TorqueXmlSchemaField("ReTriggered", false)]
	[TorqueXmlSchemaField("UnTriggered", false)]
	[TorqueXmlSchemaField("TriggerWhenALLEventsRaised", false)]
	public class Event_KillPlayerListener : Event_ListenerComponent
	{
		public static void OnKill(IEvent_ListenerComponent self)
		{
			T2DSceneObject player = Game.Instance.GetPlayerActor(false);
			if (player != null)
				player.Components.FindComponent<ActorComponent>().Kill(player);
			else
				DevConsole.Error("EVENT_KILLPLAYERLISTENER: no player object found to kill");
		}

		public override void CopyTo(TorqueComponent obj)
		{
			base.CopyTo(obj);
		}

		protected override bool _OnRegister(TorqueObject owner)
		{
			this.OnTriggered = Kill;
			return (base._OnRegister(owner));
		}

		#region Event Handling
		public static EventResponseDelegate Kill
		{
			get { return new EventResponseDelegate(OnKill); }
		}
		#endregion
	}
}
