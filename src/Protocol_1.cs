/*
 * Implements one alarm-system protocol over an encrypted text channel: it opens the transport,
 * runs a handshake that assembles a 16-character session key from server and stored parts, then
 * decodes server messages into state, sensor, battery, GPS, phone and history fields of the bound
 * IAlarmSystem. Outgoing commands are built as "NAME=params" strings, encrypted with the current
 * key and sent. Incoming text is stripped, decrypted, split into command and parameter, and
 * dispatched by ApplyServerMess. ConnectAsync returns a task that stays pending until a handshake
 * outcome message fires the stored callback. Reconnect resets the key and retries, and Disconnect
 * detaches all handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace MagnuM
{
    public class Protocol_1 : IProtocol
    {
        #region Members

        private static readonly string m_separator = ":";
        /// <summary>
        /// Created fresh on each ConnectAsync call; it both encrypts outgoing text and decrypts
        /// incoming text with m_cryptoKey.
        /// </summary>
        private ICryptoService m_cryptoProvider;
        private IDataTransfer m_dataTranfer;
        private IStorage m_storage;
        private IAlarmSystem m_sys;
        private Action<EProtocolConnectionState> _callback;
        /// <summary>
        /// Set only by Disconnect and cleared by ConnectAsync; while true, Reconnect does not touch
        /// the transport.
        /// </summary>
        private bool m_disconnect;
        /// <summary>
        /// Sixteen characters in three slots that SetKeyPart overwrites: characters 0–5, 6–10 and
        /// 11–15. Every send and receive uses whatever the key holds at that moment.
        /// </summary>
        private string m_cryptoKey;
        /// <summary>
        /// Counts REGISTERTIMEOUT retries within one connection attempt; ConnectAsync and the fifth
        /// timeout reset it to zero.
        /// </summary>
        private int _tryConnectingCounter;
        /// <summary>
        /// Index of the next phone to send during a SavePhones sequence; -1 means no sequence is
        /// running, and the next SavePhones starts from the last phone.
        /// </summary>
        private int _curPhoneIndex = -1;
        #endregion Members

        public Protocol_1()
        { }
        #region Props

        public EProtocol Protocol => EProtocol.MagnuM8;

        EProtocolState _State;
        public EProtocolState State
        {
            get { return _State; }
            // Notifies only on a real change, so assigning the same state twice raises
            // PropertyChanged once.
            private set
            {
                if (value == _State)
                    return;

                _State = value;
                OnPropertyChanged();
            }
        }

        #endregion Props
             
        #region IProtocol implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Resolves only when a server message calls DoCallback (MODEL, WRONGCODE, SECURE,
        /// NOCLIENT, or the final REGISTERTIMEOUT), or at once with ConnectionTimeout if the
        /// transport fails to open.
        /// </summary>
        public async Task<EProtocolConnectionState> ConnectAsync(IAlarmSystem sys)
        {
            _curPhoneIndex = -1;
            var tsc = new TaskCompletionSource<EProtocolConnectionState>();

            m_disconnect = false;
            _tryConnectingCounter = 0;
            // Detaches handlers from the previous transport before the field is replaced, so
            // events from an old connection no longer reach this instance.
            Unsubscribe();

			// Every connection starts from the same fixed base key; the RDY and CONNECT steps of
			// the handshake then overwrite its slots.
			m_cryptoKey = "1234567890ABCDEF";
            m_storage = DependencyService.Get<IStorage>(DependencyFetchTarget.GlobalInstance);
            m_cryptoProvider = DependencyService.Get<ICryptoService>(DependencyFetchTarget.NewInstance);
            m_sys = sys;
            m_dataTranfer = DependencyService.Get<IDataTransfer>(DependencyFetchTarget.NewInstance);
            m_sys.ConnectionState = EAlarmSystemConnectionState.Connecting;
            State = EProtocolState.Connecting;
            // Handlers are attached before the transport connects, so messages that arrive as soon
            // as the socket opens are still decrypted and dispatched.
            Subscribe();
            var connectResult = await m_dataTranfer.ConnectAsync("alarm-server.example", 8082);
            if (connectResult == true)
            {
                // The task's SetResult becomes the one-shot callback; DoCallback clears it after
                // the first use, so later outcome messages cannot complete the task a second time.
                _callback = tsc.SetResult;
            }
            else
            {
                tsc.SetResult(EProtocolConnectionState.ConnectionTimeout);
            }

            // Waits here until the handshake reports an outcome through _callback.
            return await tsc.Task;
        }

        public void Disconnect()
        {
            // The flag is set before anything else, so a Reconnect that runs during teardown
            // leaves the transport alone.
            m_disconnect = true;
            // Handlers are removed before the transport is closed, so its disconnect events are
            // not handled by this object.
            Unsubscribe();
            m_dataTranfer.Disconnect();
            m_dataTranfer = null;
            State = EProtocolState.Default;
        }

        public void Reconnect()
        {
            // The retry counter is saved here and written back after the transport call, so
            // REGISTERTIMEOUT counting keeps its value whatever runs during the reconnect.
            var curCounter = _tryConnectingCounter;
            if (!m_disconnect)
            {
                m_dataTranfer.Reconnect();
            }
            _tryConnectingCounter = curCounter;
        }

        public async Task ExecuteCommandAsync(ulong command)
        {
            // Building the string can itself send other messages first (SavePhones); this message
            // is encrypted with the key as it stands after those sends.
            var message = await GetCommandStr(command);
            message = m_cryptoProvider.EncryptBase64String(message, m_cryptoKey);
            await m_dataTranfer.SendMessageAsync(message);
        }

        /// <summary>
        /// Produces "COMMAND=parameters"; e.g. EMotoCommands.AlarmOff on an MM350 gives "CMD=05".
        /// For other models, or for a command not listed, parameters stay empty and "CMD=" is
        /// returned and sent.
        /// </summary>
        async Task<string> GetCommandStr(ulong commandId)
        {
            var command = "CMD";
            var parameters = string.Empty;

            // Only the MM350 model has a command table; commandId is read as an EMotoCommands
            // value.
            switch (m_sys.Info.Model)
            {
                case EAlarmSystemModel.MM350:
                    EMotoCommands commands = (EMotoCommands)commandId;
                    switch (commands)
                    {
                        case EMotoCommands.ProtectionOn:
                            parameters = "01";
                            break;
                        case EMotoCommands.ProtectionMainOn:
                            parameters = "02";
                            break;
                        case EMotoCommands.ProtectionOff:
                            parameters = "03";
                            break;
                        case EMotoCommands.ProtectionMainOff:
                            parameters = "02";
                            break;
                        case EMotoCommands.ApartionDistanceOn:
                            parameters = "04";
                            break;
                        case EMotoCommands.ApartionDistanceOff:
                            parameters = "04";
                            break;
                        case EMotoCommands.AlarmOff:
                            parameters = "05";
                            break;
                        case EMotoCommands.AlarmDataReset:
                            parameters = "06";
                            break;
                        case EMotoCommands.CanDataReset:
                            parameters = "07";
                            break;
                        case EMotoCommands.BatteryDataReset:
                            parameters = "08";
                            break;
                        case EMotoCommands.BlockEngine:
                            parameters = "09";
                            break;
                        case EMotoCommands.EngineMainOn:
                            parameters = "02";
                            break;
                        case EMotoCommands.AdditionalChannel_1_on:
                            parameters = "13";
                            break;
                        case EMotoCommands.AdditionalChannel_2_on:
                            parameters = "14";
                            break;
                        case EMotoCommands.AdditionalChannel_1_off:
                            parameters = "16";
                            break;
                        case EMotoCommands.AdditionalChannel_2_off:
                            parameters = "17";
                            break;
                        case EMotoCommands.Push:
                            parameters = "22";
                            break;
                        case EMotoCommands.SensorPush:
                            parameters = "23";
                            break;
                        case EMotoCommands.Signalization:
                            parameters = "24";
                            break;
                        case EMotoCommands.Horn:
                            parameters = "25";
                            break;
                        // The parameter is the letter string of disabled sensors, in the same
                        // letter code that ParseSensorsMessage reads back.
                        case EMotoCommands.SaveSensors:
                            command = "SENSORS";
                            parameters = GetSensorsSatateString();
                            break;
                        // The parameter is the sensor's stored level as text; for the Moving group
                        // it is scaled back by 1000 (see GetSensorsLevelString).
                        case EMotoCommands.SENS_SHOCK_W:
                            command = "SENS_SHOCK_W";
                            parameters = GetSensorsLevelString(ESensorGroupType.Kick, ESensorZone.Warning);
                            break;
                        case EMotoCommands.SENS_SHOCK_M:
                            command = "SENS_SHOCK_M";
                            parameters = GetSensorsLevelString(ESensorGroupType.Kick, ESensorZone.Main);
                            break;
                        case EMotoCommands.SENS_TILT_W:
                            command = "SENS_TILT_W";
                            parameters = GetSensorsLevelString(ESensorGroupType.Tilt, ESensorZone.Warning);
                            break;
                        case EMotoCommands.SENS_TILT_M:
                            command = "SENS_TILT_M";
                            parameters = GetSensorsLevelString(ESensorGroupType.Tilt, ESensorZone.Main);
                            break;
                        case EMotoCommands.DISTANCE:
                            command = "DISTANCE";
                            parameters = GetSensorsLevelString(ESensorGroupType.Moving, ESensorZone.Main);
                            break;
                        case EMotoCommands.SavePhones:
                            {
                                // Each call sends one phone, starting at the last one and
                                // recursing downward. With three phones: the outer call builds
                                // PHONE3 and recurses, the next builds PHONE2 and recurses, the
                                // innermost builds PHONE1 and stops. Because each send happens
                                // after its recursion returns, the messages go out as PHONE1,
                                // PHONE2, PHONE3, and the index ends at -1, ready for the next
                                // sequence.
                                if (_curPhoneIndex < 0)
                                    _curPhoneIndex = m_sys.Phones.Count - 1;

                                // The wire name is 1-based while the list index is 0-based, so
                                // index 0 goes out as PHONE1.
                                command = $"PHONE{_curPhoneIndex + 1}";
                                parameters = m_sys.Phones[_curPhoneIndex].Phone;
                                _curPhoneIndex--;
                                if (_curPhoneIndex >= 0)
                                {
                                    await ExecuteCommandAsync(commandId);
                                }
                            }
                            break;
                        default:
                            AppTrace.Warning($"{Protocol} protocol --> ExecuteCommand --> Invalid command! : {commands}", true);
                            break;
                    }

                    break;
            }

            return $"{command}={parameters}";
        }

        #endregion IProtocol implementation

        #region SIM operations

        /// <summary>
        /// Identification payload sent in reply to RDY; only the IMEI field varies, and it is taken
        /// from the system id.
        /// </summary>
        string UUID
        {
            get { return $"DID:null;IMEI:{m_sys.Info.SystemId};PHONE:null;PID:null;MANUFACTURE:Apple;MODEL:{"Simulator"};OSVER:{"7.06"};GACC:nul;STARTID:{1}"; }
        }

        void GenerateNewUUID()
        {
        }

        /// <summary>
        /// Registration value kept in storage under "&lt;SystemId&gt;_registry". The getter falls
        /// back to a fixed value when nothing is stored, so it never returns an empty string.
        /// </summary>
        string Registry
        {
            get
            {
                var registry = m_storage.LoadValue<string>(m_sys.Info.SystemId + "_registry");
                if (string.IsNullOrEmpty(registry))
                    registry = "7890A";

                return registry;
            }
            set
            {
                var result = m_storage.SaveValueAsync(value, $"{m_sys.Info.SystemId}_registry");
                // Blocks until the save completes, so a CONNECT handled right after REGISTER reads
                // the new value.
                result.Wait();
            }
        }

        /// <summary>
        /// Central dispatcher for decrypted server messages. Handshake commands (RDY, CONNECT,
        /// REGISTER, SECURE, WRONGCODE, NOCLIENT, REGISTERTIMEOUT, MODEL) change the key, state or
        /// pending callback. The rest update fields of m_sys. Unknown commands are only logged.
        /// </summary>
        void ApplyServerMess(string serverMessage)
        {
            var c = string.Empty;
            var p = string.Empty;
            ParseServerMessage(serverMessage, ref c, ref p);

            AppTrace.Debug("ApplyServerMess: ----> command: " + c);

            switch (c)
            {
                case "RDY":
                    // короткий пакет от сервера
                    SetKeyPart(p, 2);
                    SendMessage($"ID{m_separator}{UUID}");
                    break;
                case "REGISTER":
                    Registry = p;
                    break;
                case "CONNECT":
                    if (string.IsNullOrEmpty(Registry))
                    {
                        GenerateNewUUID();
                        Reconnect();
                    }
                    else
                    {
                        // SendMessage encrypts synchronously before its first await, so CODE and
                        // IMEI are encrypted with the key after the registry part is set but
                        // before the secret code replaces the first slot; all traffic after this
                        // step uses the fully assembled key.
                        SetKeyPart(Registry, 1);
                        SendMessage($"CODE{m_separator}{m_sys.Info.PersonalCode}");
                        SendMessage($"IMEI{m_separator}{m_sys.Info.SystemId}");
                        SetKeyPart(m_sys.Info.SecretCode, 0);
                    }

                    break;
                case "SECURE":
                    // The stored personal code is cleared so it is not sent again. The transport
                    // is dropped, but its handlers stay attached.
                    m_sys.Info.PersonalCode = string.Empty;
                    m_dataTranfer.Disconnect();
                    State = EProtocolState.WrongCode;
                    DoCallback(EProtocolConnectionState.WrongCode);

                    AppTrace.Debug("SECURE");
                    break;
                case "REGISTERTIMEOUT":
                    // Timeouts 1 to 4 raise the counter from 0 to 4 and reconnect. The fifth sees
                    // 4 > 3, resets the counter and completes ConnectAsync with ConnectionTimeout.
                    if (_tryConnectingCounter > 3)
                    {
                        _tryConnectingCounter = 0;
                        DoCallback(EProtocolConnectionState.ConnectionTimeout);
                    }
                    else
                    {
                        _tryConnectingCounter++;
                        Reconnect();
                    }
                    break;

                case "WRONGCODE":
                    m_sys.Info.PersonalCode = string.Empty;
                    State = EProtocolState.WrongCode;
                    DoCallback(EProtocolConnectionState.WrongCode);
                    break;
                case "NOCLIENT":
                    // The connect task completes with SysNotFound before State changes, so the
                    // awaiting caller can resume before the NoClient state is set.
                    DoCallback(EProtocolConnectionState.SysNotFound);
                    State = EProtocolState.NoClient;
                    break;
                case "CLIENT":
                    // Marks the session connected without completing ConnectAsync; only MODEL does
                    // that.
                    State = EProtocolState.Connected;
                    break;
                case "STATE":
                    ParseStateMessage(p);
                    break;
                case "SENSORS":
                    ParseSensorsMessage(p);
                    break;
                case "SENS_SHOCK_W":
                    ParseSensorsParams(ESensorGroupType.Kick, ESensorZone.Warning, p);
                    break;
                case "SENS_SHOCK_M":
                    ParseSensorsParams(ESensorGroupType.Kick, ESensorZone.Main, p);
                    break;
                case "SENS_TILT_W":
                    ParseSensorsParams(ESensorGroupType.Tilt, ESensorZone.Warning, p);
                    break;
                case "SENS_TILT_M":
                    ParseSensorsParams(ESensorGroupType.Tilt, ESensorZone.Main, p);
                    break;
                case "DISTANCE":
                    ParseSensorsParams(ESensorGroupType.Moving, ESensorZone.Main, p);
                    break;
                case "SENSLEVS":
                    ParseSensorsLevelMessage(p);
                    break;
                case "MODEL":
                    // MODEL is the message that ends a successful handshake: only here does
                    // ConnectAsync complete with Connected, and keep-alive pinging starts.
                    ParseModelMessage(p);
                    State = EProtocolState.Connected;
                    DoCallback(EProtocolConnectionState.Connected);
                    m_dataTranfer.StartPing();
                    break;
                case "BALANCE":
                    ParseBalaceMessage(p);
                    break;
                case "TEMP":
                    ParseTEMPMessage(p);
                    break;
                case "TGSM":
                    ParseTGSMMessage(p);
                    break;
                case "VOUT":
                    break;

                case "GPS":
                    ParseGPSMessage(p);
                    break;
                case "PANIC":
                    AppTrace.Debug($"Command: {c}-------------> {p}");
                    ParsePanicMessage(p);
                    break;
                case "TPANIC":
                    AppTrace.Debug($"Command: {c}-------------> {p}");
                    ParseTPanicMessage(p);
                    break;
                case "STARTFAIL":
                    ParseStartFailMessage(p);
                    break;
                case "PHONE":
                    break;
                case "PHONE1":
                    // PHONE1..PHONE7 map to 0-based indexes; SetPhone ignores an index past the
                    // end of the list.
                    SetPhone(0, p);
                    break;
                case "PHONE2":
                    SetPhone(1, p);
                    break;
                case "PHONE3":
                    SetPhone(2, p);
                    break;
                case "PHONE4":
                    SetPhone(3, p);
                    break;
                case "PHONE5":
                    SetPhone(4, p);
                    break;
                case "PHONE6":
                    SetPhone(5, p);
                    break;
                case "PHONE7":
                    SetPhone(6, p);
                    break;
                case "VERSION":
                    AppTrace.Debug($"Command: {c}-------------> {p}");
                    break;
                case "GPS_TS":
                    ParseGPS_TSMessage(p);
                    break;
                case "GSM_RSSI":
                    ParseGSMRSSIMessage(p);
                    break;
                case "GPS_SATS":
                    ParseGPSSATSMessage(p);
                    break;
                case "V_OUT":
                    ParseV_OutMessage(p);
                    // Only voltage messages refresh LastUpdate; other status messages leave it
                    // unchanged.
                    SetNewUpdateDate();
                    break;
                case "V_IN":
                    ParseV_INMessage(p);
                    SetNewUpdateDate();
                    break;
                case "T_IN":
                    AppTrace.Debug($"Command: {c}-------------> {p}");
                    break;
                default:
                    AppTrace.Warning($"Invalid server command! ---> {c}, Params: {p}", true);
                    break;
            }
        }

        void SetNewUpdateDate()
        {
            m_sys.LastUpdate = DateTime.Now;
        }

        void SetPhone(int index, string phone)
        {
            if (index < m_sys.Phones.Count)
                m_sys.Phones[index].Phone = phone;
        }

        /// <summary>
        /// Invokes the pending ConnectAsync completion at most once. Clearing it afterwards turns
        /// later outcome messages into no-ops instead of a second SetResult on the same
        /// TaskCompletionSource.
        /// </summary>
        void DoCallback(EProtocolConnectionState connectionState)
        {
            if (_callback != null)
            {
                _callback(connectionState);
            }
            _callback = null;
        }

        void ParseGSMRSSIMessage(string gsm)
        {
            m_sys.GsmLevel = (float)gsm.ToDouble();
        }

        void ParseGPSSATSMessage(string gps)
        {
            m_sys.GpsLevel = (float)gps.ToDouble();
        }

        void ParseBalaceMessage(string balance)
        {
            //The amount of credits in the SIM card
            m_sys.BalanceLevel = (float)balance.ToDouble();
        }

        void ParseTEMPMessage(string temp)
        {
        }

        void ParseTGSMMessage(string tgsm)
        {
        }

        /// <summary>
        /// Turns a cell voltage into a 0–100 battery percentage with three linear pieces joined at
        /// 3.70 V and 3.80 V. For example, "3.60" → 360 → (360−350)/5 = 2; "3.75" → 375 →
        /// (5·13/5)+4 = 17; "4.00" → 400 → (20·7/4)+30 = 65.
        /// </summary>
        void ParseV_INMessage(string param)
        {
            var ex = param.ToDouble() * 100;
            if (ex <= 370)
            {
                ex = (ex - 350) / 5;
            }
            else if (ex <= 380)
            {
                ex = (ex - 370) * 13 / 5 + 4;
            }
            else
            {
                ex = (ex - 380) * 7 / 4 + 30;
            }

            // The last piece reaches 100 at 4.20 V, and anything below 3.50 V is negative; both
            // ends are clamped.
            if (ex > 100)
                ex = 100;
            else if (ex < 0)
                ex = 0;

            // Convert.ToInt32 rounds to the nearest integer, and exact halves go to the even
            // value.
            m_sys.BatteryLevel = Convert.ToInt32(ex);
        }

        /// <summary>
        /// The parameter is seconds since 1970-01-01, e.g. "60" gives 00:01:00 on that day.
        /// long.Parse throws on non-numeric text, and the exception is not caught here.
        /// </summary>
        void ParseGPS_TSMessage(string param)
        {
            long d = long.Parse(param);
            var point = m_sys.LastPoint;
            m_sys.LastPoint = new GpsPoint();
            point.Date = new DateTime(1970, 1, 1).AddSeconds(d);
            m_sys.LastPoint = point;
        }

        void ParseV_OutMessage(string voutStr)
        {
            m_sys.BatteryVoltage = (float)voutStr.ToDouble();
        }

        void ParseVOutMessage(string voutStr)
        {
            string[] li = voutStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            double high = 0.0;
            if (!ValueConverter.TryConvertStringToDouble(li[0], ref high))
                high = 0;

            if (high < 0)
                high += 256;

            double low = 0.0;
            if (!ValueConverter.TryConvertStringToDouble(li[1], ref low))
                low = 0;

            if (low < 0)
                low += 256;

            double voltage = ((high * 1) + (low / 256) - 1) * 3.0 / 256 / 8.2 * 90.2;
            if (voltage < 0)
                voltage = 0;

            m_sys.BatteryVoltage = (float)voltage;
        }

        void ParseStartFailMessage(string startFail)
        {
        }

        void ParseModelMessage(string model)
        {
        }

        /// <summary>
        /// Expects "lat,lon". With fewer than two comma-separated values the message is ignored.
        /// The old Date is carried over because the timestamp arrives separately in GPS_TS.
        /// </summary>
        void ParseGPSMessage(string gps)
        {
            var s = gps.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (s.Length > 1)
            {
                var lat = s[0].ToDouble();
                var lon = s[1].ToDouble();

                m_sys.LastPoint = new GpsPoint
                {
                    Latitude = lat,
                    Longitude = lon,
                    Date = m_sys.LastPoint.Date,
                };
            }
        }

        /// <summary>
        /// Every sensor is first enabled, so the message lists only the disabled ones. Letters
        /// follow GetSensorCharId: S/T/G for Kick, Tilt and Moving in the Main zone, lowercase for
        /// Warning. Example: "sG" disables Kick-Warning and Moving-Main. Other letters are ignored.
        /// First() throws if the matching sensor is absent.
        /// </summary>
        void ParseSensorsMessage(string sensorStr)
        {
            foreach (var s in m_sys.Sensors)
            {
                s.IsEnabled = true;
            }

            if (m_sys.Info.Model == EAlarmSystemModel.MM350)
            {
                for (int i = 0; i < sensorStr.Length; i++)
                {
                    switch (sensorStr[i])
                    {
                        case 'S':
                            m_sys.Sensors
                                .Where(x => x.GroupType == ESensorGroupType.Kick && x.Zone == ESensorZone.Main)
                                .Select(x => x)
                                .ToList()
                                .First()
                                .IsEnabled = false;
                            break;
                        case 's':
                            m_sys.Sensors
                                .Where(x => x.GroupType == ESensorGroupType.Kick && x.Zone == ESensorZone.Warning)
                                .Select(x => x)
                                .ToList()
                                .First()
                                .IsEnabled = false;
                            break;
                        case 'T':
                            m_sys.Sensors
                                .Where(x => x.GroupType == ESensorGroupType.Tilt && x.Zone == ESensorZone.Main)
                                .Select(x => x)
                                .ToList()
                                .First()
                                .IsEnabled = false;
                            break;
                        case 't':
                            m_sys.Sensors
                                .Where(x => x.GroupType == ESensorGroupType.Tilt && x.Zone == ESensorZone.Warning)
                                .Select(x => x)
                                .ToList()
                                .First()
                                .IsEnabled = false;
                            break;
                        case 'G':
                            m_sys.Sensors
                                .Where(x => x.GroupType == ESensorGroupType.Moving && x.Zone == ESensorZone.Main)
                                .Select(x => x)
                                .ToList()
                                .First()
                                .IsEnabled = false;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the level of the first sensor that matches the group and zone. Tilt values are
        /// clamped to 1..90 degrees. Moving values arrive scaled by 1000 and are stored divided and
        /// rounded to two places, e.g. "2500" becomes 2.5.
        /// </summary>
        void ParseSensorsParams(ESensorGroupType type, ESensorZone zone, string level)
        {
            var sn = m_sys.Sensors
                .Where(x => x.GroupType == type && x.Zone == zone)
                .Select(x => x)
                .ToList();

            var sensor = sn.First();
            
            var lv = level.ToDouble();

            if (type == ESensorGroupType.Tilt)
            {
                if (lv < 1)
                    lv = 1;
                else if (lv > 90)
                    lv = 90;
            }
                
            if (type == ESensorGroupType.Moving)
            {
                lv = Math.Round(lv/1000, 2);
            }

            sensor.Level = lv;
        }

        /// <summary>
        /// Inverse of ParseSensorsMessage: one letter per disabled sensor, in the order of
        /// m_sys.Sensors. It returns an empty string when all sensors are enabled.
        /// </summary>
        string GetSensorsSatateString()
        {
            var r = string.Empty;
            foreach (var s in m_sys.Sensors)
            {
                if (!s.IsEnabled)
                {
                    r += GetSensorCharId(s.GroupType, s.Zone);
                }
            }
            return r;
        }

        /// <summary>
        /// Inverse of ParseSensorsParams for the outgoing SENS_* and DISTANCE commands. A Moving
        /// level of 2.5 becomes "2500", while other groups are sent as stored. Both paths format
        /// with the current culture's ToString.
        /// </summary>
        string GetSensorsLevelString(ESensorGroupType type, ESensorZone zone)
        {
            var sn = m_sys.Sensors
                .Where(x => x.GroupType == type && x.Zone == zone)
                .Select(x => x)
                .ToList();

            var sensor = sn.First();
            var result = sensor.Level.ToString();

            if (type == ESensorGroupType.Moving)
                result = string.Empty + sensor.Level*1000;

            return result;
        }

        /// <summary>
        /// Lowercase letter for the group and uppercase for the Main zone; any other group gives
        /// '?', which stays '?' after ToUpper.
        /// </summary>
        char GetSensorCharId(ESensorGroupType type, ESensorZone zone)
        {
            var result = '?';
            switch (type)
            {
                case ESensorGroupType.Kick://S
                    result = 's';
                    break;
                case ESensorGroupType.Moving://G
                    result = 'g';
                    break;
                case ESensorGroupType.Tilt://T
                    result = 't';
                    break;
            }

            if (zone == ESensorZone.Main)
                result = char.ToUpper(result);

            return result;
        }

        void ParseSensorsLevelMessage(string sensors)
        {
            bool oldFa = false;
            int mn; int mx; int o_add; int ah; int o_mn; int o_mx; int t1_add; int slave_add;
            if (oldFa)
            {
                mn = 6;
                mx = 26;
                o_add = -2;
                ah = 18;

                o_mn = 0;
                o_mx = 30;
                t1_add = 0;

                slave_add = 30;
            }
            else
            {
                mn = 0;
                mx = 31;
                o_add = 0;
                ah = 31;

                o_mn = 0;
                o_mx = 31;
                t1_add = 0;

                slave_add = 31;
            }

            // generic status
            Func<int, int, int, bool, int> stCalc = delegate (int value, int start, int stop, bool _slave) {
                int t2 = (int)((double)(value - start) * 100 / (stop - start) + 0.5);
                if (_slave)
                {
                    t2 = Math.Max(Math.Min(t2, 100), 10);
                }
                else
                {
                    t2 = Math.Max(Math.Min(t2, 100), 0);
                }

                return t2;
            };
        }

        /// <summary>
        /// Rebuilds the state flags from zero, so any flag whose letter is missing is cleared. 'I'
        /// and 'O' are two-character codes that also consume the next character. Example "FIDO1": F
        /// sets Protection, "ID" sets Cofr_1, "O1" sets AdditionalChannel_1. R, r, d, L, Z and
        /// unknown letters set nothing.
        /// </summary>
        void ParseStateMessage(string stateStr)
        {
            if (m_sys.Info.Model == EAlarmSystemModel.MM350)
            {
                var st = 0ul;
                for (int i = 0; i < stateStr.Length; i++)
                {
                    switch (stateStr[i])
                    {
                        case 'F':
                            st = st.On(EMotoState.Protection);
                            break;
                        case 'f':
                            st = st.On(EMotoState.AutoSetProtection);
                            break;
                        case 'S':
                            st = st.On(EMotoState.ServiceMode);
                            break;
                        case 'D':
                            st = st.On(EMotoState.EngineRunning);
                            break;
                        case 'R':
                            break;
                        case 'r':
                            break;
                        case 'd':
                            break;
                        case 'P':
                            st = st.On(EMotoState.Alarm);
                            break;
                        case 'A':
                            st = st.On(EMotoState.Ahj);
                            break;
                        case 'B':
                            st = st.On(EMotoState.EngineBlocked);
                            break;
                        case 'L':
                            break;
                        case 'Z':
                            break;
                        case 'I':
                            i++;
                            // A trailing 'I' with nothing after it ends the switch, and the loop
                            // ends because i has reached the length.
                            if (i >= stateStr.Length)
                                break;
                            switch (stateStr[i])
                            {
                                case 'D':
                                    st = st.On(EMotoState.Cofr_1);
                                    break;
                                case 'P':
                                    st = st.On(EMotoState.Cofr_2);
                                    break;
                                case 'H':
                                    st = st.On(EMotoState.Step);
                                    break;
                                case 'B':
                                    st = st.On(EMotoState.Brake);
                                    break;
                                case 'A':
                                    st = st.On(EMotoState.Ahj);
                                    break;
                                case 'I':
                                    st = st.On(EMotoState.EngineRunning);
                                    break;
                            }
                            break;
                        case 'O':
                            i++;
                            if (i >= stateStr.Length)
                                break;
                            switch (stateStr[i])
                            {
                                case '1':
                                    st = st.On(EMotoState.AdditionalChannel_1);
                                    break;
                                case '2':
                                    st = st.On(EMotoState.AdditionalChannel_2);
                                    break;
                            }
                            break;
                    }
                }
                // The state is applied only for MM350. Other models leave m_sys.State untouched.
                m_sys.State = st;
            }
        }

        void ParsePhoneMessage(string phone, int phoneIndex)
        {
        }

        /// <summary>
        /// Format: two hex digits of current index, then two hex digits per event code. Any parse
        /// or index failure is swallowed by the catch below; since History is cleared first and
        /// filled only at the end, a failure leaves it empty.
        /// </summary>
        void ParsePanicMessage(string panic)
        {
            try
            {
                m_sys.History.Clear();
                var historyList = new List<BaseHistoryItem>();
                var normalizedHostory = new List<BaseHistoryItem>();
                // Sixteen slots are pre-filled with Undefined, so slots no event reaches are
                // dropped later rather than shown.
                for (int i = 0; i < 16; ++i)
                    normalizedHostory.Add(new BaseHistoryItem(EHistoryType.Undefined));

                var historyStr = panic;

                var currentIndex = Convert.ToInt32(historyStr.Substring(0, 2), 16);
                historyStr = historyStr.Remove(0, 2);

                for (int i = 0; i < historyStr.Length; i += 2)
                {
                    int type = Convert.ToInt32(historyStr.Substring(i, 2), 16);
                    EHistoryType historyType = EHistoryType.Undefined;
                    switch (type)
                    {
                        case 0:
                            historyType = EHistoryType.Kick;
                            break;
                        case 1:
                            historyType = EHistoryType.Skew;
                            break;
                        case 2:
                            historyType = EHistoryType.Movement;
                            break;
                        case 3:
                            historyType = EHistoryType.Move;
                            break;
                        case 4:
                            historyType = EHistoryType.Cofr_1;
                            break;
                        case 5:
                            historyType = EHistoryType.Cofr_2;
                            break;
                        case 6:
                            historyType = EHistoryType.Step;
                            break;
                        case 7:
                            historyType = EHistoryType.Ignition;
                            break;
                        case 8:
                            historyType = EHistoryType.AccOff;
                            break;
                        case 9:
                            historyType = EHistoryType.GSMproblem;
                            break;
                        case 10:
                            historyType = EHistoryType.ProtectionOff;
                            break;
                        case 11:
                            historyType = EHistoryType.AlarmDistantion;
                            break;
                        case 12:
                            historyType = EHistoryType.Ahj;
                            break;
                        case 13:
                            historyType = EHistoryType.PositionChanged;
                            break;
                        case 14:
                            historyType = EHistoryType.AccLow;
                            break;
                        case 15:
                            historyType = EHistoryType.AccOff;
                            break;
                        case 16:
                            historyType = EHistoryType.Code;
                            break;
                        case 17:
                            historyType = EHistoryType.Brake;
                            break;
                    }
                    // Entry k goes to slot 15 − (k − currentIndex), wrapped once into 0..15. With
                    // currentIndex 3: k=3→15, k=4→14, k=2→0, k=0→2. Reading slots 0..15 therefore
                    // gives entries in descending order starting just below currentIndex and
                    // ending with the entry at currentIndex.
                    var destIndex = 16 - 1 - ((i / 2) - currentIndex);

                    if (destIndex < 0)
                        destIndex += 16;

                    if (destIndex > 15)
                        destIndex -= 16;

                    normalizedHostory[destIndex] = new BaseHistoryItem(historyType);
                }

                for (int i = 0; i < normalizedHostory.Count; i++)
                {
                    if (normalizedHostory[i] == null)
                        break;

                    historyList.Add(normalizedHostory[i]);
                }

                // Unknown type codes stay Undefined. They trigger a single warning and are then
                // left out of History.
                if (historyList.Any(x => x.Type == EHistoryType.Undefined))
                {
                    AppTrace.Warning("История сработок содержит неизвестные элементы!!!", true);
                }

                foreach (var historyItem in historyList)
                {
                    if (historyItem.Type == EHistoryType.Undefined)
                        continue;
                    m_sys.History.Add(historyItem);
                }
            }
            catch { }
        }

        void ParseTPanicMessage(string panic)
        {
        }

        /// <summary>
        /// Trims the message and splits it at the first '=', ':' or '#'. Example "STATE=FD" gives
        /// command "STATE" and param "FD". Without a separator, param keeps the value passed in.
        /// Every occurrence of the command text is removed from the message before the separator is
        /// dropped, not only the leading one.
        /// </summary>
        void ParseServerMessage(string message, ref string command, ref string param)
        {
            message = message.Trim();
            var separ = new string[] { "=", ":", "#" };
            var result = message.Split(separ, StringSplitOptions.None);
            command = result[0];

            if (result.Length > 1)
                param = message.Replace(command, string.Empty).Remove(0, 1);

            // Null characters are removed after the split, so they count as part of the text
            // during splitting.
            command = command.Replace("\0", string.Empty);
            param = param.Replace("\0", string.Empty);
        }

        /// <summary>
        /// Slot 0 takes 6 characters, slots 1 and 2 take 5. A shorter part gets
        /// Constants.FillingKeyVoids appended once per missing character. A longer part is kept
        /// whole, which changes the key length and shifts the fixed offsets used by later calls.
        /// Slot 1 reads characters 11–15 of the old key, so the key must still be at least 16 long.
        /// </summary>
        void SetKeyPart(string keyPart, int partNumber)
        {
            var cutLen = (partNumber == 0) ? 6 : 5;
            if (keyPart.Length < cutLen)
            {
                var sl = cutLen - keyPart.Length;
                for (var i = 0; i < sl; i++)
                    keyPart += Constants.FillingKeyVoids;
            }

            switch (partNumber)
            {
                case 0:
                    m_cryptoKey = keyPart + m_cryptoKey.Substring(6);
                    break;
                case 1:
                    m_cryptoKey = m_cryptoKey.Substring(0, 6) + keyPart + m_cryptoKey.Substring(11, 5);
                    break;
                case 2:
                    m_cryptoKey = m_cryptoKey.Substring(0, 11) + keyPart;
                    break;
            }

        }

        /// <summary>
        /// Encryption runs synchronously before the first await, so the key used is the one in
        /// effect when SendMessage is called, even if the caller changes the key right after.
        /// </summary>
        async void SendMessage(string message)
        {
            message = m_cryptoProvider.EncryptBase64String(message, m_cryptoKey);
            await m_dataTranfer.SendMessageAsync(message);
        }

        #endregion SIM operations

        #region Subscribers

        void OnDataTranferConnected()
        {
        }

        void OnDataTranferDisconnected()
        {
        }

        /// <summary>
        /// Each transport reconnect puts the key back to the fixed base value, so the handshake
        /// rebuilds it from the RDY and CONNECT steps.
        /// </summary>
        void OnDataTranferReconnected()
        {
            if (m_sys != null)
                m_cryptoKey = "1234567890ABCDEF";
        }

        void OnDataTransferError(string error)
        {
        }

        /// <summary>
        /// Removes the framing prefix and suffix before decrypting with the current key. Because of
        /// this, a key change applies from the next received message.
        /// </summary>
        void OnDataTranferMessageRecived(string message)
        {
            var clnStr = message.Replace(Constants.ServerMessagePrefix, string.Empty).Replace(Constants.ServerMessageSuffix, string.Empty);
            var mess = m_cryptoProvider.DencryptBase64String(clnStr, m_cryptoKey);
            ApplyServerMess(mess);
        }

        #endregion Subscribers

        #region методы
        void Subscribe()
        {
            m_dataTranfer.Connected += OnDataTranferConnected;
            m_dataTranfer.Disconnected += OnDataTranferDisconnected;
            m_dataTranfer.MessageRecived += OnDataTranferMessageRecived;
            m_dataTranfer.OnReconnect += OnDataTranferReconnected;
        }

        void Unsubscribe()
        {
            // Null before the first ConnectAsync and after Disconnect; in both cases there is
            // nothing to detach.
            if (m_dataTranfer == null)
                return;
            m_dataTranfer.Connected -= OnDataTranferConnected;
            m_dataTranfer.Disconnected -= OnDataTranferDisconnected;
            m_dataTranfer.MessageRecived -= OnDataTranferMessageRecived;
            m_dataTranfer.OnReconnect -= OnDataTranferReconnected;
        }

        #endregion

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the State setter raises
        /// PropertyChanged for "State".
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
