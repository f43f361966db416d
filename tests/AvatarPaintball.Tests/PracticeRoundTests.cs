/*
 * Plays Practice Mode rounds through the real program with trial mode on. Round-frame hooks move
 * the player or targets, shorten the clock or set points. The tests then check score, ammo, items,
 * game state, saves and screens. Some tests run a second game on the same GamePlay, so its storage
 * folder carries the save into the new game.
 */
using System;
using System.IO;
using System.Linq;
using DRANOVAN.XNA.Avatars;
using DRANOVAN.XNA.Games.AvatarPaintBall;
using DRANOVAN.XNA.Games.AvatarPaintBall.Powerups;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace AvatarPaintball.Tests
{
    /// <summary>
    /// A Practice Mode round against the targets, played through the real program.
    /// </summary>
    public class PracticeRoundTests
    {

        [Fact]
        public void AShotAtATargetScoresAndANewTargetPopsUp()
        {
            using (GamePlay play = new GamePlay())
            {
                int hitId = 0;
                // The trigger is pulled fully for two frames and then released. On round frame 40
                // the hook puts the first active target on the ground 3 m ahead of the muzzle.
                AvatarPaintballGame game = play.Run(GamePlay.ToPracticeRound + "wait 25\nRightTrigger 1\nwait 2\nRightTrigger 0\nwait 60\n", g =>
                    GamePlay.OnRoundFrame(g, 40, () =>
                    {
                        // A target waits 3 m in front of the muzzle.
                        DummyAvatar target = g._environment._gameItems.Values.OfType<DummyAvatar>().First(d => d.IsActive);
                        // AimFromOrigin also stands the player at the origin facing -Z, so the
                        // target is straight down the barrel.
                        target.LocalPosition = GamePlay.AimFromOrigin(g, 3);
                        hitId = target.ID;
                    }));

                // One hit gives one point and one target down, and the single paintball fired
                // leaves 49 of 50.
                Assert.Equal(1, game._player.Points);
                Assert.Equal(1, game._player.Stats.TargetsDown);
                Assert.Equal(49, game._player.Gun.Ammo);
                Assert.Contains("Score: 1 (White)", play.Output);
                // The hit target is removed and a new one added, so the dummy count is back to
                // TotalDummies.
                Assert.DoesNotContain(hitId, game._environment._gameItems.Keys);
                Assert.Equal(AvatarPaintballGame.TotalDummies, game._environment._gameItems.Values.OfType<DummyAvatar>().Count());
            }
        }

        [Fact]
        public void AmmoPowerupRefillsWhileFullVersionPowerupsAreRefusedInTheTrial()
        {
            using (GamePlay play = new GamePlay())
            {
                Powerup refused = null;
                AvatarPaintballGame game = play.Run(GamePlay.ToPracticeRound + "wait 60\n", g =>
                {
                    GamePlay.OnRoundFrame(g, 10, () =>
                    {
                        // Ammo is lowered to 10 so the refill to 50 shows. The player is moved
                        // onto the ammo power-up's X and Z, keeping its own height.
                        g._player.Gun.Ammo = 10;
                        PaintBallPowerUp ammo = g._environment._gameItems.Values.OfType<PaintBallPowerUp>().First();
                        g._player.LocalPosition = new Vector3(ammo.LocalPosition.X, g._player.LocalPosition.Y, ammo.LocalPosition.Z);
                    });
                    GamePlay.OnRoundFrame(g, 40, () =>
                    {
                        // Any power-up other than ammo is a full-version one, which the trial
                        // refuses when the player stands on it.
                        refused = g._environment._gameItems.Values.OfType<Powerup>().First(p => !(p is PaintBallPowerUp));
                        g._player.LocalPosition = new Vector3(refused.LocalPosition.X, g._player.LocalPosition.Y, refused.LocalPosition.Z);
                    });
                });

                Assert.Equal(50, game._player.Gun.Ammo);
                Assert.Contains("Ammo Refilled (Red)", play.Output);
                Assert.Contains("Powerups available in full mode only (Red)\nShoot the Targets (Red)\n[PressYToPurchase]", play.Output);
                // The refused power-up stays in the item table and gives none of the four effects.
                Assert.Contains(refused.ID, game._environment._gameItems.Keys);
                PlayerEntity player = game._player;
                Assert.False(player.HasSpeedPowerUp || player.HasAccuracyPowerUp || player.HasShieldPowerUp || player.HasStealthPowerUp);
            }
        }

        [Fact]
        public void TheStickHeldSidewaysStrafesWithoutDriftingBackwards()
        {
            using (GamePlay play = new GamePlay())
            {
                Vector3 moved = Vector3.Zero;
                play.Run(GamePlay.ToPracticeRound + "Left 1 0\nwait 60\n", g =>
                {
                    // Only the side effect is used: the player stands at the origin facing -Z, so
                    // a full sideways stick should move it along X alone.
                    GamePlay.OnRoundFrame(g, 10, () => GamePlay.AimFromOrigin(g, 0));
                    GamePlay.OnRoundFrame(g, 40, () => moved = g._player.LocalPosition);
                });

                // Between the reset on frame 10 and the reading on frame 40, strafing moves 1 to 3
                // units along X. There is no drift along Z to three decimals.
                Assert.InRange(moved.X, 1f, 3f);
                Assert.Equal(0f, moved.Z, 3);
            }
        }

        [Fact]
        public void RoundEndsAfterItsLengthSavesTheScoresAndTheNextRunLoadsThem()
        {
            using (GamePlay play = new GamePlay())
            {
                // 30 frames into the round, one second is left; the player has 3 points.
                AvatarPaintballGame game = play.Run(GamePlay.ToPracticeRound + "wait 300\n", g =>
                    GamePlay.OnRoundFrame(g, 30, () =>
                    {
                        // One second left ends the round well inside the 300-frame wait.
                        // TotalPoints is set as well because that is what the high scores and the
                        // next run read back.
                        g._gameMode.TimeRemaining = TimeSpan.FromSeconds(1);
                        g._player.Points = 3;
                        g._player.Stats.TotalPoints = 3;
                    }));

                Assert.IsType<ReviewState>(game.CurrentGameState);
                Assert.Contains("00:00 (White)\n== frame", play.Output);
                // The winner's stars, and a win animation that has played to its end.
                Assert.Contains("[Star]", play.Output);
                // The winner plays a single animation, one of Win1 to Win4, and it has finished
                // within the wait.
                AvatarAnimator win = Assert.Single(game._player.CurrentAnimations);
                Assert.InRange(win.AnimationID, AnimationID.Win1, AnimationID.Win4);
                Assert.True(win.Finished);
                // The high-score table holds just this player, with one game played.
                PlayerStats best = Assert.Single(game.HighScores.Scores);
                Assert.Equal(3, best.TotalPoints);
                Assert.Equal(1, best.GamesPlayed);
                play.WaitForSaveFile();

                // With the same storage folder, the new game loads the points, games played and
                // high scores.
                AvatarPaintballGame next = play.Run(GamePlay.ToMainMenu);

                Assert.Equal(3, next._player.Stats.TotalPoints);
                Assert.Equal(1, next._player.Stats.GamesPlayed);
                Assert.Equal(3, Assert.Single(next.HighScores.Scores).TotalPoints);
            }
        }

        [Fact]
        public void NextRoundStartsTwentySecondsAfterTheLastEnded()
        {
            using (GamePlay play = new GamePlay())
            {
                // The round ends about 60 frames after frame 30, and the 20-second break adds 1200
                // more, inside the 1300-frame wait.
                AvatarPaintballGame game = play.Run(GamePlay.ToPracticeRound + "wait 1300\n", g =>
                    GamePlay.OnRoundFrame(g, 30, () => g._gameMode.TimeRemaining = TimeSpan.FromSeconds(1)));

                Assert.IsType<PlayingState>(game.CurrentGameState);
                Assert.Equal(2, game._player.Stats.GamesPlayed);
                Assert.Contains("Next Round In: 0 (White)", play.Output);
                // The new round has placed a full set of dummies and power-ups again.
                Assert.Equal(AvatarPaintballGame.TotalDummies + AvatarPaintballGame.TotalPowerUps, game._environment._gameItems.Count);
            }
        }

        [Fact]
        public void BackLeavesTheRoundForTheMainMenuAndSaves()
        {
            using (GamePlay play = new GamePlay())
            {
                AvatarPaintballGame game = play.Run(GamePlay.ToPracticeRound + "Back\nwait 10\n");

                Assert.Same(game._mainMenu, game._menuGroup.CurrentScreen);
                Assert.Null(game.CurrentNetworkSession);
                // Leaving also ends the practice session and clears the network players.
                Assert.Empty(game._netPlayers);
                Assert.EndsWith("[MenuBack]\nPractice Mode (Red)\nPlay Online (Gray)\nControls (White)\nPurchase Now (White)\nTop Players (Gray)\n", play.Output);
                BinaryReader save = new BinaryReader(new MemoryStream(play.WaitForSaveFile()));
                // The save begins with an Int32 that packs 'D', 'S', 'T' and 'R' from the high
                // byte down, read here as BinaryReader reads it.
                Assert.Equal(('D' << 24) + ('S' << 16) + ('T' << 8) + 'R', save.ReadInt32());
            }
        }

        [Fact]
        public void SigningOutDuringARoundReturnsToTheStartScreenWhereStartSignsInAgain()
        {
            using (GamePlay play = new GamePlay())
            {
                Microsoft.Xna.Framework.Net.NetworkSession practice = null;
                // After the sign-in, Start opens the storage selector again, since the main menu has closed.
                AvatarPaintballGame game = play.Run(GamePlay.ToPracticeRound + "SignOut\nwait 10\nStart\nwait 10\nStart\nwait 10\nA\nwait 10\n", g =>
                    GamePlay.OnRoundFrame(g, 10, () => practice = g.CurrentNetworkSession));

                // Searching only after the round's hint skips the start screen shown at boot.
                string afterRound = play.Output.Substring(play.Output.IndexOf("Shoot the Targets"));
                Assert.Contains("[StartScreen]\nVersion 1.5 (White)\nPress Start (White)\nSigned in as ", afterRound);
                // Signing out disposed the practice session and left none current.
                Assert.True(practice.IsDisposed);
                Assert.Null(game.CurrentNetworkSession);
                Assert.Same(game._mainMenu, game._menuGroup.CurrentScreen);
            }
        }
    }
}
