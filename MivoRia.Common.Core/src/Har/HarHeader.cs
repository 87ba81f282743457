/*
 * Represents a named header value that can render itself as one header line; equality is left
 * entirely to the base name/value comparison.
 */
using System;
using System.Globalization;

namespace MivoRia.Common.Core.Har
{
	public class HarHeader : HarNameValueData, IEquatable<HarHeader>
	{
		public string HeaderInfo
		{
			get
			{
				// For name Host and value a, this yields "Host: a" followed by CR LF.
				string info = string.Format(CultureInfo.InvariantCulture, "{0}: {1}\r\n", Name, Value);
				return info;
			}
		}

		public HarHeader() : base()
		{}

		public HarHeader(HarHeader copyFrom) : base(copyFrom)
		{}

		public HarHeader(string name, string value) : base(name, value)
		{}

		public bool Equals(HarHeader other)
		{
			return base.Equals(other);
		}
	}
}
