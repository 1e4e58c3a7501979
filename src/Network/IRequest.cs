/*
 * Lifecycle contract for a network request: status flags to query, plus calls to execute, cancel,
 * shut down and complete it.
 */
namespace Network
{
	public interface IRequest
	{
		bool Valid
		{
			get;
		}
		bool Cancelled
		{
			get;
		}
		bool Completed
		{
			get;
		}
		bool Pending
		{
			get;
		}
		bool WaitingAnswer
		{
			get;
		}
		void Execute();
		void Cancel();
		void Shutdown();
		void UpdateHeaders(HTTPHeaders headers);
		void OnCompletion();
	}
}
