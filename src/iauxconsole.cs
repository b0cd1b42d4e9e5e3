using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GarageGames.Torque.Core;
using GarageGames.Torque.Materials;
using GarageGames.Torque.T2D;
using GarageGames.Torque.XNA;
using GarageGames.Torque.Util;

namespace PlatformerStarter
{
    [TorqueXmlSchemaType]
    public delegate void EventResponseDelegate(IEvent_ListenerComponent self);


    /// <summary>
    /// Listeners name the events they want and receive the raised ones in a queue.
    /// </summary>
    public interface IEvent_ListenerComponent
    {
        void RespondToEvents(System.Collections.Generic.Queue<string> raisedEvents);
        string[] GetRespondingEvents();
    }
    public interface ICommandListener
    {
        /// <summary>
        /// Execute this command
        /// </summary>
        /// <param name="arguments">The input the Player gave to the DevConsole</param>
        /// <param name="startArgument">the first argument for you to pay attention to. Commonly
        /// one past your command.
        /// </param>
        /// <returns>True if able to execute, false if either not the command or an error occurred.
        /// </returns>
        bool OnCommand(string[] arguments, int startArgument);

        string GetDescription();
        string GetUsage();
    }
}
