/*
 * Carries a gateway URL with device, task and basic-device ids and the session kind.
 */
using System;
using System.Security.Cryptography;
using welreTix.RemoteHelper.Enums;

namespace welreTix.RemoteHelper.Classes.SignalClasses;

public class AssignGateway
{
 public string Url { get; set; }
 public Guid DeviceId { get; set; }
 public Guid TaskId { get; set; }
 public SessionsEnum Session { get; set; }
 public Guid BasicDeviceId { get; set; }
}
