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
    /// Drives the frame of an animated sprite from a player value (health, lives, armour or a named
    /// inventory item). Each frame of CellsImage is one fill level of the bar, and animation
    /// playback is paused so the chosen frame stays put.
    /// </summary>
    [TorqueXmlSchemaType()]
    public class HUD_Bar : TorqueComponent, ITickObject
    {
        /// <summary>
        /// Enumeration of base types to link to Bar
        /// </summary>
        public enum _enumBarTypes { Health = 1, Lives, Armor, Custom };
        private static HUD_Bar _instance = null;
        /// <summary>
        /// Defines base attribute that this Bar will correspond to
        /// </summary>
        protected _enumBarTypes _barProperty;
        /// <summary>
        /// If base attribute is "Custom", define custom attribute name
        /// </summary>
        protected string _barPropertyCustom;
        /// <summary>
        /// Image to display on Bar (cells), or data to be loaded
        /// </summary>
        protected T2DAnimationData _barImage;
        /// <summary>
        /// Enumeration of cell direction deplection
        /// </summary>
        public enum _enumBarCellsDirection {MinToMax=1, MaxToMin};
        /// <summary>
        /// Direction that the cells deplete (lose from full)
        /// </summary>
        protected _enumBarCellsDirection _barCellsDirection;
        /// <summary>
        /// True if the HUD_Bar_GUI has been created
        /// </summary>
        protected bool _isCreated = false;
        /// <summary>
        /// Delta time between updates
        /// </summary>
        protected float _elapsed = 0;
        /// <summary>
        /// represents the difference between the generic "count" value of the current attribute minum and maximum.
        /// </summary>
        protected int _barCellsDelta = 0;
        /// <summary>
        /// represents the difference between the true "count" value (float) of the current attribute minum and maximum.
        /// </summary>
        protected float _barCellsDeltaFloat = 0;
        /// <summary>
        /// Last value stored for base attribute
        /// </summary>
        protected float _barLastValue;
        /// <summary>
        /// Overridden base sceneobject position
        /// </summary>
        protected Vector2 _barPosition;
        /// <summary>
        /// Lazily builds a separate HUD_Bar with no owner. CreateHUDBarGUI reads Owner, so only a
        /// component registered on a scene object can build a bar.
        /// </summary>
        public static HUD_Bar Instance
        {
            get
            {
                if (_instance == null){_instance = new HUD_Bar();}
                return _instance;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public HUD_Bar()
        {
        }
        /// <summary>
        /// Base property to link the Bar to
        /// </summary>
        public _enumBarTypes Property{
            get { return _barProperty; }
            set { _barProperty = value; }
        }
        /// <summary>
        /// Base custom property to link the Bar to
        /// </summary>
        public string CustomProperty{
            get { return _barPropertyCustom; }
            set { _barPropertyCustom = value; }
        }
        /// <summary>
        /// Image to display (or data to be loaded)
        /// </summary>
        public T2DAnimationData CellsImage{
            get { return _barImage; }
            set { _barImage = value; }
        }
        /// <summary>
        /// Direction that the cells deplete (lose from full)
        /// </summary>
        public _enumBarCellsDirection CellsDirection{
            get { return _barCellsDirection; }
            set { _barCellsDirection = value; }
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
        /// Main update method
        /// </summary>
        /// <param name="move"></param>
        /// <param name="elapsed"></param>
        public void ProcessTick(Move move, float elapsed)
        {
            // Until creation succeeds, every tick retries it and skips the update. Creation only
            // succeeds once the player actor exists.
            if (!IsCreated)
            {
                CreateHUDBarGUI();
                return;
            }

            T2DSceneObject rActor = Game.Instance.GetPlayerActor(false);
            if (rActor != null)
            {
                _elapsed += elapsed;
                // Refreshes when at least 0.1 s has built up. The leftover is discarded by
                // resetting to 0, so at 30 Hz this is roughly every third or fourth tick.
                if (_elapsed >= 0.1f)
                { //physics updates at 30Hz, if GUI updates are once every three, no significant gains (imperceivable) are seen
                    _elapsed = 0;
                    // The player actor is expected to carry an Actor_PlayerComponent. No null
                    // check follows.
                    Actor_PlayerComponent _pComp = rActor.Components.FindComponent<Actor_PlayerComponent>();
                    // Updates write to Owner, the sprite set up at creation.
                    T2DAnimatedSprite _tAnim = Owner as T2DAnimatedSprite;
                    int _delta = 0;
                    switch (_barProperty)
                    {
                        case _enumBarTypes.Health:
                            // The frame is only recomputed when health changed, but _barLastValue
                            // is refreshed on every pass.
                            if (_barLastValue != _pComp.Health)
                            {
                                //we have new health values, update the GUI
                                switch (_barCellsDirection)
                                {
                                    case _enumBarCellsDirection.MaxToMin:
                                        // Full health lands on frame 0. With 10 frames, MaxHealth
                                        // 100 and delta 10: health 70 gives 10 - 7 = 3, and health
                                        // 0 gives 10, clamped to 9. Delta must be at least 1.
                                        _tAnim.SetAnimationFrame(Convert.ToUInt32(MathHelper.Clamp(
                                        _barImage.AnimationFramesList.Count - _pComp.Health / _barCellsDelta, 0, _barImage.AnimationFramesList.Count - 1)));
                                               break;
                                    case _enumBarCellsDirection.MinToMax:
                                        // Full health lands on the last frame. With 10 frames and
                                        // delta 10: health 70 gives 7 - 1 = 6, and health 0 gives
                                        // -1, clamped to 0.
                                        _tAnim.SetAnimationFrame(Convert.ToUInt32(MathHelper.Clamp(
                                                 _pComp.Health / _barCellsDelta - 1, 0, _barImage.AnimationFramesList.Count - 1)));
                                        break;
                                }
                            }
                            _tAnim.UpdateAnimation(elapsed);
                            _barLastValue = _pComp.Health;
                            break;
                        case _enumBarTypes.Lives:
                            {//count starts at zero but all frames count at this time actually use _delta*count, i cannot change, possible memory overhead
                                // The cell rate is only recomputed when lives go up. A loss keeps
                                // the delta chosen for the higher count.
                                if (_pComp.Lives > _barLastValue)//allow a lives upgrade script to change the rate of the bar
                                {
                                    if (_pComp.Lives < _barImage.AnimationFramesList.Count)
                                    {//Lives is below number of cells
                                        // Convert.ToInt32 rounds to nearest. With 10 frames and 3
                                        // lives, 10 / 3 = 3.33 gives delta 3.
                                        _barCellsDelta = Convert.ToInt32((float)_barImage.AnimationFramesList.Count / _pComp.Lives);
                                    }
                                    else
                                    {//Lives count is above number of cells
                                        // With 20 lives and 10 frames, 20 / 10 gives delta 2.
                                        _barCellsDelta = Convert.ToInt32((float)_pComp.Lives / _barImage.AnimationFramesList.Count);
                                    }
                                    _barLastValue = _pComp.Lives;
                                }
                                // Unlike health and armour, the lives frame is set on every
                                // refresh, changed or not. Cells filled: lives times delta when
                                // lives were below the frame count, lives over delta otherwise.
                                int _cells = _barLastValue < _barImage.AnimationFramesList.Count ? _pComp.Lives * _barCellsDelta : _pComp.Lives / _barCellsDelta;
                                switch (_barCellsDirection)
                                {
                                    case _enumBarCellsDirection.MaxToMin:
                                        // With 10 frames and delta 3: 3 lives give 10 - 9 - 1 = 0,
                                        // 2 lives give 3, and 0 lives give 9.
                                        _tAnim.SetAnimationFrame(Convert.ToUInt32(MathHelper.Clamp(_barImage.AnimationFramesList.Count - _cells - 1,
                                            0, _barImage.AnimationFramesList.Count - 1)));
                                        break;
                                    case _enumBarCellsDirection.MinToMax:
                                        // With delta 3: 3 lives give 8, 2 lives give 5, and 0
                                        // lives give -1, clamped to 0.
                                        _tAnim.SetAnimationFrame(Convert.ToUInt32(MathHelper.Clamp(_cells - 1,
                                            0, _barImage.AnimationFramesList.Count - 1)));
                                        break;
                                }
                                _tAnim.UpdateAnimation(elapsed);
                            }
                            break;
                        // Delta comes from the armour held at creation, so that amount counts as a
                        // full bar.
                        case _enumBarTypes.Armor:
                            if (_barLastValue != _pComp.Armor)
                            {
                                switch (_barCellsDirection)
                                {
                                    case _enumBarCellsDirection.MaxToMin:
                                        // The frame is rounded and clamped to 0..Count-1. With 10
                                        // frames and delta 5, armour 30 gives 10 - 6 = 4.
                                        _tAnim.SetAnimationFrame(Convert.ToUInt32(MathHelper.Clamp((float)Math.Round(_barImage.AnimationFramesList.Count - _pComp.Armor / _barCellsDelta), 0, _barImage.AnimationFramesList.Count - 1)));
                                               break;
                                    case _enumBarCellsDirection.MinToMax:
                                        // With delta 5, armour 30 gives 6 - 1 = 5, and armour 0
                                        // gives -1, clamped to 0. Math.Round rounds halves to even.
                                        _tAnim.SetAnimationFrame(Convert.ToUInt32(MathHelper.Clamp((float)Math.Round(_pComp.Armor / _barCellsDelta - 1), 0, _barImage.AnimationFramesList.Count - 1)));
                                        break;
                                }
                            }
                            _tAnim.UpdateAnimation(elapsed);
                            _barLastValue = _pComp.Armor;
                            break;
                        case _enumBarTypes.Custom:
                            //get the custom value from the inventory class on the rActor
                            Inventory_Manager _iMgr = rActor.Components.FindComponent<Inventory_Manager>();
                            if (_iMgr != null)
                            {
                                bool _foundItem = false;
                                // Every slot is scanned. If several slots share the name, the last
                                // one sets the frame.
                                foreach (Inventory_Manager.InventorySlot slot in _iMgr.Inventory)
                                {
                                    if (slot.ItemName == _barPropertyCustom)
                                    {
                                        _foundItem = true;
                                        // Cells filled, as for lives: value times delta below the
                                        // frame count, value over delta otherwise.
                                        float _cells = slot.MaximumValue < _barImage.AnimationFramesList.Count ? slot.CurrentValue * _barCellsDelta : slot.CurrentValue / _barCellsDelta;
                                        switch (_barCellsDirection)
                                        {
                                            case _enumBarCellsDirection.MinToMax:
                                                // With 10 frames and delta 2, a value of 3 gives 3 *
                                                // 2 - 1 = 5, clamped to 0..9.
                                                _tAnim.SetAnimationFrame(Convert.ToUInt32(MathHelper.Clamp(_cells - 1,
                                                    0, _barImage.AnimationFramesList.Count-1)));
                                                break;
                                            case _enumBarCellsDirection.MaxToMin:
                                                // With 10 frames and delta 2, a value of 3 gives 10
                                                // - 6 - 1 = 3.
                                                _tAnim.SetAnimationFrame(Convert.ToUInt32(MathHelper.Clamp(_barImage.AnimationFramesList.Count - _cells - 1,
                                                    0, _barImage.AnimationFramesList.Count-1)));
                                                break;
                                        }
                                        _tAnim.UpdateAnimation(elapsed);
                                        _barLastValue = slot.CurrentValue;
                                    }
                                }
                                if (!_foundItem)
                                {
                                    // Logged on every refresh, about ten times a second, for as
                                    // long as the item is missing.
                                    DevConsole.Error("'" + _barPropertyCustom + "' inventory item not found on Player, cannot update HUD_Bar");
                                }
                            }
                            else
                            {
                                DevConsole.Error("No Inventory_Manager found on Player, cannot update HUD_Bar");
                            }
                            break;
                    }
                }
                //update the HUD
                Game.Instance._hudLoader.HUDIsActive(true);
            }
            else
            {//no player object, lets keep the HUD down until we respawn
                Game.Instance._hudLoader.HUDIsActive(false);
            }
        }
        /// <summary>
        /// Does nothing while there is no player actor, which leaves IsCreated false. Otherwise it
        /// works out the value-per-frame delta, seeds _barLastValue, and sets the starting frame on
        /// Owner.
        /// </summary>
        public void CreateHUDBarGUI()
        {
            T2DSceneObject rActor = Game.Instance.GetPlayerActor(false);
            if (rActor != null)
            {
                Actor_PlayerComponent _pComp = rActor.Components.FindComponent<Actor_PlayerComponent>();
                _barPosition = (Owner as T2DSceneObject).Position;
                switch (_barProperty)
                {
                    case _enumBarTypes.Health:
                        // Delta is MaxHealth per frame, rounded. 100 over 10 frames gives 10, and
                        // 25 over 10 gives 2.5, which rounds to even, 2. Under 5 gives 1, so health
                        // 0 never divides 0 by 0.
                        _barCellsDelta = Math.Max(1, Convert.ToInt32(Math.Round(_pComp.MaxHealth / _barImage.AnimationFramesList.Count)));
                        _barLastValue = _pComp.Health;
                        break;
                    case _enumBarTypes.Lives:
                        if (_pComp.Lives < _barImage.AnimationFramesList.Count)
                        {//Lives is below number of cells
                            // Lives must be above zero here. Dividing by 0 gives infinity, which
                            // Convert.ToInt32 rejects with an OverflowException.
                            _barCellsDelta = Convert.ToInt32(Math.Round((float)_barImage.AnimationFramesList.Count / _pComp.Lives));
                        }
                        else
                        {//Lives count is above number of cells
                            _barCellsDelta = Convert.ToInt32(Math.Round((float)_pComp.Lives / _barImage.AnimationFramesList.Count));
                        }
                        _barLastValue = _pComp.Lives;
                        break;
                    case _enumBarTypes.Armor:
                        // The current armour is treated as the maximum. 50 armour over 10 frames
                        // gives delta 5. Under 5 (none, say) gives 1, so losing armour gained later
                        // never divides 0 by 0.
                        _barCellsDelta = Math.Max(1, Convert.ToInt32(Math.Round(_pComp.Armor / _barImage.AnimationFramesList.Count)));
                        _barLastValue = _pComp.Armor;
                        break;
                    case _enumBarTypes.Custom:
                        //get the custom value from the inventory class on the rActor
                        Inventory_Manager _iMgr = rActor.Components.FindComponent<Inventory_Manager>();
                        if (_iMgr != null)
                        {
                            bool _foundItem = false;
                            foreach (Inventory_Manager.InventorySlot slot in _iMgr.Inventory)
                            {
                                if (slot.ItemName == _barPropertyCustom)
                                {
                                    _foundItem = true;
                                    // The test uses MaximumValue, but both branches use the span
                                    // Maximum - Minimum. With 10 frames and a span of 5, delta is
                                    // 10 / 5 = 2. A span of 0 in this branch divides by zero and
                                    // throws on conversion.
                                    if (slot.MaximumValue < _barImage.AnimationFramesList.Count)
                                    {//Maximum value is below number of cells
                                        _barCellsDelta = Convert.ToInt32(Math.Round((float)_barImage.AnimationFramesList.Count / (slot.MaximumValue-slot.MinimumValue)));
                                    }
                                    else
                                    {//Maximum value is above number of cells
                                        // With 10 frames and a span of 40, delta is 40 / 10 = 4.
                                        _barCellsDelta = Convert.ToInt32(Math.Round((slot.MaximumValue- slot.MinimumValue) / _barImage.AnimationFramesList.Count));
                                    }
                                    _barLastValue = slot.CurrentValue;
                                }
                            }
                            if (!_foundItem)
                            {
                                DevConsole.Error("Could not find inventory item '" + _barPropertyCustom + "' in Player's Inventory_Manager");
                            }
                        }
                        else
                        {
                            DevConsole.Error("No Inventory_Manager found on Player, cannot display HUD_Bar");
                        }
                        break;
                }
                //create the actual image and update the cell when new value recorded
                T2DAnimatedSprite _tAnim = Owner as T2DAnimatedSprite;
                switch (_barCellsDirection)
                {
                    case _enumBarCellsDirection.MaxToMin:
                        // Each direction starts on the frame its formulas give for a full value: 0
                        // for MaxToMin, the last frame for MinToMax.
                        _tAnim.SetAnimationFrame(0);
                        break;
                    case _enumBarCellsDirection.MinToMax:
                        _tAnim.SetAnimationFrame(Convert.ToUInt32(_barImage.AnimationFramesList.Count-1));
                        break;
                }
                // Stops the frames from playing through so the set frame holds. AnimationCycle
                // changes the T2DAnimationData object itself, which every sprite referencing it
                // shares.
                _barImage.AnimationCycle = false;
                _tAnim.PauseAnimation = true;
                IsCreated = true;
            }
        }
        /// <summary>
        /// Copies only the settings. Delta, last value and IsCreated are rebuilt when the copy
        /// registers, and CellsImage stays the same object.
        /// </summary>
        public override void CopyTo(TorqueComponent obj)
        {
            base.CopyTo(obj);
            HUD_Bar target = obj as HUD_Bar;
            target.Property = Property;
            target.CustomProperty = CustomProperty;
            target.CellsImage = CellsImage;
            target.CellsDirection = CellsDirection;
        }

        /// <summary>
        /// Registers for ticks before trying creation, so a bar registered before the player spawns
        /// gets built later by ProcessTick.
        /// </summary>
        protected override bool _OnRegister(TorqueObject owner)
        {
            if (!base._OnRegister(owner))
                return false;
            _elapsed = 0;
            ProcessList.Instance.AddTickCallback(Owner, this);
            CreateHUDBarGUI();
            Game.Instance._hudIsAlive = true;
            return true;
        }
    }
}
