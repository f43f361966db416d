/*
 * Sends a player's kills, point totals and four power-up timers as a reliable, in-order message.
 * Send copies them from a PlayerEntity into one reused static instance, and ApplyScore copies the
 * received values onto a player.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;
using DRANOVAN.XNA.Net;
using Microsoft.Xna.Framework.Net;

namespace DRANOVAN.XNA.Games.AvatarPaintBall.Network.Messages
{
    public class ScoreMessage:Message
    {
        int totalKills;
        int totalPoints;
        int points;

        TimeSpan AccuracyTime;
        TimeSpan SpeedTime;
        TimeSpan StealthTime;
        TimeSpan ShieldTime;

        private ScoreMessage() { }

        static ScoreMessage Instance = null;

        public static void Send(LocalNetworkGamer from, PlayerEntity player)
        {
            if (Instance == null)
                Instance = new ScoreMessage();

            // Kills and total points come from Stats, and Points comes from the player itself.
            // ApplyScore writes them back to the same places.
            Instance.totalKills = player.Stats.Kills;
            Instance.totalPoints = player.Stats.TotalPoints;
            
            Instance.points = player.Points;
            
            Instance.AccuracyTime = player.AccuracyPowerUpTimer;
            Instance.SpeedTime = player.SpeedPowerUpTimer;
            Instance.StealthTime = player.StealthPowerUpTimer;
            Instance.ShieldTime = player.ShieldPowerUpTimer;

            Instance.DoSend(from);
        }

        public override SendDataOptions SendDataOptions
        {
	        get 
	        { 
		        return SendDataOptions.Reliable | SendDataOptions.InOrder;
	        }
        }

        /// <summary>
        /// Overwrites the player's score and all four power-up timers with the values last
        /// received.
        /// </summary>
        public void ApplyScore(PlayerEntity player)
        {
            player.Points = points;
            player.Stats.TotalPoints = totalPoints;
            player.Stats.Kills = totalKills;

            player.AccuracyPowerUpTimer = AccuracyTime;
            player.SpeedPowerUpTimer =SpeedTime;
            player.StealthPowerUpTimer =StealthTime;
            player.ShieldPowerUpTimer = ShieldTime;            
        }

        protected override void RecieveData(Microsoft.Xna.Framework.Net.PacketReader reader)
        {
            // Reads must match SendData field for field: three Int32 values, then four floats in
            // the order accuracy, speed, stealth, shield.
            totalKills = reader.ReadInt32();
            totalPoints = reader.ReadInt32();            
            points = reader.ReadInt32();

            AccuracyTime = TimeSpan.FromSeconds(reader.ReadSingle());
            SpeedTime = TimeSpan.FromSeconds(reader.ReadSingle());
            StealthTime = TimeSpan.FromSeconds(reader.ReadSingle());
            ShieldTime = TimeSpan.FromSeconds(reader.ReadSingle());            
        }

        protected override void SendData(Microsoft.Xna.Framework.Net.PacketWriter writer)
        {
            writer.Write(totalKills);
            writer.Write(totalPoints);
            writer.Write(points);

            // Timers travel as float seconds, so they keep about seven significant digits. For
            // example, 123.456789 s comes back as about 123.4568 s.
            writer.Write((float)AccuracyTime.TotalSeconds);
            writer.Write((float)SpeedTime.TotalSeconds);
            writer.Write((float)StealthTime.TotalSeconds);
            writer.Write((float)ShieldTime.TotalSeconds);
        }
    }    
}
