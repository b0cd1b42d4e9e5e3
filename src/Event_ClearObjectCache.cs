/*
 * When the listened-for event is raised, this component walks the object database from the root
 * folder and then from the current folder. It descends into each subfolder it finds and marks for
 * deletion every scene object whose type matches the database's "enemy" object type. Registration
 * wires up that response first.
 */
using Microsoft.Xna.Framework;
using GarageGames.Torque.Core;
using GarageGames.Torque.T2D;

namespace PlatformerStarter
{
    /// <summary>
    /// A Clear Cache of all objects with PlatformerData.EnemyObjectType.
    /// </summary>
    [TorqueXmlSchemaType]
    [TorqueXmlSchemaField("TriggerWhenALLEventsRaised", Export = false)]
    [TorqueXmlSchemaField("OnTriggered", Export = false)]
    [TorqueXmlSchemaField("UnTriggered", Export = false)]
    [TorqueXmlSchemaField("ReTriggered", Export = false)]
    public class Event_ClearObjectCache : Event_ListenerComponent
    {
        public static EventResponseDelegate ClearCache
        {
            get { return new EventResponseDelegate(OnClearCache); }
        }

        // Respond to event messages.
        public static void OnClearCache(IEvent_ListenerComponent self)
        {
            //Clears all sceneObject with the Enemy object type from the Scene.
            DevConsole.Log("Attempting to Clear all Objects from Scene!");
            ClearFolder(TorqueObjectDatabase.Instance.RootFolder);
            ClearFolder(TorqueObjectDatabase.Instance.CurrentFolder);
        }

        // Set the response delegate from above.
        protected override bool _OnRegister(TorqueObject owner)
        {
            // The response is assigned first, then the base registration's result is returned
            // unchanged.
            OnTriggered = ClearCache;
            return base._OnRegister(owner);
        }
        
        private static void ClearFolder(TorqueFolder aFolder)
        {
            foreach (TorqueObject item in aFolder)
            {
                // Recursing into folders reaches objects nested at any depth; items that are
                // neither folders nor scene objects are left alone.
                if (item is TorqueFolder)
                    ClearFolder(item as TorqueFolder);
                else if (item is T2DSceneObject)
                {
                    T2DSceneObject sO = item as T2DSceneObject;
                    if (sO.TestObjectType(TorqueObjectDatabase.Instance.GetObjectType("enemy")))
                        sO.MarkForDelete = true;
                }
            }
        }
    }
}
