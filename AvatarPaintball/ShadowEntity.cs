/*
 * Draws the game's shared shadow model as a plain ModelEntity. Before each draw it turns on alpha
 * blending and turns off alpha testing on the device, so the model's transparency is blended
 * rather than cut off.
 */
using DRANOVAN.XNA.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace DRANOVAN.XNA.Games.AvatarPaintBall
{
    public class ShadowEntity : ModelEntity
    {
        public ShadowEntity() : base(AvatarPaintballGame.Instance._shadowModel)
        {
        }

        public override void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.AlphaTestEnable = false;
            base.Draw(device, gameTime, view, projection);
        }
    }
}
