/*
 * Request payload with two lists of devices to watch. DeviceToWatch carries plain links, while
 * DeviceWithServicenToWatch carries ServiceRequests entries; each entry has a link, a type, users
 * and ServiceData items.
 */
using welreTix.netcore.Enum;
using System;
using System.Collections.Generic;

namespace welreTix.netcore.Data;

public class ServiceRequest
{
    public List<DeviceToWatch> DevicesToWatch { get; set; }

    public List<DeviceWithServicenToWatch> DevicesWithServices { get; set; }
}

public class DeviceWithServicenToWatch
{
    public Guid Id { get; set; }

    /// <summary>
    /// Ip and Mac are annotated nullable, so a device may arrive with either one absent.
    /// </summary>
    public string? Ip { get; set; }
    public string? Mac { get; set; }

    public List<ServiceRequests> Services { get; set; }
}

public class ServiceRequests
{
    public Guid Id { get; set; }

    public string Link { get; set; }

    public ArtOfProgrammingType Type { get; set; }

    public List<UserRespondData> Users { get; set; }

    public List<ServiceData> Sevices { get; set; }
}

/// <summary>
/// Keeps a name, a Value and a MustValue side by side as strings.
/// </summary>
public class ServiceData
{
    public string Name { get; set; }

    public string Value { get; set; }

    public string MustValue { get; set; }
}

public class DeviceToWatch
{
    public Guid Id { get; set; }

    public string? Ip { get; set; }

    public string? Mac { get; set; }

    public List<string> Links { get; set; }

    public List<UserRespondData> Users { get; set; }
}
