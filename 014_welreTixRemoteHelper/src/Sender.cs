/*
 * Declares Sender with a single method, SenderInitialize, which takes a url and a port argument
 * named bort and returns null without reading either.
 */
using welreTix.RemoteHelper.Vnc;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using System.Net.WebSockets;
using System.Reflection.Metadata.Ecma335;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Channels;
using System.Drawing.Imaging;

using System.Net.NetworkInformation;
using System.Net.Sockets;

using System.Runtime.Loader;
using System.Security.Cryptography;
using System.Text.Unicode;




namespace welreTix.RemoteHelper;




    public class Sender
    {
    
        /// <summary>
        /// Every call returns null, whatever the arguments.
        /// </summary>
        public  string SenderInitialize(string url,int bort)
        {
            return null;
        }
}
