/*
 * Groups seven parameterless StrangeIoC swipe signals, four for the game scene and one each for
 * the dictionary, chat and main menu, on one class derived from Singleton.
 */
using UnityEngine;
using strange.extensions.injector;
using strange.extensions.command.api;
using strange.extensions.mediation.api;
using strange.extensions.mediation.impl;
using strange.extensions.signal.impl;
using cyteria.bellevo.framework;

namespace Game
{
	// This class is used for the signals which is needed to swipe of your finger on the screen.
	public class SceneGestureSignals : Singleton<SceneGestureSignals>
	{
		/// <summary>
		/// The fields are readonly and each property only returns its field, so listeners added
		/// through a property stay attached to the same Signal object that dispatchers use.
		/// </summary>
		private readonly Signal _gameSceneSwipeUp = new Signal();
		private readonly Signal _gameSceneSwipeDown = new Signal();
		private readonly Signal _gameSceneSwipeLeft = new Signal();
		private readonly Signal _gameSceneSwipeRight = new Signal ();
		private readonly Signal _dictionarySwipeRight = new Signal ();
		private readonly Signal _chatSwipeRight = new Signal ();
		private readonly Signal _mainMenuSwipeLeft = new Signal ();

		public Signal GameSceneSwipeUp
		{
			get { return _gameSceneSwipeUp; }
		}

		public Signal GameSceneSwipeDown
		{
			get { return _gameSceneSwipeDown; }
		}

		public Signal GameSceneSwipeLeft
		{
			get { return _gameSceneSwipeLeft; }
		}

		public Signal GameSceneSwipeRight
		{
			get { return _gameSceneSwipeRight; }
		}	

		public Signal DictionarySwipeRight
		{
			get { return _dictionarySwipeRight; }
		}
		
		public Signal ChatSwipeRight
		{
			get { return _chatSwipeRight; }
		}	

		public Signal MainMenuSwipeLeft
		{
			get { return _mainMenuSwipeLeft; }
		}	
	}
}
