/*
 * Keeps a bounded, persisted list of the IDs of recently completed games, so callers can tell
 * whether a game is already among them. The list is loaded lazily from SaveManager slots named
 * RecentlyCompletedGames0 through RecentlyCompletedGames15 and trimmed oldest-first when an ID is
 * added.
 */
using cyteria.bellevo.framework;
using System.Collections.Generic;
using UnityEngine;

namespace Systems
{
    public class GamesListSettings : Singleton<GamesListSettings>
    {
        //upper thresold
        private const int RECENTLY_COMPLETED_GAMES_MAX = 16;
        private const string RCGAMES_ITEM_NAME = "RecentlyCompletedGames";
        private List<string> _recentlyCompletedGames;

        /// <summary>
        /// Loaded on first access; empty slots are skipped, so gaps in the saved indices close up.
        /// </summary>
        private List<string> RecentlyCompletedGames
        {
            get
            {
                if (_recentlyCompletedGames == null)
                {
                    _recentlyCompletedGames = new List<string>();
                
                    for (int i = 0; i < RECENTLY_COMPLETED_GAMES_MAX; i++)
                    {
                        string gameId = SaveManager.Instance.GetString(RCGAMES_ITEM_NAME + i, string.Empty);
                        if (!string.IsNullOrEmpty(gameId))
                            _recentlyCompletedGames.Add(gameId);
                    }
                }

                return _recentlyCompletedGames;
            }
        }

        public bool IsGameInRecentlyCompleted(string gameId)
        {
            return (RecentlyCompletedGames.Contains(gameId));
        }

        /// <summary>
        /// At 16 entries the oldest one, at index 0, is dropped before appending, so the 17th ID
        /// evicts the first. Duplicates are not checked.
        /// </summary>
        public void AddGameToRecentlyCompleted(string gameId)
        {
            if (RecentlyCompletedGames.Count >= RECENTLY_COMPLETED_GAMES_MAX)
                RecentlyCompletedGames.RemoveAt(0);

            RecentlyCompletedGames.Add(gameId);

            SaveRecentlyCompletedGames();
        }

        /// <summary>
        /// Rewrites every entry to the slot of its current index, so an eviction shifts all saved
        /// slots down by one.
        /// </summary>
        private void SaveRecentlyCompletedGames()
        {
            for (int i = 0; i < RecentlyCompletedGames.Count; i++)
            {
                SaveManager.Instance.SetString(RCGAMES_ITEM_NAME + i, RecentlyCompletedGames[i], true);
            }
        }
    }
}
