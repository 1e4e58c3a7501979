namespace cyteria.bellevo.framework
{
	/// <summary>
	/// What is the localization do
	/// - Provide, Support Multi-Languages.
	/// </summary>
	public interface ILocStringDatabase
	{
		/// <summary>
		/// Loads StringTable from CSV file and stores it in the database
		/// </summary>
		void LoadLanguage(LangID language);

		/// <summary>
		/// Pasing language CSV file and update StringTable
		/// (mainly used for loading custom contents;
		/// i.e. for running QA tests against draft localized strings,
		/// or perhaps adding different language modes which test user's are selecting like "32x32 hexes", "timed rounds of 30 seconds", etc)
		/// </summary>
		void ParseLanguageFileAndUpdate(string fileText);

		/// <summary>
		/// Localize the given string based on the application language. If string was
		/// not found, output is set to the original string, and it returns false
		/// </summary>
		bool TryLocalize(string key, out string result);
	}
}
