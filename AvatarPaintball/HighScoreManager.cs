/*
 * Keeps a leaderboard of at most 100 player stats, one per gamer tag, sorted by total points in
 * descending order. UpdateScores merges the incoming stats with the local player's freshly
 * timestamped stats, keeping the entry with the latest DateRecorded for each tag. Save and Load
 * write and read a count followed by each entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace DRANOVAN.XNA.Games.AvatarPaintBall
{
    public class HighScoreManager
    {

        public IList<PlayerStats> Scores
        {
            get { return _scores; }
        }

        private List<PlayerStats> _scores = new List<PlayerStats>();


        public const int MaxScores = 100;

        public void UpdateScores(IList<PlayerStats> newScores)
        {
            List<PlayerStats> players = new List<PlayerStats>();
            players.AddRange(newScores);

            // The local stats are stamped with the current UTC time, so they replace a stored
            // entry for the same tag unless that entry is dated later.
            AvatarPaintballGame.Instance._player.Stats.DateRecorded = System.DateTime.UtcNow;
            players.Add(AvatarPaintballGame.Instance._player.Stats);

            Dictionary<string, int> playerLookup = new Dictionary<string, int>();

            // Maps each tag to its list index. Because new tags are added as they are merged,
            // duplicates within the incoming list also resolve by date instead of being added
            // twice.
            for (int i = 0; i < _scores.Count; i++)
                playerLookup[_scores[i].GamerTag] = i;

            for (int i = 0; i < players.Count; i++)
            {
                PlayerStats ps = players[i];
                int existingIndex;
                if (playerLookup.TryGetValue(ps.GamerTag, out existingIndex))
                {
                    if (_scores[existingIndex].DateRecorded < ps.DateRecorded)
                        _scores[existingIndex] = ps;

                }
                else
                {
                    this._scores.Add(ps);
                    playerLookup[ps.GamerTag] = _scores.Count - 1;
                }
            }

            _scores.Sort(CompareByScore);

            // After sorting, the lowest-scoring entries beyond 100 are dropped; e.g. 103 entries
            // lose the last three.
            if (_scores.Count > MaxScores)            
                _scores.RemoveRange(MaxScores, _scores.Count - MaxScores);
            
        }

        private static int CompareByScore(PlayerStats a, PlayerStats b)
        {
            
            return b.TotalPoints.CompareTo(a.TotalPoints);
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(this._scores.Count);
            for (int i = 0; i < this.Scores.Count; i++)
            {
                _scores[i].Save(writer);
            }

        }

        public void Load(BinaryReader reader)
        {

            int count = reader.ReadInt32();
            this._scores.Clear();

            for (int i = 0; i < count; i++)
            {
                PlayerStats ps = new PlayerStats();
                ps.Load(reader);
                _scores.Add(ps);
            }
        }
    }
}
