/*
 * Lists FTP test options as consecutive codes in a ulong, not bits; 1 | 2 gives 3, which is
 * GetFileSize.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableFtpTestFlag : ulong {
		None = 0,
		Anonymous = 1,
		UsePassive = 2,
		GetFileSize = 3,
		DownloadFile = 4,
		UploadFile = 5,
		DeleteFile = 6,
	}
}
