using System;
using System.Collections.Generic;
using System.Xml;
using GarageGames.Torque.Sim;
using Microsoft.Xna.Framework.Input;

namespace PlatformerStarter
{
    public partial class Actor_PlayerController
    {
        #region Private Members

        /// <summary>
        /// The file SetupInputMap reads when it is given none.
        /// </summary>
        private const string DefaultControlsFile = "data/controls.xml";

        /// <summary>
        /// Holds this controller's move bindings: stick 0 and buttons 0-7 of the Move each tick
        /// hands to ProcessTick.
        /// </summary>
        private InputMap _inputMap = new InputMap();

        #endregion

        #region Input Setup

        /// <summary>
        /// Sets all controls from stored file. Each Binding element of the file names a device
        /// ("keyboard0" or "gamepad0"), the key (a Keys name) or pad button (a Buttons name) as
        /// InputMethod, the MoveMapTypes entry it drives, and the stick or button index as Id.
        /// A missing or unreadable file logs an error and binds nothing.
        /// </summary>
        /// <param name="controlsFile">The controls file; null reads data/controls.xml.</param>
        public void SetupInputMap(string controlsFile)
        {
            if (controlsFile == null)
                controlsFile = DefaultControlsFile;

            List<ControlBindingsClass> bindings;
            try
            {
                bindings = _readControlBindings(controlsFile);
            }
            catch (Exception e)
            {
                DevConsole.Error("Could not load controls file '" + controlsFile + "': " + e.Message);
                return;
            }

            foreach (ControlBindingsClass binding in bindings)
            {
                _inputMap.BindMove(binding.Device, binding.InputMethod, binding.MapType, binding.Id);

                if (binding.MapType == MoveMapTypes.Button)
                    _setKeyDefined(binding.Id);
            }

            // Popping first keeps the map in the stack once, on top.
            InputManager.Instance.PopInputMap(_inputMap);
            InputManager.Instance.PushInputMap(_inputMap);
        }

        /// <summary>
        /// Reads every Binding element of the file, for example
        /// &lt;Binding Device="keyboard0" InputMethod="Space" MapType="Button" Id="0" /&gt;.
        /// </summary>
        private List<ControlBindingsClass> _readControlBindings(string controlsFile)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(controlsFile);

            List<ControlBindingsClass> bindings = new List<ControlBindingsClass>();
            foreach (XmlElement element in document.DocumentElement.GetElementsByTagName("Binding"))
            {
                string deviceName = element.GetAttribute("Device");
                string inputName = element.GetAttribute("InputMethod");

                ControlBindingsClass binding = new ControlBindingsClass();
                binding.Device = InputManager.Instance.FindDevice(deviceName);
                // Keyboard inputs are key names; pad inputs are pad button names.
                if (deviceName.StartsWith("keyboard"))
                    binding.InputMethod = (int)Enum.Parse(typeof(Keys), inputName);
                else
                    binding.InputMethod = (int)Enum.Parse(typeof(Buttons), inputName);
                binding.MapType = (MoveMapTypes)Enum.Parse(typeof(MoveMapTypes), element.GetAttribute("MapType"));
                binding.Id = int.Parse(element.GetAttribute("Id"));
                bindings.Add(binding);
            }
            return bindings;
        }

        /// <summary>
        /// Marks the button that ProcessTick reads at this index as bound.
        /// </summary>
        private void _setKeyDefined(int button)
        {
            switch (button)
            {
                case 0: _jumpKeyDefined = true; break;
                case 1: _crouchKeyDefined = true; break;
                case 2: _shootKeyDefined = true; break;
                case 3: _meleeKeyDefined = true; break;
                case 4: _swapactorKeyDefined = true; break;
                case 5: _grabKeyDefined = true; break;
                case 6: _reversegravityKeyDefined = true; break;
                case 7: _boostKeyDefined = true; break;
            }
        }

        #endregion
    }
}
