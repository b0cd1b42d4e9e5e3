/*
 * Keeps the HUD loader's active state in step with whether a player actor exists. On registration
 * the component resets its timer, adds itself to the tick list, marks itself created and sets the
 * game's HUD-alive flag. From then on, each tick asks the game for the player actor and tells the
 * HUD loader to show the HUD if one is found and hide it otherwise.
 */
#region Using Directives

using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using GarageGames.Torque.Core;
using GarageGames.Torque.Sim;

#endregion

namespace PlatformerStarter
{

/// <summary>
/// Marks the component for the Torque XML schema and keeps the four listed trigger fields out of
/// its export.
/// </summary>
[TorqueXmlSchemaType]
[TorqueXmlSchemaField(Name = "UnTriggered", Export = false)]
[TorqueXmlSchemaField(Name = "OnTriggered", Export = false)]
[TorqueXmlSchemaField(Name = "ReTriggered", Export = false)]
[TorqueXmlSchemaField(Name = "TriggerWhenALLEventsRaised", Export = false)]


    /// <summary>
    /// A HUD that only contains an image, nothing more.
    /// </summary>
    public class HUD_Image : TorqueComponent, ITickObject
    {
        #region Fields and Properties

        protected bool _isCreated;
        /// <summary>
        /// This is used to prevent spawning more then one GUI at a time
        /// </summary>
        [XmlIgnore]
        public bool IsCreated { get { return _isCreated; } set { _isCreated = value; } }

         /// <summary>
         /// Created on the first read of Instance, and static so every caller shares the same
         /// object.
         /// </summary>
         private static HUD_Image _instance;
         public static HUD_Image Instance
         {
             get
             {
                 if (_instance == null)
                 {
                     _instance = new HUD_Image();
                 }
                 return _instance;
             }
         }

        #endregion

        #region Constructors

        public HUD_Image() { }

        #endregion

        #region Methods

        protected float _elapsed;

        public void InterpolateTick(float k)
        {
            
        }

        public void ProcessTick(Move move, float elapsed)
        {
            if (IsCreated)
            {
                // The actor is looked up on every tick, so the HUD switches off on the first tick
                // after the actor is gone.
                var actor = Game.Instance.GetPlayerActor(false);

                if (actor != null)
                {
                    _elapsed += elapsed;
                    // Time builds up until it reaches 0.1 seconds, then starts again from zero.
                    if (_elapsed >= 0.1f)
                    {
                        _elapsed = 0f;
                    }
                    Game.Instance._hudLoader.HUDIsActive(true);
                    
                }
                else if (actor == null)
                {
                    Game.Instance._hudLoader.HUDIsActive(false);
                  
                }
            }         
        }

        /// <summary>
        /// Set the  HUD only up once
        /// </summary>
        public void CreateHUDImageGUI()
        {
            IsCreated = true;
        }

        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);
            HUD_Image hudComponent = obj as HUD_Image;
            
            // Copies the created flag so the copied component keeps the same state.
            hudComponent.IsCreated = IsCreated;
        }

        protected override bool _OnRegister(TorqueObject owner)
        {
            // Nothing else is set up if the base registration fails.
            if (!base._OnRegister(owner))
                return false;

            _elapsed = 0;

            // This callback is what gets ProcessTick run on each tick of the owner.
            ProcessList.Instance.AddTickCallback(Owner, this);
            
            CreateHUDImageGUI();


            Game.Instance._hudIsAlive = true;

            return true;
        }

        #endregion
    }
}
