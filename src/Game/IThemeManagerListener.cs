/*
 * Callback that receives the new theme when the theme changes.
 */
namespace Game
{
	public interface IThemeManagerListener
	{
		void ThemeChanged(Theme newTheme);
	}
}
