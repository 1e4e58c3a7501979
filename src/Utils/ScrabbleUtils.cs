/*
 * Sorts MatchMode values into online, local and master-edition groups and holds the caps on vs-AI
 * and pass-and-play matches. The online and local checks are ordinal ranges, so they depend on the
 * declaration order of MatchMode, and any value added between the bounds joins that group.
 */
using System;

using JetBrains.Annotations;

namespace Utils
{
    public static class ScrabbleUtils
    {
        #region Public Properties

        public const Int32 MAX_VS_AI_MATCHES_COUNT = 1;
        public const Int32 MAX_PASS_N_PLAY_MATCHES_COUNT = 1;

        #endregion //Public Properties
        #region Public Methods

        [Pure]
        public static bool IsOnlineMatchMode(this MatchMode matchMode)
        {
            return matchMode >= MatchMode.gameModeOnlineMayhem && matchMode <= MatchMode.gameModeOnlineRandomMaster;
        }

        /// <summary>
        /// True if the mode falls in any of the three groups.
        /// </summary>
        public static bool IsValidMatchMode(this MatchMode matchMode)
        {
            return matchMode.IsOnlineMatchMode() || matchMode.IsLocalMatchMode() || matchMode.IsMasterEditionMatchMode();
        }

        public static bool IsLocalMatchMode(this MatchMode matchMode)
        {
            return matchMode >= MatchMode.gameModeLocal && matchMode <= MatchMode.gameModePassAndPlay;
        }

        public static bool IsMasterEditionMatchMode(this MatchMode matchMode)
        {
            return matchMode == MatchMode.gameModeMasterEdition;
        }

        #endregion //Public Methods
    }
}
