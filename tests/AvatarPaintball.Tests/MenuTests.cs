/*
 * Drives the screens outside a round with pad scripts while trial mode is on: start screen,
 * sign-in, storage choice, main menu, controls, purchase prompts and the way out. It checks the
 * printed frames and the game's fields. Screens are found in the output by their bracketed marker
 * lines. Menu items are read by colour: red marks the highlighted item and gray marks the items
 * the trial locks.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using DRANOVAN.XNA.Drawing.Animation;
using DRANOVAN.XNA.Games.AvatarPaintBall;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace AvatarPaintball.Tests
{
    /// <summary>
    /// The screens outside a round, driven as a player drives them.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// Counts non-overlapping occurrences of the literal text. Escaping keeps characters such
        /// as '(' from being read as pattern syntax.
        /// </summary>
        private static int Count(string text, string part)
        {
            return Regex.Matches(text, Regex.Escape(part)).Count;
        }

        [Fact]
        public void StartScreenShowsOverTheMovingTownFlyOver()
        {
            using (GamePlay play = new GamePlay())
            {
                // 330 frames is 5.5 seconds at 60 frames a second, with no input.
                AvatarPaintballGame game = play.Run("wait 330\n");

                Assert.Same(game._startScreen, game._menuGroup.CurrentScreen);
                Assert.Contains("[StartScreen]\nVersion 1.5 (White)\nPress Start (White)\n", play.Output);

                // 5.5 s in, the camera has left the path's first key and flies the 60 m circle at 20 m.
                SkinningData path = (SkinningData)game.Content.Load<Model>("CameraPath1").Tag;
                // The position of the path's first keyframe, scaled, gives where the flight
                // starts. Being more than 10 away from it shows the camera has moved on.
                Vector3 start = path.AnimationClips["Take 001"].Keyframes[0].Transform.Translation * 0.003048f;
                Vector3 camera = game._menuBack.Scene.ActiveCamera.WorldPosition;
                Assert.True(Vector3.Distance(start, camera) > 10);
                // With 0 decimal places, the radius and height only need to round to 60 and 20.
                Assert.Equal(60f, new Vector2(camera.X, camera.Z).Length(), 0);
                Assert.Equal(20f, camera.Y, 0);
            }
        }

        [Fact]
        public void SigningInAndPickingStorageOpensTheTrialMainMenu()
        {
            using (GamePlay play = new GamePlay())
            {
                // After reaching the main menu, DPadDown moves the highlight from Practice Mode to
                // Play Online.
                AvatarPaintballGame game = play.Run(GamePlay.ToMainMenu + "DPadDown\nwait 3\n");

                Assert.Same(game._mainMenu, game._menuGroup.CurrentScreen);
                Assert.Equal(System.Environment.UserName, game.SignedInGamer.Gamertag);
                Assert.NotNull(game._storageDevice);
                Assert.Contains("Signed in as " + System.Environment.UserName, play.Output);
                Assert.Contains("== Guide: Select Storage Device ==", play.Output);
                // On the first menu frame Practice Mode is highlighted, and Play Online and Top
                // Players are gray in the trial. The last frame shows the highlight on Play
                // Online.
                Assert.Contains("[MenuBack]\nPractice Mode (Red)\nPlay Online (Gray)\nControls (White)\nPurchase Now (White)\nTop Players (Gray)\n", play.Output);
                Assert.EndsWith("Practice Mode (White)\nPlay Online (Red)\nControls (White)\nPurchase Now (White)\nTop Players (Gray)\n", play.Output);
            }
        }

        [Fact]
        public void CancelledStorageAsksAndNoSelectsAgainWhileYesGoesOnWithoutSaving()
        {
            using (GamePlay play = new GamePlay())
            {
                // Start signs in, Start opens the storage selector and B cancels it. Going by the
                // counts, the following A answers No and opens the selector again, which B
                // cancels. DPadUp then A answers Yes and goes on to the menu.
                AvatarPaintballGame game = play.Run(
                    "wait 5\nStart\nwait 5\nStart\nwait 5\nB\nwait 5\nA\nwait 5\nB\nwait 5\nDPadUp\nwait 3\nA\nwait 10\n");

                Assert.Equal(2, Count(play.Output, "== Guide: Select Storage Device =="));
                Assert.Equal(1, Count(play.Output, "Guide: chose No"));
                Assert.Equal(1, Count(play.Output, "Guide: chose Yes"));
                Assert.Same(game._mainMenu, game._menuGroup.CurrentScreen);
                // Going on without storage sets NoStorage and leaves no device.
                Assert.True(game.NoStorage);
                Assert.Null(game._storageDevice);
            }
        }

        [Fact]
        public void ControlsShowsItsImageUntilAnyButton()
        {
            using (GamePlay play = new GamePlay())
            {
                // Two DPadDown presses reach Controls, A opens it, and X, as any button would,
                // closes it.
                AvatarPaintballGame game = play.Run(GamePlay.ToMainMenu + "DPadDown\nwait 3\nDPadDown\nwait 3\nA\nwait 10\nX\nwait 3\n");

                // The menu backdrop drawn after the controls marker shows the menu came back.
                int controls = play.Output.IndexOf("\n[Controls]\n");
                Assert.True(controls > 0);
                Assert.Contains("[MenuBack]", play.Output.Substring(controls));
                Assert.Same(game._mainMenu, game._menuGroup.CurrentScreen);
            }
        }

        [Fact]
        public void FullModeOnlyItemsOfferThePurchaseWhichTheTrialNeverCompletes()
        {
            using (GamePlay play = new GamePlay())
            {
                // Top Players: Yes -> the Marketplace. Play Online: No -> back to the menu.
                AvatarPaintballGame game = play.Run(GamePlay.ToMainMenu +
                    "DPadUp\nwait 3\nA\nwait 5\nA\nwait 5\nDPadDown\nwait 3\nDPadDown\nwait 3\nA\nwait 5\nDPadDown\nwait 3\nA\nwait 5\n");

                Assert.Contains("== Guide: Full Mode Only ==", play.Output);
                Assert.Equal(1, Count(play.Output, "Guide: chose Yes"));
                Assert.Equal(1, Count(play.Output, "Guide: chose No"));
                // The marketplace opens only for the Yes answer, and the purchase never completes,
                // so the trial holds.
                Assert.Equal(1, Count(play.Output, "Marketplace: " + System.Environment.UserName + " did not purchase"));
                Assert.True(Guide.IsTrialMode);
                Assert.Same(game._mainMenu, game._menuGroup.CurrentScreen);
            }
        }

        [Fact]
        public void PurchaseNowOpensTheMarketplaceAndTheTrialStays()
        {
            using (GamePlay play = new GamePlay())
            {
                // Two DPadUp presses wrap past Top Players to Purchase Now.
                AvatarPaintballGame game = play.Run(GamePlay.ToMainMenu + "DPadUp\nwait 3\nDPadUp\nwait 3\nA\nwait 5\n");

                Assert.Contains("Purchase Now (Red)", play.Output);
                Assert.Contains("Marketplace: " + System.Environment.UserName + " did not purchase", play.Output);
                Assert.True(Guide.IsTrialMode);
                Assert.Same(game._mainMenu, game._menuGroup.CurrentScreen);
            }
        }

        [Fact]
        public void BackingOutGoesThroughStartUpsellAndAdvertAndStartOnTheAdvertQuits()
        {
            using (GamePlay play = new GamePlay())
            {
                // From the menu, B goes to the start screen, B to the upsell, Back to the start
                // screen, B to the upsell again and B to the advert, then Start is pressed.
                play.Run(GamePlay.ToMainMenu + "B\nwait 5\nB\nwait 5\nBack\nwait 5\nB\nwait 5\nB\nwait 5\nStart\nwait 600\n");

                string[] screens = play.Output.Split('\n')
                    .Where(line => line == "[StartScreen]" || line == "[Upsell]" || line == "[Advert]" || line == "[MenuBack]")
                    .ToArray();
                // The marker lines, in order, must follow that path and end at the advert.
                Assert.Equal(new[] { "[StartScreen]", "[MenuBack]", "[StartScreen]", "[Upsell]", "[StartScreen]", "[Upsell]", "[Advert]" }, screens);
                // Start on the advert ended the run long before the script's last wait.
                int lastFrame = Regex.Matches(play.Output, @"== frame (\d+) ").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).Last();
                Assert.True(lastFrame < 100);
            }
        }
    }
}
