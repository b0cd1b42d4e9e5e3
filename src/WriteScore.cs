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
            // Registration fails for any owner that is not a T2DSceneObject, so the casts to
            // T2DSceneObject below can assume that base type.
            if (!base._OnRegister(owner) || !(owner is T2DSceneObject))
                return false;
               
            GUIStyle guiHUDTimerParentWindow = new GUIStyle( );
            guiHUDTimerParentWindow.IsOpaque = false;
            // No anchor flags are set on the parent window; only the bitmap style anchors to the
            // left and top.
            guiHUDTimerParentWindow.Anchor = (AnchorFlags)0;
            _GUIHUDTimerBitmapStyle = new GUIBitmapStyle( );
            this._GUIHUDTimerBitmapStyle.HasBorder = true;
            this._GUIHUDTimerBitmapStyle.Anchor = (AnchorFlags)((int)AnchorFlags.Left | (int)AnchorFlags.Top);
            this._GUIHUDTimerWindow = new GUIControl( );
            this._GUIHUDTimerWindow.Style = ( GUIStyle )guiHUDTimerParentWindow;
            this._GUIHUDTimerWindow.Name = "TheScore";
            this._GUIHUDTimerWindow.SetPosition(new Vector2(0, 0));
            // The parent window has zero size. The text sizes itself to its content through
            // SizeToText.
            this._GUIHUDTimerWindow.Size = new GarageGames.Torque.MathUtil.SizeF(0, 0);
            _GUIHUDTimerTextStyle = new GUITextStyle( );
             _GUIHUDTimerTextStyle.SizeToText = true;
             _GUIHUDTimerTextStyle.Alignment = TextAlignment.Left;
             
            this._GUIHUDTimerText = new GUIText();
            this._GUIHUDTimerText.Name = "ScoreWindow1";
            this._GUIHUDTimerText.Style = (GUIStyle)this._GUIHUDTimerTextStyle;
            this._GUIHUDTimerText.Visible = true;
            // The text is parented to the score window, so attaching the window to the canvas
            // below also shows the text.
            this._GUIHUDTimerText.Folder = this._GUIHUDTimerWindow;

            _GUIHUDTimerTextStyle.FontType = "data\\fonts\\BPNumbers";

            // This compares the exact runtime type name, so any subclass of T2DSceneObject takes
            // the else branch, which reads it through the same base type.
            if(Owner.GetType().Name == "T2DSceneObject")
            {
                _pos = new Vector2((Owner as T2DSceneObject).Position.X, (Owner as T2DSceneObject).Position.Y);
                _size = new Vector2((Owner as T2DSceneObject).Size.X, (Owner as T2DSceneObject).Size.Y);
            }
            else
            {
                GarageGames.Torque.T2D.T2DSceneObject tempSprite = new GarageGames.Torque.T2D.T2DStaticSprite();
                tempSprite = Owner as GarageGames.Torque.T2D.T2DSceneObject;
                _pos = new Vector2(tempSprite.Position.X, tempSprite.Position.Y);
                _size = new Vector2(tempSprite.Size.X, tempSprite.Size.Y);
            }
            
            // This passes the owner's top-left corner: its centre minus half its size. With a
            // 1280-pixel-wide screen and a camera extent of 100, an x of -10 becomes 640 + 12.8 *
            // -10 = 512.
            Vector2 screenConv = Game.Instance.thisPlatform.ConvertScreenToWorldCoords(new Vector2(_pos.X - _size.X / 2, _pos.Y - _size.Y / 2));
            this._GUIHUDTimerText.SetPosition(new Vector2((float)screenConv.X, (float)screenConv.Y));
            this._GUIHUDTimerText.Size = new GarageGames.Torque.MathUtil.SizeF(_size.X, _size.Y);
                
            float theTimerVal = HUD_Timer.GetTimerValue();
            // The scene must hold an object named "mel" that has an Actor_PlayerComponent.
            float playerHealth = TorqueObjectDatabase.Instance.FindObject<T2DSceneObject>("mel").Components.FindComponent<Actor_PlayerComponent>().Health;
            // Health is divided by the timer value over 60. For example, health 1200 with a timer
            // value of 120 gives 1200 / 2 = 600.
            int score = (int)(playerHealth / ((theTimerVal) / 60));
            _GUIHUDTimerText.Text = score.ToString();
            // Hooking the window into the canvas is what makes the score render. GUI.Folder is
            // therefore the canvas when _OnUnregister runs.
            GUI.Folder = GUICanvas.Instance;
            return true;
        }
        
        protected override void _OnUnregister()
        {
            // This walks every control on the canvas and marks each one with either name for
            // deletion, not only this component's own controls.
            foreach (TorqueObject guiHUDTimerStuff in this.GUI.Folder)
            {
                if (guiHUDTimerStuff.Name == "TheScore" || guiHUDTimerStuff.Name == "ScoreWindow1")
                    guiHUDTimerStuff.MarkForDelete = true;
            }

            // These values are written when the component unregisters. They set the carried-over
            // health to HealthOnNextLevel and reset the stored level time to 0.
            Game.Instance.PersistenceManager.SetStringValue("player-health", _healthNext.ToString());
            Game.Instance.PersistenceManager.SetStringValue("leveltime", "0");
            this._GUIHUDTimerWindow = null;
            this._GUIHUDTimerBitmapStyle = null;
            this._GUIHUDTimerTextStyle = null;
            this._GUIHUDTimerText = null;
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
            get { return this._GUIHUDTimerWindow; }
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
        protected GUIControl _GUIHUDTimerWindow;
        protected GUIBitmapStyle _GUIHUDTimerBitmapStyle;
        protected GUITextStyle _GUIHUDTimerTextStyle;
        protected GUIText _GUIHUDTimerText;
        protected float _healthNext = 1200;
        #endregion       

        #region ITickObject Members
        public virtual void ProcessTick( Move move, float dt )
        {
        }
        public virtual void InterpolateTick( float k )
        {
            
        }
        #endregion

        #region Copying
        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);
            (obj as WriteScore).HealthOnNextLevel = HealthOnNextLevel;
        }
        #endregion
    }
}
