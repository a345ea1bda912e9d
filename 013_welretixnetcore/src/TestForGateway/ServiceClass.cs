namespace welreTix.netcore.TestForGateway;

public class ServiceClass
{
    public string? Name { get; set; }

    ///if null not check
    public bool? Found { get; set; }

    public Guid DeviceId { get; set; }

    public string Type { get; set; }

    public string Ip { get; set; }

    public string MacAddress { get; set; }
}
