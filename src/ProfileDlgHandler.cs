/*
 * Empty MVC handler for the profile dialog; it adds nothing to BaseViewHandler.
 */
using cyteria.bellevo.framework;
using Network;
using Systems;

public class ProfileDlgHandler : BaseViewHandler
{

}
