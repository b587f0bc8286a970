/*
 * Declares the exception types for configuration and setup failures: invalid API key, server
 * address, application name, application version, developer, and failed dialog initialisation.
 * Each derives from ApplicationException and offers three constructors: with no message, with a
 * message, or with a message and an inner exception. These pass their arguments straight to the
 * base class. None adds fields or behaviour, so callers tell them apart only by type.
 */
using System;

namespace ExceptionTrackerDialog
{
    public class InvalidApiKeyException : ApplicationException
    {
        public InvalidApiKeyException()
        {
        }

        public InvalidApiKeyException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The inner exception keeps the original cause reachable through InnerException.
        /// </summary>
        public InvalidApiKeyException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    public class InvalidServerAddressException : ApplicationException
    {
        public InvalidServerAddressException()
        {
        }

        public InvalidServerAddressException(string message)
            : base(message)
        {
        }

        public InvalidServerAddressException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    public class InvalidApplicationNameException : ApplicationException
    {
        public InvalidApplicationNameException()
        {
        }

        public InvalidApplicationNameException(string message)
            : base(message)
        {
        }

        public InvalidApplicationNameException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    public class InvalidApplicationVersionException : ApplicationException
    {
        public InvalidApplicationVersionException()
        {
        }

        public InvalidApplicationVersionException(string message)
            : base(message)
        {
        }

        public InvalidApplicationVersionException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    public class InvalidDeveloperException : ApplicationException
    {
        public InvalidDeveloperException()
        {
        }

        public InvalidDeveloperException(string message)
            : base(message)
        {
        }

        public InvalidDeveloperException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    public class DialogInitializationFailedException : ApplicationException
    {
        public DialogInitializationFailedException()
        {
        }

        public DialogInitializationFailedException(string message)
            : base(message)
        {
        }

        public DialogInitializationFailedException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
