using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MivoRia.Hawk.Common.CaptureServer.Library;

namespace HawkData.Tests;

public sealed class CaptureServerTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("hawk-capture-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    private static CaptureFileData NewCapture()
    {
        var data = new CaptureFileData(17)
        {
            DivisionId = 12,
            Id = 345,
            MonitorTypeId = 3,
            ReportWindowUtc = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc),
            CreateDateUtc = DateTime.UtcNow,
        };
        data.AddTextData(new TextCaptureData { SubId = 1, RequestHeaders = "GET / HTTP/1.1", ResponseContent = "<html>ok</html>" });
        return data;
    }

    /// <summary>A one-request HTTP listener on loopback standing in for /hawkcaptureserver/up.ashx.</summary>
    private static (HttpListener listener, string baseUrl) StartListener()
    {
        // Finds a free loopback port; the listener then takes only paths under
        // /hawkcaptureserver/.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/hawkcaptureserver/");
        listener.Start();
        return (listener, $"http://127.0.0.1:{port}/");
    }

    private static async Task<byte[]> ServeOnce(HttpListener listener, int status)
    {
        var context = await listener.GetContextAsync();
        using var body = new MemoryStream();
        // Decompressed when sent as gzip, so the bytes returned are the serialized capture either
        // way.
        Stream input = context.Request.Headers["Content-Encoding"] == "gzip" ? new GZipStream(context.Request.InputStream, CompressionMode.Decompress) : context.Request.InputStream;
        await input.CopyToAsync(body);
        // The status is set only after the whole body is read.
        context.Response.StatusCode = status;
        context.Response.Close();
        return body.ToArray();
    }

    [Fact]
    public async Task CaptureFileIsWrittenEncryptedAndUploaded()
    {
        // written into the capture store: tests/divisions/<division>/<organization>/<application>/<day>
        CaptureServerUtility.DirectoryRoot = _root;
        var data = NewCapture();
        var divisionDirectory = Path.Combine(CaptureServerUtility.DirectoryTests, "divisions", "12");
        // The day folder is named after the report window's day as yyyyMMdd.
        var dayDirectory = Directory.CreateDirectory(Path.Combine(divisionDirectory, "1", "7", "20240101")).FullName;
        var name = CaptureServerUtility.GetCaptureFileName(data, compressed: false, extraHashData: false);
        // The name is DivisionId 12, the constructor value 17, Id 345, MonitorTypeId 3 and 0, then
        // the report window as yyyyMMddHHmmss.
        Assert.Equal("12_17_345_3_0_20240101120000.dat", name);
        File.WriteAllBytes(Path.Combine(dayDirectory, name), data.ConvertToByteArray());

        // encrypted by EncryptCaptureFileJob with a "capture" certificate of the user's store
        using var certificate = CaptureCertificate(1);
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        // Added to the current user's store, where the encryption job and Decrypt look for it, and
        // removed again in finally.
        store.Add(certificate);
        CaptureFileData decrypted;
        try
        {
            var encrypted = 0;
            new EncryptCaptureFileJob().DoEncryptCaptureDivisionTests(divisionDirectory, ref encrypted);
            Assert.Equal(1, encrypted);
            // A single file left: the plain .dat is replaced by the .enc, not kept beside it.
            var encryptedFile = Assert.Single(Directory.GetFiles(dayDirectory));
            Assert.EndsWith(".enc", encryptedFile);

            var encryptedData = new EncryptedCaptureFileData();
            using (var reader = new BinaryReader(File.OpenRead(encryptedFile)))
            {
                encryptedData.Read(reader);
            }
            encryptedData.Decrypt();
            decrypted = encryptedData.UnencryptedCaptureFileData;
            Assert.True(data.Equals(decrypted));
        }
        finally
        {
            // Removed before the upload, which needs only the decrypted data.
            store.Remove(certificate);
        }

        // uploaded, gzip-compressed, to the capture endpoint
        var (listener, baseUrl) = StartListener();
        using (listener)
        {
            CaptureServerUtility.UpdateCaptureServerUrlOverride(baseUrl, saveConfiguration: false);
            Assert.Equal(baseUrl + "hawkcaptureserver/up.ashx", CaptureServerUtility.UploadUrl);
            // Started before Upload, which blocks until the listener replies.
            var served = ServeOnce(listener, 200);
            ushort error = 0;
            Assert.True(CaptureServerUtility.Upload(decrypted, true, ref error, out _, null, null, CaptureServerUtility.SerializationFormat.Binary));
            var received = new CaptureFileData();
            using (var reader = new BinaryReader(new MemoryStream(await served)))
            {
                received.Read(reader);
            }
            // The server receives a capture equal to the one written.
            Assert.True(data.Equals(received));
        }
    }

    [Fact]
    public void DecryptSkipsACaptureCertificateWithoutAPrivateKey()
    {
        // the newest capture certificate holds only the public key; the older one that encrypted the data is tried next
        using var certificate = CaptureCertificate(2);
        using var newer = CaptureCertificate(10);
        using var publicOnly = X509CertificateLoader.LoadCertificate(newer.Export(X509ContentType.Cert));
        var data = NewCapture();
        var encrypted = new EncryptedCaptureFileData();
        // Encrypted with the public part of the shorter-lived certificate, whose private key can
        // decrypt it.
        Assert.True(encrypted.Encrypt(data.ConvertToByteArray(), certificate.Export(X509ContentType.Cert)));
        var stream = new MemoryStream();
        encrypted.Write(new BinaryWriter(stream));

        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(certificate);
        // Both are in the store; decryption must pass over publicOnly and use the other.
        store.Add(publicOnly);
        try
        {
            var encryptedData = new EncryptedCaptureFileData();
            using (var reader = new BinaryReader(new MemoryStream(stream.ToArray())))
            {
                encryptedData.Read(reader);
            }
            encryptedData.Decrypt();
            Assert.True(data.Equals(encryptedData.UnencryptedCaptureFileData));
        }
        finally
        {
            store.Remove(publicOnly);
            store.Remove(certificate);
        }
    }

    // a self-signed "capture" certificate with its private key, valid from yesterday until validDays from now
    private static X509Certificate2 CaptureCertificate(int validDays)
    {
        // Valid from a day back, so it is already valid. PersistKeySet keeps the private key
        // usable once the certificate is added to a store.
        using var rsa = RSA.Create(2048);
        using var generated = new CertificateRequest("CN=hawk capture test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(validDays));
        return X509CertificateLoader.LoadPkcs12(generated.Export(X509ContentType.Pfx), null, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
    }

    [Fact]
    public async Task FailedUploadsSayWhetherARetryMayHelp()
    {
        var (listener, baseUrl) = StartListener();
        using (listener)
        {
            var url = baseUrl + "hawkcaptureserver/up.ashx";
            ushort error = 0;
            var served = ServeOnce(listener, 503);
            // A 503 is reported in error and counts as retryable.
            Assert.False(CaptureServerUtility.Upload(NewCapture(), false, ref error, out var allowRepeat, null, url, CaptureServerUtility.SerializationFormat.Binary));
            await served;
            Assert.Equal(503, error);
            Assert.True(allowRepeat);

            served = ServeOnce(listener, 400);
            // A 400 is reported in error and counts as not retryable.
            Assert.False(CaptureServerUtility.Upload(NewCapture(), false, ref error, out allowRepeat, null, url, CaptureServerUtility.SerializationFormat.Binary));
            await served;
            Assert.Equal(400, error);
            Assert.False(allowRepeat);
        }
    }

    [Fact]
    public void CleanupDumpFileJobRemovesDayDirectoriesPastTheMinimumAge()
    {
        DumpFileUtility.DumpDirectory = Path.Combine(_root, "dumpfiles");
        // An old day folder, holding a file, past the minimum age.
        var old = Directory.CreateDirectory(Path.Combine(DumpFileUtility.DumpDirectory, "20000101")).FullName;
        File.WriteAllText(Path.Combine(old, "node_1_agent.log"), "x");
        // Today's folder is within the minimum age and stays.
        var today = Directory.CreateDirectory(Path.Combine(DumpFileUtility.DumpDirectory, DateTime.UtcNow.ToString("yyyyMMdd"))).FullName;
        // A folder whose name is not a date is left in place.
        var other = Directory.CreateDirectory(Path.Combine(DumpFileUtility.DumpDirectory, "keep")).FullName;

        Assert.True(CleanupDumpFileJob.Init().DoWork());

        Assert.False(Directory.Exists(old));
        Assert.True(Directory.Exists(today));
        Assert.True(Directory.Exists(other));
    }
}
