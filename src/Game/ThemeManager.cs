/*
 * Keeps the active board and tile look, plus the record of which prize-gated board themes and
 * tilesets the player has unlocked. Initialize loads a ThemeList asset from Resources, restores
 * the unlocked tag lists from SaveManager, then builds the current theme from GameSettings; most
 * lookups read the loaded asset, so Initialize must run first. Listeners registered through
 * AddListener get the current theme at once and again on every change. Unlocking, and clearing the
 * "new" flags, both rewrite all four tag lists as semicolon-joined strings and post an MTX signal
 * so customization views refresh.
 */
using System;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using Systems;
using UnityEngine;
using MTX;

namespace Game
{
	/// <summary>
	/// A named pairing of a board style and a tile style; instances come either from
	/// ThemeList.Themes or are built fresh by UpdateThemeFromGameSettings.
	/// </summary>
	[Serializable]
	public class Theme
	{
		public string Name;
		public Widgets.BoardStyle BoardStyle;
		public Widgets.TileStyle TileStyle;
	}

	/// <summary>
	/// Catalog entry for one board look. An empty PrizeTag means it is always available, otherwise
	/// it counts as unlocked only once its tag is in the unlocked list; a non-empty EventTag keeps
	/// it out of GetBoardThemes.
	/// </summary>
	[Serializable]
	public class BoardTheme
	{
		public string Name;
		public Brand BrandID;
		public StoreTheme ThemeId;
		public Widgets.BoardStyle BoardStyle;
		public string EventTag;
		public string PrizeTag;
		public bool HighlightIfNew;
		public Sprite Icon;
        public string NameStringID;
        public string DescriptionStringID;
	}

	/// <summary>
	/// Tile counterpart of BoardTheme, keyed by StoreTileSet and following the same PrizeTag and
	/// EventTag rules.
	/// </summary>
	[Serializable]
	public class TileTheme
	{
		public string Name;
		public Brand BrandID;
		public StoreTileSet ThemeId;
		public Widgets.TileStyle TileStyle;
		public string EventTag;
		public string PrizeTag;
		public bool HighlightIfNew;
		public Sprite Icon;
        public string NameStringID;
        public string DescriptionStringID;
	}

	/// <summary>
	/// Asset holding the three catalogs; ThemeManager loads it from the Resources path
	/// Themes/ThemeList and only reads from it.
	/// </summary>
	public class ThemeList : ScriptableObject
	{
		[SerializeField]
		public List<Theme> Themes = new List<Theme>();

		[SerializeField]
		public List<BoardTheme> BoardThemes = new List<BoardTheme>();

		[SerializeField]
		public List<TileTheme> TileThemes = new List<TileTheme>();
	}

	public class ThemeManager : Singleton<ThemeManager>, IInitializable
	{
		private ThemeList _themes;
		private Theme _currentTheme;
		private List<IThemeManagerListener> _listeners = new List<IThemeManagerListener>();

		/// <summary>
		/// PrizeTag values of unlocked board themes, persisted under ThemesUnlocked; UnlockTheme
		/// adds a tag at most once.
		/// </summary>
		private List<string> _unlockedThemes = new List<string>();
		/// <summary>
		/// Unlocked board tags the player has not seen yet; only MarkAllThemesKnown clears it.
		/// </summary>
		private List<string> _unlockedThemesNew = new List<string>();

		public bool HasNewThemes
		{
			get { return !_unlockedThemesNew.Empty(); }
		}

		/// <summary>
		/// Tileset counterparts of the two board lists above, persisted under TilesUnlocked and
		/// TilesUnlockedNew.
		/// </summary>
		private List<string> _unlockedTilesets = new List<string>();
		private List<string> _unlockedTilesetsNew = new List<string>();

		public bool HasNewTilesets
		{
			get { return !_unlockedTilesetsNew.Empty(); }
		}

		public ThemeList Themes
		{
			get { return _themes; }
		}

		public Theme CurrentTheme
		{
			get { return _currentTheme; }
		}

		public void Initialize(InstanceInitializedCallback initializedCallback = null)
		{
            // Loaded before UpdateThemeFromGameSettings, which searches the asset's lists.
            _themes = Resources.Load<ThemeList>("Themes/ThemeList");

			// If SaveManager has no instance, the tag lists stay empty, so only entries without a
			// PrizeTag count as unlocked.
			Load();

            UpdateThemeFromGameSettings();

			if(initializedCallback != null)
            {
                initializedCallback.Invoke(this);
            }
		}

		public List<string> GetThemeNames() 
		{
			List<string> themeNames = new List<string>();

			foreach (Theme theme in _themes.Themes)
			{
				themeNames.Add(theme.Name);
			}

			return themeNames;
		}

