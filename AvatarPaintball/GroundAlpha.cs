/*
 * Draws a ground model with alpha testing instead of blending. Sampler 0 is set to mirrored
 * addressing with anisotropic filtering, pixels whose alpha is 200 or less are discarded, and
 * blending is switched back on after the base draw.
 */
using DRANOVAN.XNA.Drawing;
using DRANOVAN.XNA.Drawing.Drawing2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRANOVAN.XNA.Games.AvatarPaintBall
{
    public class GroundAlpha : ModelEntity
    {
        public GroundAlpha(Model model)
            :base(model)
        {

        }

        public override void  Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
            device.SamplerStates[0].AddressU = TextureAddressMode.Mirror;
            device.SamplerStates[0].AddressV = TextureAddressMode.Mirror;
            device.SamplerStates[0].MagFilter = TextureFilter.Anisotropic;
            device.SamplerStates[0].MinFilter = TextureFilter.Anisotropic;
            device.SamplerStates[0].MipFilter = TextureFilter.Linear;
            // Greater against 200 keeps alpha 201 to 255; a pixel at exactly 200 is dropped.
            device.RenderState.AlphaFunction = CompareFunction.Greater;
            device.RenderState.ReferenceAlpha = 200;
            // Blending is off so surviving pixels draw opaque, with hard cut-out edges.
            device.RenderState.AlphaBlendEnable = false;
            device.RenderState.AlphaTestEnable = true;
            base.Draw(device, gameTime, view, projection);
            // Only blending is restored; the alpha test and sampler settings stay as set here for
            // later draws.
            device.RenderState.AlphaBlendEnable = true;
        }

        protected override void OnParentChanged(Entity oldParent, Entity newParent)
        {
            base.OnParentChanged(oldParent, newParent);
        }
    }
}
