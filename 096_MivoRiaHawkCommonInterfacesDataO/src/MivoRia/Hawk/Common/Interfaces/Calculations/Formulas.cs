/*
 * Small shared calculations exposed as delegate fields.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.CodeDom;

namespace MivoRia.Hawk.Common.Interfaces.Calculations
{
	public static class Formulas
	{
		/// <summary>
		/// Example: 3 of 4 packets successful gives 25.0. A total of 0 returns 0.0 rather than
		/// dividing.
		/// </summary>
		public static Func<byte, byte, double> PacketLossPercentage = (successful, total) => (total > 0) ? (100.0 * (total - successful)) / total : 0.0;
		public static Func<string, string, int> CookieByteCount = (key, value) =>
		{
			int valueLength = (value != null) ? value.Length : 0;
			return 1 + key.Length + valueLength;
		};

		public static Func<int, int> NoNegativeNumbers = val => (val < 0) ? 0 : val;
		/// <summary>
		/// Maps 0 to -1 and any negative to 0, so a result of -1 only ever means the input was
		/// zero.
		/// </summary>
		public static Func<int, int> ZeroAsNegativeOne = val => (val == 0) ? -1 : (val < 0) ? 0 : val;
		public static Func<int, int> NoInvalidResponseCodes = val => (val == 0) ? 299 : val;

		/// <summary>
		/// Without overflow checking, values above long.MaxValue become negative: long.MaxValue+1
		/// gives -1, and ConvertToULong maps -1 back.
		/// </summary>
		[CLSCompliant(false)]
		public static Func<ulong, long> ConvertToLong = metricFlag => (metricFlag > long.MaxValue) ? -((long) metricFlag - long.MaxValue) : (long)metricFlag;

		[CLSCompliant(false)]
		public static Func<long, ulong> ConvertToULong = dbFlag => (dbFlag < 0) ? (ulong)(-dbFlag + long.MaxValue) : (ulong) dbFlag;
	}
}
