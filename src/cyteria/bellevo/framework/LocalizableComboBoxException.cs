/*
 * Declares a serializable exception type with the usual message and inner-exception constructors,
 * plus a private serialization constructor that rebuilds the exception from stored
 * SerializationInfo through the base Exception.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace cyteria.bellevo.framework
{
    [Serializable]
    public class LocalizableComboBoxException : Exception
    {
        public LocalizableComboBoxException()
        {
        }

        public LocalizableComboBoxException(string message) : base(message)
        {
        }

        public LocalizableComboBoxException(string message, Exception innerException) : base(message, innerException)
        {
        }

        private LocalizableComboBoxException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