		public bool IsValidTheme(StoreTheme boardTheme)
		{
			// Only entries of the brand checked here count; an entry does not need to be unlocked
			// to be valid.
			BoardTheme result = _themes.BoardThemes.Find(theme => (theme.BrandID == Brand.Calvirel) && (theme.ThemeId == boardTheme));
			return result != null;
		}

		public bool IsValidTileset(StoreTileSet tilesTheme)
		{
			TileTheme result = _themes.TileThemes.Find(theme => (theme.BrandID == Brand.Calvirel) && (theme.ThemeId == tilesTheme));
			return result != null;
		}

		public Widgets.BoardStyle GetEventBoardStyle(string tag)
		{
			// Matches on PrizeTag, not EventTag, and returns null when no entry carries the tag,
			// so callers must handle a missing style.
			BoardTheme result = _themes.BoardThemes.Find(theme => (theme.BrandID == Brand.Calvirel) && (!string.IsNullOrEmpty(theme.PrizeTag)) && theme.PrizeTag.Equals(tag));
			return result == null ? null : result.BoardStyle;
		}

		public void UpdateThemeFromGameSettings()
		{
			GameSettings gameSettings = GameSettings.Instance;

			// Looks up the entries for the tileset and theme saved in GameSettings; if either is
			// not found, that half of the theme is null.
			TileTheme tileTheme = _themes.TileThemes.Find(theme => (theme.BrandID == Brand.Calvirel) && (theme.ThemeId == gameSettings.StoreTileset));

			BoardTheme boardTheme = _themes.BoardThemes.Find(theme => (theme.BrandID == Brand.Calvirel) && (theme.ThemeId == gameSettings.StoreTheme));

			// A new Theme object is built on every call instead of reusing a catalog entry.
			_currentTheme = new Theme();
			_currentTheme.Name = "GameSettingsTheme";
			_currentTheme.TileStyle = tileTheme == null ? null : tileTheme.TileStyle;
			_currentTheme.BoardStyle = boardTheme == null ? null : boardTheme.BoardStyle;

			ThemeChanged(_currentTheme);
		}

		private bool IsThemeUnlocked(BoardTheme theme)
		{
		    // Entries without a tag are always unlocked; for example, an entry tagged "x" counts
		    // only after UnlockTheme("x").
		    return string.IsNullOrEmpty(theme.PrizeTag) || _unlockedThemes.Contains(theme.PrizeTag);
		}

		public bool IsThemeNew(BoardTheme theme)
		{
		    return !string.IsNullOrEmpty(theme.PrizeTag) && _unlockedThemesNew.Contains(theme.PrizeTag);
		}

        private bool IsTilesetUnlocked(TileTheme tileset)
		{
		    return string.IsNullOrEmpty(tileset.PrizeTag) || _unlockedTilesets.Contains(tileset.PrizeTag);
		}

		public bool IsTilesetNew(TileTheme tileset)
		{
		    return !string.IsNullOrEmpty(tileset.PrizeTag) && _unlockedTilesetsNew.Contains(tileset.PrizeTag);
		}

		public List<BoardTheme> GetBoardThemes()
		{
            var themes = new List<BoardTheme>();

			foreach (BoardTheme theme in _themes.BoardThemes)
			{
				// Keeps the entries of the checked brand that are not event-only and are unlocked,
				// in catalog order.
				if (theme.BrandID == Brand.Calvirel &&
				    string.IsNullOrEmpty(theme.EventTag) &&
				    IsThemeUnlocked(theme))
				{
				    themes.Add(theme);
				}
			}

		    return themes;
		}

		public List<TileTheme> GetTilesThemes()
		{
            var tilesets = new List<TileTheme>();

			foreach (TileTheme theme in _themes.TileThemes)
			{
				// Same filter as GetBoardThemes, applied to the tile catalog.
				if (theme.BrandID == Brand.Calvirel &&
				    string.IsNullOrEmpty(theme.EventTag) &&
				    IsTilesetUnlocked(theme))
				{
				    tilesets.Add(theme);
				}
			}

		    return tilesets;
		}

		public bool SetTheme(string themeName)
		{
			if (_themes != null)
			{
				// Exact, case-sensitive match on the name; an unknown name leaves the current
				// theme and the listeners untouched.
				Theme newTheme = _themes.Themes.Find(theme => theme.Name.Equals (themeName));
				if (newTheme != null)
				{
					_currentTheme = newTheme;
					ThemeChanged(_currentTheme);
				}
			}

			return false;
		}

