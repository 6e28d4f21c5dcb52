/*
 * Declares callbacks for a state ping and for UI resolve or restore requests by id.
 */
namespace ConflictDetection
{
	public interface IConflictTableTriggers
	{
		void PingState();
		void OnUIResolveRequest(string id);
		void OnUIRestoreRequest(string id);
	}
}
