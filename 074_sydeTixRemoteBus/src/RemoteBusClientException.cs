using System;
using System.Runtime.Serialization;

namespace sydeTix.RemoteBus {
	[Serializable]
	public class RemoteBusException : Exception {
		public RemoteBusException()
			: base() {
		}

		public RemoteBusException(string message)
			: base(message) {
		}

		public RemoteBusException(string message, Exception inner)
			: base(message, inner) {
		}

		/// <summary>
		/// Deserialization calls the parameterless base constructor, so the message and inner
		/// exception are not restored from the serialized data.
		/// </summary>
		protected RemoteBusException(SerializationInfo info, StreamingContext context)
			: base() {
		}
	}

	/// <summary>
	/// Indicates that the RemoteBus service was shut down while the RemoteBus client was waiting for
	/// a a bus message.
	/// This exception will be thrown by the RemoteBusClient.WaitForBusMessage() method.
	/// The client should reconnect to the RemoteBus service.
	/// </summary>
	[Serializable]
	public class RemoteBusShutdownException : RemoteBusException {
		public RemoteBusShutdownException()
			: base() {
		}

		public RemoteBusShutdownException(string message)
			: base(message) {
		}

		public RemoteBusShutdownException(string message, Exception inner)
			: base(message, inner) {
		}

		protected RemoteBusShutdownException(SerializationInfo info, StreamingContext context)
			: base() {
		}
	}

	/// <summary>
	/// Base class for IO exceptions while communicating with the remote bus service.
	/// This exception will be thrown by constructor of RemoteBusClient.
	/// </summary>
	[Serializable]
	public class RemoteBusIOException : RemoteBusException {
		public RemoteBusIOException()
			: base() {
		}

		public RemoteBusIOException(string message)
			: base(message) {
		}

		public RemoteBusIOException(string message, Exception inner)
			: base(message, inner) {
		}

		protected RemoteBusIOException(SerializationInfo info, StreamingContext context)
			: base() {
		}
	}

	/// <summary>
	/// Thrown when no service is listening at the named-pipe address; carries only the inner
	/// exception's message, not the exception itself.
	/// </summary>
	[Serializable]
	public class RemoteBusNotFoundException : RemoteBusIOException {
		public RemoteBusNotFoundException()
			: base() {
		}

		public RemoteBusNotFoundException(string message)
			: base(message) {
		}

		public RemoteBusNotFoundException(string message, Exception inner)
			: base(message, inner) {
		}

		protected RemoteBusNotFoundException(SerializationInfo info, StreamingContext context)
			: base() {
		}
	}

	/// <summary>
	/// Wraps any other WCF CommunicationException raised while calling the service, keeping the
	/// original as the inner exception.
	/// </summary>
	[Serializable]
	public class RemoteBusCommunicationException : RemoteBusIOException {
		public RemoteBusCommunicationException()
			: base() {
		}

		public RemoteBusCommunicationException(string message)
			: base(message) {
		}

		public RemoteBusCommunicationException(string message, Exception inner)
			: base(message, inner) {
		}

		protected RemoteBusCommunicationException(SerializationInfo info, StreamingContext context)
			: base() {
		}
	}

	/// <summary>
	/// Indicates the RemoteBus client's communication state is closed.
	/// This exception will be thrown by the RemoteBusClient.WaitForBusMessage() method.
	/// The client should dispose and reconnect to the RemoteBus service.
	/// </summary>
	[Serializable]
	public class RemoteBusCommunicationClosedException : RemoteBusCommunicationException {
		/// <summary>
		/// Raised once the duplex channel's Closed event has fired, so every later wait fails the
		/// same way.
		/// </summary>
		public RemoteBusCommunicationClosedException()
			: base() {
		}

		public RemoteBusCommunicationClosedException(string message)
			: base(message) {
		}

		public RemoteBusCommunicationClosedException(string message, Exception inner)
			: base(message, inner) {
		}

		protected RemoteBusCommunicationClosedException(SerializationInfo info, StreamingContext context)
			: base() {
		}
	}

	/// <summary>
	/// Indicates the RemoteBus client's communication state is faulted.
	/// This exception will be thrown by the RemoteBusClient.WaitForBusMessage() method.
	/// The client should dispose and reconnect to the RemoteBus service.
	/// </summary>
	[Serializable]
	public class RemoteBusCommunicationFaultedException : RemoteBusCommunicationException {
		/// <summary>
		/// Raised once the duplex channel's Faulted event has fired, so every later wait fails the
		/// same way.
		/// </summary>
		public RemoteBusCommunicationFaultedException()
			: base() {
		}

		public RemoteBusCommunicationFaultedException(string message)
			: base(message) {
		}

		public RemoteBusCommunicationFaultedException(string message, Exception inner)
			: base(message, inner) {
		}

		protected RemoteBusCommunicationFaultedException(SerializationInfo info, StreamingContext context)
			: base() {
		}
	}

	/// <summary>
	/// Wraps a WCF ProtocolException from Subscribe, Unsubscribe or GetSubscriptions; as a
	/// subclass, callers catching the communication type still receive it.
	/// </summary>
	[Serializable]
	public class RemoteBusProtocolException : RemoteBusCommunicationException {
		public RemoteBusProtocolException()
			: base() {
		}

		public RemoteBusProtocolException(string message)
			: base(message) {
		}

		public RemoteBusProtocolException(string message, Exception inner)
			: base(message, inner) {
		}

		protected RemoteBusProtocolException(SerializationInfo info, StreamingContext context)
			: base() {
		}
	}
}
