// Stand-in for the engine's GUI controls, canvas and drawing (GarageGames.Torque.GUI): controls
// hold their text, style, position, size and visibility and hang off the canvas through Folder.
// Only DrawUtil puts pixels on screen (plain SpriteBatch fills and bitmaps); text is not drawn.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GarageGames.Torque.Core;
using GarageGames.Torque.Materials;
using GarageGames.Torque.Materials.DXEffects;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.Sim;
using GarageGames.Torque.XNA;

namespace GarageGames.Torque.GUI
{
    [System.Flags]
    public enum AnchorFlags
    {
        None = 0,
        Top = 1,
        Left = 2,
        RIGHT = 4,
        NONE = None,
        TOP = Top,
    }

    public enum TextAlignment
    {
        Left,
        LEFT = Left,
    }

    public enum BitmapFlip
    {
        None,
    }

    public class GUIStyle
    {
        public bool IsOpaque { get; set; }
        public AnchorFlags Anchor { get; set; }
        public bool HasBorder { get; set; }
    }

    public class GUITextStyle : GUIStyle
    {
        public string FontType { get; set; }
        public Color TextColor { get; set; }
        public bool SizeToText { get; set; }
        public TextAlignment Alignment { get; set; }
        public bool Relative { get; set; }
    }

    public class GUIBitmapStyle : GUIStyle
    {
    }

    /// <summary>
    /// A control is a folder: controls whose Folder is set to it are its children, rendered after
    /// it at its position plus their own.
    /// </summary>
    public class GUIControl : TorqueFolder
    {
        internal Vector2 _position;
        private InputMap _inputMap;

        public GUIStyle Style { get; set; }
        public SizeF Size { get; set; }
        public bool Visible { get; set; } = true;

        public InputMap InputMap
        {
            get
            {
                if (_inputMap == null)
                    _inputMap = new InputMap();
                return _inputMap;
            }
        }

        public void SetPosition(Vector2 position)
        {
            _position = position;
        }

        public virtual void OnRender(Vector2 offset, RectangleF updateRect)
        {
            foreach (TorqueObject obj in this)
            {
                GUIControl child = obj as GUIControl;
                if (child != null && child.Visible)
                    child.OnRender(offset + child._position, updateRect);
            }
        }
    }

    public class GUIText : GUIControl
    {
        public string Text { get; set; }
    }

    public class GUISceneview : GUIControl
    {
    }

    /// <summary>
    /// The root control. The engine renders it each frame with RenderFrame: first the content
    /// control, then the controls attached to the canvas itself (console, dev window, HUDs).
    /// </summary>
    public class GUICanvas : GUIControl
    {
        public enum SafeAreas
        {
            None,
            SafeFrame,
            All,
        }

        private static GUICanvas _instance;
        private GUIControl _contentControl;

        public static GUICanvas Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new GUICanvas();
                return _instance;
            }
        }

        /// <summary>Which safe-area guides to show; held only, not drawn.</summary>
        public SafeAreas SafeAreaRendering { get; set; }

        public void SetContentControl(GUIControl control)
        {
            _contentControl = control;
        }

        public void RenderFrame()
        {
            Viewport viewport = TorqueEngineComponent.Instance.GraphicsDevice.Viewport;
            RectangleF screen = new RectangleF(0, 0, viewport.Width, viewport.Height);
            if (_contentControl != null && _contentControl.Visible)
                _contentControl.OnRender(_contentControl._position, screen);
            OnRender(Vector2.Zero, screen);
        }
    }

    /// <summary>
    /// Draws straight to the game's GraphicsDevice through one SpriteBatch, honouring the colour's
    /// alpha (non-premultiplied blending).
    /// </summary>
    public static class DrawUtil
    {
        private static SpriteBatch _spriteBatch;
        private static Texture2D _white;

        /// <summary>Fills the screen rectangle between two corners.</summary>
        public static void RectFill(Vector2 upperLeft, Vector2 lowerRight, Color color)
        {
            SpriteBatch batch = _Begin();
            Vector2 size = lowerRight - upperLeft;
            batch.Draw(_white, new Rectangle((int)upperLeft.X, (int)upperLeft.Y, (int)size.X, (int)size.Y), color);
            batch.End();
        }

        /// <summary>Draws the material's texture with its top left at position; a material
        /// without a texture draws nothing.</summary>
        public static void Bitmap(RenderMaterial material, Vector2 position, BitmapFlip flip)
        {
            DefaultEffect effect = material as DefaultEffect;
            Texture2D texture = effect == null ? null : effect.Texture.Instance as Texture2D;
            if (texture == null)
                return;

            SpriteBatch batch = _Begin();
            batch.Draw(texture, position, Color.White);
            batch.End();
        }

        private static SpriteBatch _Begin()
        {
            if (_spriteBatch == null)
            {
                GraphicsDevice device = TorqueEngineComponent.Instance.GraphicsDevice;
                _spriteBatch = new SpriteBatch(device);
                _white = new Texture2D(device, 1, 1);
                _white.SetData(new[] { Color.White });
            }
            _spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
            return _spriteBatch;
        }
    }
}

namespace GarageGames.Torque.Platform.GUI
{
    // Nothing from this namespace is used; the type only lets `using` it compile.
    internal class PlatformGUINamespace
    {
    }
}

namespace GarageGames.Torque.GFX
{
    // Nothing from this namespace is used; the type only lets `using` it compile.
    internal class GFXNamespace
    {
    }
}
