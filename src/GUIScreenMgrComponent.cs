/*
 * Starts a timed GUI screen and moves on to the next scene when an event arrives. On registration
 * it passes the first NextScene entry, the durations and the exit flag to GUIScreenMgr.BeginScene.
 * It then wires OnTriggered so that any triggering event ends the fade through
 * StartLoadingNewScene. The pause screen material is handed to Game at the same time.
 */
using GarageGames.Torque.Core;
using GarageGames.Torque.T2D;
using GarageGames.Torque.PlatformerFramework;
using GarageGames.Torque.Materials;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace PlatformerStarter
{
    [TorqueXmlSchemaField(Name = "ReTriggered", Export = false)]
    [TorqueXmlSchemaField(Name = "UnTriggered", Export = false)]
    [TorqueXmlSchemaField(Name = "TriggerWhenALLEventsRaised", Export = false)]
    [TorqueXmlSchemaField(Name = "OnTriggered", Export = false)]
    [TorqueXmlSchemaType]
    public class GUIScreenMgrComponent : Event_ListenerComponent
    {
        protected float _duration = 0;

        protected float _fadeInDuration;

        protected float _fadeOutDuration;
        protected RenderMaterial _pauseScreenMaterial;
        protected Vector2 _pauseScreenSize;    

        List<stringList> _nextSceneList = new List<stringList>();
        bool _bAllowSkipping = false;
        bool _exitGame = false;

        /// <summary>
        /// Static and shared by every instance: it ends the fade on the GUIScreenMgr singleton, not
        /// on a particular component.
        /// </summary>
        public static void StartLoadingNewScene()
        {
            GUIScreenMgr.Instance.EndFade();
        }

        public static void OnLoadScene(IEvent_ListenerComponent self) { StartLoadingNewScene(); }

        public static EventResponseDelegate LoadScene
        {
            get
            {
                // Builds a new delegate that wraps OnLoadScene on each get.
                return new EventResponseDelegate(OnLoadScene);
            }
        }

        [TorqueXmlSchemaType(DefaultValue = "0")]
        public bool AllowSkipping
        {
            get { return _bAllowSkipping; }
            set { _bAllowSkipping = value; }
        }

        [TorqueXmlSchemaType(DefaultValue = "0.0")]
        public float Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        [TorqueXmlSchemaType(DefaultValue = "1.0")]
        public float FadeInDuration
        {
            get { return _fadeInDuration; }
            set { _fadeInDuration = value; }
        }

        [TorqueXmlSchemaType(DefaultValue = "1.0")]
        public float FadeOutDuration
        {
            get { return _fadeOutDuration; }
            set { _fadeOutDuration = value; }
        }
        
        public List<stringList> NextScene
        {
            get { return _nextSceneList; }
            set { _nextSceneList = value; }
        }
        public class stringList
        {
            protected string _nextScene;

            [TorqueXmlSchemaType(DefaultValue = "")]
            public string NextScene
            {
                get { return _nextScene; }
                set { _nextScene = value; }
            }
        }

        public bool ExitGame
        {
            get { return _exitGame; }
            set { _exitGame = value; }
        }

        public RenderMaterial PauseScreenMaterial
        {
            get { return _pauseScreenMaterial; }
            set { _pauseScreenMaterial = value; }
        }

        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
            {
                return false;
            }

            // Only scene objects may carry this component; any other owner makes registration fail
            // after the base registration has already succeeded.
            if (!(Owner is T2DSceneObject))
            {
                return false;
            }

            // Guarantees that NextScene[0] exists below; an empty list gets one entry whose
            // NextScene is null. Only the first entry is ever read here.
            if (_nextSceneList.Count == 0)
            {
                _nextSceneList.Add(new stringList());
            }

            // With an empty list and ExitGame false, the added entry's null name sends
            // registration to the else branch.
            if (NextScene[0].NextScene != null || _exitGame == true)
            {
                GUIScreenMgr.Instance.BeginScene(NextScene[0].NextScene,
                                                  _duration,_fadeInDuration, 
                                                  _fadeOutDuration, _exitGame);
                // The skip input map "MGR" is set only on this path, so a component with no scene
                // never gets it.
                if (_bAllowSkipping)
                {
                    GUIScreenMgr.Instance.SetInputMap("MGR");
                }
            }
            else
            {
                // Without a target scene the duration is forced to 0 and exit to false, while the
                // configured fade times are kept.
                GUIScreenMgr.Instance.BeginScene(NextScene[0].NextScene,
                                                  0, _fadeInDuration,
                                                  _fadeOutDuration, false);
                DevConsole.Warning("No scene associated with this GUIScreenMgrComponent!");
            }
            // Replaces any OnTriggered set elsewhere, so a trigger always leads to
            // StartLoadingNewScene.
            OnTriggered = new EventResponseDelegate(OnLoadScene);

            // Assigned even when PauseScreenMaterial is null, which overwrites the game's current
            // material.
            Game.Instance.PauseScreenMaterial = PauseScreenMaterial;

            return true;
        }
    }
}
