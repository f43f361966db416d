using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Games;

namespace DRANOVAN.XNA.Drawing.UI
{
    /// <summary>
    /// A screen showing a scene.
    /// </summary>
    public class SceneScreen : Screen
    {
        #region Constructor

        public SceneScreen(bool acceptInput, bool isPopup)
            : base(acceptInput, isPopup)
        {
            Scene = new Scene();
        }

        #endregion

        #region Properties

        public Scene Scene { get; private set; }

        #endregion

        #region Screen Overrides

        /// <summary>
        /// Raises Updating first, outside the scene's traversal (handlers add and remove entities), then updates the scene.
        /// </summary>
        public override void Update(DRANOVANGame game, GameTime gameTime)
        {
            base.Update(game, gameTime);
            // Runs after the Updating handlers, so entities they add or remove take effect this
            // frame.
            Scene.Update(gameTime);
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            // The scene clears only depth; setting BackgroundColor on this screen clears colour
            // first.
            Scene.Draw(device, gameTime);
            base.OnDraw(device, spriteBatch, gameTime);
        }

        #endregion
    }
}
