/*
 * Exception carrying a message for data serializer failures.
 */
using System;

namespace MivoRia.Common.Core.IO
{
	public class CPDataSerializerException : Exception
	{
		public CPDataSerializerException(string message) : base(message)
		{
		}
	}
}
