/*
 * Declares the callback signature for reporting that a job has moved to a new state.
 */
using sydeTix.Logger;
using sydeTix.EventDispatchAndSink;
using sydeTix.UpdateAgent.Plugin.ClientTransactions;
using sydeTix.galroLor;

namespace sydeTix.UpdateAgent.Plugin.Tasks
{
	public delegate void JobStatusChangedDelegate(Job job, JobState state);
}
