using System;
using System.Collections.Generic;
using GarageGames.Torque.Core;
using GarageGames.Torque.T2D;
using GarageGames.Torque.GUI;
using Microsoft.Xna.Framework;
using GarageGames.Torque.Sim;
using Microsoft.Xna.Framework.Graphics;


namespace PlatformerStarter
{
    /// <summary>
    /// Shows fixed text in a GUIText placed over the owner's area. The text is set once, at
    /// creation.
    /// </summary>
    [TorqueXmlSchemaType()]
    public class HUD_Text : TorqueComponent, ITickObject
    {
        /// <summary>
        /// Only used by the lazily built instance below, which has no owner and never registers.
        /// </summary>
        private static HUD_Text _instance = null;
        /// <summary>
        /// Text displayed in the HUDText GUI
        /// </summary>
        protected string _hudtextString;
        /// <summary>
        /// Font size of the text displayed
        /// </summary>
        public enum _textSize { Arial12 = 0, Arial14, Arial16, Arial18, Arial20, Arial22, Custom };
        protected _textSize _tSize;
        /// <summary>
        /// True if the GUI Textitem has been created
        /// </summary>
        protected bool _isCreated = false;
        /// <summary>
        /// Delta time between updates
        /// </summary>
        protected float _elapsed = 0;
        /// <summary>
        /// Base parent sceneobject position
        /// </summary>
        protected Vector2 _pos;
        /// <summary>
        /// Base parent size
        /// </summary>
        protected Vector2 _size;
        /// <summary>
        /// GUI and Text components for GUI generations
        /// </summary>
        protected GUIControl _GUIHUDTextWindow;
        protected GUIBitmapStyle _GUIHUDTextBitmapStyle;
        protected GUITextStyle _GUIHUDTextTextStyle;
        protected GUIText _GUIHUDTextText;
        public static HUD_Text Instance
        {
            get
            {
                if (_instance == null){_instance = new HUD_Text();}
                return _instance;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public HUD_Text()
        {
        }
        /// <summary>
        /// Representative GUI for HUD_Text (for witty enough custom designs :o). Has no set() call as it should be used ONLY to easily
        /// access the components GUI and hoist onto other GUIs.
        /// </summary>
        public GUIControl GUI
        {
            // Null until creation succeeds.
            get { return _GUIHUDTextWindow; }
        }
        /// <summary>
        /// Overall base texst for the component, the displayed text on the HUD
        /// </summary>
        [TorqueXmlSchemaType(DefaultValue = "")]
        public string Text
        {
            get { return _hudtextString; }
            set { _hudtextString = value; }
        }
        /// <summary>
        /// Base Text size, custom sets the text style to bitfonts
        /// </summary>
        [TorqueXmlSchemaType(DefaultValue = "Arial12")]
        public _textSize TextSize    
        {
	        get { return _tSize;}
	        set { _tSize = value;}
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
        /// <summary>
        /// The only per-tick work is attaching the window to the canvas. Changing Text after
        /// creation does not update the display.
        /// </summary>
        public void ProcessTick(Move move, float elapsed)
        {
            if (IsCreated)
            {
                _elapsed += elapsed;
                // Unlike HUD_Numbers, attaching the window waits for the 0.1 s throttle, so the
                // text appears up to about a tenth of a second later.
                if (_elapsed >= 0.1f)//physics updates at 30Hz, if GUI updates are once every three, no significant gains (imperceivable) are seen
                {
                    _elapsed = 0;
                    T2DSceneObject rActor = Game.Instance.GetPlayerActor(false);
                    if (rActor != null)
                    {
                        if (GUI.Folder == null)
                        {
                            GUI.Folder = GUICanvas.Instance;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Actual creation of the HUDTextGUI
        /// </summary>
        public void CreateHUDTextGUI()
        {
            // Nothing retries this. With no player actor at registration, the text never appears.
            T2DSceneObject rActor = Game.Instance.GetPlayerActor(false);
            if (rActor != null)
            {
                GUIStyle _GUIHUDTextWindowStyle = new GUIStyle();
                _GUIHUDTextWindowStyle.IsOpaque = false;
                _GUIHUDTextWindowStyle.Anchor = AnchorFlags.Top | AnchorFlags.Left;
                _GUIHUDTextBitmapStyle = new GUIBitmapStyle();
                _GUIHUDTextBitmapStyle.HasBorder = true;
                _GUIHUDTextBitmapStyle.Anchor = AnchorFlags.Top | AnchorFlags.Left;

                _GUIHUDTextWindow = new GUIControl();
                _GUIHUDTextWindow.Style = _GUIHUDTextWindowStyle;
                _GUIHUDTextWindow.Name = "TheHUD";
                _GUIHUDTextWindow.SetPosition(new Vector2(0, 0));
                _GUIHUDTextWindow.Size = new GarageGames.Torque.MathUtil.SizeF(0, 0);

                _GUIHUDTextTextStyle = new GUITextStyle();
                // This default only stays if _tSize is outside the enum.
                _GUIHUDTextTextStyle.FontType = "arial12";
                _GUIHUDTextTextStyle.TextColor = Color.White;
                _GUIHUDTextTextStyle.SizeToText = true;
                _GUIHUDTextTextStyle.Alignment = TextAlignment.Left;

                _GUIHUDTextText = new GUIText();
                _GUIHUDTextText.Name = "HUDWindow1";
                _GUIHUDTextText.Style = _GUIHUDTextTextStyle;
                _GUIHUDTextText.Visible = true;
                _GUIHUDTextText.Folder = _GUIHUDTextWindow;
                //for custom designs (if external fonts are wanted, they can be put in the main overall games GUIStyle script for the game.gas file)
                switch (_tSize)
                {
                    case _textSize.Arial12:
                        _GUIHUDTextTextStyle.FontType = "arial12";
                        break;
                    case _textSize.Arial14:
                        _GUIHUDTextTextStyle.FontType = "arial14";
                        break;
                    case _textSize.Arial16:
                        _GUIHUDTextTextStyle.FontType = "arial16";
                        break;
                    case _textSize.Arial18:
                        _GUIHUDTextTextStyle.FontType = "arial18";
                        break;
                    case _textSize.Arial20:
                        _GUIHUDTextTextStyle.FontType = "arial20";
                        break;
                    case _textSize.Arial22:
                        _GUIHUDTextTextStyle.FontType = "arial22";
                        break;
                    case _textSize.Custom:
                        // Custom uses a different font path from HUD_Numbers.
                        _GUIHUDTextTextStyle.FontType = "data\\fonts\\counter";
                        break;
                }
                // This is an exact type-name test. Any other owner type is read as the scene
                // object it is.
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
                // Top-left corner of the owner. Position (100, 50) with size (40, 20) passes (80,
                // 40).
                Vector2 cToS = Game.Instance.thisPlatform.ConvertScreenToWorldCoords(new Vector2(
                    _pos.X - _size.X / 2, _pos.Y - _size.Y / 2));
                _GUIHUDTextText.SetPosition(new Vector2(cToS.X, cToS.Y));
                _GUIHUDTextText.Size = new GarageGames.Torque.MathUtil.SizeF(_size.X, _size.Y);
                // Copied once here, so later changes to Text are not shown.
                _GUIHUDTextText.Text = Text;
                IsCreated = true;
            }
        }
        /// <summary>
        /// Copies settings and IsCreated. The copy's registration clears IsCreated and builds its
        /// own controls.
        /// </summary>
        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);
            HUD_Text target = obj as HUD_Text;
            target.Text = Text;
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
            CreateHUDTextGUI();
            Game.Instance._hudIsAlive = true;
            return true;
        }

        protected override void _OnUnregister()
        {
            base._OnUnregister();
            if (this.IsCreated)
            {
                // The window only exists once created.
                _GUIHUDTextWindow.MarkForDelete = true;
            }
            // A single shared flag, cleared by whichever HUD piece unregisters, even if others
            // remain.
            Game.Instance._hudIsAlive = false;
        }
    }
}
