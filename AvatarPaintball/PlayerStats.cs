using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;
namespace DRANOVAN.XNA.Games.AvatarPaintBall
{
    /// <summary>
    /// This is a struct, so Load fills only the variable it is called on. Calling it on a copy,
    /// such as a property's value, loses the loaded data.
    /// </summary>
    public struct PlayerStats
    {
        #region Const Fields
        /// <summary>
        /// Load checks this value first and throws if it does not match.
        /// </summary>
        const int FileIdent = 0x41505356;
        /// <summary>
        /// Load accepts only this exact version. Older saves throw instead of migrating, so change
        /// this whenever the field layout changes.
        /// </summary>
        public const int Version = 2;
        #endregion

        #region Public Fields

        public string GamerTag;
        public DateTime DateRecorded;

        public DateTime TimeOfPurchase;
        public int AbortedPurchases;

        /// <summary>
        /// Indicates the last time that the player ended a game session
        /// </summary>
        public DateTime LastGameTime;
        /// <summary>
        /// Records the first time the player started game and is used to stop us from showing tutorials after the first time
        /// </summary>
        public DateTime FirstPlayTime;
        /// <summary>
        /// Time that has been spent in playing the trial version
        /// </summary>
        public TimeSpan TimeInTrial;
        /// <summary>
        /// Time that has been spent in playing the full version
        /// </summary>
        public TimeSpan TimeInFull;
        /// <summary>
        /// Time that has been spent in the menus
        /// </summary>
        public TimeSpan TimeInMenu;

        #region Playing Stats

        /// <summary>
        /// Number of gmae session that have been played
        /// </summary>
        public int GamesPlayed;

        /// <summary>
        /// Total number of times player eliminates opposition by paintballing them in an online free for all
        /// </summary>
        public int Kills;

        /// <summary>
        /// Total number of enemie players staue shot and knocked down during this session
        /// </summary>
        public int TargetsDown;

        /// <summary>
        /// Total number of points accumualted during all the sessions
        /// </summary>
        public int TotalPoints; 

        public int ShotsFired;
        public Gun.GunTypes LastGun;
        public bool UnlockAll;
        #endregion Playing Stats

        #endregion Public Fields

        #region Save
        public void Save(BinaryWriter writer)
        {
            // The field order here must mirror Load exactly. DateRecorded and LastGun come near
            // the end, not in declaration order.
            writer.Write(FileIdent);
            writer.Write(Version);

            // BinaryWriter throws ArgumentNullException if GamerTag is null.
            writer.Write(GamerTag);
            // Only Ticks are stored, so loaded dates come back with DateTimeKind.Unspecified.
            writer.Write(TimeOfPurchase.Ticks);
            writer.Write(AbortedPurchases);


            writer.Write(LastGameTime.Ticks);
            writer.Write(FirstPlayTime.Ticks);
            // Durations are stored as float minutes, e.g. 90 seconds becomes 1.5. Precision drops
            // as the totals grow.
            writer.Write((float)TimeInTrial.TotalMinutes);

            writer.Write((float)TimeInFull.TotalMinutes);
            writer.Write((float)TimeInMenu.TotalMinutes);

            writer.Write(GamesPlayed);
            writer.Write(Kills);
            writer.Write(TargetsDown);
            writer.Write(TotalPoints);
            writer.Write(ShotsFired);
            writer.Write(DateRecorded.Ticks);
            writer.Write((int)LastGun);
            writer.Write(UnlockAll);
        }
        #endregion

        #region Load
        public void Load(BinaryReader reader)
        {
            int ident = reader.ReadInt32();
            if (ident != FileIdent)
            {
                // This carries no message, so callers must treat any ApplicationException as an
                // unreadable file.
                throw new ApplicationException();
            }

            int version = reader.ReadInt32();
            if (version != Version)
            {
                throw new ApplicationException();
            }

            GamerTag = reader.ReadString();

            TimeOfPurchase = new DateTime(reader.ReadInt64());

            AbortedPurchases = reader.ReadInt32();

            LastGameTime = new DateTime(reader.ReadInt64());
            FirstPlayTime = new DateTime(reader.ReadInt64());
            TimeInTrial = TimeSpan.FromMinutes(reader.ReadSingle());

            TimeInFull = TimeSpan.FromMinutes(reader.ReadSingle());
            TimeInMenu = TimeSpan.FromMinutes(reader.ReadSingle());


            GamesPlayed = reader.ReadInt32();
            Kills = reader.ReadInt32();
            TargetsDown = reader.ReadInt32();
            TotalPoints = reader.ReadInt32();
            ShotsFired = reader.ReadInt32();
            DateRecorded = new DateTime(reader.ReadInt64());
            // The value is not range-checked, so an unknown int becomes an undefined GunTypes
            // value.
            LastGun = (Gun.GunTypes)reader.ReadInt32();
            UnlockAll = reader.ReadBoolean();
        }
        #endregion
    }
}
