/*
 * Forwards the tutorial finish dialog's two buttons to the PlayScrabble and ScrabbleHelp actions,
 * skipping any that is unset.
 */
using cyteria.bellevo.framework;

public class FinishTutorialDlgHandler : BaseViewHandler, ILoggable
{
	public System.Action PlayScrabble;
	public System.Action ScrabbleHelp;

	public void OnPlayScrabble()
	{
		if (PlayScrabble != null)
			PlayScrabble();
	}

	public void OnScrabbleHelp()
	{
		if (ScrabbleHelp != null)
			ScrabbleHelp();
	}
}
