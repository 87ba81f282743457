/*
 * Declares reading credentials from a key file and a credentials file with a chosen encryption and
 * a delimiter.
 */
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Security
{
	public interface IEncryptedCredentials
	{
		void Read(
			string keyFilePath,
			string credentialsFilePath,
			EncryptUtility.Choice encryptionChoice,
			char delimiter
		);
	}
}
