/*
 * Runs as a recurring job that keeps a decrypted copy of credentials read from a key file and an
 * encrypted credentials file, exposing it through a locked property and a change event.
 * RefreshCredentials, called from Init and from each DoWork run, decrypts only when the
 * credentials file's last write time differs from the stored one or nothing has been loaded yet.
 * The constructor hooks both path parameters so that a new path resets the stored time and forces
 * a re-read on the next refresh. One lock guards the paths, the timestamp and the credentials. The
 * monitor output reports the stored time and whether both files exist.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Common.Core.Security
{
	public abstract class CredentialsManagerJob<T> : Job, IMonitorQuery where T : class, IEncryptedCredentials, new()
	{
		public class CredentialsChangedEventArgs : EventArgs
		{
			public T NewCredentials { get; private set; }

			public CredentialsChangedEventArgs(T newCredentials)
			{
				NewCredentials = newCredentials;
			}
		}

		private const string ParameterCredentialsUpdateCheckFreqSec = "CredentialsUpdateCheckFreqSec";
		private static readonly ConfigParameterIntegerLimits ParameterCredentialsUpdateCheckFreqSecLimits = new ConfigParameterIntegerLimits(30, 60, 300);
		private const string ParameterCredentialsUpdateCheckFreqSecDecription = "Specifies how often to check for updated credentials.";

		/// <summary>
		/// Starts at the limits' default; the AddParameters setter changes only this field, so a
		/// new value takes effect when DoWork next copies it into RunFrequencySec.
		/// </summary>
		private int _runFreqSec = ParameterCredentialsUpdateCheckFreqSecLimits.DefaultInt;

		private T _credentials;
		public T Credentials
		{
			get
			{
				lock (_lockObject) { return _credentials; }
			}
			set
			{
				lock (_lockObject) { _credentials = value; }
			}
		}

		/// <summary>
		/// Shared by the Credentials property, the path handlers, Clear and RefreshCredentials; C#
		/// lock is reentrant, so Clear and RefreshCredentials can set Credentials while already
		/// holding it.
		/// </summary>
		private object _lockObject = new object();
		/// <summary>
		/// The default value means nothing has been loaded; Clear and both path handlers reset it
		/// to force the next refresh to decrypt.
		/// </summary>
		private DateTime _lastUpdateTimeUtc;
		private string _keyFilePath;
		private string _credentialsFilePath;
		private string _name;

		public event EventHandler<CredentialsChangedEventArgs> CredentialsChangedEvent;

		private bool HasFiles
		{
			get
			{
				return File.Exists(_credentialsFilePath) && File.Exists(_keyFilePath);
			}
		}

	    protected char Delimiter { get; set; }

		public string MonitorName => _name.ToLower() + "-credentials-manager";
		public string MonitorDescription => "Watches and updates the " + _name + " credentials stored on this machine.";

        protected CredentialsManagerJob(string name, StringConfigParameter keyFilePathParameter, StringConfigParameter credentialsFilePathParameter)
		{
			// Resetting the time matters because a file at the new path may carry the same write
			// time as the old one, which would otherwise be skipped.
			keyFilePathParameter.OnSetValue += (sender, _) => { lock (_lockObject) { _keyFilePath = ((ConfigParameter)sender).ValueString; _lastUpdateTimeUtc = default; } };
			credentialsFilePathParameter.OnSetValue += (sender, _) => { lock (_lockObject) { _credentialsFilePath = ((ConfigParameter)sender).ValueString; _lastUpdateTimeUtc = default; } };

			_name = name;
			_keyFilePath = keyFilePathParameter.ValueStringDefault;
            _credentialsFilePath = credentialsFilePathParameter.ValueStringDefault;
			RunFrequencySec = _runFreqSec;
        }

		/// <summary>
		/// _credentials should be set when the job is Initialized.
		/// </summary>
		public void Init() => RefreshCredentials();

		public virtual void AddParameters(ConfigParameterContainer parameters)
		{
			parameters.Add(new IntConfigParameter(ParameterCredentialsUpdateCheckFreqSec, ParameterCredentialsUpdateCheckFreqSecDecription, ParameterCredentialsUpdateCheckFreqSecLimits,
								val => _runFreqSec = val));
		}

		public override bool DoWork()
		{
			RunFrequencySec = _runFreqSec;
			RefreshCredentials();
			return true;
		}

        public void Clear()
        {
			lock (_lockObject)
			{
				Credentials = default;
				_lastUpdateTimeUtc = default;
			}
        }

		/// <summary>
		/// Does nothing unless both files exist, so missing files keep the current credentials.
		/// CredentialsChangedEvent is raised while the lock is held, so handlers run inside it and
		/// block readers of Credentials until they return.
		/// </summary>
		protected void RefreshCredentials()
		{
			lock (_lockObject)
			{
				if (HasFiles)
				{
					DateTime lastUpdateTimeUtc = File.GetLastWriteTimeUtc(_credentialsFilePath);
					// For example, a stored time of 09:00 and a file time of 10:00 trigger a
					// reload, and so does a file time older than the stored one; equal times skip
					// decryption.
					if (lastUpdateTimeUtc != _lastUpdateTimeUtc || _lastUpdateTimeUtc == default)
					{
						T credentials;
						try
						{
							credentials = ReadEncryptedCredentials(_keyFilePath, _credentialsFilePath);
						}
						catch (Exception ex)
						{
							Log?.Exception(ex, $"Exception occurred while checking for updates to the {_name} credentials stored on this machine. {_name} credentials not updated.");
							// Returning before the timestamp is stored keeps the old credentials
							// and makes the next run retry the same file.
							return;
						}

						_lastUpdateTimeUtc = lastUpdateTimeUtc;

						Credentials = credentials;
						CredentialsChangedEvent?.Invoke(this, new CredentialsChangedEventArgs(credentials));
						Log?.Info("Updated " + _name + " credentials.");
					}
				}
			}
		}

		/// <summary>
		/// Always decrypts with SymmetricRijndael and passes Delimiter through, which stays at its
		/// default until a derived class sets it.
		/// </summary>
		protected T ReadEncryptedCredentials(string keyFilePath, string credentialsFilePath)
		{
			var credentials = new T();
			credentials.Read(keyFilePath, credentialsFilePath, EncryptUtility.Choice.SymmetricRijndael, Delimiter);
			return credentials;
		}

		/// <summary>
		/// Reads _lastUpdateTimeUtc and the file paths without taking the lock.
		/// </summary>
		public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			var writer = new HtmlWriter();

			writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(MonitorFormat.HtmlPre, MonitorName));

			// Start a table
			writer.Table();
			writer.TableKeyValueHeader();
			writer.TableKeyValueRecord("Last-Update-Time (UTC)", _lastUpdateTimeUtc);
			writer.TableKeyValueRecord("Has-Credentials-Files", HasFiles);
			writer.TableEnd();

			writer.BodyEndHtmlEnd();
			return writer.ToString();
		}
    }
}
