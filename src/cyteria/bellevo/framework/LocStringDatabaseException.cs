using System;
using System.Runtime.Serialization;

namespace cyteria.bellevo.framework
{
	/// <summary>
	/// Exception thrown when an error with a language string database occurs.
	/// </summary>
	[Serializable]
	public class LocStringDatabaseException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="cyteria.scv.framework.LocStringDatabaseException"/> class.
		/// </summary>
		public LocStringDatabaseException() {}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="cyteria.scv.framework.LocStringDatabaseException"/> class.
		/// </summary>
		/// <param name="message">A string that contains a message that states the cause of the exception.</param>
		public LocStringDatabaseException(string message) : base(message) {}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="cyteria.scv.framework.LocStringDatabaseException"/> class.
		/// </summary>
		/// <param name="message">A string that contains a message that states the cause of the exception.</param>
		/// <param name="innerException">A reference to an inner exception that is associated with this instance.</param>
		public LocStringDatabaseException(string message, Exception innerException) : base(message, innerException) {}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="cyteria.scv.framework.LocStringDatabaseException"/> class.
		/// </summary>
		/// <param name="info">Object containing the data to deserialize this exception.</param>
		/// <param name="context">Describes the source or destination of this serialized stream.</param>
		private LocStringDatabaseException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
