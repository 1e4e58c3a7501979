using System;
using UnityEngine;

namespace cyteria.bellevo.framework
{
	/// <summary>
	/// String manager. Handles requests for localized strings.
	/// </summary>
	public class DefaultStringManager : IStringManager, ILoggable, IInitializable
	{
		private const string _nullStringResult = "[NULL]";
		private const string _newLanguageError = "Language check failed. Invalid language was passed to method.";
		private const string _currentLanguageError = "Language check failed. Current language is not valid.";
		private const string _locStringDbError = "Localization database is not set.";

		public const LangID DEFAULT_LANGUAGE = LangID.ENG_US;

		protected LangID _currentLanguage;
		private ILocStringDatabase _locStringDb;
		private bool _initializing;

		/// <summary>
		/// Initializes a new instance of the <see cref="cyteria.scv.framework.DefaultStringManager"/> class.
		/// </summary>
		/// <param name="locStringDb">Localization database used to resolve strings.</param>
		public DefaultStringManager(ILocStringDatabase locStringDb)
		{
			_locStringDb = locStringDb;
		}

		/// <summary>
		/// Loads the current language from the localization database.
		/// </summary>
		/// <param name="initializedCallback">Callback to be fired when initialization is complete.</param>
		public virtual void Initialize(InstanceInitializedCallback initializedCallback = null)
		{
			// Throws before the initializing flag is set, so the callback does not fire when there
			// is no database.
			if (_locStringDb == null)
			{
				throw new LocStringDatabaseException(_locStringDbError);
			}

			// While this flag is set, LoadLanguage falls back to ENG_US instead of returning.
			_initializing = true;
			
			try
			{
				LoadLanguage(CurrentLanguage);
			}
			finally
			{
				// Runs in finally, so the callback fires and the flag is cleared even if
				// LoadLanguage throws.
				if (initializedCallback != null)
				{
					initializedCallback(this);
				}
				_initializing = false;
			}
		}

		/// <summary>
		/// Always ENG_US here; subclasses may override it to pick another language.
		/// </summary>
		public virtual LangID CurrentLanguage {
			get {
				return LangID.ENG_US;
			}
		}

		/// <summary>
		/// Loads a new language.
		/// </summary>
		/// <param name="newLanguage">New language.</param>
		public virtual void LoadLanguage(LangID newLanguage)
		{
			// Catches UNDEFINED and values cast from numbers outside the enum. Outside
			// initialization the current language stays as it was.
			if (newLanguage == LangID.UNDEFINED || !Enum.IsDefined(typeof(LangID), newLanguage))
			{
				if (this.IsLogEnabled())
				{
					this.LogError(_newLanguageError);
				}

				if (_initializing)
				{
					newLanguage = LangID.ENG_US;
				}
				else
				{
					return;
				}
			}

			_currentLanguage = newLanguage;
            _locStringDb.LoadLanguage(newLanguage);

			if (this.IsLogEnabled())
			{
				this.Log(string.Format("Changed language to {0}.", _currentLanguage.ToString()));
			}
		}

        /// <summary>
        /// Loads a language file and updates the language entries tied to the current language. This allows 
        /// for effective downloadable content.
        /// </summary>
        /// <param name="textData">Language file contents.</param>
        protected void ParseLanguageFileAndUpdate(string textData)
        {
			_locStringDb.ParseLanguageFileAndUpdate(textData);
        }

		/// <summary>
		/// Gets the localized given a key.
		/// </summary>
		/// <param name="key">Key.</param>
		public virtual string Localize(string key)
		{
			// "[NULL]" means the language is invalid or the key is null or empty. An empty string
			// means the key was not found.
			string localized = _nullStringResult;

			if (!IsCurrentLanguageValid())
			{
				return localized;
			}

			if (string.IsNullOrEmpty(key))
			{
				if (this.IsLogEnabled())
				{
					this.LogError("Cannot localize a null or empty key value.");
				}

				return localized;
			}

			localized = string.Empty;
			
			if (_locStringDb.TryLocalize(key, out localized))
			{
				// TrimStart with no characters removes leading whitespace. Stored two-character
				// "\n" sequences become real line breaks, so "A\nB" shows on two lines.
				localized = localized.TrimStart(new char[] {}).Replace("\\n", "\n");
			}
			else
			{
				localized = string.Empty;
			}

			return localized;
		}

		/// <summary>
		/// Loads UI strings into UI Text components.
		/// </summary>
		/// <param name="gameObject">GameObject to update.</param>
		public virtual void LoadGameObjectStrings(GameObject gameObject)
		{
			if (!IsCurrentLanguageValid() || gameObject == null)
			{
				return;
			}
				
			// Passing true also includes components on inactive children.
			LocalizableText[] locText = gameObject.GetComponentsInChildren<LocalizableText>(true);
			
			if (locText != null)
			{
				for (var i = 0; i < locText.Length; i++)
				{
					if (!string.IsNullOrEmpty(locText[i].stringID))
					{
						var localized = Localize(locText[i].stringID);
						// Labels keep their existing text when the key is missing or the result is
						// "[NULL]".
						if (!string.IsNullOrEmpty(localized) && localized != _nullStringResult)
						{
							locText[i].text = localized;
						}
					}
				}
			}

			var locComboBox = gameObject.GetComponentsInChildren<LocalizableComboBox>(true);
			
			if(locComboBox != null)
			{
				foreach(var comboBox in locComboBox)
				{
					foreach(var item in comboBox.Items)
					{
						// An empty item key gives "[NULL]", which the check below filters out, so
						// the caption stays as it was.
						var localized = Localize(item.stringID);
						if(!string.IsNullOrEmpty(localized) && localized != _nullStringResult)
						{
							item.Caption = localized;
						}
					}
				}
			}
		}

		protected bool IsCurrentLanguageValid()
		{
			if (_currentLanguage == LangID.UNDEFINED || !Enum.IsDefined(typeof(LangID), _currentLanguage))
			{
				if (this.IsLogEnabled())
				{
					this.LogError(_currentLanguageError);
				}
				return false;
			}
			return true;
		}
	}
}
