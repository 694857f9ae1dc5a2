/*
 * Defines one base exception for the form filler and three sealed subclasses for a timeout, a
 * missing licence and a failed run, so callers can catch them all together or each kind apart. The
 * base adds an Error string kept in the exception's Data dictionary rather than in a field.
 */
using System;
using System.Runtime.Serialization;

namespace VelnoRa.Common.AFF
{
    [Serializable]
    public class AutoFormFillerException : Exception
    {
        public AutoFormFillerException()
        {
        }

        public AutoFormFillerException(string message) : base(message)
        {
        }

        public AutoFormFillerException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Passing info and context to the base lets Exception restore its own state, Data
        /// included, so Error comes back with it.
        /// </summary>
        protected AutoFormFillerException(SerializationInfo info, StreamingContext context) : base(info,
            context)
        {
        }

        public string Error
        {
            // The getter returns null when no Error was set. If other code stores a non-string
            // under the same key, the cast throws InvalidCastException.
            get => (string) Data["Error"];
            set => Data["Error"] = value;
        }
    }

    [Serializable]
    public sealed class AutoFormFillerTimeoutException : AutoFormFillerException
    {
        public AutoFormFillerTimeoutException() { }
        public AutoFormFillerTimeoutException(string message) : base(message) { }
        public AutoFormFillerTimeoutException(string message, Exception innerException) : base(message, innerException) { }
        public AutoFormFillerTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public sealed class AutoFormFillerNotLicensedException : AutoFormFillerException
    {
        public AutoFormFillerNotLicensedException() { }
        public AutoFormFillerNotLicensedException(string message) : base(message) { }
        public AutoFormFillerNotLicensedException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Deserialization finds this constructor by reflection, so being private does not block
        /// it.
        /// </summary>
        private AutoFormFillerNotLicensedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public sealed class AutoFormFillerRunFailedException : AutoFormFillerException
    {
        public AutoFormFillerRunFailedException() { }
        public AutoFormFillerRunFailedException(string message) : base(message) { }
        public AutoFormFillerRunFailedException(string message, Exception innerException) : base(message, innerException) { }
        public AutoFormFillerRunFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

}
