using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using drarenix.PCList.Classes;
using drarenix.PCList.Database;
using Xunit;

namespace PCList.Tests.Core;

public sealed class AliveCheckAndScanTests : CoreDatabase
{
    /// <summary>Answers every connection on 127.0.4.1:80 with an empty HTTP 200 until disposed.</summary>
    private static TcpListener StartWebServer()
    {
        var listener = new TcpListener(IPAddress.Parse("127.0.4.1"), 80);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                using var client = await listener.AcceptTcpClientAsync();
                var stream = client.GetStream();
                await stream.ReadAsync(new byte[4096]);
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
            }
        });
        return listener;
    }

    [Fact]
    public async Task An_alive_check_round_marks_the_answering_device_online_and_the_silent_one_offline()
    {
        var listener = StartWebServer();
        try
        {
            DeviceListManager.AddDeviceOrUpdate(new NetworkDevice { Name = "web", IPAddress = "127.0.4.1", AliveCheckMethod = NetworkDeviceAliveCheck.http }, out var web);
            DeviceListManager.AddDeviceOrUpdate(new NetworkDevice { Name = "silent", IPAddress = "127.0.4.2", AliveCheckMethod = NetworkDeviceAliveCheck.http }, out var silent);
            var progress = new List<(int, int)>();
            int rounds = 0;
            Action<int, int, string> onProgress = (current, total, _) => { lock (progress) progress.Add((current, total)); };
            Action onRound = () => rounds++;
            AliveCheck.ProgressChanged += onProgress;
            AliveCheck.RoundCompleted += onRound;
            try
            {
                await AliveCheck.RunRoundAsync();

                Assert.Equal(NetworkDeviceStatus.Online, web.Status);
                Assert.NotNull(web.LastResponseTimeMs);
                Assert.Equal(NetworkDeviceStatus.Offline, silent.Status);
                Assert.Null(silent.LastResponseTimeMs);
                Assert.Equal([(1, 2), (2, 2)], progress.OrderBy(p => p.Item1));

                // With a group tab active, only its members are checked.
                var group = new DeviceGroup { Name = "silent only" };
                DeviceGroupManager.AddGroup(group);
                DeviceGroupManager.AddDeviceToGroup(silent.DBID, group.DBID);
                AliveCheck.ActiveGroupId = group.DBID;
                web.Status = NetworkDeviceStatus.Unknown;
                await AliveCheck.RunRoundAsync();
                Assert.Equal(NetworkDeviceStatus.Unknown, web.Status);
                Assert.Equal(2, rounds);

                // A rule-based group's members are the devices its rules match.
                var ruled = new DeviceGroup { Name = "web by rule", GroupType = DeviceGroupType.RuleBased };
                DeviceGroupManager.AddGroup(ruled);
                DeviceGroupManager.SetRules(ruled.DBID, [new GroupRule { Field = GroupRuleField.Name, Operator = GroupRuleOperator.Equals, Value = "web" }]);
                AliveCheck.ActiveGroupId = ruled.DBID;
                await AliveCheck.RunRoundAsync();
                Assert.Equal(NetworkDeviceStatus.Online, web.Status);
            }
            finally
            {
                AliveCheck.ProgressChanged -= onProgress;
                AliveCheck.RoundCompleted -= onRound;
            }
        }
        finally
        {
            listener.Stop();
        }
    }

    private static byte[] Tlv(byte tag, params byte[][] parts) =>
        [tag, (byte)parts.Sum(p => p.Length), .. parts.SelectMany(p => p)];

    /// <summary>
    /// An SNMP agent on 127.0.4.3:161 answering one GET with sysDescr and ifPhysAddress.1.
    /// </summary>
    private static async Task AnswerSnmpAsync(UdpClient agent)
    {
        var request = await agent.ReceiveAsync();
        byte[] data = request.Buffer;
        int pdu = Array.IndexOf(data, (byte)0xA0);
        byte[] requestId = Tlv(0x02, data[(pdu + 4)..(pdu + 4 + data[pdu + 3])]);
        byte[] varBinds = Tlv(0x30,
            Tlv(0x30, Tlv(0x06, [0x2B, 6, 1, 2, 1, 1, 1, 0]), Tlv(0x04, Encoding.ASCII.GetBytes("HP LaserJet printer"))),
            Tlv(0x30, Tlv(0x06, [0x2B, 6, 1, 2, 1, 2, 2, 1, 6, 1]), Tlv(0x04, [0x02, 0, 0, 0, 0, 0x03])));
        byte[] response = Tlv(0x30, [2, 1, 1], Tlv(0x04, Encoding.ASCII.GetBytes("public")),
            Tlv(0xA2, requestId, [2, 1, 0], [2, 1, 0], varBinds));
        await agent.SendAsync(response, request.RemoteEndPoint);
    }

    [Fact]
    public async Task A_scan_of_a_loopback_range_adds_each_answering_address_once_with_what_SNMP_tells()
    {
        using var agent = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.4.3"), 161));
        var listener = StartWebServer();
        var snmp = AnswerSnmpAsync(agent);
        try
        {
            var progress = new List<string>();
            var options = new ScanOptions
            {
                NetworkAdapter = NetworkInterface.GetAllNetworkInterfaces().First(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback),
                StartAddress = IPAddress.Parse("127.0.4.1"),
                EndAddress = IPAddress.Parse("127.0.4.3"),
                Method = ScanMethod.Ping | ScanMethod.Http | ScanMethod.Snmp,
                SnmpCommunity = "public",
                DNSServerOverride = "127.0.4.9"
            };

            await NetworkScanner.Scan(options, found =>
            {
                DeviceListManager.AddDeviceOrUpdate(found, out var live);
                return live;
            }, new SyncProgress(progress));

            Assert.Equal(["127.0.4.1", "127.0.4.2", "127.0.4.3"], DeviceListManager.Devices.Select(d => d.IPAddress).Order());
            Assert.All(DeviceListManager.Devices, d => Assert.Equal(NetworkDeviceStatus.Online, d.Status));
            Assert.Equal(NetworkDeviceAliveCheck.Ping | NetworkDeviceAliveCheck.http,
                DeviceListManager.Devices.Single(d => d.IPAddress == "127.0.4.1").AliveCheckMethod);
            await snmp;
            var printer = DBConn.CreateNew().KnownDevices.Single(d => d.IPAddress == "127.0.4.3");
            Assert.Equal(("02:00:00:00:00:03", NetworkDeviceType.Printer), (printer.MACAddress, printer.DeviceType));
            Assert.True(printer.AliveCheckMethod.HasFlag(NetworkDeviceAliveCheck.SNMP));
            Assert.Equal(3, DBConn.CreateNew().KnownDevices.Count());
            Assert.Equal("Scan complete.", progress.Last());
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public async Task Started_rounds_run_while_the_setting_is_on()
    {
        DeviceListManager.AddDeviceOrUpdate(new NetworkDevice { Name = "silent", IPAddress = "127.0.4.2", AliveCheckMethod = NetworkDeviceAliveCheck.http }, out var silent);
        drarenix.PCList.SQLBasedSettings.Current.AliveCheckEnabled = true;
        var round = new TaskCompletionSource();
        Action onRound = () => round.TrySetResult();
        AliveCheck.RoundCompleted += onRound;
        AliveCheck.Start();
        try
        {
            await round.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(NetworkDeviceStatus.Offline, silent.Status);
        }
        finally
        {
            AliveCheck.Stop();
            AliveCheck.RoundCompleted -= onRound;
        }
    }

    private sealed class SyncProgress(List<string> messages) : IProgress<(int current, int total, string message)>
    {
        public void Report((int current, int total, string message) value)
        {
            lock (messages) messages.Add(value.message);
        }
    }
}
