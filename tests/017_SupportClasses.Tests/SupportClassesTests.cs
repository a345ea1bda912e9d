using welreTix.netcore.Data.ObjectConverter;
using welreTix.SupportClasses;

public class SupportClassesTests
{
    [Fact]
    public void PortTable_ReadsServicesLines_AndSkipsTheRest()
    {
        string path = Path.Combine(Path.GetTempPath(), $"services-{Guid.NewGuid():N}");
        File.WriteAllLines(path, new[]
        {
            "# Network services, Internet style",
            "",
            "ssh\t\t22/tcp\t\t\t\t# SSH Remote Login Protocol",
            "http\t\t80/tcp\t\twww\t\t# WorldWideWeb HTTP",
            "domain\t\t53/udp",
            "sctp-svc\t9/sctp",
            "broken\t\tnoport/tcp",
            "odd\t\t7/xyz",
        });
        try
        {
            var ports = new PortsNameConverter();

            Assert.True(ports.Load(path));

            Assert.Equal(new[] { "ssh", "http", "domain", "sctp-svc" }, ports.Infos.Select(x => x.Service));
            PortLookupInfo http = ports.Infos[1];
            Assert.Equal(80, http.Number);
            Assert.Equal(Protocol.Tcp, http.Protocol);
            Assert.Equal("WorldWideWeb HTTP", http.Description);
            Assert.Equal(new[] { "www" }, http.Match);
            Assert.Equal(Protocol.Udp, ports.Infos[2].Protocol);
            Assert.Equal(Protocol.Sctp, ports.Infos[3].Protocol);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void PortTable_MissingFile_LoadsNothing()
    {
        var ports = new PortsNameConverter();

        Assert.False(ports.Load(Path.Combine(Path.GetTempPath(), $"missing-{Guid.NewGuid():N}")));
        Assert.Empty(ports.Infos);
    }

    [Fact]
    public void ExtractString_SplitsOnSeparator_KeepingEmptyInnerPieces()
    {
        string[] Split(string text) => MemoryUtil.ExtractString(text.AsMemory(), ',').Select(x => x.ToString()).ToArray();

        Assert.Equal(new[] { "a", "", "b" }, Split("a,,b,"));
        Assert.Equal(new[] { "x" }, Split("x"));
        Assert.Empty(Split(""));
    }
}
