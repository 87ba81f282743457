using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Text;
using Services.Tests;
using Xunit;

namespace DeployEng.Tests;

/// <summary>
/// The DeployEng program (DeployEng + MivoRia.Agent.Services.DeployEng.Library on the
/// MivoRia.Agent.Services.MicroserviceProcess host) run as a user runs it, with its sockets, locator scripts, installer
/// store (versions directory) and node directory in a temporary directory through its policies.
/// <see cref="FakeCommEng"/> plays the CommEng. The node package is a small .rpm (rpmbuild) that installs snsvctest,
/// which prints its version for "snsvctest -v".
/// Needs the Debian packages rpm, rpm2cpio and cpio.
/// </summary>
public class DeployEngTests : IDisposable
{
    /// <summary>
    /// The script and package names are built from this version, and the install output is matched
    /// against it.
    /// </summary>
    private const string Version = "1.2.3.4";
    private const string ScriptName = "meldaLor_HawkSyntheticNodeService_" + Version + ".prod.Release.json";
    private const string PackageName = "meldaLor_HawkSyntheticNodeService_" + Version + ".prod.Release.rpm";
    /// <summary>
    /// The limit for each wait on a message or on process output.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
    private static readonly string DeployEngDll = Path.Combine(ServiceProcess.BinDir("DeployEng"), "DeployEng.dll");

    /// <summary>
    /// A fresh temporary root for each test instance; Dispose deletes it.
    /// </summary>
    private readonly string _tmp = Directory.CreateTempSubdirectory("deployeng-").FullName;
    private readonly List<IDisposable> _peers = new();
    private FakeCommEng _fake;

    /// <summary>
    /// Created only on first use, so the test that runs the real CommEng never starts the fake.
    /// </summary>
    private FakeCommEng _commEng => _fake ??= Peer(new FakeCommEng(_tmp));

    /// <summary>
    /// Registers a peer to be disposed before the temporary root is deleted.
    /// </summary>
    private T Peer<T>(T peer) where T : IDisposable
    {
        _peers.Add(peer);
        return peer;
    }

    private string Dir(string name) => Path.Combine(_tmp, name);

    /// <summary>
    /// The socket prefix under the temporary root lets DeployEng meet the CommEng there. The
    /// script, version store and node directories all lie under it too.
    /// </summary>
    private ServiceProcess StartDeployEng() => new(DeployEngDll, new Dictionary<string, string>
    {
        ["SocketTransport_EndpointPathPrefix"] = _tmp + "/",
        ["DeployEng_LocatorScriptsDirectoryPosix"] = Dir("scripts"),
        ["DeployEng_ApplicationInstallDirectoryVersionsPosix"] = Dir("versions"),
        ["DeployEng_HawkSyntheticNodeServiceDirectoryPosix"] = Dir("node"),
    });

    /// <summary>A locator script whose install_agent action names the package at a URL (CommEng fetches it).</summary>
    private static byte[] LocatorScript(string packageBaseUrl = "http://127.0.0.1:8081/autoinstallpublishingserver", string package = PackageName, string moreParameters = "") => Encoding.UTF8.GetBytes($$"""
        {"signature": "", "directives": {
          "nodes": {"include": ["{{Environment.MachineName}}"]},
          "platforms": {"Linux": {"actions": [{"id": "install_agent", "name": "install node",
            "parameters": [{"urls": ["{{packageBaseUrl}}/{{package}}"]{{moreParameters}}}]}]} } } }
        """);

    /// <summary>Builds the node package: an .rpm holding node/snsvctest, which prints the version.</summary>
    private byte[] BuildPackage()
    {
        // This is rpmbuild's _topdir; the single built .rpm is found beneath it.
        var top = Dir("rpmbuild");
        var spec = Path.Combine(_tmp, "node.spec");
        // %{"{buildroot}"} yields %{buildroot}, since single braces interpolate in this string.
        // The file is packed under the absolute node directory DeployEng is given, so the install
        // puts snsvctest where the tests look.
        File.WriteAllText(spec, $"""
            Name: HawkSyntheticNodeService
            Version: {Version}
            Release: 1
            Summary: test node
            License: none
            BuildArch: noarch
            %description
            test node
            %install
            mkdir -p %{"{buildroot}"}{Dir("node")}
            printf '#!/bin/sh\necho {Version}\n' > %{"{buildroot}"}{Dir("node")}/snsvctest
            chmod 755 %{"{buildroot}"}{Dir("node")}/snsvctest
            %files
            {Dir("node")}/snsvctest
            """);
        // Standard error is read to the end before WaitForExit, so a full pipe cannot stall
        // rpmbuild.
        using var p = Process.Start(new ProcessStartInfo("rpmbuild", $"-bb --quiet --define \"_topdir {top}\" {spec}") { RedirectStandardError = true })!;
        var errors = p.StandardError.ReadToEnd();
        p.WaitForExit();
        Assert.True(p.ExitCode == 0, "rpmbuild failed: " + errors);
        return File.ReadAllBytes(Directory.GetFiles(top, "*.rpm", SearchOption.AllDirectories).Single());
    }

