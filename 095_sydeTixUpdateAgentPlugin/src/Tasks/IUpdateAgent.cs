/*
 * Declares callbacks for finished file transfers and terminated job state machines, plus enums for
 * job states, state machine modes and transfer outcomes.
 */
using sydeTix.UpdateAgent.Plugin.ClientTransactions;

namespace sydeTix.UpdateAgent.Plugin.Tasks
{
    public delegate void FileTransferCompleted(FileManifest fileManifest, bool success);
    public delegate void JobStateMachineTerminated(JobStateMachine jobStateMachine);


    public enum JobState
    {
        Downloading,
        Processing,
        Uploading,
        Completed,
        Terminated
    }

    public enum StateMachineMode
    {
        Default = 0,
        Activation = 1
    }

    public enum TransferStatus
    {
        Succeeded = 0,
        Failed = 1,
        Wait = 2
    }
}
