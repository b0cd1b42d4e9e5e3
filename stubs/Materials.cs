// Stand-in for the engine's render materials (GarageGames.Torque.Materials and its DXEffects):
// materials are plain holders handed between sprites, buttons and the pause screen; no art files
// are loaded.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GarageGames.Torque.XNA;

namespace GarageGames.Torque.Materials
{
    public class RenderMaterial
    {
    }

    /// <summary>
    /// A material's texture. With no texture set, Instance is a 1x1 transparent texture, so
    /// callers that measure it get a size and drawing it shows nothing.
    /// </summary>
    public class TextureResource
    {
        private Texture _instance;

        public Texture Instance
        {
            get
            {
                if (_instance == null)
                {
                    Texture2D blank = new Texture2D(TorqueEngineComponent.Instance.GraphicsDevice, 1, 1);
                    blank.SetData(new[] { Color.Transparent });
                    _instance = blank;
                }
                return _instance;
            }
            set { _instance = value; }
        }
    }
}

namespace GarageGames.Torque.Materials.DXEffects
{
    public class DefaultEffect : RenderMaterial
    {
        public TextureResource Texture { get; } = new TextureResource();
    }
}