    [Fact]
    public void LocatorScript_DownloadsPackageThroughCommEng_AndInstallsNode()
    {
        var package = BuildPackage();
        using var deployEng = StartDeployEng();
        var subscription = _commEng.Receive("SubscribeToLocatorScriptsMessage", Wait);
        // With nothing installed, DeployEng subscribes from version 0.0.0.0.
        Assert.Equal("0.0.0.0", subscription["CurrentLocatorVersionString"]!.GetValue<string>());

        _commEng.SendLocatorScript(ScriptName, LocatorScript());
        var request = _commEng.Receive("RequestContentMessage", Wait);
        Assert.EndsWith(PackageName, request["ProviderEndpoints"]![0]!.GetValue<string>());
        // The content reply is matched to the request by its MessageId.
        _commEng.SendContent(request["MessageId"]!["Value"]!.GetValue<string>(), PackageName, package);

        Assert.True(deployEng.WaitForOutput($"installed version {Version}", Wait), deployEng.Output);
        Assert.True(File.Exists(Path.Combine(Dir("scripts"), ScriptName)));
        // The stored package must equal the bytes served.
        Assert.Equal(package, File.ReadAllBytes(Path.Combine(Dir("versions"), PackageName)));
        Assert.True(File.Exists(Path.Combine(Dir("node"), "snsvctest")));
    }

    [Fact]
    public void LaterLocatorScript_IsTakenOnceInstallEnds_AndItsFailedDownloadIsNotStored()
    {
        var package = BuildPackage();
        using var deployEng = StartDeployEng();
        _commEng.Receive("SubscribeToLocatorScriptsMessage", Wait);

        // a script carries each parameter as a list, the package signature too
        _commEng.SendLocatorScript(ScriptName, LocatorScript(moreParameters: ", \"packagesignature\": [\"3f2a9c\"]"));
        var request = _commEng.Receive("RequestContentMessage", Wait);
        _commEng.SendContent(request["MessageId"]!["Value"]!.GetValue<string>(), PackageName, package);
        Assert.True(deployEng.WaitForOutput($"installed version {Version}", Wait), deployEng.Output);

        // The next version, sent only once the first install has ended.
        const string later = "meldaLor_HawkSyntheticNodeService_1.2.3.5.prod.Release";
        _commEng.SendLocatorScript(later + ".json", LocatorScript(package: later + ".rpm"));
        request = _commEng.Receive("RequestContentMessage", Wait);
        // An HTML error body with status 404; the download must count as failed.
        _commEng.SendContent(request["MessageId"]!["Value"]!.GetValue<string>(), later + ".rpm", Encoding.UTF8.GetBytes("<html>Error response</html>"), "404 File not found");
        Assert.True(deployEng.WaitForOutput($"download {later}.rpm failed: 404 File not found", Wait), deployEng.Output);
        // The failed download must leave nothing in the version store.
        Assert.False(File.Exists(Path.Combine(Dir("versions"), later + ".rpm")));
    }

