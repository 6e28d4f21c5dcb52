/*
 * Receives ConflictState objects over an inbound named pipe on the local machine. Connect blocks,
 * retrying until the pipe server accepts, and must be called before Start because the reader uses
 * the stream it creates. Start runs a background reader that passes each state to the update
 * callback. On a null read or an IOException, the reader calls the lost-connection callback once
 * and exits.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using sydeTix.Logger;
using ConflictDetection;
using StreamSerializing;

namespace ConflictMonitoring
{
    public delegate void UpdateConflictStateDelegate(ConflictState state);

    public delegate void LostConnectionDelegate();

    public class ConflictStateListener
    {
        /// <summary>
        /// Pipe name shared with the detector service that writes the states.
        /// </summary>
        private const string ChannelId = @"sydeTix\Plugins\Conflictdetection\ConflictState";

        private readonly IAppLog _log;
        private readonly UpdateConflictStateDelegate _updateConflictState;
        private readonly LostConnectionDelegate _lostConnection;

        private NamedPipeClientStream _conflictStatePipe;
        private StreamReader _stm;

        public ConflictStateListener(
            IAppLog log,
            UpdateConflictStateDelegate updateConflictState,
            LostConnectionDelegate lostConnection)
        {
            _log = log;
            _updateConflictState = updateConflictState;
            _lostConnection = lostConnection;
        }

        /// <summary>
        /// Each attempt waits 10 ms, and a failure sleeps one second before retrying, so this can
        /// block for as long as no server exists.
        /// </summary>
        public void Connect()
        {
            _log.Info("Connecting...");
            _conflictStatePipe = new NamedPipeClientStream(".", ChannelId, PipeDirection.In);
            bool staleConnection;
            do
            {
                staleConnection = false;
                try
                {
                    _conflictStatePipe.Connect(10);
                }
                catch
                {
                    staleConnection = true;
                    Thread.Sleep(1000);
                }
            }
            while (staleConnection || ! _conflictStatePipe.IsConnected);

            _stm = new StreamReader(_conflictStatePipe);
            _log.Info("Connected");
        }

        /// <summary>
        /// Nulling both fields makes repeated calls harmless; close errors are logged, not thrown.
        /// </summary>
        public void Disconnect()
        {
            _log.Info("Disonnecting");
            try
            {
                if (_stm != null)
                {
                    _stm.Close();
                    _stm = null;
                }
                if (_conflictStatePipe != null)
                {
                    _conflictStatePipe.Close();
                    _conflictStatePipe = null;
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        public void Start()
        {
            var stateThread = ManagedThread.CreateThread("CD-StateListener", StateListener);
            stateThread.IsBackground = true;
            stateThread.Start();
        }

        /// <summary>
        /// Reads one serialized ConflictState per iteration from the shared reader and stops after
        /// reporting a lost connection.
        /// </summary>
        private void StateListener()
        {
            var serializer = new StreamSerializer<ConflictState>(_log);

            while (true)
            {
                // A null result, or a connection reset by the service, is treated as a lost
                // connection.
                ConflictState conflictState;
                try
                {
                    conflictState = serializer.ReadObject(_stm);
                }
                catch (IOException e)
                {
                    _log.Error(e);
                    conflictState = null;
                }

                // If we lost the connection, let's restart the client and reconnect
                if (conflictState == null)
                {
                    _log.Info("Lost Connection");
                    _lostConnection();
                    return;
                }

                if (conflictState != null)
                    _updateConflictState(conflictState);
            }
        }
    }
}
