/*
 * Defines three exception types for data store failures, covering insufficient access, a missing
 * store and an existing store, each carrying a fixed default message.
 */
using System;

namespace sydeTix.DataStoreHelpers
{

    /// <summary>
    /// Thrown when store opening is attempted	with insufficient privileges
    /// </summary>
    public class InSufficientPrivilegeException : Exception
    {
        public InSufficientPrivilegeException() : base("Requested access in not allowed") { }
        /// <summary>
        /// Replaces the default message with the caller's own text.
        /// </summary>
        public InSufficientPrivilegeException(String msg) : base(msg) { }
    }

    public class NotFoundException : Exception
    {
        public NotFoundException() : base("Specified store not found") { }
    }

    public class AlreadyExistException : Exception
    {
        public AlreadyExistException() : base("This store already exists") { }
    }
}
