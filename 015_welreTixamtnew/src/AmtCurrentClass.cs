/*
 * Reports an event to a TCP listener on the local machine at port 10001. Send serialises this
 * object to JSON and places that text in the Data string of a TcpEventClass tagged AmtEvent. It
 * then serialises that wrapper again, writes it as ASCII and reads one reply of up to 256 bytes.
 * Any failure, including no listener on the port, is swallowed.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace welreTix.amtnew
{
    public class AMTCurrentClass
    {
        public bool From { get; set; }
        public EventClass Type { get; set; }
        public string Data { get; set; }

        public void Send()
        {
            try
            {
                TcpClient tcpClient = new TcpClient("127.0.0.1", 10001);
            Byte[] data;
            // Data holds JSON nested as a string inside the outer JSON, so a receiver has to
            // deserialise twice. ASCII encoding turns any non-ASCII character into '?'.
            data = Encoding.ASCII.GetBytes(JsonSerializer.Serialize(new TcpEventClass() { TcpEnum = TcpEventEnum.AmtEvent, Data = JsonSerializer.Serialize(this) }));
            NetworkStream stream = tcpClient.GetStream();
            stream.Write(data, 0, data.Length);
            data = new Byte[256];
            // Read blocks until the listener writes or closes the connection. The reply stays in
            // responseData, and Send returns nothing.
            Int32 bytes = stream.Read(data, 0, data.Length);
            string responseData = Encoding.ASCII.GetString(data, 0, bytes);
            stream.Close();
            tcpClient.Close();
            }
            catch
            {
                
            }
            
        }
    }


    public class TcpEventClass
    {
        public TcpEventEnum TcpEnum { get; set; }
        public string Data { get; set; }

    }
}
