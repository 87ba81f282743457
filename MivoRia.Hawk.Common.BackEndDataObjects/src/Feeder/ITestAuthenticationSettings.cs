/*
 * Authentication settings of a test: a method type id, user name, password and password key as
 * byte arrays, certificate data with an active flag, an encrypted-user-name flag, an object id,
 * and lists of authentication and proxy configuration ids that also take single ids through
 * bool-returning adds.
 */
using System.Collections.Generic;

using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public interface ITestAuthenticationSettings
	{
		byte AuthenticationMethodTypeId { get; set; }
		string AuthenticationUserName { get; set; }
		byte[] AuthenticationPassword { get; set; }
		byte[] AuthenticationPasswordKey { get; set; }
		byte[] CertificateData { get; set; }
		bool CertificateIsActive { get; set; }

		bool HasEncryptedUserName { get; }
		IList<int> ListAuthenticationIds { get; }
		IList<int> ListProxyConfigIds { get; set; }
		long ObjectId { get; }

		bool AddAuthenticationId(int id);
		bool AddProxyConfigId(int id);
	}
}
