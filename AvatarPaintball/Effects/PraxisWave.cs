/*
 * Plays an expanding, fading ring from the game's shared praxis model. Each update advances a
 * timer, grows the X and Z scale exponentially and lowers the alpha of each mesh effect. Once the
 * 0.75 s run is used up, the entity removes itself from its parent. Drawing turns on alpha
 * blending and alpha sorting.
 */
using System;
using DRANOVAN.XNA.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Games.AvatarPaintBall;
namespace DRANOVAN.XNA.Games.AvatarPaintBall.Effects
{
    public class PraxisWave : ModelEntity
    {
        #region Private Fields
        static float _endScale = 200f;
        static TimeSpan _expandTime = TimeSpan.FromSeconds(0.75);
        TimeSpan _timePlayed;
        #endregion

        #region Constructor
        public PraxisWave() : base(AvatarPaintballGame.Instance._praxisModel)
        {
            LocalScale = new Vector3(1, 1, 1);
        }
        #endregion

        #region Drawing Overrides
        public override void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.AlphaTestEnable = false;
            this.AlphaSort = true;
            base.Draw(device, gameTime, view, projection);
        }
        #endregion

        #region Overriden Functions
        protected override void OnUpdate(GameTime gameTime)
        {
            _timePlayed += gameTime.ElapsedGameTime;
            // Clamping makes the ratio below exactly 1.0f on the last frame, which the equality
            // test needs before removal can happen.
            if (_timePlayed > _expandTime)
            {
                _timePlayed = _expandTime;
            }

            float scale = (float)(_timePlayed.TotalSeconds / _expandTime.TotalSeconds);
            if (scale == 1.0f)
            {
                RemoveFromParent();
            }
            else
            {
                // Size is 200 raised to the progress, so it runs from 1 to 200; halfway, at 0.375
                // s, it is about 14.1.
                float size = (float)Math.Pow(_endScale, scale);
                LocalScale = new Vector3(size, 1, size);
                //Apply alpha settings of the effects
                for (int y = 0; y < Model.Meshes.Count; y++)
                {
                    for (int x = 0; x < Model.Meshes[y].Effects.Count; x++)
                    {
                        // The cast requires every mesh effect of the model to be a BasicEffect.
                        BasicEffect effect = (BasicEffect)Model.Meshes[y].Effects[x];
                        effect.Alpha = 1 - scale;
                    }
                }
            }
            base.OnUpdate(gameTime);
        }
        #endregion

    }
}
