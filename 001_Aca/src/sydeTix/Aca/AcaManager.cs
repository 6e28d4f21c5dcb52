/*
 * Declares the delegate and interface through which Aca progress events, carried as
 * AcaProgressEventArg, are delivered.
 */
using sydeTix.EngineDefinitions;

namespace sydeTix.Aca
{
    public delegate void AcaProgressEventCallback(AcaProgressEventArg acaEventArg);
    public interface IAcaProgressCallback
    {
        void OnAcaProgressEvent(AcaProgressEventArg acaEvent);
    }
}
