using System.Net;
using Columbus.Models;
using Dasync.Collections;
using Serilog;

namespace Columbus.Tests;

public class DiscoveryTests : IClassFixture<SnmpAgents>
{
    // The /24 of this broadcast address is 127.0.0.1-254: loopback only.
    private static readonly IPAddress Loopback = IPAddress.Parse("127.0.0.255");
    private static readonly ILogger Logger = new LoggerConfiguration().CreateLogger();

    /// <summary>
    /// Turns on both authentication and privacy. Only the authentication password can be
    /// overridden, so a test can pass a wrong one while the other settings stay valid.
    /// </summary>
    private static SNMPSettings V3(string user, string hash, string encryption, string authPassword = "authpass123") => new()
    {
        Username = user,
        IsAuthenticationEnabled = true,
        Hash = hash,
        AuthenticationPassword = authPassword,
        IsPrivacyEnabled = true,
        Encryption = encryption,
        PrivacyPassword = "privpass123",
        Timeout = 2000
    };

    private static async Task<List<NetworkDeviceInfo>> Discover(SNMPSettings settings)
    {
        ISNMPDiscoveryService service = settings.IsV1V2 ? new SNMPV1DiscoveryService(Logger) : new SNMPV3DiscoveryService(Logger);
        var devices = new List<NetworkDeviceInfo>();
        // Devices arrive as an async stream, and the callback only appends each one as it comes.
        await service.DiscoverAllAsync(Loopback, settings, CancellationToken.None).ForEachAsync(device =>
        {
            devices.Add(device);
            return Task.CompletedTask;
        });
        return devices.OrderBy(d => d.IPAddress).ToList();
    }

    private static void AssertBothAgents(List<NetworkDeviceInfo> devices)
    {
        // Assert.Collection fails unless there are exactly two devices. Assert.Equivalent compares
        // only the properties listed in each expected object.
        Assert.Collection(devices,
            d => Assert.Equivalent(new { IPAddress = "127.0.0.1", ModelName = "Model One", HostName = "host-one", SerialNumber = "SN-0001", IsWifiSupported = true }, d),
            d => Assert.Equivalent(new { IPAddress = "127.0.0.2", ModelName = "Model Two", HostName = "host-two", SerialNumber = "SN-0002", IsWifiSupported = false }, d));
    }

    [Fact]
    public async Task V1FindsBothAgentsWithModelHostSerialAndWifi() =>
        AssertBothAgents(await Discover(new SNMPSettings { IsV1V2 = true, ReadCommunity = "public" }));

    [Fact]
    public async Task V3FindsBothAgentsWithSha256Aes() =>
        AssertBothAgents(await Discover(V3("sha256aes", "sha256", "aes")));

    [Fact]
    public async Task WrongCommunityFindsNothingAndLeavesNoSocketOpen()
    {
        // Counts this process's open sockets on Linux: entries in /proc/self/fd whose link target
        // starts with "socket:". Entries that are not links have a null target and are not
        // counted.
        static int OpenSockets() => new DirectoryInfo("/proc/self/fd").GetFileSystemInfos().Count(fd => fd.LinkTarget?.StartsWith("socket:") == true);
        var before = OpenSockets();
        // Both agents drop a request with a community they don't know, so both probes time out.
        Assert.Empty(await Discover(new SNMPSettings { IsV1V2 = true, ReadCommunity = "private" }));
        // The pause gives closed sockets time to leave the fd table before the recount. "<=" also
        // allows other sockets to close in the meantime.
        await Task.Delay(200);
        Assert.True(OpenSockets() <= before);
    }

    [Fact]
    public async Task WrongPasswordFindsNothing() =>
        Assert.Empty(await Discover(V3("sha256aes", "sha256", "aes", "wrongpass1")));

    [Fact]
    public async Task V3FindsBothAgentsWithMd5Des() =>
        AssertBothAgents(await Discover(V3("md5des", "md5", "des")));

    [Fact]
    public async Task V3FindsBothAgentsWithOwnSha224Provider() =>
        AssertBothAgents(await Discover(V3("sha224aes", "sha224", "aes")));
}
