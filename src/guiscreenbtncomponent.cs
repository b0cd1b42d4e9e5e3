using System;
using System.Collections.Generic; 
using GarageGames.Torque.Core;
using GarageGames.Torque.GUI;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using GarageGames.Torque.Materials;

namespace PlatformerStarter
{
    /// <summary>
    /// Allows a sprite to be a button on the GUI menu.
    /// 
    /// This can be extended to several predefined actions (load scene, quit game, etc.)
    /// We can also allow the scripter to define the action
    /// </summary>
    [TorqueXmlSchemaType]
    class GUIScreenBtnComponent : TorqueComponent, ITickObject
    {
        /// <summary>
        /// A wrapper for a single scene name, so the XML schema can give it a default; only the
        /// first entry is read.
        /// </summary>
        public class stringList
        {
            protected string _nextScene;

            [TorqueXmlSchemaType(DefaultValue = "")]
            public string NextScene
            {
                get { return _nextScene; }
                set { _nextScene= value; }
            }
        };
        private List<stringList> _nextSceneList = new List<stringList>();
        public List<stringList> NextScene
        {
            get { return _nextSceneList; }
            set { _nextSceneList = value; }
        }

        protected RenderMaterial _defaultMat;
        protected RenderMaterial _selectedMat;
        protected RenderMaterial _onClickMat;

        private T2DStaticSprite _sceneObject;
        private int _order;

        /// <summary>
        /// These are static, so all buttons share one list, selection and click state; each new
        /// button clears them in its constructor.
        /// </summary>
        private static List<GUIScreenBtnComponent> _buttonList;
        private static int _currentButton;
        private static Boolean _bButtonClicked;
        private bool _bDetermineButtonSelectionOrdering;
        private bool _exitGame;
        private bool _resetPlayer;

        public bool ExitGame
        {
            get { return _exitGame; }
            set { _exitGame = value; }
        }
        public bool ResetPlayer
        {
            get { return _resetPlayer; }
            set { _resetPlayer = value; }
        }
        public RenderMaterial OnSelect
        {
            get { return _selectedMat; }
            set { _selectedMat = value; }
        }
        public RenderMaterial OnClick
        {
            get { return _onClickMat; }
            set { _onClickMat = value; }
        }

        /// <summary>
        /// Needs GUIScreenMgr.Instance to exist already.
        /// </summary>
        public GUIScreenBtnComponent()
        {
            // switch to the first input map (mouse) by default
            GUIScreenMgr.Instance.SetInputMap("BTN");
            // List used to order the buttons so we know which buttons are above which 
            _buttonList = new List<GUIScreenBtnComponent>();
            // First button selected by default 
            _currentButton = 0;
            // Clear the boolean used to indicate button clicked
            _bButtonClicked = false;
            // Only compute selection ordering once when processtick is 1st called
            _bDetermineButtonSelectionOrdering = true;
        }

        public void ProcessTick(Move move, float elapsed)
        {
            DetermineButtonSelectionOrdering();
            // _order is this button's index in the top-to-bottom, left-to-right order, compared
            // with the shared selection index.
            if (_order == _currentButton)
            {
                if (_bButtonClicked)
                    _sceneObject.Material= _onClickMat;
                else
                    _sceneObject.Material = _selectedMat;
            }
            else
            {
                _sceneObject.Material = _defaultMat;
            }
        }

        public void InterpolateTick(float k)
        {

        }
        public static void SelectNextButton()
        {
            if (GUIScreenMgr.Instance.IsFading())
                return;
            // Make sure the next button exists, otherwise set to the first button in the list
            if (++_currentButton > _buttonList.Count-1)
                _currentButton = 0;
        }
        public static void SelectPrevButton()
        {
            if (GUIScreenMgr.Instance.IsFading())
                return;
            // Make sure the previous button exists, otherwise set to the last button in the list
            if (--_currentButton < 0)
                _currentButton = _buttonList.Count-1;
        }
        public static void ButtonClicked()
        {
            if (GUIScreenMgr.Instance.IsFading())
                return;
            if (_currentButton < 0)
                return;
            // Set a flag for changing button sprite on the next processtick call
            _bButtonClicked = true;
            for (int i = 0; i < _buttonList.Count; i++)
            {
                if (_currentButton == _buttonList[i]._order)
                {
                    // Exiting takes priority over any scene name set on the same button.
                    if (_buttonList[i]._exitGame)
                        Game.Instance.Exit();
                    else if (_buttonList[i].NextScene[0].NextScene != null)
                    {
                        // Only the scene name is set; EndFade starts the fade-out, and the
                        // fade-out end triggers the unload and then the load.
                        GUIScreenMgr.Instance.NextScene= _buttonList[i].NextScene[0].NextScene; 
                        GUIScreenMgr.Instance.EndFade();
                    }
                    else
                        DevConsole.Warning("No scene associated with this GUIScreenBtnComponent!");
                    // Persistent values are cleared only for buttons marked ResetPlayer, after the
                    // action has been started.
                    if (!_buttonList[i]._resetPlayer)
                        break;
                    Game.Instance.PersistenceManager.ClearAllValues();
                    break;
                }
            }
        }
        protected override bool _OnRegister(TorqueObject owner)
        {
            // It's important to first call the parent class' registration method!
            if (!base._OnRegister(owner))
                return false;

            // The owner needs to be a T2DStaticSprite, whose material the button swaps
            if (!(Owner is T2DStaticSprite))
                return false;

            // Declare our process list interest
            if(_nextSceneList.Count == 0)
            {
                _nextSceneList.Add(new stringList());
            }

            ProcessList.Instance.AddTickCallback(Owner, this);

            // The owner was checked above to be a T2DStaticSprite; later material and position
            // reads depend on it.
            _sceneObject = owner as T2DStaticSprite;

            // Setup the render materials
            _defaultMat = _sceneObject.Material;

            // A missing selected material falls back to the default, and a missing click material
            // to the selected one.
            if (_selectedMat == null)
                _selectedMat = _defaultMat;
            if (_onClickMat == null)
                _onClickMat = _selectedMat;

            _buttonList.Add(this);

            return true;
        }
        /// <summary>
        /// Runs once on the first tick, so every button must be registered by then.
        /// </summary>
        private void DetermineButtonSelectionOrdering()
        {
            if (!_bDetermineButtonSelectionOrdering)
                return;
            _bDetermineButtonSelectionOrdering = false;
            List<float> sorter = new List<float>();
            for (int i = 0; i < _buttonList.Count; i++)
            {
                T2DStaticSprite sprite = _buttonList[i]._sceneObject;
                // Weights the top edge by 10000 so rows sort before columns: top 2 with X 50 gives
                // 20050, which comes before top 3 with X 10 at 30010.
                float tempSortValue = 10000 * (sprite.Position.Y - (sprite.Size.Y / 2)) + sprite.Position.X;
                sorter.Add(tempSortValue);
            }
            sorter.Sort();
            float pos = 10000 * (_sceneObject.Position.Y - (_sceneObject.Size.Y / 2)) + _sceneObject.Position.X;
            for (int i = 0; i < sorter.Count; i++)
            {
                // Matching within a tolerance finds this button's own key; two buttons with equal
                // keys get the same order.
                if (pos >= sorter[i] - 0.0001f && pos <= sorter[i] + 0.0001f)
                {
                    _order = i;
                    break;
                }
            }
        }
    }
}
