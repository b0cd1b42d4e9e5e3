using System;
using System.Collections.Generic;
using System.Linq;
using GarageGames.Torque.Core;
using GarageGames.Torque.T2D;
using GarageGames.Torque.GUI;
using Microsoft.Xna.Framework;
using GarageGames.Torque.Sim;
using Microsoft.Xna.Framework.Graphics;


namespace PlatformerStarter
{
    /// <summary>
    /// Shows a player value as text in a GUIText placed over the owner's area, refreshed about ten
    /// times a second.
    /// </summary>
    [TorqueXmlSchemaType()]
    public class HUD_Numbers : TorqueComponent, ITickObject
    {
        /// <summary>
        /// Enumeration of types this HUD_Numbers is initialized to represent
        /// </summary>
        public enum _enumNumbersTypes { Health = 1, Lives, Armor, Custom };
        private static HUD_Numbers _instance = null;
        /// <summary>
        /// Base attribute this HUD_Numbers displays
        /// </summary>
        protected _enumNumbersTypes _numbersProperty;
        /// <summary>
        /// Inventory item name used when Property is Custom.
        /// </summary>
        protected string _numbersPropertyCustom;
        /// <summary>
        /// Size of the text displayed
        /// </summary>
        public enum _textSize { Arial12 = 0, Arial14, Arial16, Arial18, Arial20, Arial22, Custom };
        protected _textSize _tSize;
        /// <summary>
        /// True if HUD_Numbers_GUI has been created
        /// </summary>
        protected bool _isCreated = false;
        /// <summary>
        /// Delta time between updates
        /// </summary>
        protected float _elapsed = 0;
        /// <summary>
        /// Base position of sceneobject, if owner is T2DSceneObject, it's the owners position
        /// </summary>
        protected Vector2 _pos;
        /// <summary>
        /// size of the base owner, if owner is T2DSceneObject, it's the owners size
        /// </summary>
        protected Vector2 _size;
        /// <summary>
        /// GUI and Text relevant GUI component variables
        /// </summary>
        protected GUIControl _GUIHUDNumbersWindow;
        protected GUIBitmapStyle _GUIHUDNumbersBitmapStyle;
        protected GUITextStyle _GUIHUDNumbersTextStyle;
        protected GUIText _GUIHUDNumbersText;
        /// <summary>
        /// Lazily builds a separate HUD_Numbers with no owner, so it never runs creation or
        /// registration.
        /// </summary>
        public static HUD_Numbers Instance
        {
            get
            {
                if (_instance == null){_instance = new HUD_Numbers();}
                return _instance;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public HUD_Numbers()
        {
        }
        /// <summary>
        /// Representative GUI for this component, no set call exists
        /// </summary>
        public GUIControl GUI{
            get { return _GUIHUDNumbersWindow; }
        }
        /// <summary>
        /// The basetype that this numbers corresponds to, if Custom, Save the Property string name in _numbersPropertyCustom
        /// </summary>
        public _enumNumbersTypes Property{
            get { return _numbersProperty; }
            set { _numbersProperty = value; }
        }
        /// <summary>
        /// Custom property type, if Property enum is Custom, save the name in this variable
        /// </summary>
        public string CustomProperty{
            get { return _numbersPropertyCustom; }
            set { _numbersPropertyCustom = value; }
        }
        /// <summary>
        /// The text size, custom sets a counter style font
        /// </summary>
        [TorqueXmlSchemaType(DefaultValue="Arial12")]
        public _textSize TextSize{
            get { return _tSize; }
            set { _tSize = value; }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool IsCreated    
        {
	        get { return _isCreated;}
	        set { _isCreated = value;}
        }
        public void InterpolateTick(float k)
        {
        }
        public void ProcessTick(Move move, float elapsed)
        {
            // ProcessTick never retries creation. If there was no player actor at registration,
            // this component shows nothing.
            if (IsCreated)
            {
                T2DSceneObject rActor = Game.Instance.GetPlayerActor(false);
                if (rActor != null)
                {
                    // Creation leaves the window unattached. It is hooked onto the canvas on the
                    // first tick with a player, outside the 0.1 s throttle.
                    if (GUI.Folder == null)
                    {
                        GUI.Folder = GUICanvas.Instance;
                    }
                    _elapsed += elapsed;
                    if (_elapsed >= 0.1f)//physics updates at 30Hz, if GUI updates are once every three, no significant gains (imperceivable) are seen
                    {
                        _elapsed = 0;
                        Actor_PlayerComponent _pComp = new Actor_PlayerComponent();
                        // The player actor is expected to carry an Actor_PlayerComponent. No null
                        // check follows.
                        _pComp = rActor.Components.FindComponent<Actor_PlayerComponent>();
                        string _newOutputString = "";//start blank, if we find valid data, fill it up and output it later in the function
                        switch (_numbersProperty)
                        {
                            case _enumNumbersTypes.Health:
                                _newOutputString = _pComp.Health.ToString();
                                break;
                            case _enumNumbersTypes.Lives:
                                _newOutputString = _pComp.Lives.ToString();
                                break;
                            case _enumNumbersTypes.Armor:
                                _newOutputString = _pComp.Armor.ToString();
                                break;
                            case _enumNumbersTypes.Custom:
                                //get the custom value from the inventory class on the rActor
                                Inventory_Manager _iMgr = Game.Instance.GetPlayerInventory(false);
                                if (_iMgr != null)
                                {
                                    bool _foundItem = false;
                                    foreach (Inventory_Manager.InventorySlot slot in _iMgr.Inventory)
                                    {
                                        // If several slots share the name, the last match's value
                                        // is shown.
                                        if (slot.ItemName == _numbersPropertyCustom)
                                        {
                                            _foundItem = true;
                                            _newOutputString = slot.CurrentValue.ToString();
                                        }
                                    }
                                    if (!_foundItem)
                                    {
                                        // Repeats on every refresh while the item is missing.
                                        DevConsole.Error("Could not find inventory item '" + _numbersPropertyCustom + "' in Player's Inventory_Manager");
                                    }
                                }
                                else
                                {
                                    DevConsole.Error("No Inventory_Manager found on Player, cannot display HUD_Numbers");
                                }
                                break;
                        }
                        //update the GUI, if we have valid data to display
                        if (_newOutputString.Length > 0)
                        {
                            // An empty result leaves the previous text on screen, so a missing
                            // item keeps showing the last value found.
                            _GUIHUDNumbersText.Text = _newOutputString;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Actual creation of the GUI, when already created, nothing can happen in this function
        /// </summary>
        public void CreateHUDNumbersGUI()
        {
            // Does nothing while there is no player actor, and IsCreated stays false.
            T2DSceneObject rActor = Game.Instance.GetPlayerActor(false);
            if (rActor != null)
            {
                //some overhead here can be eliminated by calling GUIToolkit in all cases, but with MarkForDelete
                //on the HUD_Numbers ProcessCallbacks, the GUITool doesnt register correctly and no drawing occurs
                GUIStyle _GUIHUDNumbersWindowStyle = new GUIStyle();
                _GUIHUDNumbersWindowStyle.IsOpaque = false;
                _GUIHUDNumbersWindowStyle.Anchor = AnchorFlags.Top | AnchorFlags.Left;
                _GUIHUDNumbersBitmapStyle = new GUIBitmapStyle();
                _GUIHUDNumbersBitmapStyle.HasBorder = true;
                _GUIHUDNumbersBitmapStyle.Anchor = AnchorFlags.Top | AnchorFlags.Left;

                _GUIHUDNumbersWindow = new GUIControl();
                _GUIHUDNumbersWindow.Style = _GUIHUDNumbersWindowStyle;
                _GUIHUDNumbersWindow.Name = "TheHUD";
                _GUIHUDNumbersWindow.SetPosition(new Vector2(0, 0));
                // The zero-sized window at the origin only acts as the folder holding the text
                // control.
                _GUIHUDNumbersWindow.Size = new GarageGames.Torque.MathUtil.SizeF(0, 0);

                _GUIHUDNumbersTextStyle = new GUITextStyle();
                // This default only stays if _tSize is outside the enum, because the switch below
                // covers every named value.
                _GUIHUDNumbersTextStyle.FontType = "arial12";
                _GUIHUDNumbersTextStyle.TextColor = Color.White;
                _GUIHUDNumbersTextStyle.SizeToText = true;
                _GUIHUDNumbersTextStyle.Alignment = TextAlignment.Left;

                _GUIHUDNumbersText = new GUIText();
                _GUIHUDNumbersText.Name = "HUDWindow1";
                _GUIHUDNumbersText.Style = _GUIHUDNumbersTextStyle;
                _GUIHUDNumbersText.Visible = true;
                _GUIHUDNumbersText.Folder = _GUIHUDNumbersWindow;

                switch (_tSize)
                {
                    case _textSize.Arial12:
                        _GUIHUDNumbersTextStyle.FontType = "arial12";
                        break;
                    case _textSize.Arial14:
                        _GUIHUDNumbersTextStyle.FontType = "arial14";
                        break;
                    case _textSize.Arial16:
                        _GUIHUDNumbersTextStyle.FontType = "arial16";
                        break;
                    case _textSize.Arial18:
                        _GUIHUDNumbersTextStyle.FontType = "arial18";
                        break;
                    case _textSize.Arial20:
                        _GUIHUDNumbersTextStyle.FontType = "arial20";
                        break;
                    case _textSize.Arial22:
                        _GUIHUDNumbersTextStyle.FontType = "arial22";
                        break;
                    case _textSize.Custom:
                        _GUIHUDNumbersTextStyle.FontType = "data\\fonts\\BPNumbers";
                        break;
                }
                // This is an exact type-name test, so subclasses fall to the else branch, which
                // reads them as the scene objects they are.
                if (Owner.GetType().Name == "T2DSceneObject")
                {
                    _pos = new Vector2((Owner as T2DSceneObject).Position.X, (Owner as T2DSceneObject).Position.Y);
                    _size = new Vector2((Owner as T2DSceneObject).Size.X, (Owner as T2DSceneObject).Size.Y);
                }
                else
                {
                    T2DSceneObject _tObject = Owner as T2DSceneObject;
                    _pos = new Vector2(_tObject.Position.X, _tObject.Position.Y);
                    _size = new Vector2(_tObject.Size.X, _tObject.Size.Y);
                }
                // Converts the owner's top-left corner, not its centre. Position (100, 50) with
                // size (40, 20) passes (80, 40). The size is used unconverted.
                Vector2 cToS = Game.Instance.thisPlatform.ConvertScreenToWorldCoords(new Vector2(
                    _pos.X - _size.X / 2, _pos.Y - _size.Y / 2));
                _GUIHUDNumbersText.SetPosition(new Vector2(cToS.X, cToS.Y));
                _GUIHUDNumbersText.Size = new GarageGames.Torque.MathUtil.SizeF(_size.X, _size.Y);
                // Stays blank until the first refresh fills it.
                _GUIHUDNumbersText.Text = "";//nothing yet that we know of
                IsCreated = true;
            }
        }
        /// <summary>
        /// Copies settings and IsCreated. The copy's registration clears IsCreated and builds its
        /// own GUI controls.
        /// </summary>
        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);
            HUD_Numbers target = obj as HUD_Numbers;
            target.Property = Property;
            target.CustomProperty = CustomProperty;
            target.TextSize = TextSize;
            target.IsCreated = IsCreated;
        }

        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
                return false;
            _elapsed = 0;
            // A copy of a created component, or one registered again, builds its own GUI here.
            IsCreated = false;
            ProcessList.Instance.AddTickCallback(Owner, this);
            CreateHUDNumbersGUI();
            Game.Instance._hudIsAlive = true;
            return true;
        }

        /// <summary>
        /// The window only exists once created, so it is marked for deletion only then.
        /// </summary>
        protected override void _OnUnregister()
        {
            base._OnUnregister();
            if (this.IsCreated)
            {
                _GUIHUDNumbersWindow.MarkForDelete = true;
            }
            // A single shared flag. Any HUD piece unregistering clears it, even if others are
            // still registered.
            Game.Instance._hudIsAlive = false;
        }
    }
}