    [Fact]
    public void LocatorScript_ForInstalledVersion_IsSkipped()
    {
        // the script and the package of this version are stored, and snsvctest -v reports it
        Directory.CreateDirectory(Dir("scripts"));
        File.WriteAllBytes(Path.Combine(Dir("scripts"), ScriptName), LocatorScript());
        Directory.CreateDirectory(Dir("versions"));
        File.WriteAllText(Path.Combine(Dir("versions"), PackageName), "not unpacked");
        Directory.CreateDirectory(Dir("node"));
        File.WriteAllText(Path.Combine(Dir("node"), "snsvctest"), $"#!/bin/sh\necho {Version}\n");
        // Execute permission lets DeployEng run snsvctest -v to read the installed version.
        File.SetUnixFileMode(Path.Combine(Dir("node"), "snsvctest"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        using var deployEng = StartDeployEng();
        var subscription = _commEng.Receive("SubscribeToLocatorScriptsMessage", Wait);
        // The subscription reports the version snsvctest prints, not 0.0.0.0.
        Assert.Equal(Version, subscription["CurrentLocatorVersionString"]!.GetValue<string>());

        _commEng.SendLocatorScript(ScriptName, LocatorScript());
        Assert.True(deployEng.WaitForOutput($"version {Version} is already installed", Wait), deployEng.Output);
    }

    [Fact]
    public void MalformedLocatorScript_IsRejectedByParser()
    {
        using var deployEng = StartDeployEng();
        _commEng.Receive("SubscribeToLocatorScriptsMessage", Wait);

        _commEng.SendLocatorScript(ScriptName, Encoding.UTF8.GetBytes("{ this is not a locator script"));
        Assert.True(deployEng.WaitForOutput("rejected: locatorDirectives is null. Verify the JSON is well-formed.", Wait), deployEng.Output);
    }

    /// <summary>
    /// The whole job: CommEng (with its config) polls the core servers
    /// stand-in (stubs/CoreServers) for the locator script DeployEng subscribed to, hands it on, and
    /// downloads the package the script names (served here) for DeployEng, which installs it.
    /// </summary>
    [Fact]
    public void WithCommEngAndStandIn_ScriptIsPublished_AndNodeIsInstalled()
    {
        var package = BuildPackage();
        using var packages = new HttpListener();
        var packagePort = FreePort();
        packages.Prefixes.Add($"http://127.0.0.1:{packagePort}/");
        packages.Start();
        // Answers one request only, whatever its path; a second fetch of the package would get no
        // reply.
        _ = Task.Run(async () =>
        {
            var context = await packages.GetContextAsync();
            context.Response.OutputStream.Write(package);
            context.Response.Close();
        });

        var standInPort = FreePort();
        Directory.CreateDirectory(Dir("data"));
        File.WriteAllBytes(Path.Combine(Dir("data"), "locator.json"), LocatorScript($"http://127.0.0.1:{packagePort}"));
        var standIn = Peer(new ServiceProcess(Path.Combine(ServiceProcess.BinDir("stubs/CoreServers"), "CoreServers.dll"),
            new Dictionary<string, string>(), standInPort.ToString(), Dir("data"), Dir("store")));
        Assert.True(standIn.WaitForOutput("listening", Wait), standIn.Output);

        var commEngDir = Dir("commeng");
        foreach (var f in Directory.GetFiles(ServiceProcess.BinDir("CommEng")))
            File.Copy(f, Path.Combine(Directory.CreateDirectory(commEngDir).FullName, Path.GetFileName(f)));
        var server = $"http://127.0.0.1:{standInPort}";
        var env = new Dictionary<string, string>
        {
            ["SocketTransport_EndpointPathPrefix"] = _tmp + "/",
            ["KestrelWebHost_HttpsListenPort"] = "0",
            ["ApplicationDirectories_ServiceDataDirectory"] = Dir("var"),
            ["CoreServers_LocatorScriptsEndpointBaseUrl"] = server + "/autoinstallpublishingserver/autoinstall.ashx",
        };
        foreach (var family in new[] { "Schedule", "Log", "Capture", "DataCenterCapture" })
            (env[$"CoreServersLists_{family}ServersList"], env[$"CoreServersLists_Current{family}Server"]) = (server, server);
        Peer(new ServiceProcess(Path.Combine(commEngDir, "CommEng.dll"), env));

        using var deployEng = StartDeployEng();
        // A longer wait, since the script reaches DeployEng only through CommEng's polling.
        Assert.True(deployEng.WaitForOutput($"installed version {Version}", TimeSpan.FromSeconds(90)), deployEng.Output);
        Assert.Contains("GET /autoinstallpublishingserver/autoinstall.ashx?a=HawkSyntheticNodeService&v=0.0.0.0", File.ReadAllText(Path.Combine(Dir("store"), "requests.log")));
        Assert.Equal(package, File.ReadAllBytes(Path.Combine(Dir("versions"), PackageName)));
        Assert.True(File.Exists(Path.Combine(Dir("node"), "snsvctest")));
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        // Peers are disposed before the root is deleted, so their processes no longer hold files
        // in it.
        foreach (var peer in _peers) peer.Dispose();
        Directory.Delete(_tmp, true);
    }
}
