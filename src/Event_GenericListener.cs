/*
 * When triggered, posts a "GOT IT" event and then toggles the tick-down on the MelAuraComponent of
 * the object named "mel". Registration wires OnTriggered to OnGeneric. The handler looks the
 * object up by name each time it fires. It logs and stops if no such object exists, and does
 * nothing if the object lacks that component.
 */
#region Using Statements
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using GarageGames.Torque.Core;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.GFX;
using GarageGames.Torque.T2D;
#endregion

namespace PlatformerStarter
{
	[TorqueXmlSchemaType]
	[TorqueXmlSchemaField("OnTriggered", false)]
	[TorqueXmlSchemaField("ReTriggered", false)]
	[TorqueXmlSchemaField("UnTriggered", false)]
	[TorqueXmlSchemaField("TriggerWhenALLEventsRaised", false)]
	public class Event_GenericListener : Event_ListenerComponent
	{
		#region Initialization
		/// <summary>
		/// subscribes to update and event messages.
		/// </summary>
		/// <returns></returns>
		protected override bool _OnRegister(TorqueObject owner)
		{
			this.OnTriggered = Generic;
			return (base._OnRegister(owner));
		}
		#endregion

		#region Event Handling
		public static EventResponseDelegate Generic
		{
			get { return new EventResponseDelegate(OnGeneric); }
		}
		public static void OnGeneric(IEvent_ListenerComponent self)
		{
			// The event is posted before the lookup, so it goes out even when the object or its
			// component is missing.
			Game.Instance.EventManager.PostEvent("GOT IT");
			T2DSceneObject mel = TorqueObjectDatabase.Instance.FindObject<T2DSceneObject>("mel");
			if (mel == null)
			{
				DevConsole.Log("Couldn't Find Mel to enable tickdown!");
				return;
			}
			MelAuraComponent melaura = mel.Components.FindComponent<MelAuraComponent>();
			if (melaura == null) 
				return;
			else
				melaura.ToggleTickDown();
		}
		#endregion
	}
}
