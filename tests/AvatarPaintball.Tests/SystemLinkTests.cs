/*
 * A GameComponent stands in for a second console: it signs in the second profile, hosts or joins a
 * player match with the game's session properties, and each frame updates the session and decodes
 * every incoming packet into messages. Each test runs a scripted controller session through
 * GamePlay and hooks round frames or screen updates to make that console join, host, invite, send
 * messages or leave. Snapshots taken at chosen frames go into a list that is compared in one
 * assertion after the run. Trial mode simulation is turned off while each test runs and switched
 * back on afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRANOVAN.XNA.Avatars;
using DRANOVAN.XNA.Games.AvatarPaintBall;
using DRANOVAN.XNA.Games.AvatarPaintBall.Network.Messages;
using DRANOVAN.XNA.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace AvatarPaintball.Tests
{
    /// <summary>
    /// Play Online with another console on the system link. The other console is the test: the second profile with
    /// its own view of the session, sending the game's own messages.
    /// </summary>
    public sealed class SystemLinkTests : IDisposable
    {
        /// <summary>
        /// The other console. Each frame, before the game's own update, it updates its view and reads its packets.
        /// </summary>
        private sealed class OtherConsole : GameComponent
        {
            /// <summary>
            /// A single reader is reused for every packet.
            /// </summary>
            private readonly PacketReader _reader = new PacketReader();
            public readonly List<Message> Received = new List<Message>();
            public NetworkSession Session;

            public OtherConsole(Game game)
                : base(game)
            {
                game.Components.Add(this);
            }

            public LocalNetworkGamer Gamer
            {
                // Only the first local gamer is used, since SignIn supplies just one.
                get { return Session.LocalGamers[0]; }
            }

            private static SignedInGamer[] SignIn()
            {
                // Opens the sign-in guide with two panes, not restricted to online profiles, then
                // takes the profile on the second controller.
                Guide.ShowSignIn(2, false);
                return new SignedInGamer[] { Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[PlayerIndex.Two] };
            }

            /// <summary>What the game's Play Online looks for: version 5, game type 0.</summary>
            private static NetworkSessionProperties GameProperties()
            {
                NetworkSessionProperties properties = new NetworkSessionProperties();
                // Finding matches on these property slots, so they must equal what the game sets
                // for its own sessions or the join finds nothing.
                properties[0] = 5;
                properties[1] = 0;
                return properties;
            }

            public void Host()
            {
                // Begin and End are called back to back, so hosting blocks until the session
                // exists; 16 is the gamer limit and 0 the private slot count.
                Session = NetworkSession.EndCreate(NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch, SignIn(),
                    16, 0, GameProperties(), null, null));
            }

            public void Join()
            {
                AvailableNetworkSessionCollection found = NetworkSession.EndFind(NetworkSession.BeginFind(
                    NetworkSessionType.PlayerMatch, SignIn(), GameProperties(), null, null));
                // Fails unless exactly one session was found, then joins it synchronously.
                Session = NetworkSession.EndJoin(NetworkSession.BeginJoin(Assert.Single(found), null, null));
            }

            public override void Update(GameTime gameTime)
            {
                // Does nothing until Host or Join has run, and stops once a test disposes the
                // session to simulate leaving.
                if (Session == null || Session.IsDisposed)
                {
                    return;
                }
                Session.Update();
                while (Gamer.IsDataAvailable)
                {
                    NetworkGamer sender;
                    Gamer.ReceiveData(_reader, out sender);
                    // One packet can carry several messages back to back, so reading continues
                    // until the reader's position reaches the packet's end.
                    while (_reader.Position < _reader.Length)
                    {
                        Received.Add(Message.Read(_reader, sender));
                    }
                }
            }
        }

        public SystemLinkTests()
        {
            Guide.SimulateTrialMode = false;
        }

        public void Dispose()
        {
            Guide.SimulateTrialMode = true;
        }

        private static int Targets(AvatarPaintballGame game)
        {
            // Counts the dummy targets among the environment's game items.
            return game._environment._gameItems.Values.OfType<DummyAvatar>().Count();
        }

        [Fact]
        public void AnotherConsoleJoinsTheHostedGameIsShotHitsBackAndLeaves()
        {
            using (GamePlay play = new GamePlay())
            {
                OtherConsole other = null;
                PlayerEntity newcomer = null;
                string name = null;
                List<int> itemsAtJoin = null;
                List<string> seen = new List<string>();
                // Kills, points and ammo of the local player, then whether the newcomer is active,
                // separated by spaces.
                Func<AvatarPaintballGame, string> score = g => string.Format("{0} {1} {2} {3}",
                    g._player.Stats.Kills, g._player.Points, g._player.Gun.Ammo, newcomer.IsActive);
                // From the main menu, DPadDown and A pick Play Online; after a long wait the right
                // trigger fires two shots sixty frames apart.
                AvatarPaintballGame game = play.Run(GamePlay.ToMainMenu + "DPadDown\nwait 3\nA\nwait 1250\n" +
                    "RightTrigger 1\nwait 2\nRightTrigger 0\nwait 60\nRightTrigger 1\nwait 2\nRightTrigger 0\nwait 420\n", g =>
                {
                    other = new OtherConsole(g);
                    GamePlay.OnRoundFrame(g, 10, () =>
                    {
                        // Records every item present when the newcomer arrives; each must later
                        // reach the other console as an ItemCreatedMessage.
                        itemsAtJoin = g._environment._gameItems.Keys.ToList();
                        seen.Add("targets " + Targets(g));
                        other.Join();
                        name = other.Gamer.Gamertag;
                    });
                    GamePlay.OnRoundFrame(g, 20, () =>
                    {
                        seen.Add("targets " + Targets(g));
                        // The newcomer is the net player mapped to the single non-local gamer.
                        newcomer = g._netPlayers[g.CurrentNetworkSession.AllGamers.Single(gamer => !gamer.IsLocal)];
                    });
                    // The first shot meets the shield, the second the newcomer.
                    GamePlay.OnRoundFrame(g, 30, () =>
                    {
                        seen.Add("aimed " + score(g));
                        newcomer.LocalPosition = GamePlay.AimFromOrigin(g, 3);
                        newcomer.GiveShieldPowerUp();
                    });
                    GamePlay.OnRoundFrame(g, 80, () =>
                    {
                        seen.Add("ricocheted " + score(g));
                        newcomer.ClearPowerUps();
                        newcomer.LocalPosition = GamePlay.AimFromOrigin(g, 3);
                    });
                    GamePlay.OnRoundFrame(g, 150, () =>
                    {
                        seen.Add("hit " + score(g));
                        // The other console reports that it hit the local player, addressing that
                        // gamer by id within its own session.
                        PlayerHitMessage.Send(other.Gamer, other.Session.FindGamerById(g._player.Gamer.Id));
                    });
                    GamePlay.OnRoundFrame(g, 160, () => seen.Add("defeated " + g._player.CurrentAnimations.Any(a =>
                        a.AnimationID == AnimationID.Defeat1 || a.AnimationID == AnimationID.Defeat2 ||
                        a.AnimationID == AnimationID.Defeat5 || a.AnimationID == AnimationID.Defeat6)));
                    GamePlay.OnRoundFrame(g, 400, () =>
                    {
                        Vector3 at = g._player.LocalPosition;
                        // Checks that the player came back at a spawn point on X and Z, is active
                        // again, and that the newcomer's kill was counted.
                        seen.Add(string.Format("teleported {0} {1} {2}", g._spawnPoints.Any(p => p.X == at.X && p.Z == at.Z),
                            g._player.IsActive, newcomer.Stats.Kills));
                        // The other console sends its score, kills included, as a console does when a gamer joins.
                        ScoreMessage.Send(other.Gamer, newcomer);
                    });
                    GamePlay.OnRoundFrame(g, 410, () =>
                    {
                        seen.Add("scored " + newcomer.Stats.Kills);
                        other.Session.Dispose();
                    });
                });

                // Dummies drop from 15 to 0 while a second gamer is present. Ammo falls from 50 to
                // 49 to 48, one per shot. The shielded shot scores nothing, the second earns a
                // kill and 20 points and deactivates the newcomer, and the score message leaves
                // the newcomer's kills at one instead of adding another.
                Assert.Equal(new[]
                {
                    "targets 15", "targets 0", "aimed 0 0 50 True", "ricocheted 0 0 49 True", "hit 1 20 48 False",
                    "defeated True", "teleported True True 1", "scored 1",
                }, seen);
                Assert.Contains(name + " Has Joined (White)", play.Output);
                Assert.Contains(other.Received.OfType<GameStateMessage>(), m => m.Sender.IsHost);
                // Every item recorded at join time was announced to the newcomer.
                Assert.Empty(itemsAtJoin.Except(other.Received.OfType<ItemCreatedMessage>().Select(m => m.ItemID)));
                Assert.Contains(name + " Has Left (White)", play.Output);
                Assert.DoesNotContain(newcomer, game._netPlayers.Values);
                Assert.Null(newcomer.Parent);
                // Once the newcomer leaves, the full set of dummy targets is back.
                Assert.Equal(AvatarPaintballGame.TotalDummies, Targets(game));
            }
        }

        [Fact]
        public void PlayOnlineJoinsAnotherConsolesGameAndReturnsToTheMenuWhenTheHostLeaves()
        {
            using (GamePlay play = new GamePlay())
            {
                OtherConsole other = null;
                List<string> seen = new List<string>();
                AvatarPaintballGame game = play.Run(GamePlay.ToMainMenu + "DPadDown\nwait 3\nA\nwait 60\n", g =>
                {
                    other = new OtherConsole(g);
                    // The other console hosts on the first main menu update, so a session exists
                    // before Play Online searches.
                    g._mainMenu.Updating += (sender, e) =>
                    {
                        if (other.Session == null)
                        {
                            other.Host();
                        }
                    };
                    int frames = 0;
                    g._gameScreen.Updating += (sender, e) =>
                    {
                        // On the game screen's 30th update: the local game must be a client of a
                        // two-gamer session whose remote host has a net player, and then the host
                        // leaves.
                        if (++frames == 30)
                        {
                            NetworkSession session = g.CurrentNetworkSession;
                            NetworkGamer host = session.AllGamers.Single(gamer => gamer.IsHost);
                            seen.Add(string.Format("{0} {1} {2} {3}", session.IsHost, session.AllGamers.Count,
                                host.IsLocal, g._netPlayers.ContainsKey(host)));
                            other.Session.Dispose();
                        }
                    };
                });

                Assert.Equal(new[] { "False 2 False True" }, seen);
                // Losing the host drops the session, clears all net players and returns to the
                // main menu.
                Assert.Null(game.CurrentNetworkSession);
                Assert.Empty(game._netPlayers);
                Assert.Same(game._mainMenu, game._menuGroup.CurrentScreen);
                Assert.EndsWith("[MenuBack]\nPractice Mode (White)\nPlay Online (Red)\nControls (White)\nTop Players (White)\n", play.Output);
                play.WaitForSaveFile();
            }
        }

        [Fact]
        public void AnInvitationDuringAPracticeRoundSavesLeavesAndJoinsTheInviter()
        {
            using (GamePlay play = new GamePlay())
            {
                OtherConsole other = null;
                NetworkSession practice = null;
                // The invitation starts over from the start screen: A picks the hard drive again.
                AvatarPaintballGame game = play.Run(GamePlay.ToPracticeRound + "wait 20\nA\nwait 30\n", g =>
                {
                    other = new OtherConsole(g);
                    GamePlay.OnRoundFrame(g, 10, () =>
                    {
                        practice = g.CurrentNetworkSession;
                        // The other console hosts and invites the first profile while the practice
                        // round is running.
                        other.Host();
                        Guide.ShowGameInvite(PlayerIndex.Two, new Gamer[] { Gamer.SignedInGamers[PlayerIndex.One] });
                    });
                });

                // Accepting the invitation disposed the practice session, saved, and joined the
                // inviter as a client in review.
                Assert.True(practice.IsDisposed);
                play.WaitForSaveFile();
                NetworkSession session = game.CurrentNetworkSession;
                Assert.False(session.IsHost);
                Assert.Equal(2, session.AllGamers.Count);
                Assert.True(game._netPlayers.ContainsKey(session.AllGamers.Single(gamer => gamer.IsHost)));
                Assert.IsType<ReviewState>(game.CurrentGameState);
            }
        }
    }
}
