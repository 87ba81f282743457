using System.Diagnostics;
using System.Security.Cryptography;
using Xunit;

namespace Tools.Tests;

// Runs the EncryptTool program as a user would: one process per command, in a scratch directory.
public class EncryptToolTests
{
    private static (int Code, string Out) Run(string dir, params string[] args)
    {
        // The scratch directory is the working directory, so the relative file names in the
        // arguments resolve inside it.
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "EncryptTool.dll"));
        start.ArgumentList.Add("-RootDirectory=" + dir); // its log goes to dir/log
        foreach (var arg in args) start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        // Both streams are read asynchronously before waiting, so a full output pipe cannot block
        // the tool.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        Assert.True(process.WaitForExit(60000), "EncryptTool did not finish");
        return (process.ExitCode, output.Result + error.Result);
    }

    private static string NewDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "encrypttool-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // 1000 random bytes, so the ciphertext can be checked to differ from the plaintext.
        File.WriteAllBytes(Path.Combine(dir, "in.bin"), RandomNumberGenerator.GetBytes(1000));
        return dir;
    }

    [Theory]
    [InlineData("sha256", "b94d27b9934d3e08a52e52d7da7dabfac484efe37a5380ee9088f7ace2efcde9")]
    [InlineData("ripemd160", "98c615784ccb5fe5936fbc0cbe9dfdb408d92f0f")] // openssl dgst -rmd160; BouncyCastle's digest
    public void HashWritesTheDigest(string type, string digest)
    {
        var dir = NewDir();
        // -In passes the text itself; the output file holds the raw digest bytes, compared here as
        // lower-case hex.
        Assert.Equal(0, Run(dir, "-Type=" + type, "-In=hello world", "-Outfile=out.hash").Code);
        Assert.Equal(digest, Convert.ToHexStringLower(File.ReadAllBytes(Path.Combine(dir, "out.hash"))));
    }

    [Theory]
    [InlineData("rijndael")]
    [InlineData("tripledes")]
    public void SymmetricRoundTrip(string type)
    {
        var dir = NewDir();
        // The encrypt run writes sym.key, and the decrypt run reads the same file back.
        Assert.Equal(0, Run(dir, "-Type=" + type, "-Infile=in.bin", "-Keyfile=sym.key", "-Outfile=in.enc").Code);
        Assert.NotEqual(File.ReadAllBytes(Path.Combine(dir, "in.bin")), File.ReadAllBytes(Path.Combine(dir, "in.enc")));
        Assert.Equal(0, Run(dir, "-Decrypt=1", "-Type=" + type, "-Infile=in.enc", "-Keyfile=sym.key", "-Outfile=in.dec").Code);
        Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "in.bin")), File.ReadAllBytes(Path.Combine(dir, "in.dec")));
    }

    [Fact]
    public void RsaRoundTripWithKeyFiles()
    {
        var dir = NewDir();
        File.WriteAllText(Path.Combine(dir, "in.txt"), "secret for the public key");
        // The RSA key pair is split: rsa.key is used for decryption on its own, and rsa.pub is
        // written as a separate file.
        Assert.Equal(0, Run(dir, "-Type=rsa", "-Infile=in.txt", "-Keyfile=rsa.key", "-KeyfilePublic=rsa.pub", "-Outfile=in.enc").Code);
        Assert.True(File.Exists(Path.Combine(dir, "rsa.pub")));
        Assert.Equal(0, Run(dir, "-Decrypt=1", "-Type=rsa", "-Infile=in.enc", "-Keyfile=rsa.key", "-Outfile=in.dec").Code);
        Assert.Equal("secret for the public key", File.ReadAllText(Path.Combine(dir, "in.dec")));
    }

    [Fact]
    public void DecryptOfAFileThatIsNoCiphertextFails()
    {
        var dir = NewDir();
        Assert.Equal(0, Run(dir, "-Type=rijndael", "-Infile=in.bin", "-Keyfile=sym.key", "-Outfile=in.enc").Code);
        // Decrypting a file that was never encrypted must fail with exit code 1 and leave no
        // output file behind.
        Assert.Equal(1, Run(dir, "-Decrypt=1", "-Type=rijndael", "-Infile=in.bin", "-Keyfile=sym.key", "-Outfile=in.dec").Code);
        Assert.False(File.Exists(Path.Combine(dir, "in.dec")));
    }

    [Fact]
    public void UnknownTypeIsRefused()
    {
        // HashSHA256 is not among the short type names used above, so the tool refuses it.
        var result = Run(NewDir(), "-Type=HashSHA256", "-In=abc");
        Assert.Equal(1, result.Code);
        Assert.Contains("You must enter a valid encryption type string.", result.Out);
    }

    [Fact]
    public void DecryptWithoutInputIsRefused()
    {
        // -Decrypt without -Infile is refused before any key or file is touched.
        var result = Run(NewDir(), "-Decrypt=1", "-Type=rijndael");
        Assert.Equal(1, result.Code);
        Assert.Contains("When decrypting, you must enter an input file", result.Out);
    }
}
