// Stand-in for UnityOSC: OSC 1.0 messages sent as UDP packets by OSCClient, and the OSCHandler
// whose client "Pd" points at the host and port of its settings, this machine by default.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.StandIn;

namespace UnityOSC {

    public sealed class OSCMessage {
        public string Address { get; }
        public List<object> Data { get; } = new List<object>();

        public OSCMessage(string address, object value) {
            Address = address;
            Data.Add(value);
        }

        // The address, the type tags and the arguments, each padded to four bytes, numbers big-endian.
        public byte[] BinaryData {
            get {
                var bytes = new List<byte>();
                var tags = new StringBuilder(",");
                var args = new List<byte>();
                foreach (object value in Data) {
                    switch (value) {
                        case float f: tags.Append('f'); args.AddRange(BigEndian(BitConverter.SingleToInt32Bits(f))); break;
                        case int i: tags.Append('i'); args.AddRange(BigEndian(i)); break;
                        case string s: tags.Append('s'); args.AddRange(Padded(s)); break;
                        default: throw new NotSupportedException("OSC argument of type " + value?.GetType());
                    }
                }
                bytes.AddRange(Padded(Address));
                bytes.AddRange(Padded(tags.ToString()));
                bytes.AddRange(args);
                return bytes.ToArray();
            }
        }

        static byte[] BigEndian(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        static byte[] Padded(string s) {
            byte[] text = Encoding.ASCII.GetBytes(s);
            var padded = new byte[(text.Length / 4 + 1) * 4];
            Array.Copy(text, padded, text.Length);
            return padded;
        }
    }

    public sealed class OSCClient {
        readonly UdpClient udp = new UdpClient();
        readonly IPEndPoint endPoint;

        public OSCClient(IPAddress address, int port) {
            endPoint = new IPEndPoint(address, port);
        }

        public IPAddress ClientIPAddress => endPoint.Address;
        public int Port => endPoint.Port;

        public void Send(OSCMessage message) {
            byte[] data = message.BinaryData;
            udp.Send(data, data.Length, endPoint);
        }

        public void Close() => udp.Close();
    }
}

public sealed class OSCHandler {
    // Where the client "Pd" sends: HORIZONS_OSC_HOST and HORIZONS_OSC_PORT, else this machine.
    public static string PdHost { get; set; }
    public static int PdPort { get; set; }

    static OSCHandler instance;
    readonly Dictionary<string, UnityOSC.OSCClient> clients = new Dictionary<string, UnityOSC.OSCClient>();

    static OSCHandler() {
        World.ResetStatics += Clear;
        Clear();
    }

    public static OSCHandler Instance => instance ??= new OSCHandler();

    public void Init() {
        if (clients.ContainsKey("Pd")) return;
        IPAddress address = Dns.GetHostAddresses(PdHost)[0];
        clients["Pd"] = new UnityOSC.OSCClient(address, PdPort);
    }

    public void SendMessageToClient<T>(string clientId, string address, T value) {
        if (!clients.TryGetValue(clientId, out UnityOSC.OSCClient client)) {
            Debug.LogError("OSC client " + clientId + " doesn't exist");
            return;
        }
        client.Send(new UnityOSC.OSCMessage(address, value));
    }

    static void Clear() {
        if (instance != null) foreach (UnityOSC.OSCClient c in instance.clients.Values) c.Close();
        instance = null;
        PdHost = Environment.GetEnvironmentVariable("HORIZONS_OSC_HOST") ?? IPAddress.Loopback.ToString();
        PdPort = int.TryParse(Environment.GetEnvironmentVariable("HORIZONS_OSC_PORT"), out int port) ? port : 9000;
    }
}
