using System;
using System.IO;
using System.IO.Pipes;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Relays the lines of a verbose diagnostic run (CND, AmIOn and server tests) to the
    /// "omVerbosePipe" pipe that lorneFen listens on. Start connects, Stop disconnects; lines
    /// logged while not connected are dropped.
    /// </summary>
    public class VerboseLogger
    {
        private const string PipeName = "omVerbosePipe";
        private const int ConnectTimeout = 2000; // ms

        private static readonly VerboseLogger _instance = new VerboseLogger();
        private readonly object _lock = new object();
        private StreamWriter _writer;

        public static VerboseLogger Instance
        {
            get { return _instance; }
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_writer != null)
                {
                    return;
                }
                var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out);
                try
                {
                    pipe.Connect(ConnectTimeout);
                    _writer = new StreamWriter(pipe) { AutoFlush = true };
                }
                catch (Exception)
                {
                    // nobody is listening: the run goes on without relaying
                    pipe.Dispose();
                }
            }
        }

        public void Log(string message)
        {
            lock (_lock)
            {
                if (_writer == null)
                {
                    return;
                }
                try
                {
                    _writer.WriteLine(message);
                }
                catch (IOException)
                {
                    // the listener went away
                    Close();
                }
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                Close();
            }
        }

        private void Close()
        {
            if (_writer != null)
            {
                try
                {
                    _writer.Dispose();
                }
                catch (IOException)
                {
                }
                _writer = null;
            }
        }
    }
}
