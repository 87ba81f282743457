/*
 * Decrypts a credentials file holding a key and a secret separated by one delimiter character and
 * stores them as Key and Secret. The static helpers create an instance, call Read and return the
 * pair as a username and password. Every format problem in the decrypted text is reported as a
 * FormatException that names the credentials file.
 */
using System;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Security
{
	public class KeyAndSecretCredentials : IEncryptedCredentials
	{
		public string Key { get; private set; }
		public string Secret { get; private set; }

		private const char DefaultDelimiter = ' ';

		private const string SymmetricRijndael = "SymmetricRijndael";
		private const string Rijndael = "rijndael";

		public static (string username, string password) GetUsernameAndPassword(string keyFilePath, string credentialsFilePath, string encryptType, char delimiter = DefaultDelimiter)
		{
			// The comparisons are case-sensitive, so "Rijndael" is not matched here and goes to
			// Enum.TryParse, which is also case-sensitive in this overload and accepts numeric
			// strings.
			if (string.IsNullOrEmpty(encryptType) || encryptType == Rijndael || encryptType == SymmetricRijndael) return GetUsernameAndPassword(keyFilePath, credentialsFilePath, EncryptUtility.Choice.SymmetricRijndael, delimiter);

			if (Enum.TryParse(encryptType, out EncryptUtility.Choice choice)) return GetUsernameAndPassword(keyFilePath, credentialsFilePath, choice, delimiter);
			throw new ArgumentException($"Invalid encryption choice: {encryptType}");
		}

		public static (string username, string password) GetUsernameAndPassword(string keyFilePath, string credentialsFilePath, EncryptUtility.Choice encryptionChoice = EncryptUtility.Choice.SymmetricRijndael, char delimiter = DefaultDelimiter)
		{
			var instance = new KeyAndSecretCredentials();
			instance.Read(keyFilePath, credentialsFilePath, encryptionChoice, delimiter);
			return (instance.Key, instance.Secret);
		}

		/// <summary>
		/// The EncryptUtility is disposed when Read returns, including when a FormatException is
		/// thrown.
		/// </summary>
		public void Read(string keyFilePath, string credentialsFilePath, EncryptUtility.Choice encryptionChoice = EncryptUtility.Choice.SymmetricRijndael, char delimiter = DefaultDelimiter)
		{
			using var encrypt = new EncryptUtility { EncryptionChoice = encryptionChoice, KeyFilePrivate = keyFilePath };
			var credentials = encrypt.DecryptFileString(credentialsFilePath);
			if (string.IsNullOrWhiteSpace(credentials)) throw new FormatException($"No credential information found after decrypting {credentialsFilePath}.");

			// The whole text is trimmed before splitting: "user pass\n" gives ["user","pass"], but
			// "user  pass" with two spaces gives three parts and fails the count check, as does a
			// secret that contains the delimiter.
			credentials = credentials.Trim();
			var keyAndSecret = credentials.Split(delimiter);
			if (keyAndSecret is null || keyAndSecret.SafeCount() != 2) throw new FormatException($"The decrypted credential information stored in {credentialsFilePath} are not in a valid format.");

			var key = keyAndSecret[0];
			if (string.IsNullOrWhiteSpace(key)) throw new FormatException($"No key found after decrypting {credentialsFilePath}.");

			var secret = keyAndSecret[1];
			if (string.IsNullOrWhiteSpace(secret)) throw new FormatException($"No secret found after decrypting {credentialsFilePath}.");

			// Each part is trimmed again, which matters when the delimiter is not a space, e.g.
			// "user ; pass" split on ';'.
			Key = key.Trim();
			Secret = secret.Trim();
		}
	}
}
