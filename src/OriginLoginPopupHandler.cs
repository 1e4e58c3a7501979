/*
 * Forwards the login button to OriginLoginPopupView. For the email and password fields it keeps
 * the last two uncancelled values, so a cancelled edit restores the earlier one. Starting an edit
 * calls MoveTextEndDelayed on the field.
 */
using UnityEngine.UI;

public class OriginLoginPopupHandler : BasePopupHandler, ILoggable
{
    public Text ErrorMessage;                //  no account found or bad password
    public InputField EmailField;            //    eMail input field
    public InputField PasswordField;        //     password input field

    //Backup current field input value
    private string _oddEmailText;
    private string _evenEmailText;
    private string _oddPasswordText;
    private string _evenPasswordText;

    public OriginLoginPopupView OriginView { get { return View as OriginLoginPopupView; } }

    public void OnLogInButtonPressed()
    {
        OriginView.OnLogInButtonPressed();
    }

    #region Email
    public void OnStartEditEmail()
    {
        MoveTextEndDelayed(EmailField);
    }

    public void OnEmailValueChanged(string text)
    {
        // On each uncancelled change the previous value moves to _evenEmailText; for example,
        // typing c into ab gives _oddEmailText abc and _evenEmailText ab.
        if (!EmailField.wasCanceled)
        {
            _evenEmailText = _oddEmailText;
            _oddEmailText = EmailField.text;
        }
    }

    public void OnEmailEditEnd(string text)
    {
        // A cancelled edit restores _evenEmailText, then both copies are set to the resulting
        // text; the password handlers work the same way.
        if (EmailField.wasCanceled)
        {
            EmailField.text = _evenEmailText;
        }

        _evenEmailText = _oddEmailText = EmailField.text;
    }
    #endregion

    #region Password
    public void OnPasswordValueChanged(string text)
    {
        if (!PasswordField.wasCanceled)
        {
            _evenPasswordText = _oddPasswordText;
            _oddPasswordText = PasswordField.text;
        }
    }

    public void OnPasswordEditEnd(string text)
    {
        if (PasswordField.wasCanceled)
        {
            PasswordField.text = _evenPasswordText;
        }

        _evenPasswordText = _oddPasswordText = PasswordField.text;
    }

    public void OnStartPassword()
    {
        MoveTextEndDelayed(PasswordField);
    }
    #endregion
}
