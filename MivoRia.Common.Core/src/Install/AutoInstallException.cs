using System;
using System.Runtime.Serialization;

namespace MivoRia.Common.Core.Install
{
	/// <summary>
	/// Provides exceptions used by AutoInstall.
	/// </summary>
	[Serializable]
	public class AutoInstallException
		: Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MivoRia.Common.Core.Install.AutoInstallException"/>
		/// class.
		/// </summary>
		public AutoInstallException()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MivoRia.Common.Core.Install.AutoInstallException"/>
		/// class with a specific message used to describe the current exception.
		/// </summary>
		/// <param name="msg">A user supplied message to describe the current exception.</param>
		public AutoInstallException(string msg)
			: base(msg)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MivoRia.Common.Core.Install.AutoInstallException"/>
		/// class with a specific message used to describe the current exception and a reference
		/// to the exception that's the root cause of the exception currently being thrown.
		/// </summary>
		/// <param name="msg">A user supplied message to describe the current exception.</param>
		/// <param name="innerEx">An exception that is the root cause of the current exception.</param>
		public AutoInstallException(string msg, Exception innerEx)
			: base(msg, innerEx)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MivoRia.Common.Core.Install.AutoInstallException"/>
		/// class with serialized data.
		/// </summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
		protected AutoInstallException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
