using System;

namespace welreTix.RemoteHelper.Classes.SignalClasses;

/// <summary>
/// The peer's question read by LocalSignal.GetAuthQuestion.
/// </summary>
public class StandartKey
{
    public string Key { get; set; }
    public bool CanConnectCommand { get; set; }
    public string OtherIpAddress { get; set; }
    public string Url { get; set; }
    public string Host { get; set; }
}

/// <summary>
/// The peer's handshake answer read by LocalSignal.GetAnswer.
/// </summary>
public class HandshakeAnswer
{
    public DateTime TimeStamp { get; set; }
    public Guid DeviceId { get; set; }
    public string AnswerMessage { get; set; }
    public string Host { get; set; }
    public string Url { get; set; }
}
