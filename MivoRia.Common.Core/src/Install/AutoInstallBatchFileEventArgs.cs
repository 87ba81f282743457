using System;

namespace MivoRia.Common.Core.Install
{
	/// <summary>
	/// Provides access to the batch file components to be generated from the root AutoInstall class.
	/// </summary>
	public class AutoInstallBatchFileEventArgs
		: EventArgs
	{
		/// <summary>
		/// Gets the batch file name.
		/// </summary>
		public string FileName { get; private set; }

		/// <summary>
		/// Gets or sets the text to be written after the install to add commands such as <code>pause</code> after the install to ensure any (error) messages displayed during the install remain visible.
		/// </summary>
		public string AfterInstall { get; set; }

		/// <summary>
		/// Gets or sets the text to be written at the beginning of the batch file, typically this is <code>@echo off</code>.
		/// </summary>
		public string BatchBegin { get; set; }

		/// <summary>
		/// Gets or sets the text to be written at the end of the batch file. When specified, typically this is <code>exit</code>.
		/// </summary>
		public string BatchEnd { get; set; }

		/// <summary>
		/// Gets or sets the text to be written before the uninstall to add commands such as <code>echo Please wait while the old install is uninstalled...</code> or <code>pause</code> before the uninstall to let the user conditionally exit the batch file before the uninstall is performed.
		/// </summary>
		public string BeforeUninstall { get; set; }

		/// <summary>
		/// Gets or sets the text to be written before the new product install.
		/// </summary>
		public string InstallNew { get; set; }

		/// <summary>
		/// Gets or sets the text to be written before the old version uninstall.
		/// </summary>
		public string UninstallOld { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="MivoRia.Common.Core.Install.AutoInstallBatchFileEventArgs"/>
		/// class.
		/// </summary>
		public AutoInstallBatchFileEventArgs(string fileName, string batchBegin, string beforeUninstall, string uninstallOld, string installNew, string afterInstall, string batchEnd)
			: base()
		{
			// The arguments are stored in the order the batch file is laid out: begin, before
			// uninstall, uninstall, install, after install, end. Keeping them in that order makes
			// each slot easy to match to its place in the file.
			FileName = fileName;
			BatchBegin = batchBegin;
			BeforeUninstall = beforeUninstall;
			UninstallOld = uninstallOld;
			InstallNew = installNew;
			AfterInstall = afterInstall;
			BatchEnd = batchEnd;
		}
	}
}
