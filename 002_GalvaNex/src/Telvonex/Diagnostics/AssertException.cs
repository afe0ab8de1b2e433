using System;
using System.Runtime.Serialization;

namespace Telvonex.Diagnostics
{
    /// <summary>
    /// The exception that is thrown when an assertion fails.
    /// </summary>
    [Serializable]
    public class AssertException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="Telvonex.Diagnostics.AssertException" /> class.
        /// </summary>
        public AssertException() { }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="Telvonex.Diagnostics.AssertException" /> class with a
        /// specified error message.
        /// </summary>
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        public AssertException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="Telvonex.Diagnostics.AssertException" /> class with a
        /// specified error message and a reference to the inner exception that
        /// is the cause of this exception.
        /// </summary>
        /// <param name="message">
        /// The error message that explains the reason for the exception.
        /// </param>
        /// <param name="inner">
        /// The exception that is the cause of the current exception, or a
        /// null reference (Nothing in Visual Basic) if no inner exception is
        /// specified.
        /// </param>
        public AssertException(string message, Exception inner) :
            base(message, inner)
        { }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="Telvonex.Diagnostics.AssertException" /> class with
        /// serialized data.
        /// </summary>
        /// <param name="info">
        /// The System.Runtime.Serialization.SerializationInfo that holds the
        /// serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// The
        /// System.Runtime.Serialization.StreamingContext that contains
        /// contextual information about the source or destination.
        /// </param>
        protected AssertException(
            SerializationInfo info,
            StreamingContext context) :
            base(info, context)
        { }
    }
}
