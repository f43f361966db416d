/*
 * Gives a spinning, half-transparent bubble model. The constructor sets alpha 0.5 on each mesh
 * effect, Draw turns on blending for it, and OnUpdate spins it about Y.
 */
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Drawing;
using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Effects
{
    public class ShieldBubble : ModelEntity
    {
        public ShieldBubble()
            : base(AvatarPaintballGame.Instance._shieldBubbleModel)
        {
            LocalScale = new Vector3(1f, 1f, 1f);
            AlphaSort = true;
            foreach(ModelMesh mesh in Model.Meshes)
            { 
                foreach(Effect effect in mesh.Effects)
                {
                    // The cast throws if a mesh uses any effect other than BasicEffect.
                    BasicEffect basicEffect = (BasicEffect)effect;
                    basicEffect.Alpha = 0.5f;
                }
            }
        }

        public override void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
            // Blending stays on and alpha testing stays off after the draw, so later draws inherit
            // these states.
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.AlphaTestEnable = false;
            base.Draw(device, gameTime, view, projection);
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Turns by 3 radians per second of elapsed time, pre-multiplied onto the current
            // rotation.
            LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, (float)gameTime.ElapsedGameTime.TotalSeconds * 3f) * LocalRotation;
            base.OnUpdate(gameTime);
        }
    }
}
