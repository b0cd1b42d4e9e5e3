using GarageGames.Torque.Sim;
using Microsoft.Xna.Framework.Input;

namespace PlatformerStarter
{
    public partial class GUIScreenMgr
    {
        #region Input Maps

        /// <summary>
        /// Builds the two input maps SetInputMap switches between. "MGR" skips the current screen;
        /// "BTN" moves the menu selection and clicks the selected button. Each action fires when
        /// its key or pad button is released, keyboard and first pad alike.
        /// </summary>
        private void CreateInputMaps()
        {
            int keyboard = InputManager.Instance.FindDevice("keyboard0");
            int gamepad = InputManager.Instance.FindDevice("gamepad0");

            // Skip the screen: Enter or Space, pad A or Start.
            InputMap.BreakDelegate skip = new InputMap.BreakDelegate(GUIScreenMgrComponent.StartLoadingNewScene);
            _guiScreenMgrInputMap.BindCommand(keyboard, (int)Keys.Enter, null, skip);
            _guiScreenMgrInputMap.BindCommand(keyboard, (int)Keys.Space, null, skip);
            _guiScreenMgrInputMap.BindCommand(gamepad, (int)Buttons.A, null, skip);
            _guiScreenMgrInputMap.BindCommand(gamepad, (int)Buttons.Start, null, skip);

            // Menu buttons: Up / Down or the pad's DPad select, Enter or Space or pad A click.
            InputMap.BreakDelegate prev = new InputMap.BreakDelegate(GUIScreenBtnComponent.SelectPrevButton);
            InputMap.BreakDelegate next = new InputMap.BreakDelegate(GUIScreenBtnComponent.SelectNextButton);
            InputMap.BreakDelegate click = new InputMap.BreakDelegate(GUIScreenBtnComponent.ButtonClicked);
            _guiScreenBtnInputMap.BindCommand(keyboard, (int)Keys.Up, null, prev);
            _guiScreenBtnInputMap.BindCommand(keyboard, (int)Keys.Down, null, next);
            _guiScreenBtnInputMap.BindCommand(keyboard, (int)Keys.Enter, null, click);
            _guiScreenBtnInputMap.BindCommand(keyboard, (int)Keys.Space, null, click);
            _guiScreenBtnInputMap.BindCommand(gamepad, (int)Buttons.DPadUp, null, prev);
            _guiScreenBtnInputMap.BindCommand(gamepad, (int)Buttons.DPadDown, null, next);
            _guiScreenBtnInputMap.BindCommand(gamepad, (int)Buttons.A, null, click);
        }

        #endregion
    }
}
