/*
 * Defines a serializable exception that passes its message, and optionally an inner exception,
 * unchanged to the base Exception constructors.
 */
using System;

namespace VelnoRa.Common.Account
{
    [Serializable]
    public class RegisterAPIException : Exception
    {
        public RegisterAPIException(string message) : base(message)
        {
        }

        public RegisterAPIException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor matching the Serializable attribute, so the base class can
        /// rebuild the exception's state from serialized data.
        /// </summary>
        protected RegisterAPIException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
