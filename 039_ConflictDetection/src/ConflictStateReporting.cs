using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using ConflictDetection.Harness;
using sydeTix.Logger;
using StreamSerializing;

namespace ConflictDetection
{
	/// <summary>
	/// Streams ConflictState to ConflictTable over an outbound pipe; updates are dropped until a
	/// client has connected.
	/// </summary>
	public class ConflictStateReporting : IConflictStateReporting
	{
		private readonly IAppLog _log;

		/// <summary>
		/// The pipe we are sending state changes over.  We are the server, ConflictTable is the client
		/// </summary>
		private NamedPipeServerStream _statePipe;

		private volatile StreamWriter _stm;
		private volatile bool _isConnectionEstablished;

		public ConflictStateReporting(IAppLog log)
		{
			_log = log;
			StartWaitForConnection();
		}

		void IConflictStateReporting.UpdateState(ConflictState state)
		{
			// Set only by WaitForConnection, so updates made before the first client connects are
			// discarded.
			if (!_isConnectionEstablished)
				return;

			StreamSerializer<ConflictState> serializer = new StreamSerializer<ConflictState>(_log);
			try
			{
				serializer.WriteObject(_stm, state);
			}
			catch (Exception e)
			{
				_log.Error(e);

				// lost the pipe.  Likely because ConflictTable has quit
				_isConnectionEstablished = false;
				CloseConnection();
				// Reconnect runs on a background thread until ConflictTable connects
				// again; updates are dropped meanwhile.
				StartWaitForConnection();
			}
		}

		private void StartWaitForConnection()
		{
			Thread t = ManagedThread.CreateThread("CD-WaitForConnection", WaitForConnection);
			t.IsBackground = true;
			t.Start();
		}

		private void WaitForConnection()
		{
			_log.Info("Trying to establish state connection");
			// wait to to give up time to the caller
			Thread.Sleep(1000);

			// One instance allowed, so the previous pipe must be closed before a new server can be
			// created.
			_statePipe = new NamedPipeServerStream(HarnessDefs.ConflictStatePipe, PipeDirection.Out, 1);
			_statePipe.WaitForConnection();
			_stm = new StreamWriter(_statePipe);
			// Set after _stm is assigned, so UpdateState never sees the flag without a writer.
			_isConnectionEstablished = true;
			_log.Info("Successfully established state connection");
		}

		private void CloseConnection()
		{
			try
			{
				if (_stm != null)
					_stm.Close();
				if (_statePipe != null)
					_statePipe.Close();
			}
			catch (Exception e)
			{
				_log.Error(e);
			}
		}
	}
}
