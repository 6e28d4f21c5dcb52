/*
 * Carries UI trigger commands from a client process to the process hosting Receiver over one named
 * pipe. Sender connects as the client, wraps each call in a PipeCommand holding a name and
 * optional argument, and serializes it onto the pipe; a failed write is logged and reported
 * through the lost-connection callback. Receiver's background thread hosts the pipe, reads
 * commands until the stream ends, dispatches each by name to its IConflictTriggers parent, then
 * reopens the pipe for the next client.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using sydeTix.Logger;
using StreamSerializing;

namespace ConflictDetection.Harness
{
	public class ConflictTableTriggers
	{
		public delegate void LostConnectionDelegate();

		public class PipeCommand
		{
			public string Name;
			public string Arg;

			private PipeCommand() {}

			public PipeCommand(string name, string arg)
			{
				Name = name;
				Arg = arg;
			}
		}

		public class Sender : IConflictTableTriggers
		{
			private readonly IAppLog _log;
			private readonly LostConnectionDelegate _lostConnection;

			private NamedPipeClientStream _pipe;
			private StreamSerializer<PipeCommand> _serializer;
			private StreamWriter _stm;

			public Sender(IAppLog log, LostConnectionDelegate lostConnection)
			{
				_log = log;
				_lostConnection = lostConnection;
			}

			public void Connect()
			{
				_log.Info("Connecting to ConflictDetector triggers ...");

				_pipe = new NamedPipeClientStream(".", HarnessDefs.ConflictTableCommandPipe, PipeDirection.Out);
				_serializer = new StreamSerializer<PipeCommand>(_log);

				// This blocks until a Receiver has the server end open; a Send before Connect hits
				// null fields inside its try and is reported as a lost connection.
				_pipe.Connect();
				_stm = new StreamWriter(_pipe);

				_log.Info("Successfully Connected to ConflictDetector triggers");
			}

			public void Disconnect()
			{
				_log.Info("Disconnecting from ConflictDetector triggers");

				try
				{
					if (_stm != null)
					{
						_stm.Close();
						_stm = null;
					}
					if (_pipe != null)
						_pipe.Close();
				}
				catch (Exception e)
				{
					_log.Error(e);
				}
			}

			public void PingState()
			{
				PipeCommand cmd = new PipeCommand("PingState", null);
				Send(cmd);
			}

			public void OnUIResolveRequest(string id)
			{
				PipeCommand cmd = new PipeCommand("OnUIResolveRequest", id);
				Send(cmd);
			}

			public void OnUIRestoreRequest(string id)
			{
				PipeCommand cmd = new PipeCommand("OnUIRestoreRequest", id);
				Send(cmd);
			}

			private void Send(PipeCommand cmd)
			{
				try
				{
					_serializer.WriteObject(_stm, cmd);
				}
				catch (Exception e)
				{
					_log.Error(e);
					// The callback runs on the caller's thread once per failed command; Sender
					// does not reconnect by itself.
					_lostConnection();
				}
			}
		}

		public class Receiver
		{
			private readonly IAppLog _log;
			private readonly IConflictTriggers _parent;
			private NamedPipeServerStream _pipe;

			public Receiver(IAppLog log, IConflictTriggers parent)
			{
				_log = log;
				_parent = parent;
				Thread t = ManagedThread.CreateThread("CD-Listener", Listener);
				t.IsBackground = true;
				t.Start();
			}

			private void Listener()
			{
				for (; ; )
				{
					_log.Info("Trying to establish ConflictTable connection");
					// Allowing one instance admits one client at a time; a fresh server is built
					// each pass because the previous one was closed.
					_pipe = new NamedPipeServerStream(HarnessDefs.ConflictTableCommandPipe, PipeDirection.In, 1);
					_pipe.WaitForConnection();
					_log.Info("Successfully established ConflictTable connection");
					StreamReader stm = new StreamReader(_pipe);
					StreamSerializer<PipeCommand> serializer = new StreamSerializer<PipeCommand>(_log);

					for (; ; )
					{
						PipeCommand cmd = serializer.ReadObject(stm);
						// A null read is treated as the client going away: reader and pipe are
						// closed and the outer loop waits for a new client.
						if (cmd == null)
						{
							// lost the pipe.  Likely because ConflictTable has quit
							_log.Error("Lost the connection to ConflictTable - likely the client has disconnected");
							stm.Close();
							_pipe.Close();
							break;
						}

						switch (cmd.Name)
						{
							case "PingState":
								_parent.PingState();
								break;
							case "OnUIResolveRequest":
								_parent.OnUIResolveRequest(cmd.Arg);
								break;
							case "OnUIRestoreRequest":
								_parent.OnUIRestoreRequest(cmd.Arg);
								break;
							default:
								// Unknown names reach Logic.Assert, and no parent method is called
								// for them.
								Logic.Assert(false, "Unhandled command: {0}", cmd.Name);
								break;
							}
					}
				}
			}
		}
	}
}
