/*
 * When its trigger event is raised, this listener posts a further event named "Me2!" through the
 * game's event manager and writes a line to the developer console.
 */
using Microsoft.Xna.Framework;
using GarageGames.Torque.Core;
using GarageGames.Torque.T2D;
using GarageGames.Torque.Sim;

namespace PlatformerStarter
{
    [TorqueXmlSchemaType]
    [TorqueXmlSchemaField("TriggerWhenALLEventsRaised", Export = false)]
    [TorqueXmlSchemaField("ReTriggered", Export = false)]
    [TorqueXmlSchemaField("UnTriggered", Export = false)]
    [TorqueXmlSchemaField("OnTriggered", Export = false)]
    public class Event_ScoreListener : Event_ListenerComponent
    {
        public static EventResponseDelegate TempEventList
        {
            get { return new EventResponseDelegate(OnTempEventList); }
        }

        public static void OnTempEventList(IEvent_ListenerComponent self)
        {
            Game.Instance.EventManager.PostEvent("Me2!");
            DevConsole.Log("Inside OnGeneric for ScoreListener!");
        }

        /// <summary>
        /// The response is set before deferring to the base registration, whose result is returned
        /// as is.
        /// </summary>
        protected override bool _OnRegister(TorqueObject owner)
        {
            // Set Event Response
            OnTriggered = TempEventList;

            return base._OnRegister(owner);
        }

    }
}
