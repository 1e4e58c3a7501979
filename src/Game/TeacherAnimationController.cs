/*
 * Plays the teacher's reaction to the player's move through chained coroutines on
 * CoroutineCreator. The feedback text shows for 2 s. If the teacher's move scored higher and the
 * expression is not no-word, the teacher's word follows, then the score gap for 2 s, and finally
 * OnAnimationEnded with the feedback given to PlayTeacherAnimation. The steps share
 * _skipAnimation, which cuts waits short, and _isAnimationGoing, which Stop clears to end any step
 * without OnAnimationEnded. The word step waits until OnTeacherWordShown is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Elements;
using Engine;
using cyteria.bellevo.framework;
using Game;
using UnityEngine;

namespace Game
{
	class TeacherAnimationController
	{
		public const float TIME_TEACHER_FEEDBACK = 2f;
		public const float TIME_TEACHER_SCORE_DIFFERENTIAL = 2f;

		public Action<string> OnTeacherFeedback;
		public Action<GameWindowUtils.AnimationFeedback> OnAnimationEnded;
		public Action<List<ScrabbleWord>, bool, bool> OnShowTeacherWord;
		public Action<string, string> OnShowScoreDifferential;

		private bool _skipAnimation;

		private bool _isAnimationGoing;
		public bool IsAnimationGoing { get { return _isAnimationGoing; } }

		private bool _isWordAnimationComplete = false;
		private GameWindowUtils.AnimationFeedback _currentAnimationFeedback;

		/// <summary>
		/// Each timed phase waits _breakSteps × 0.2 s, 2 s in all. It checks for a skip before each
		/// 0.2 s wait and for Stop after it.
		/// </summary>
		private const int _breakSteps = 10;

		public TeacherAnimationController ()
		{
			_currentAnimationFeedback = GameWindowUtils.AnimationFeedback.animationFeedbackTeacherOfflineFinished;
		}

		public void Stop ()
		{
			_isAnimationGoing = false;
            EngineSignals.Instance.TeacherAnimationRunning.Send(false);
		}

		public void Shutdown ()
		{
			Stop ();
		}

		public void SkipAnimation ()
		{
			_skipAnimation = true;
		}

		public void OnTeacherWordShown ()
		{
			_isWordAnimationComplete = false;
		}

		public void PlayTeacherAnimation (GameWindowUtils.AnimationFeedback animationFeedback, Move teacherMove, Move playerMove)
		{
            EngineSignals.Instance.TeacherAnimationRunning.Send (true);

			// Clearing the flag here drops any skip that was requested before this call.
			_skipAnimation = false;
			_isAnimationGoing = true;

			_currentAnimationFeedback = animationFeedback;

			CoroutineCreator.Instance.StartCoroutine (ShowTeacherFeedback (teacherMove, playerMove));
		}

		private IEnumerator ShowTeacherFeedback (Move teacherMove, Move playerMove)
		{
			int newScore = playerMove.GetMoveScore ();
			int teacherScore = teacherMove.GetMoveScore ();			
			
			GameWindowUtils.TeacherExpression expression = GameWindowUtils.GetExpression (newScore, teacherScore);
			string feedbackString = GameWindowUtils.GetTeacherExpressionString (expression);

			if (OnTeacherFeedback != null)
			{
				OnTeacherFeedback (feedbackString);
			}

			for (int i = 0; i < _breakSteps; ++i)
			{
				if (_skipAnimation)
				{
					if (expression != GameWindowUtils.TeacherExpression.teacherExpressionNoWord &&
						playerMove.GetMoveScore () < teacherMove.GetMoveScore ())
					{
						CoroutineCreator.Instance.StartCoroutine (PlayTeacherWord (teacherMove, playerMove));
					}
					else
					{
						OnAnimationEnded (_currentAnimationFeedback);
					}
					yield break;
				}
				
				yield return new WaitForSeconds (0.2f);
				if (!_isAnimationGoing) yield break;
			}

			// For example, player 12 against teacher 30 with a word expression goes on to the
			// teacher word, while player 30 against teacher 12 ends here whatever the expression.
			if (expression != GameWindowUtils.TeacherExpression.teacherExpressionNoWord &&
								(playerMove.GetMoveScore () < teacherMove.GetMoveScore ()))
			{
				CoroutineCreator.Instance.StartCoroutine (PlayTeacherWord (teacherMove, playerMove));
			}
			else
			{
				OnAnimationEnded (_currentAnimationFeedback);
			}
		}

		private IEnumerator PlayTeacherWord (Move teacherMove, Move playerMove)
		{
			// True means the word is still on screen. OnTeacherWordShown sets it false and
			// releases the wait loop below, so the view must call it, or this step waits until
			// Stop.
			_isWordAnimationComplete = true;
			if (OnShowTeacherWord != null)
			{
				OnShowTeacherWord (teacherMove.WordList, teacherMove.IsBingo, _skipAnimation);
			}

			if (_skipAnimation)
			{
				// The skip is used up here, so the score gap gets its full 2 s wait unless a new
				// skip arrives.
				_skipAnimation = false;
				CoroutineCreator.Instance.StartCoroutine (ShowScoreDifferential (teacherMove, playerMove));
				yield break;
			}

			while (_isWordAnimationComplete) {
				yield return null;
				if (!_isAnimationGoing) yield break;
			}
			
			CoroutineCreator.Instance.StartCoroutine (ShowScoreDifferential (teacherMove, playerMove));
		}

		private IEnumerator ShowScoreDifferential (Move teacherMove, Move playerMove)
		{
			int userScore = playerMove.GetMoveScore ();
			int teacherScore = teacherMove.GetMoveScore ();
			// A tie or a higher player score ends the sequence with no score gap.
			if (userScore >= teacherScore)
			{
				OnAnimationEnded (_currentAnimationFeedback);
				yield break;
			}

			string userScoreString = playerMove.GetMoveScore ().ToString();
			string teacherScoreString = teacherMove.GetMoveScore().ToString();

			if (OnShowScoreDifferential != null)
			{
				OnShowScoreDifferential (userScoreString, teacherScoreString);
			}

			for (int i = 0; i < _breakSteps; ++i)
			{
				if (_skipAnimation)
				{
					OnAnimationEnded (_currentAnimationFeedback);
					yield break;
				}
				
				yield return new WaitForSeconds (0.2f);
				if (!_isAnimationGoing) yield break;
			}

			OnAnimationEnded (_currentAnimationFeedback);
		}
	}
}
