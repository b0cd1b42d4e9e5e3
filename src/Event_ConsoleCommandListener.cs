/*
 * Runs a configured list of console commands when an event it listens to fires. Registration
 * points OnTriggered at a delegate around OnSendCommands, which casts the listener back to this
 * class and logs, then executes, each stored command string in list order.
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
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
	public class Event_ConsoleCommandListener : Event_ListenerComponent
	{
		#region Variables
		protected List<string> _commands = new List<string>();
		#endregion

		#region Properties

		public List<string> ConsoleCommands
		{
			get { return _commands; }
			set { _commands = value; }
		}
		#endregion

		#region Event Handling
		public static EventResponseDelegate SendCommands
		{
			get { return new EventResponseDelegate(OnSendCommands); }
		}
		public static void OnSendCommands(IEvent_ListenerComponent self)
		{
			Event_ConsoleCommandListener ECCL = (Event_ConsoleCommandListener)self;
			// An empty list sends nothing. Each command is logged just before it is run.
			foreach (string s in ECCL._commands)
			{
				DevConsole.Log("Sending Console Command: " + s , Color.Thistle);
				DevConsole.Command(s);
			}
		}
		#endregion

		public override void CopyTo(TorqueComponent obj)
		{
			base.CopyTo(obj);
			Event_ConsoleCommandListener copy = (Event_ConsoleCommandListener)obj;
			// The copy gets the same list object, so adding a command to one listener's list
			// changes the other's too.
			copy.ConsoleCommands = ConsoleCommands;
		}

		#region Initialization
		/// <summary>
		/// subscribes to update and event messages.
		/// </summary>
		/// <returns></returns>
		protected override bool _OnRegister(TorqueObject owner)
		{
			// Assigned on every registration, so any OnTriggered value set beforehand is replaced.
			this.OnTriggered = SendCommands;
			return (base._OnRegister(owner));
		}
		#endregion
	}
}
