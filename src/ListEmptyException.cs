/*
 * Exception the list extension methods throw when an element of an empty list is requested; the
 * private constructor supports serialization.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class ListEmptyException : Exception
{
    public ListEmptyException() { }

    public ListEmptyException(string message) : base(message) { }

    public ListEmptyException(string message, Exception innerException) : base(message, innerException) {}

    private ListEmptyException(SerializationInfo info, StreamingContext context) : base(info, context) {}
}
