/*
 * Exposes one shared set of parameterless strangeioc Signal objects, one per named UI or gameplay
 * event, through a singleton so every caller reaches the same instances. Each field is created
 * once when the singleton is built and handed out through a getter-only property. A listener added
 * through a property and a dispatch made through that same property therefore act on one object
 * for the instance's lifetime. The class itself never dispatches or listens to any signal.
 */
using strange.extensions.signal.impl;

namespace Audio
{
    public class AudioSignals : cyteria.bellevo.framework.Singleton<AudioSignals>
    {
        /// <summary>
        /// Fields are initialized inline and have no setters, so each signal exists before any
        /// property is read and is never replaced.
        /// </summary>
        Signal _click = new Signal();
    	Signal _popupClose = new Signal();
		Signal _button = new Signal();
		Signal _buttonYes = new Signal();
		Signal _buttonNo = new Signal ();
    	Signal _tileToBoard = new Signal();
    	Signal _tileFromBoard = new Signal();
    	Signal _tileToRack = new Signal();
    	Signal _tileFromRack = new Signal();
    	Signal _shuffleTiles = new Signal();

		Signal _scoreRewardLetter = new Signal();
		Signal _scoreRewardWord = new Signal();
		Signal _scoreRewardBingo = new Signal();

    	Signal _scoreCounter = new Signal();
		Signal _gameEndReward = new Signal ();

    	Signal _sliderValue = new Signal();
		Signal _sliderOn = new Signal ();
		Signal _sliderOff = new Signal ();

    	Signal _slide = new Signal();

		/// <summary>
		/// Each property returns the stored field rather than a new Signal, so listeners added by
		/// one caller see dispatches made by any other caller.
		/// </summary>
		public Signal Click {
			get { return _click; }
		}
		public Signal PopupClose {
			get { return _popupClose; }
		}
		public Signal Button {
			get { return _button; }
		}
		public Signal ButtonYes {
			get { return _buttonYes; }
		}
		public Signal ButtonNo {
			get { return _buttonNo; }
		}
		public Signal TileToBoard {
			get { return _tileToBoard; }
		}
		public Signal TileFromBoard {
			get { return _tileFromBoard; }
		}
		public Signal TileToRack {
			get { return _tileToRack; }
		}
		public Signal TileFromRack {
			get { return _tileFromRack; }
		}
		public Signal ShuffleTiles {
			get { return _shuffleTiles; }
		}

		public Signal ScoreRewardLetter {
			get { return _scoreRewardLetter; }
		}
		public Signal ScoreRewardWord {
			get { return _scoreRewardWord; }
		}
		public Signal ScoreRewardBingo {
			get { return _scoreRewardBingo; }
		}

		public Signal ScoreCounter {
			get { return _scoreCounter; }
		}
		public Signal GameEndReward {
			get { return _gameEndReward; }
		}

		public Signal SliderValue {
			get { return _sliderValue; }
		}
		public Signal SliderOn {
			get { return _sliderOn; }
		}
		public Signal SliderOff {
			get { return _sliderOff; }
		}

		public Signal Slide {
			get { return _slide; }
		}

    }
}
