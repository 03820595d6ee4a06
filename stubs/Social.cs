// Stand-in for the leaderboard and achievements service behind UnityEngine.Social, which can't be
// had here: it keeps the best score of each leaderboard and the progress of each achievement,
// answers every report with success, and prints what it keeps when its pages are asked for.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Social
    {
        internal static readonly Dictionary<string, long> scores = new Dictionary<string, long>();
        internal static readonly Dictionary<string, double> achievements = new Dictionary<string, double>();

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log("Leaderboard " + board + ": score " + score + " reported");
            if (!scores.TryGetValue(board, out long best) || score > best)
                scores[board] = score;
            callback(true);
        }

        /// <summary>Says so only when the progress rises, as the game reports some every frame.</summary>
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (!achievements.TryGetValue(achievementID, out double kept) || progress > kept)
            {
                achievements[achievementID] = progress;
                Debug.Log("Achievement " + achievementID + ": " + progress + "%");
            }
            callback(true);
        }

        public static void ShowLeaderboardUI()
        {
            Debug.Log("Leaderboard page:");
            foreach (KeyValuePair<string, long> score in scores)
                Debug.Log("  " + score.Key + " " + score.Value);
        }

        public static void ShowAchievementsUI()
        {
            Debug.Log("Achievements page:");
            foreach (KeyValuePair<string, double> achievement in achievements)
                Debug.Log("  " + achievement.Key + " " + achievement.Value + "%");
        }
    }
}
