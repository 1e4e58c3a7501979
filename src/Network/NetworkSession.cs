/*
 * Abstract session base whose Logout does nothing unless overridden.
 */
namespace Network
{
	public abstract class NetworkSession
	{
		protected NetworkSession()
		{
		}

		public virtual void Logout()
		{
		}
	}
}
