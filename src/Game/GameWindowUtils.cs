namespace Game
{
    // ==========================Class Declaration===============================   
    using UnityEngine;
    using UnityEngine.UI;
    using cyteria.bellevo.framework;
       
    /// <summary>
    /// Util file for helper class to enable game window state
    /// </summary>
    public static class GameWindowUtils
    {

        /// <summary>
        /// Animation feedback helper enum
        /// </summary>
        public enum AnimationFeedback
        {
            /// <summary>
            /// Default
            /// </summary>
            animationFeedbackDefault,

            /// <summary>
            /// Recall tiles
            /// </summary>
            animationFeedbackRecallTiles,

            /// <summary>
            /// Return tile
            /// </summary>
            animationFeedbackReturnTile,

            /// <summary>
            /// Teacher just came online
            /// </summary>
            animationFeedbackTeacherOnlineFinished,
            
            /// <summary>
            /// Teacher just went offline
            /// </summary>
            animationFeedbackTeacherOfflineFinished,

            /// <summary>
            /// Score has been updated on screen
            /// </summary>
            animationFeedbackScoreDisplayFinished,

            /// <summary>
            /// Word place animation just finished
            /// </summary>
            animationFeedbackPlaceWordFinished,

            /// <summary>
            /// Animation after invalid words have been played
            /// </summary>
            animationFeedbackInvalidWordsFinished,

            /// <summary>
            /// When entire game is over
            /// </summary>
            animationFeedbackEndOfGameFinished,

            /// <summary>
            /// When best word is played
            /// </summary>
            animationFeedbackBestWordFinished,

            /// <summary>
            /// When player is on another device
            /// </summary>
            animationFeedbackLocalPlayerOnOtherDeviceFinished,

            /// <summary>
            /// Achievements popup have been shown
            /// </summary>
            animationFeedbackAchievementPopupAnimInFinished,

            /// <summary>
            /// Achievements popup have been hidden
            /// </summary>
            animationFeedbackAchievementPopupAnimOutFinished,

            /// <summary>
            /// Chat transition anim for in out
            /// </summary>
            animationFeedbackChatTransitionAnimInFinished,

            /// <summary>
            /// Chat transition anim for in out
            /// </summary>
            animationFeedbackChatTransitionAnimOutFinished,

            /// <summary>
            /// Ex: When transition to other side / remote chat message arrives
            /// </summary>
            animationFeedbackPlayerZoneRightToLeftFinished
        }

        /// <summary>
        /// Teachers expression helper enum
        /// </summary>
        public enum TeacherExpression
        {
            /// <summary>
            /// When player plays a near perfect move
            /// </summary>
            teacherExpressionBestScore,

            /// <summary>
            /// When player plays a great move worth more than 70% points
            /// </summary>
            teacherExpressionGreatScore,

            /// <summary>
            /// When player plays a good move worth more than 40% points
            /// </summary>
            teacherExpressionGoodScore,
            
            /// <summary>
            /// When player plays an average move worth more 20% points
            /// </summary>
            teacherExpressionAverageScore,

            /// <summary>
            /// When player plays a really bad move worth less than 20% points
            /// </summary>
            teacherExpressionPoorScore,

            /// <summary>
            /// When player makes an invalid move
            /// </summary>
            teacherExpressionNoWord
        }

        /// <summary>
        /// Get teacher expression basing on player scores.
        /// </summary>
        /// <returns>Teacher expression</returns>
        /// <param name="playerScore">Player score.</param>
        /// <param name="teacherScore">Teacher score.</param>
        public static TeacherExpression GetExpression(int playerScore, int teacherScore)
        {
            // A teacher score of zero means the engine found no playable word, so the ratio below
            // is never computed with a zero divisor; this also holds when the player score is
            // above zero.
            if (teacherScore == 0)
            {
                return TeacherExpression.teacherExpressionNoWord;
            }

            // Initial value is overwritten by every branch below; it only matters if the chain is
            // edited.
            TeacherExpression result = TeacherExpression.teacherExpressionAverageScore;
            // Integer percentage of the best possible score, truncated toward zero. Example:
            // player 27, teacher 40 gives 2700 / 40 = 67, so Good; player 28 gives 70, so Great. A
            // negative player score gives a negative ratio and falls into Poor.
            int ratio = playerScore * 100 / teacherScore;

            // Bands are half-open: [..20) poor, [20,40) average, [40,70) good, [70,100) great, and
            // 100 or more best, so matching or beating the teacher's move counts as best.
            if (ratio < 20)
            {
                result = TeacherExpression.teacherExpressionPoorScore;
            }
            else if (ratio < 40)
            {
                result = TeacherExpression.teacherExpressionAverageScore;
            }
            else if (ratio < 70)
            {
                result = TeacherExpression.teacherExpressionGoodScore;
            }
            else if (ratio < 100)
            {
                result = TeacherExpression.teacherExpressionGreatScore;
            }
            else
            {
                // Reached for ratios of 100 and above, which includes a player score higher than
                // the teacher score.
                result = TeacherExpression.teacherExpressionBestScore;
            }

            return result;
        }

        /// <summary>
        /// Gets the teacher expression string for each relevant score type
        /// </summary>
        /// <returns>The teacher expression string.</returns>
        /// <param name="expression">Expression.</param>
        public static string GetTeacherExpressionString(TeacherExpression expression)
        {
            // Resolved on every call from the global context rather than cached, so it picks up
            // whatever string manager is bound at that moment.
            IStringManager stringManager = GlobalContext.Get().GetInstance<IStringManager>();
            string expressionString = string.Empty;

            // Each expression maps to one localization key; the keys step up one band from their
            // enum names (average uses the good text, good uses the very good text).
            switch (expression)
            {
                case TeacherExpression.teacherExpressionNoWord:
                    expressionString = stringManager.Localize("TCHR_TXT_TCHRFDBK_NO_WORD_STRID");
                    break;

                case TeacherExpression.teacherExpressionPoorScore:
                    expressionString = stringManager.Localize("TCHR_TXT_TCHRFDBK_PR_STRID");
                    break;

                case TeacherExpression.teacherExpressionAverageScore:
                    expressionString = stringManager.Localize("TCHR_TXT_TCHRFDBK_GD_STRID");
                    break;

                case TeacherExpression.teacherExpressionGoodScore:
                    expressionString = stringManager.Localize("TCHR_TXT_TCHRFDBK_VRYGD_STRID");
                    break;

                case TeacherExpression.teacherExpressionGreatScore:
                    expressionString = stringManager.Localize("TCHR_TXT_TCHRFDBK_GRT_STRID");
                    break;

                case TeacherExpression.teacherExpressionBestScore:
                    expressionString = stringManager.Localize("TCHR_TXT_TCHRFDBK_BST_STRID");
                    break;

                // Any value outside the listed cases returns an empty string, not null.
                default:
                    break;
            }

            return expressionString;
        }

        /// <summary>
        /// Determines if nudge button is available at card and full game screen.
        /// </summary>
        public static bool IsNudgeButtonAvailable
        {
            get
            {
                // No current match means no button; the match flag is only read when a match
                // exists, so a null match never throws here.
                ScrabbleMatch match = Singleton<MatchSessionManager>.Instance.CurrentMatch;
                return (match != null) && (match.IsNudgeAvailable);
            }
        }

        /// <summary>
        /// Determines if force forfeit button is available at card and full game screen.
        /// </summary>
        public static bool IsForceForfeitButtonAvailable
        {
            get
            {
                // Same null guard as the nudge check, but reads the force forfeit flag of the
                // current match.
                ScrabbleMatch match = Singleton<MatchSessionManager>.Instance.CurrentMatch;
                return (match != null) && (match.IsNudgeForceForfeitAvailable);
            }
        }

        /// <summary>
        /// Determines if delete button is available at card and end game screen.
        /// </summary>
        public static bool IsDeleteButtonAvailable
        {
            get
            {
                // Same null guard; the delete flag comes from the current match only.
                ScrabbleMatch match = Singleton<MatchSessionManager>.Instance.CurrentMatch;
                return (match != null) && (match.IsDeleteMatchAvailable);
            }
        }

    }
}
