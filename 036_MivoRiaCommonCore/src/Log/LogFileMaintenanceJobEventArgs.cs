#nullable enable
using System;

namespace MivoRia.Common.Core.Log
{
	/// <summary>
	/// This event arguments is used to communicate data in maintenenace event that the log uses.
	/// </summary>
	public class LogFileMaintenanceJobEventArgs : EventArgs
	{
		#region Private Members
		/// <summary>
		/// Set once in the constructor and never changed, so the name stays the same for every
		/// handler of the event.
		/// </summary>
		private string _fileName;
		#endregion Private Members

		#region Public Properties
		/// <summary>
		/// Name of the file the maintenance is using.
		/// </summary>
		public string FileName {
			get { return _fileName; }
		}
		#endregion Public Properties

		#region Constructors
		/// <summary>
		/// Creates an instance of <see cref="LogFileMaintenanceJobEventArgs"/> with the specified information.
		/// </summary>
		/// <param name="fileName">Name of the file the maintenance is using.</param>
		internal LogFileMaintenanceJobEventArgs(string fileName) {
			// The name is stored as given; an empty or null value is not rejected here.
			_fileName = fileName;
		}
		#endregion Constructors
	}
}