        public void AddListener (IThemeManagerListener listener)
		{
			// A listener that is already registered is ignored, so it gets the initial callback
			// only once; a new one is sent the current theme right away, which is null before
			// Initialize.
			if (!_listeners.Exists(instance => instance.Equals(listener)))
			{
				_listeners.Add(listener);
				listener.ThemeChanged(_currentTheme);
			}
		}

        public void RemoveListener (IThemeManagerListener listener)
		{
			if (_listeners.Exists(instance => instance.Equals(listener)))
			{
				_listeners.Remove(listener);
			}
		}

		private void ThemeChanged(Theme newTheme)
		{
			// Listeners must not add or remove listeners inside ThemeChanged, because this loop
			// walks the live list.
			foreach (IThemeManagerListener listener in _listeners)
			{
				listener.ThemeChanged(newTheme);
			}
		}

		public void UnlockTheme(string tag)
		{
			// Unlocking the same tag again does nothing: no signal, no save, and the tag is not
			// marked new a second time.
			if (!_unlockedThemes.Contains(tag))
			{
				_unlockedThemes.Add(tag);
				_unlockedThemesNew.Add(tag);
                MTXSignals.UpdateCustomizeable.Post();
				Save();
			}
		}

        public void UnlockTileset(string tag)
		{
			if (!_unlockedTilesets.Contains(tag))
			{
				_unlockedTilesets.Add(tag);
				_unlockedTilesetsNew.Add(tag);
                MTXSignals.UpdateCustomizeable.Post();
				Save();
			}
		}

		public bool TryUnlockTheme(string tag)
		{
			if (_themes != null)
			{
				// Only checks that some board entry carries the tag; the brand is not checked
				// here.
				BoardTheme theme = _themes.BoardThemes.Find(t => t.PrizeTag.Equals(tag));
				if (theme != null)
				{
					UnlockTheme(tag);
					return true;
				}
			}

			return false;
		}

		public bool TryUnlockTileSet(string tag)
		{
			if (_themes != null)
			{
				TileTheme theme = _themes.TileThemes.Find(t => t.PrizeTag.Equals(tag));
				if (theme != null)
				{
					UnlockTileset(tag);
					return true;
				}
			}

			return false;
		}

        public void MarkAllThemesKnown()
        {
            // Skips the signal and the save when nothing is marked new.
            if (!_unlockedThemesNew.Empty() || !_unlockedTilesetsNew.Empty())
            {
                _unlockedThemesNew.Clear();
                _unlockedTilesetsNew.Clear();
                
                MTXSignals.UpdateCustomizeable.Post();
                
                Save();
            }
        }

		private List<string> ToStringList(string values)
		{
			List<string> result = new List<string>();
			// Empty pieces are dropped, so "a;;b;" becomes [a, b] and a missing value gives an
			// empty list.
			string[] separatedValues = values.Split(';');

			foreach (string str in separatedValues)
			{
				if (!string.IsNullOrEmpty(str))
				{
					result.Add(str);
				}
			}

			return result;
		}

		/// <summary>
		/// Joins with semicolons, so tags must not contain ';'. [a, b] gives "a;b"; an empty first
		/// element leaves result empty, so the next value is added without a leading separator.
		/// </summary>
		private string FromStringList(List<string> values)
		{
			string result = string.Empty;

			foreach (string str in values)
			{
				if (string.IsNullOrEmpty(result))
				{
					result = str;
				}
				else
				{
					result += ";";
					result += str;
				}
			}

			return result;
		}

		private void Save()
		{
			SaveManager saveManager = SaveManager.Instance;
			if (saveManager == null)
			{
				return;
			}

			// These keys must match the ones Load reads. All four lists are written together, then
			// flushed once with Save.
			saveManager.SetString("ThemesUnlocked", FromStringList(_unlockedThemes));
			saveManager.SetString("ThemesUnlockedNew", FromStringList(_unlockedThemesNew));
			saveManager.SetString("TilesUnlocked", FromStringList(_unlockedTilesets));
			saveManager.SetString("TilesUnlockedNew", FromStringList(_unlockedTilesetsNew));
			saveManager.Save();
		}

		private void Load()
		{
			SaveManager saveManager = SaveManager.Instance;
			if (saveManager == null)
			{
				return;
			}

			_unlockedThemes = ToStringList(SaveManager.Instance.GetString("ThemesUnlocked", string.Empty));
			_unlockedThemesNew = ToStringList(SaveManager.Instance.GetString("ThemesUnlockedNew", string.Empty));
			_unlockedTilesets = ToStringList(SaveManager.Instance.GetString("TilesUnlocked", string.Empty));
			_unlockedTilesetsNew = ToStringList(SaveManager.Instance.GetString("TilesUnlockedNew", string.Empty));
		}
	}
}
