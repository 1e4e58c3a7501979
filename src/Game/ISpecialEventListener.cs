/*
 * Receives a special event's full task list, each task state change, and enablement.
 */
namespace Game
{
	public interface ISpecialEventListener
	{
		void InitializeAllTasks(SpecialEvent_Task[] tasks);
		
		void StateChanged(SpecialEvent_Task task);

		void OnEventEnabled();
	}
}
