/*
 * Checks what the game does once trial mode is off. It runs the real program through GamePlay with
 * pad scripts, then reads the printed frames and the game's fields. xUnit builds a new instance
 * for each test, so the constructor turns Guide.SimulateTrialMode off before the run and Dispose
 * turns it back on for the other test classes. Hooks passed to Run attach to screen Updating
 * events before the game starts. They either feed data on the first main-menu update or act on a
 * counted round frame through GamePlay.OnRoundFrame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRANOVAN.XNA.Games.AvatarPaintBall;
using DRANOVAN.XNA.Games.AvatarPaintBall.Effects;
using DRANOVAN.XNA.Games.AvatarPaintBall.Powerups;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace AvatarPaintball.Tests
{
    /// <summary>
    /// What the full version does. Only these tests switch the trial off (the stand-in never sells).
    /// </summary>
    public sealed class FullVersionTests : IDisposable
    {
        /// <summary>
        /// Practice Mode is the first, highlighted item, so A starts it. The 680-frame wait ends on
        /// the weapon choice, where the gun tests begin pressing.
        /// </summary>
        private const string ToWeaponChoice = GamePlay.ToMainMenu + "A\nwait 680\n";

        /// <summary>
        /// Runs before each test, so every test here starts with trial mode off.
        /// </summary>
        public FullVersionTests()
        {
            Guide.SimulateTrialMode = false;
        }

        public void Dispose()
        {
            // Puts trial mode back, since other tests expect Guide.IsTrialMode to be true and the
            // flag is a shared static.
            Guide.SimulateTrialMode = true;
        }


        [Fact]
        public void TopPlayersListsTheBestSixteenWithThePlayerInRed()
        {
            using (GamePlay play = new GamePlay())
            {
                // Top Players is the last item now that Purchase Now is gone.
                AvatarPaintballGame game = play.Run(GamePlay.ToMainMenu + "DPadUp\nwait 3\nA\nwait 5\nY\nwait 5\n", g =>
                {
                    // The flag makes the scores get fed on the first main-menu update only, before
                    // Top Players is opened.
                    bool filled = false;
                    g._mainMenu.Updating += (sender, e) =>
                    {
                        if (!filled)
                        {
                            filled = true;
                            g._player.Stats.TotalPoints = 1550;
                            List<PlayerStats> others = new List<PlayerStats>();
                            // Rivals score 2100 - 100 * i: Rival1 has 2000, Rival5 1600, Rival6
                            // 1500, Rival15 600 and Rival16 500. The player's 1550 falls between
                            // Rival5 and Rival6, so the player ranks 6th and the best sixteen are
                            // the player plus Rival1 to Rival15.
                            for (int i = 1; i <= 20; i++)
                            {
                                PlayerStats stats = new PlayerStats();
                                stats.GamerTag = "Rival" + i;
                                stats.TotalPoints = 2100 - 100 * i;
                                others.Add(stats);
                            }
                            g.HighScores.UpdateScores(others);
                        }
                    };
                });

                // Cuts the output from the table header to the next frame marker, so the checks
                // look at a single drawn table.
                string table = play.Output.Substring(play.Output.IndexOf("Rank (Orange)"));
                table = table.Substring(0, table.IndexOf("== frame"));
                Assert.Contains("\n16 (White)\n", table);
                Assert.DoesNotContain("\n17 (", table);
                // The player's gamertag is the user name, so it is swapped for a fixed word; the
                // rank, name and points of row 6 are all drawn in red.
                Assert.Contains("\n6 (Red)\nroot (Red)\n1550 (Red)\n", table.Replace(System.Environment.UserName + " (Red)", "root (Red)"));
                Assert.Contains("Rival15 (White)", table);
                Assert.DoesNotContain("Rival16", table);
                Assert.Contains("- (Red)", table);
                // After the final Y press the main menu is current again.
                Assert.Same(game._mainMenu, game._menuGroup.CurrentScreen);
            }
        }

        [Fact]
        public void PlayOnlineFindsNoSessionSoItHostsAndWaitsForPlayers()
        {
            using (GamePlay play = new GamePlay())
            {
                // DPadDown moves from Practice Mode to Play Online. The 1250 frames cover
                // connecting, hosting and the start of the wait for players.
                AvatarPaintballGame game = play.Run(GamePlay.ToMainMenu + "DPadDown\nwait 3\nA\nwait 1250\n");

                Assert.Contains("Connecting, Please Wait. (", play.Output);
                Assert.Contains("[PressXtoCancel]", play.Output);
                // No session is found, so the game hosts one itself, and Practice Mode stays off.
                Assert.True(game.CurrentNetworkSession.IsHost);
                Assert.False(game.PracticeMode);
                Assert.Contains("Waiting for Players (Red)\nShoot Targets for extra points (Red)\n", play.Output);
                // The full set of TotalDummies targets is placed while the host waits.
                Assert.Equal(AvatarPaintballGame.TotalDummies, game._environment._gameItems.Values.OfType<DummyAvatar>().Count());
            }
        }

        [Fact]
        public void CancellingPlayOnlineWhileItHostsReturnsToTheMenu()
        {
            using (GamePlay play = new GamePlay())
            {
                // B lands while the session it hosts is being created.
                AvatarPaintballGame game = play.Run(GamePlay.ToMainMenu + "DPadDown\nwait 3\nA\nB\nwait 60\n");

                // The cancelled session is not kept: no network session remains and the main menu
                // is back.
                Assert.Null(game.CurrentNetworkSession);
                Assert.Same(game._mainMenu, game._menuGroup.CurrentScreen);
            }
        }

        [Fact]
        public void GunsUnlockByPointsAndTheGunInUseIsSavedAndRestored()
        {
            using (GamePlay play = new GamePlay())
            {
                // At 0 points: the Pro gun is free, the others ask for points. Choose the Pro gun,
                // then in the round RB goes Pro -> (Shotgun locked) Basic -> Pro; Back saves.
                AvatarPaintballGame game = play.Run(ToWeaponChoice +
                    "DPadRight\nwait 5\nDPadRight\nwait 5\nDPadRight\nwait 5\nDPadRight\nwait 5\nDPadRight\nwait 600\n" +
                    "RightShoulder\nwait 5\nRightShoulder\nwait 5\nBack\nwait 5\n");

                // Locked guns show their point requirement in red: 5000 for the shotgun and 20000
                // for the machine gun. The free Pro gun shows its stats instead.
                Assert.Contains("Pro Paintball Gun (White)\nAccuracy: High (White)", play.Output);
                Assert.Contains("Paint Shotgun (White)\nRequires 5000 Points (Red)", play.Output);
                Assert.Contains("Paint Machine Gun (White)\nRequires 20000 Points (Red)", play.Output);
                Assert.Equal(Gun.GunTypes.Improved, game._player.Gun.GunType);
                // The gun in use is also recorded as LastGun in the stats that get saved.
                Assert.Equal(Gun.GunTypes.Improved, game._player.Stats.LastGun);
                // The save is written on a worker thread, so this waits for the file before the
                // next run reads it.
                play.WaitForSaveFile();

                // A second run of the same GamePlay uses the same storage folder, so the new game
                // loads the save and starts with the Pro gun.
                AvatarPaintballGame next = play.Run(GamePlay.ToMainMenu);
                Assert.Equal(Gun.GunTypes.Improved, next._player.Gun.GunType);
            }

            // A new GamePlay gets a fresh storage folder, so nothing from the first run is loaded.
            using (GamePlay play = new GamePlay())
            {
                // With 5000 points the shotgun is no longer locked and the round starts with it.
                AvatarPaintballGame game = play.Run(ToWeaponChoice + "DPadLeft\nwait 5\nDPadLeft\nwait 600\n", g =>
                    g._mainMenu.Updating += (sender, e) => g._player.Stats.TotalPoints = 5000);

                // At 5000 points only the machine gun still shows a requirement.
                Assert.DoesNotContain("Requires 5000 Points", play.Output);
                Assert.Contains("Requires 20000 Points", play.Output);
                Assert.Equal(Gun.GunTypes.Shotgun, game._player.Gun.GunType);
            }
        }

        /// <summary>
        /// Builds a power-up with an ID of 100000 plus the type's value, one ID per type, so drops
        /// in one test never share a key. It gets a 30-second span, is registered in the item table
        /// and is added to the scene.
        /// </summary>
        private static Powerup Drop(AvatarPaintballGame game, GameItemTypes type)
        {
            // As the game's host places a power-up, but at the player's feet.
            Powerup powerup = Powerup.Create(type, 100000 + (int)type, TimeSpan.FromSeconds(30));
            // A height of 0.25 with the player's own X and Z puts it at the player's feet.
            powerup.LocalPosition = new Vector3(game._player.LocalPosition.X, 0.25f, game._player.LocalPosition.Z);
            game._environment._gameItems[powerup.ID] = powerup;
            game._gameScreen.Scene.Children.Add(powerup);
            return powerup;
        }

        [Fact]
        public void PowerupsLastEightSecondsAndTeleportMovesToAnotherSpawnPoint()
        {
            using (GamePlay play = new GamePlay())
            {
                // Powerups dropped on round frames 10 to 40 are read on frame 60 while they are
                // active. They are read again on frame 600, more than 480 frames (eight seconds at
                // 60 frames a second) after the last drop.
                List<string> seen = new List<string>();
                Vector3 beforeTeleport = Vector3.Zero;
                AvatarPaintballGame game = play.Run(GamePlay.ToPracticeRound + "wait 700\n", g =>
                {
                    // The player is captured on frame 10, once the round has made it, for the
                    // later readings.
                    PlayerEntity p = null;
                    Func<bool> bubble = () => p.Children.OfType<ShieldBubble>().Single().Visible;
                    GamePlay.OnRoundFrame(g, 10, () => { p = g._player; Drop(g, GameItemTypes.PowerUpSpeed); });
                    GamePlay.OnRoundFrame(g, 20, () => Drop(g, GameItemTypes.PowerUpAccuracy));
                    GamePlay.OnRoundFrame(g, 30, () => Drop(g, GameItemTypes.PowerUpShield));
                    GamePlay.OnRoundFrame(g, 40, () => Drop(g, GameItemTypes.PowerUpStealth));
                    // During the effects, expect speed 2.5, accuracy 0.5, the shield bubble shown
                    // and the player hidden by stealth. Afterwards, expect speed 1.25, accuracy 1,
                    // the bubble hidden and the player visible.
                    GamePlay.OnRoundFrame(g, 60, () => seen.Add(string.Format("during {0} {1} {2} {3}", p.SpeedMult, p.AccuracyMult, bubble(), p.Visible)));
                    GamePlay.OnRoundFrame(g, 600, () =>
                    {
                        seen.Add(string.Format("after {0} {1} {2} {3}", p.SpeedMult, p.AccuracyMult, bubble(), p.Visible));
                        // Off the spawn point the round put the player on: the teleport may pick that one again.
                        p.LocalPosition = new Vector3(0, p.LocalPosition.Y, 0);
                        beforeTeleport = p.LocalPosition;
                        Drop(g, GameItemTypes.PowerUpTeleport);
                    });
                });

                Assert.Equal(new[] { "during 2.5 0.5 True False", "after 1.25 1 False True" }, seen);
                Assert.Contains("Hyper-Speed (Red)", play.Output);
                Assert.Contains("Locator Powerup (Red)", play.Output);
                Assert.Contains("Teleported (Red)", play.Output);
                Vector3 now = game._player.LocalPosition;
                Assert.NotEqual(beforeTeleport, now);
                // The new position must match some spawn point on X and Z.
                Assert.Contains(game._spawnPoints, s => s.X == now.X && s.Z == now.Z);
            }
        }

        [Fact]
        public void BuyingDuringATrialRoundUpgradesTheGunAndDropsTheTrialScreens()
        {
            using (GamePlay play = new GamePlay())
            {
                // Overrides the constructor for this test: the round starts in trial mode, and
                // frame 10 turns it off as a purchase would.
                Guide.SimulateTrialMode = true;
                AvatarPaintballGame game = play.Run(GamePlay.ToPracticeRound + "wait 30\nBack\nwait 5\nB\nwait 5\nB\nwait 5\n", g =>
                    GamePlay.OnRoundFrame(g, 10, () => Guide.SimulateTrialMode = false));

                // Ending the trial mid-round shows the thanks and upgrades the gun to the Pro gun
                // at once.
                Assert.Contains("Thank you for purchasing (Red)\nGun Upgraded (Red)\n", play.Output);
                Assert.Equal(Gun.GunTypes.Improved, game._player.Gun.GunType);
                // Back left the round for the main menu, now drawn without Purchase Now and with
                // the full-version items in white.
                Assert.Contains("[MenuBack]\nPractice Mode (Red)\nPlay Online (White)\nControls (White)\nTop Players (White)\n", play.Output);
                // B twice: the start screen, then past the upsell, which leaves by itself, to the advert.
                Assert.DoesNotContain("[Upsell]", play.Output);
                Assert.Same(game._adScreen, game._menuGroup.CurrentScreen);
            }
        }
    }
}
