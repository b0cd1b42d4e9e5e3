/*
 * Shows a score as HUD text, computed once when the component registers on a scene object. The
 * score comes from the health of the object named "mel" and the HUD timer value. The text is
 * placed over the owner's area after its corner is mapped through the platform coordinate helper.
 * On unregister it marks its two GUI controls for deletion. It also stores HealthOnNextLevel and a
 * zero level time in the persistence manager, where the Game's level-transition code reads
 * "player-health" back. The tick methods are empty, so the text does not change between register
 * and unregister.
 */
using System;
using Microsoft.Xna.Framework;
using GarageGames.Torque.Core;
using GarageGames.Torque.Sim;
using GarageGames.Torque.GameUtil;
using GarageGames.Torque.T2D;
using GarageGames.Torque.GUI;

namespace PlatformerStarter
{
    /// <summary>
    /// Writes the player's score on the HUD.
    /// </summary>
    [TorqueXmlSchemaType]
    public class WriteScore : TorqueComponent, ITickObject
    { 
        #region Registration
        protected override bool _OnRegister(TorqueObject owner)
        {
            // Owners that are not T2DSceneObject fail registration, so the casts to T2DSceneObject
            // below cannot yield null.
            if (!base._OnRegister(owner) || !(owner is T2DSceneObject))
                return false;
               
            // The outer window is a transparent, zero-size container. The text control sizes
            // itself to its content and becomes the window's child through its Folder.
            GUIStyle scoreWindowStyle = new GUIStyle( );
            scoreWindowStyle.IsOpaque = false;
            scoreWindowStyle.Anchor = AnchorFlags.None;
            _GUIScoreBitmapStyle = new GUIBitmapStyle( );
            this._GUIScoreBitmapStyle.HasBorder = true;
            this._GUIScoreBitmapStyle.Anchor = AnchorFlags.Left | AnchorFlags.Top;
            this._GUIScoreWindow = new GUIControl( );
            this._GUIScoreWindow.Style = scoreWindowStyle;
            this._GUIScoreWindow.Name = "TheScore";
            this._GUIScoreWindow.SetPosition(new Vector2(0, 0));
            this._GUIScoreWindow.Size = new GarageGames.Torque.MathUtil.SizeF(0, 0);
            _GUIScoreTextStyle = new GUITextStyle( );
             _GUIScoreTextStyle.SizeToText = true;
             _GUIScoreTextStyle.Alignment = TextAlignment.Left;
             
            this._GUIScoreText = new GUIText();
            this._GUIScoreText.Name = "ScoreWindow1";
            this._GUIScoreText.Style = this._GUIScoreTextStyle;
            this._GUIScoreText.Visible = true;
            this._GUIScoreText.Folder = this._GUIScoreWindow;

            _GUIScoreTextStyle.FontType = "data\\fonts\\BPNumbers";

            // This compares the exact runtime type name, so any subclass of T2DSceneObject takes
            // the else branch, which reads it through the same base type.
            if(Owner.GetType().Name == "T2DSceneObject")
            {
                _pos = new Vector2((Owner as T2DSceneObject).Position.X, (Owner as T2DSceneObject).Position.Y);
                _size = new Vector2((Owner as T2DSceneObject).Size.X, (Owner as T2DSceneObject).Size.Y);
            }
            else
            {
                GarageGames.Torque.T2D.T2DSceneObject tempSprite = Owner as GarageGames.Torque.T2D.T2DSceneObject;
                _pos = new Vector2(tempSprite.Position.X, tempSprite.Position.Y);
                _size = new Vector2(tempSprite.Size.X, tempSprite.Size.Y);
            }
            
            // Maps the owner's top-left corner as half the screen plus screen-per-camera-extent
            // times the input. For example, with a screen width of 1280, a camera extent of 100
            // and a corner x of -50: 640 + 12.8 × -50 = 0.
            Vector2 screenConv = Game.Instance.thisPlatform.ConvertScreenToWorldCoords(new Vector2(_pos.X - _size.X / 2, _pos.Y - _size.Y / 2));
            this._GUIScoreText.SetPosition(new Vector2(screenConv.X, screenConv.Y));
            this._GUIScoreText.Size = new GarageGames.Torque.MathUtil.SizeF(_size.X, _size.Y);
                
            float theTimerVal = HUD_Timer.GetTimerValue();
            // Looks the player up by the name "mel", so that object and its Actor_PlayerComponent
            // must already exist when this component registers.
            float playerHealth = TorqueObjectDatabase.Instance.FindObject<T2DSceneObject>("mel").Components.FindComponent<Actor_PlayerComponent>().Health;
            // The timer value is divided by 60 before health is divided by it. For example, health
            // 100 and a timer of 120 give 100 / 2 = 50, truncated to an int.
            int score = (int)(playerHealth / ((theTimerVal) / 60));
            _GUIScoreText.Text = score.ToString();
            // Parenting the window to the canvas is what makes it draw; the text control follows
            // because its folder is the window.
            GUI.Folder = GUICanvas.Instance;
            return true;
        }
        
        protected override void _OnUnregister()
        {
            // After registration GUI.Folder is the canvas, so this scans the canvas for the two
            // controls created above, matching them by name.
            foreach (TorqueObject guiObject in this.GUI.Folder)
            {
                if (guiObject.Name == "TheScore" || guiObject.Name == "ScoreWindow1")
                    guiObject.MarkForDelete = true;
            }

            // Game.LoadForLevelTransition reads "player-health" back as a float, so the next level
            // starts with HealthOnNextLevel. Resetting "leveltime" overwrites any carried-over
            // timer value saved under that key.
            Game.Instance.PersistenceManager.SetStringValue("player-health", _healthNext.ToString());
            Game.Instance.PersistenceManager.SetStringValue("leveltime", "0");
            this._GUIScoreWindow = null;
            this._GUIScoreBitmapStyle = null;
            this._GUIScoreTextStyle = null;
            this._GUIScoreText = null;
            base._OnUnregister();
        }

        protected override void _RegisterInterfaces(TorqueObject owner)
        {
            base._RegisterInterfaces(owner);
        }
        #endregion

        #region Properties and Member Vars
        public T2DSceneObject SceneObject
        {
            get
            {
                return Owner as T2DSceneObject;
            }
        }

        public GUIControl GUI
        {
            get { return this._GUIScoreWindow; }
        }

        /// <summary>
        /// The amount of health to transfer to the next level.
        /// </summary>
        [TorqueXmlSchemaType(DefaultValue="1200")]
        public float HealthOnNextLevel
        {
            get { return this._healthNext; }
            set { this._healthNext = value; }
        }

        protected Vector2 _pos;
        protected Vector2 _size;
        protected GUIControl _GUIScoreWindow;
        protected GUIBitmapStyle _GUIScoreBitmapStyle;
        protected GUITextStyle _GUIScoreTextStyle;
        protected GUIText _GUIScoreText;
        protected float _healthNext = 1200;
        #endregion       

        #region ITickObject Members
        /// <summary>
        /// Nothing happens per tick; the score is set once in _OnRegister.
        /// </summary>
        public virtual void ProcessTick( Move move, float dt )
        {
        }
        public virtual void InterpolateTick( float k )
        {
            
        }
        #endregion

        #region Copying
        /// <summary>
        /// Only HealthOnNextLevel is copied; the GUI fields are built fresh when the copy
        /// registers.
        /// </summary>
        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);
            (obj as WriteScore).HealthOnNextLevel = HealthOnNextLevel;
        }
        #endregion
    }
}
