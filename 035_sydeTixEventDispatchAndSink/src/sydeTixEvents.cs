using sydeTix.Logger;
using System;
using System.Linq;
using System.Threading.Tasks;
namespace sydeTix.EventDispatchAndSink
{
    /// <summary>
    /// Signature that engine event subscribers implement.
    /// </summary>
    public delegate void MobilityEngineEventDelegate(IMobilityEngineEvent evt);

    #region Events Interfaces
    
    /// <summary>
    ///  Used by the @MobilityEngineTask Engine to for its evt handling 
    /// </summary>
    public interface IMobilityEngineEvent
    {
        /// <summary>
        /// Gets or sets the string version of the event.
        /// </summary>
        String Name { get; set;  }

        /// <summary>
        /// Gets the integer representation of the event.
        /// </summary>
        Int32 ID { get; }

        /// <summary>
        /// Gets the description about the Task/Annoucement
        /// </summary>
        String ShortCaption { get; }

        /// <summary>
        /// Copies the state of another event into this one.
        /// </summary>
        void CopyFrom(IMobilityEngineEvent evt);

        /// <summary>
        /// Returns a copy of the event.
        /// </summary>
        Object Clone();
    }

    /// <summary>
    /// Provides having a non global context for event to be posted
    /// </summary>
    public interface IMobilityEngineTask
    {
        /// <summary>
        /// Post the event from one thread to another thread.
        /// </summary>
        void PostCallback(System.Threading.SendOrPostCallback callback, object param);
        
        /// <summary>
        /// Begins the task's work.
        /// </summary>
        void Start();

        /// <summary>
        /// Ends the task's work.
        /// </summary>
        void Stop();
    }

    /// <summary>
    /// Every transaction needs to have an event
    /// </summary>
    public interface ITransactionEvent
    {
        /// <summary>
        /// Identifies the transaction this event belongs to, so related events can be correlated.
        /// </summary>
        Guid TransactionId { get; set; }
    }

    #endregion

    #region Events Loggers Interfaces

    /// <summary>
    /// Provides the contract for members receiving task logging services of events and sending instance
    /// </summary>
    public interface IMobilityEngineTaskLogger
    {
        /// <summary>
        /// Writes out the task's thread information.
        /// </summary>
        void PrintThreads();
    }

    #endregion
}
