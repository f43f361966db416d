/*
 * Keeps the round phase in step between peers. Send fills one reused static instance from the
 * game's current state and sends it in order and reliably. SendData and RecieveData carry the
 * state number as an int and the remaining time as a double of seconds. ApplyStateChanges then
 * switches the receiving game into the matching state and copies the timer across.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using DRANOVAN.XNA.Drawing.UI;
using Microsoft.Xna.Framework.Net;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Network.Messages
{
    public class GameStateMessage : DRANOVAN.XNA.Net.Message
    {
        private enum GameStateID
        {
            Review = 0,
            Playing = 1
        }



        GameStateID StateID;
        TimeSpan _timeLeft;

        /// <summary>
        /// Every Send call shares this instance, so each send overwrites the fields left by the
        /// previous one.
        /// </summary>
        static GameStateMessage Instance;
        #region Public Overrides

        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.InOrder | SendDataOptions.Reliable; }
        }
        #endregion
        private GameStateMessage()
        {

        }

        #region Send Methods
        public static void Send(LocalNetworkGamer from, AvatarPaintballGame game)
        {
            if (Instance == null)
            {
                Instance = new GameStateMessage();
            }
            // When the state is neither review nor playing, nothing is assigned and the values
            // from the last Send go out again.
            if (game.CurrentGameState is ReviewState)
            {
                Instance.StateID = GameStateID.Review;
                ReviewState state = (ReviewState)game.CurrentGameState;
                Instance._timeLeft = state.reviewTime;
            }
            else if (game.CurrentGameState is PlayingState)
            {
                Instance.StateID = GameStateID.Playing;
                Instance._timeLeft = game._gameMode.TimeRemaining;
            }
            Instance.DoSend(from);
        }
        #endregion


        public void ApplyStateChanges(AvatarPaintballGame game)
        {
            switch (StateID)
            {
                // The enum is cast straight from the packet's integer, so any value other than 0
                // or 1 lands here and is ignored.
                default:
                    //Don't handle any other cases
                    return;
                case GameStateID.Review:
                    if (!(game.CurrentGameState is ReviewState))
                    {
                        game.EndRound();
                    }
                    // The cast relies on EndRound having made the current state a ReviewState;
                    // otherwise it throws.
                    ReviewState state = (ReviewState)game.CurrentGameState;
                    state.reviewTime = _timeLeft;
                    break;
                case GameStateID.Playing:
                    if (!(game.CurrentGameState is PlayingState))
                    {
                        game.StartRound();
                    }
                    game._gameMode.TimeRemaining = _timeLeft;
                    break;
            }
        }

        #region Listener
        protected override void RecieveData(Microsoft.Xna.Framework.Net.PacketReader reader)
        {
            StateID = (GameStateID)reader.ReadInt32();
            _timeLeft = TimeSpan.FromSeconds(reader.ReadDouble());
        }
        #endregion

        #region Sender
        protected override void SendData(Microsoft.Xna.Framework.Net.PacketWriter writer)
        {
            writer.Write((int)StateID);
            writer.Write(_timeLeft.TotalSeconds);
        }
        #endregion
    }
}
