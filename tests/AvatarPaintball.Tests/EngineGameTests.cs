/*
 * Drives whole games frame by frame from pad scripts to check the engine's game loop. It tests how
 * screens on the screen manager share controller input, how messages travel through a system-link
 * session hosted by the local player, and how saved stats round-trip through the save encryption.
 * Each game subclass sets up its screens or session in OnFirstFrame and records what arrives in
 * public fields. The tests read those fields after GamePlay.RunScript returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DRANOVAN.XNA.Drawing.UI;
using DRANOVAN.XNA.Games;
using DRANOVAN.XNA.Games.AvatarPaintBall;
using DRANOVAN.XNA.Input;
using DRANOVAN.XNA.Net;
using DRANOVAN.XNA.Security;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace AvatarPaintball.Tests
{
    /// <summary>
    /// The engine's game loop parts: screen input routing, messages through a session, save encryption.
    /// </summary>
    public class EngineGameTests
    {
        /// <summary>
        /// Counts its updates and the A presses it is given, can run OnA on a press, and still
        /// passes the input on to the base handling after counting.
        /// </summary>
        private sealed class PressCounter : Screen
        {
            public int Presses;
            public int Updates;
            public Action OnA;

            public PressCounter(bool isPopup)
                : base(true, isPopup)
            {
            }

            protected override void OnUpdate(DRANOVANGame game, GameTime gameTime)
            {
                Updates++;
            }

            protected override void OnPlayerInput(GameController controller, GameTime gameTime)
            {
                if (controller.PressedButtons.A == ButtonState.Pressed)
                {
                    Presses++;
                    if (OnA != null)
                    {
                        OnA();
                    }
                }
                base.OnPlayerInput(controller, gameTime);
            }
        }

        private sealed class RoutingGame : DRANOVANGame
        {
            public readonly PressCounter Bottom = new PressCounter(false);
            public readonly PressCounter Popup = new PressCounter(true);

            public RoutingGame()
                : base(ScreenModes.Widescreen)
            {
                // Bottom is pushed on the first frame; its first A press pushes Popup on top of
                // it.
                Bottom.OnA = () => ScreenManager.PushScreen(Popup);
            }

            protected override void OnFirstFrame()
            {
                ScreenManager.PushScreen(Bottom);
            }
        }

        [Fact]
        public void OnlyTheTopScreenTakesAPressAndAScreenPushedByItDoesNotSeeIt()
        {
            RoutingGame game = new RoutingGame();

            // The script lasts eight frames: A, three frames of waiting, A, and three more of
            // waiting, where each wait line counts as the first of its own frames.
            GamePlay.RunScript(game, "A\nwait 3\nA\nwait 3\n");

            // The first A pushed the popup, which did not see it; the second went to the popup only.
            Assert.Equal(1, game.Bottom.Presses);
            Assert.Equal(1, game.Popup.Presses);
            // Below a popup the screen is still shown and updated.
            Assert.Equal(8, game.Bottom.Updates);
        }

        private sealed class EchoMessage : Message
        {
            /// <summary>
            /// Each Send refills this one shared instance, so Value has to be written out by DoSend
            /// before the next Send overwrites it; the 7-then-42 the test expects depends on that.
            /// </summary>
            private static readonly EchoMessage Instance = new EchoMessage();

            public int Value;

            private EchoMessage()
            {
            }

            public static void Send(LocalNetworkGamer from, int value)
            {
                Instance.Value = value;
                Instance.DoSend(from);
            }

            public override SendDataOptions SendDataOptions
            {
                get { return SendDataOptions.ReliableInOrder; }
            }

            /// <summary>
            /// Reads back exactly the four-byte int that SendData writes; the two must stay in
            /// step.
            /// </summary>
            protected override void RecieveData(PacketReader reader)
            {
                Value = reader.ReadInt32();
            }

            protected override void SendData(PacketWriter writer)
            {
                writer.Write(Value);
            }
        }

        private sealed class EchoGame : DRANOVANGame
        {
            public NetworkGamer Joined;
            public readonly List<Message> Received = new List<Message>();

            public EchoGame()
                : base(ScreenModes.Widescreen)
            {
                Components.Add(new GamerServicesComponent(this));
            }

            protected override void OnFirstFrame()
            {
                // Asks for one profile to be signed in; the next statement expects it to be
                // controller One's gamer and hosts a system-link session with it.
                Guide.ShowSignIn(1, true);
                BeginHostGame(NetworkSessionType.SystemLink, new NetworkSessionProperties(),
                    new[] { Gamer.SignedInGamers[PlayerIndex.One] }, 2);
            }

            /// <summary>
            /// Joined keeps the latest gamer to join, which the test expects to be the local one;
            /// it sends 7 and then 42, and since a session delivers to its sender too, both come
            /// back to this game.
            /// </summary>
            protected override void OnGamerJoined(NetworkGamer gamer)
            {
                Joined = gamer;
                EchoMessage.Send((LocalNetworkGamer)gamer, 7);
                EchoMessage.Send((LocalNetworkGamer)gamer, 42);
            }

            protected override void OnMessage(Message message)
            {
                Received.Add(message);
            }
        }

        [Fact]
        public void MessagesComeBackToTheSenderAtTheNextFrameInOrder()
        {
            EchoGame game = new EchoGame();

            // Five empty frames let the game sign in, host, see the join and, as the test name
            // says, get the messages back on the following frame.
            GamePlay.RunScript(game, "wait 5\n");

            Assert.NotNull(game.Joined);
            Assert.True(game.Joined.IsLocal);
            // Order matters here: 7 must arrive before 42, as they were sent.
            Assert.Equal(new[] { 7, 42 }, game.Received.Cast<EchoMessage>().Select(m => m.Value));
            // Every message's Sender is the very gamer object that joined, because the packet is
            // delivered back to the gamer that sent it.
            Assert.All(game.Received, m => Assert.Same(game.Joined, m.Sender));
        }

        [Fact]
        public void SavedStatsSurviveEncryptionExactly()
        {
            PlayerStats stats = new PlayerStats();
            stats.GamerTag = "Player One";
            stats.TotalPoints = 5230;
            stats.GamesPlayed = 12;
            stats.LastGun = Gun.GunTypes.Shotgun;
            HighScoreManager scores = new HighScoreManager();
            scores.Scores.Add(stats);
            // Stats and high scores go through one writer back to back, so they must be read in
            // the same order from one reader.
            MemoryStream plain = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(plain);
            stats.Save(writer);
            scores.Save(writer);
            writer.Flush();
            byte[] payload = plain.ToArray();

            byte[] encrypted = SecurityTools.EncryptData(RBlock.KeyData, payload);
            byte[] decrypted = SecurityTools.DecryptData(RBlock.KeyData, encrypted);

            // BinaryWriter stores the gamertag as UTF-8 bytes after a length prefix, so finding
            // those bytes in the ciphertext would mean the text came through unchanged.
            Assert.False(encrypted.AsSpan().IndexOf(System.Text.Encoding.UTF8.GetBytes("Player One")) >= 0);
            // Only the first payload.Length bytes are compared, so decryption may give extra bytes
            // after the data; the loads below must stop before them.
            Assert.Equal(payload, decrypted.Take(payload.Length));
            BinaryReader reader = new BinaryReader(new MemoryStream(decrypted));
            // Loaded in the order saved; the high scores are read from wherever PlayerStats.Load
            // left the stream.
            PlayerStats loaded = new PlayerStats();
            loaded.Load(reader);
            HighScoreManager loadedScores = new HighScoreManager();
            loadedScores.Load(reader);
            Assert.Equal(5230, loaded.TotalPoints);
            Assert.Equal(Gun.GunTypes.Shotgun, loaded.LastGun);
            Assert.Equal("Player One", Assert.Single(loadedScores.Scores).GamerTag);
        }
    }
}
