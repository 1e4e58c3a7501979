/*
 * Holds the configuration of one match: language, dictionary type, setup mode, match mode and the
 * teacher, best-word and duplicate flags, all given to the constructor. Every value except the
 * match mode can be replaced later through its property. IsOnlineMode is not stored; it is worked
 * out from where the match mode falls in the MatchMode enum.
 */
using Dictionary;
using Utils;

namespace Engine
{
	public class Settings
	{
		cyteria.bellevo.framework.LangID _language;
		DictType _dictType;
		MatchSetupMode _setupMode;
		bool _teacherEnabled;
		bool _bestWordEnabled;
		bool _isDuplicateMode;
		MatchMode _matchMode;


		/// <summary>
		/// The parameter order differs from the field order: isBestWordEnabled comes before
		/// isTeacherEnabled, so callers passing positional booleans must follow this signature.
		/// </summary>
		public Settings(cyteria.bellevo.framework.LangID language, DictType dictType, MatchSetupMode mode, bool isBestWordEnabled, bool isTeacherEnabled, bool isDuplicateMode, MatchMode matchMode)
		{
            _language = language;
		    _dictType = dictType;
			_setupMode = mode;
			_teacherEnabled = isTeacherEnabled;
            _bestWordEnabled = isBestWordEnabled;
			_isDuplicateMode = isDuplicateMode;
			_matchMode = matchMode;
		}

        public cyteria.bellevo.framework.LangID MatchLanguage
        {
            get
            {
                return _language;
            }
            set
            {
                _language = value;
            }
        }

        public DictType MatchDictType
		{
			get
			{
				return _dictType;
			}
			set
			{
				_dictType = value;
			}
		}

		public bool IsTeacherEnabled
		{
			get
			{
				return _teacherEnabled;
			}
			set
			{
				_teacherEnabled = value;
			}
		}

		public bool IsBestWordEnabled
		{
			get
			{
				return _bestWordEnabled;
			}
			set
			{
				_bestWordEnabled = value;
			}
		}
		
		public MatchSetupMode MatchSetupMode
		{
			get
			{
				return _setupMode;
			}
			set
			{
				_setupMode = value;
			}
		}

		public bool IsDuplicate
		{
			get
			{
				return _isDuplicateMode;
			}
			set
			{
				_isDuplicateMode = value;
			}
		}

		public MatchMode MatchMode
		{
			get
			{
				return _matchMode;
			}
		}

		public bool IsOnlineMode
		{
			get 
			{
				// Relies on enum declaration order: every MatchMode value declared from
				// gameModeByEmail through gameModeRealTime, inclusive, counts as online, so a
				// value added inside that range becomes online too.
				return (_matchMode >= MatchMode.gameModeByEmail &&
						_matchMode <= MatchMode.gameModeRealTime);
			}
		}
	}
}
