/*
 * Builds an animated menu backdrop. The constructor adds a sky, an environment, an alpha ground
 * and a camera to the scene, then starts the "Take 001" clip from skinning data stored in the
 * camera-path model's Tag. Each update advances that clip and places the camera on its first bone.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Drawing;
using DRANOVAN.XNA.Drawing.UI;
using DRANOVAN.XNA.Drawing.Animation;
namespace DRANOVAN.XNA.Games.AvatarPaintBall.Screens
{
    public class MenuBackgroundScreen : SceneScreen
    {
        private Model _cameraPathModel;
        private Ground _environment;
        private ModelEntity _sky;
      
        private SkinningData _animData;
        private AnimationPlayer _animationPlayer;
        private PerspectiveCamera camera = new PerspectiveCamera();

        public MenuBackgroundScreen(Model env, Model envAlpha, Model sky, Model cameraPath) : base(false, false)
        {
            _cameraPathModel = cameraPath;

            _sky = new ModelEntity(sky);
            Scene.Children.Add(_sky);
            _environment = new Ground(env);
            this.Scene.Children.Add(camera);

            this.Scene.ActiveCamera = camera;

            // The camera-path model's Tag must hold SkinningData, or this cast throws.
            _animData = (SkinningData)cameraPath.Tag;

            this.Scene.Children.Add(_environment);
            this.Scene.Children.Add(new GroundAlpha(envAlpha));

            _animationPlayer = new AnimationPlayer(_animData);
            AnimationClip clip = _animData.AnimationClips["Take 001"];
            _animationPlayer.StartClip(clip);
        }

        public override void Update(DRANOVANGame game, GameTime gameTime)
        {
            _animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.Identity);

            Matrix[] transforms = _animationPlayer.GetWorldTransforms();
            Matrix boneMatrix = transforms[0];
            // Rebuilding the matrix from the bone's translation and forward, with world up, keeps
            // the camera upright and drops any roll in the bone.
            Matrix rootMatrix = Matrix.CreateWorld(boneMatrix.Translation, boneMatrix.Forward, Vector3.Up);
            // Decompose splits the rebuilt matrix into scale s, rotation f and position p. s is
            // unused, and p is multiplied by 0.003048, so a path point 1000 units out puts the
            // camera 3.048 units out.
            Vector3 s, p;
            Quaternion f;
            //Extract the values for pos and quat
            rootMatrix.Decompose(out s, out f, out p);
            // Position the camera as specified by the animation path
            camera.LocalPosition = p * 0.003048f;
            camera.LocalRotation = f;
            base.Update(game, gameTime);
        }
    }
}
