using System;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

// ReSharper disable once CheckNamespace
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// AvailableSeatsResult type [Tableless]
    /// </summary>
    [Tableless]
    public class AvailableSeatsResult
    {
		/// <summary>
		/// ClientId
		/// </summary>
		[Column("ClientId")]
		public Int32 ClientId { get; set; }

		/// <summary>
		/// AvailableSeats
		/// </summary>
		[Column("AvailableSeats")]
		public Int32 AvailableSeats { get; set; }
	}
}
