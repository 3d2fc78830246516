// Stand-in for the alarm server (a server that commands devices, not here), with one simulated
// MM350 on it: speaks the server's side of the alarm protocol on 127.0.0.1:8082 and answers from
// the device's own state, which the app's commands change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace MagnuM.Host
{
    /// <summary>The simulated device, as its data file describes it.</summary>
    public class AlarmDevice
    {
        public string Imei { get; set; }
        public string SecretCode { get; set; }
        public string PersonalCode { get; set; }
        /// <summary>The state letters of the protocol; I and O take the letter after them.</summary>
        public string State { get; set; } = string.Empty;
        public string GsmRssi { get; set; }
        public string GpsSats { get; set; }
        public string Balance { get; set; }
        public string VIn { get; set; }
        public string VOut { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        /// <summary>The letters of the sensors that are off.</summary>
        public string Sensors { get; set; } = string.Empty;
        public Dictionary<string, string> SensorLevels { get; set; } = new Dictionary<string, string>();
        public List<string> Phones { get; set; } = new List<string>();
        /// <summary>Alarm event codes, oldest first; the device keeps the last 16.</summary>
        public List<int> History { get; set; } = new List<int>();

        public static AlarmDevice Load(string path) =>
            JsonSerializer.Deserialize<AlarmDevice>(File.ReadAllText(path));
    }

    public class AlarmServer
    {
        public const int Port = 8082;
        private const string StartKey = "1234567890ABCDEF";

        private readonly AlarmDevice m_device;
        private readonly DateTime m_fixTime = DateTime.UtcNow;
        private readonly string m_registry = RandomPart();

        public AlarmServer(AlarmDevice device)
        {
            m_device = device;
        }

        public void Start()
        {
            Listen(Port, client => new Session(this, client).RunAsync());
        }

        /// <summary>Serves each connection to 127.0.0.1 on the port, each on its own.</summary>
        public static void Listen(int port, Func<TcpClient, Task> serve)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => serve(client));
                }
            });
        }

        private static string RandomPart()
        {
            const string chars = "abcdefghijkmnpqrstuvwxyz23456789";
            return new string(Enumerable.Range(0, 5).Select(_ => chars[RandomNumberGenerator.GetInt32(chars.Length)]).ToArray());
        }

        /// <summary>One app's connection: its key, its handshake, then its commands.</summary>
        private class Session
        {
            private readonly AlarmServer m_server;
            private readonly TcpClient m_client;
            private readonly NetworkStream m_stream;
            private string m_key = StartKey;
            private string m_code;
            private bool m_open = true;

            public Session(AlarmServer server, TcpClient client)
            {
                m_server = server;
                m_client = client;
                m_stream = client.GetStream();
            }

            private AlarmDevice Device => m_server.m_device;

            public async Task RunAsync()
            {
                using (m_client)
                {
                    var ready = RandomPart();
                    Send("RDY:" + ready);
                    m_key = SetKeyPart(m_key, ready, 2);

                    var received = new StringBuilder();
                    var buffer = new byte[4096];
                    try
                    {
                        int count;
                        while (m_open && (count = await m_stream.ReadAsync(buffer)) > 0)
                        {
                            received.Append(Encoding.UTF8.GetString(buffer, 0, count));
                            string frame;
                            while (m_open && (frame = Core.DataTransfer.NextFrame(received)) != null)
                            {
                                var message = frame.Substring(Constants.ServerMessagePrefix.Length, frame.Length - Constants.ServerMessagePrefix.Length - Constants.ServerMessageSuffix.Length);
                                if (message.Length > 0)
                                    lock (Device)
                                        Apply(Decrypt(message, m_key));
                            }
                        }
                    }
                    catch (IOException)
                    {
                    }
                    catch (CryptographicException)
                    {
                        // Not our key: the app's side of the handshake went wrong.
                    }
                }
            }

            private void Apply(string message)
            {
                var at = message.IndexOfAny(new[] { '=', ':', '#' });
                var command = at < 0 ? message : message.Substring(0, at);
                var value = at < 0 ? string.Empty : message.Substring(at + 1);

                switch (command)
                {
                    case "ID":
                        var imei = value.Split(';').Select(p => p.Split(':')).FirstOrDefault(p => p[0] == "IMEI")?.ElementAtOrDefault(1);
                        if (imei != Device.Imei)
                        {
                            Close("NOCLIENT");
                            return;
                        }
                        Send("REGISTER:" + m_server.m_registry);
                        Send("CONNECT");
                        m_key = SetKeyPart(m_key, m_server.m_registry, 1);
                        break;
                    case "CODE":
                        m_code = value;
                        break;
                    case "IMEI":
                        m_key = SetKeyPart(m_key, Device.SecretCode, 0);
                        if (m_code != Device.PersonalCode)
                        {
                            Close("WRONGCODE");
                            return;
                        }
                        SendDevice();
                        break;
                    case "CMD":
                        RunCommand(value);
                        Send("STATE:" + Device.State);
                        break;
                    case "SENSORS":
                        Device.Sensors = value;
                        Send("SENSORS:" + value);
                        break;
                    case "SENS_SHOCK_W":
                    case "SENS_SHOCK_M":
                    case "SENS_TILT_W":
                    case "SENS_TILT_M":
                    case "DISTANCE":
                        var level = Math.Round(double.Parse(value.Replace(',', '.'), CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
                        Device.SensorLevels[command] = level;
                        Send(command + ":" + level);
                        break;
                    default:
                        if (command.StartsWith("PHONE") && int.TryParse(command.Substring(5), out var number) && number >= 1 && number <= 7)
                        {
                            while (Device.Phones.Count < 7)
                                Device.Phones.Add(string.Empty);
                            Device.Phones[number - 1] = value;
                            Send(command + ":" + value);
                        }
                        break;
                }
            }

            /// <summary>What the device reports once the app is let in.</summary>
            private void SendDevice()
            {
                Send("MODEL:MM350");
                Send("STATE:" + Device.State);
                Send("GSM_RSSI:" + Device.GsmRssi);
                Send("GPS_SATS:" + Device.GpsSats);
                Send("BALANCE:" + Device.Balance);
                Send("V_OUT:" + Device.VOut);
                Send("V_IN:" + Device.VIn);
                Send("GPS:" + Device.Latitude + "," + Device.Longitude);
                Send("GPS_TS:" + new DateTimeOffset(m_server.m_fixTime).ToUnixTimeSeconds());
                Send("SENSORS:" + Device.Sensors);
                foreach (var level in Device.SensorLevels)
                    Send(level.Key + ":" + level.Value);
                for (int i = 0; i < Device.Phones.Count; i++)
                    Send("PHONE" + (i + 1) + ":" + Device.Phones[i]);
                Send("PANIC:" + Panic());
            }

            /// <summary>
            /// The device's ring of the last 16 events: the slot it writes next, then every slot,
            /// FF where there is none yet.
            /// </summary>
            private string Panic()
            {
                var slots = Enumerable.Repeat(0xFF, 16).ToArray();
                for (int i = 0; i < Device.History.Count; i++)
                    slots[i % 16] = Device.History[i];
                return (Device.History.Count % 16).ToString("X2") + string.Concat(slots.Select(s => s.ToString("X2")));
            }

            private void RunCommand(string code)
            {
                var tokens = StateTokens(Device.State);
                switch (code)
                {
                    case "01": tokens.Add("F"); break;
                    case "03": tokens.Remove("F"); tokens.Remove("P"); break;
                    case "05": tokens.Remove("P"); break;
                    case "06": Device.History.Clear(); Send("PANIC:" + Panic()); break;
                    case "09": tokens.Add("B"); break;
                    case "13": tokens.Add("O1"); break;
                    case "14": tokens.Add("O2"); break;
                    case "16": tokens.Remove("O1"); break;
                    case "17": tokens.Remove("O2"); break;
                    case "24": tokens.Add("P"); break;
                }
                Device.State = string.Concat(tokens.Distinct());
            }

            private static List<string> StateTokens(string state)
            {
                var tokens = new List<string>();
                for (int i = 0; i < state.Length; i++)
                {
                    var twoLetters = (state[i] == 'I' || state[i] == 'O') && i + 1 < state.Length;
                    tokens.Add(state.Substring(i, twoLetters ? 2 : 1));
                    if (twoLetters)
                        i++;
                }
                return tokens;
            }

            private void Close(string message)
            {
                Send(message);
                m_open = false;
            }

            private void Send(string message)
            {
                var frame = Encoding.UTF8.GetBytes(Constants.ServerMessagePrefix + Encrypt(message, m_key) + Constants.ServerMessageSuffix);
                m_stream.Write(frame, 0, frame.Length);
            }
        }

        /// <summary>The protocol's key: three parts in place of the start key's, short parts padded.</summary>
        private static string SetKeyPart(string key, string part, int number)
        {
            part = part.PadRight(number == 0 ? 6 : 5, Constants.FillingKeyVoids[0]);
            switch (number)
            {
                case 0: return part + key.Substring(6);
                case 1: return key.Substring(0, 6) + part + key.Substring(11, 5);
                default: return key.Substring(0, 11) + part;
            }
        }

        private static Aes Cipher(string key)
        {
            var bytes = new byte[16];
            var text = Encoding.UTF8.GetBytes(key);
            Array.Copy(text, bytes, Math.Min(16, text.Length));
            var aes = Aes.Create();
            aes.Key = bytes;
            return aes;
        }

        private static string Encrypt(string message, string key)
        {
            using (var aes = Cipher(key))
                return Convert.ToBase64String(aes.EncryptEcb(Encoding.UTF8.GetBytes(message), PaddingMode.PKCS7));
        }

        private static string Decrypt(string message, string key)
        {
            using (var aes = Cipher(key))
                return Encoding.UTF8.GetString(aes.DecryptEcb(Convert.FromBase64String(message), PaddingMode.PKCS7));
        }
    }
}
