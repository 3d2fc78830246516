/*
 * Starts the app's host program as a child process with redirected input and output, collects
 * every line it prints under one lock, and keeps the last complete screen, the lines from a "====
 * " header to a "----" line. Tests find "[n]" numbers on that screen and send text commands such
 * as tap, hold, type, set and quit. They then wait on the lock's monitor until the screen or
 * output shows the expected text, or 20 seconds pass. SavedData and DeviceData write the JSON
 * files the app and its server read, and Dispose fails the test when the app printed a crash to
 * standard error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// The app is one process with its own servers on fixed ports: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MagnuM.Tests
{
    /// <summary>
    /// Runs the app on the phone's stand-in, as a user starts it, and types at its screen.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        /// <summary>
        /// Bounds WaitUntil and Quit; a wait that reaches it throws with the recent output.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);
        private readonly Process m_process;
        /// <summary>
        /// Guards the output list, the pending screen, the screen and the mark, and is the monitor
        /// that OnLine pulses, because output events arrive on the process reader's threads.
        /// </summary>
        private readonly object m_lock = new object();
        private readonly List<string> m_output = new List<string>();
        private string m_screen = string.Empty;
        /// <summary>
        /// Count of output lines when the last command was sent; WaitForOutput looks only at lines
        /// after it.
        /// </summary>
        private int m_mark;

        /// <summary>A phone whose app data lives in a folder of the test's own.</summary>
        public Phone(string dataFolder = null, string model = null, params (string name, string value)[] environment)
        {
            // A folder from SavedData.Folder starts the app with saved systems, and passing one
            // Phone's DataFolder to a new Phone restarts the app on the same data.
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("alarmapp-").FullName;
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.ArgumentList.Add(HostPath());
            if (model != null)
                start.ArgumentList.Add(model);
            // On Linux, .NET resolves LocalApplicationData to XDG_DATA_HOME when it is set, so
            // Storage writes under DataFolder/MagnuM, which is StorageFolder.
            start.Environment["XDG_DATA_HOME"] = DataFolder;
            // Extra variables, such as the pair DeviceData.Write returns.
            foreach (var variable in environment)
                start.Environment[variable.name] = variable.value;
            m_process = Process.Start(start);
            m_process.OutputDataReceived += (s, e) => { if (e.Data != null) OnLine(e.Data); };
            // The "STDERR " prefix keeps both streams in one ordered list while Dispose can still
            // pick out error lines.
            m_process.ErrorDataReceived += (s, e) => { if (e.Data != null) OnLine("STDERR " + e.Data); };
            m_process.BeginOutputReadLine();
            m_process.BeginErrorReadLine();
        }

        public string DataFolder { get; }

        /// <summary>The app's own storage folder inside the data folder.</summary>
        public string StorageFolder => Path.Combine(DataFolder, "MagnuM");

        public string Screen { get { lock (m_lock) return m_screen; } }

        private readonly List<string> m_pending = new List<string>();

        /// <summary>
        /// Example: "==== Main", "[1] Arm", "----" make the screen those three lines joined by
        /// newlines. The screen changes only on "----", so a waiter never sees a half-printed
        /// screen.
        /// </summary>
        private void OnLine(string line)
        {
            lock (m_lock)
            {
                m_output.Add(line);
                if (line.StartsWith("==== "))
                    m_pending.Clear();
                m_pending.Add(line);
                if (line == "----")
                    m_screen = string.Join("\n", m_pending);
                // Wakes WaitUntil at once instead of after its 200 ms round.
                Monitor.PulseAll(m_lock);
            }
        }

        private static string HostPath()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // For a test folder such as bin/Debug/net10.0 this gives "Debug", so the host is taken
            // from the same build configuration.
            var configuration = dir.Parent.Name;
            while (!File.Exists(Path.Combine(dir.FullName, "AlarmApp.sln")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "stubs", "Host", "bin", configuration, "net10.0", "Host.dll");
        }

        public void Send(string command)
        {
            // The mark is set before the command is written, so even a reply that arrives at once
            // counts as after it.
            lock (m_lock)
                m_mark = m_output.Count;
            m_process.StandardInput.WriteLine(command);
            m_process.StandardInput.Flush();
        }

        /// <summary>Waits until the screen shows the text, and gives the screen.</summary>
        public string WaitFor(params string[] texts) => WaitUntil(screen => texts.All(screen.Contains), "the screen to show: " + string.Join(", ", texts));

        public string WaitUntil(Func<string, bool> condition, string what)
        {
            var end = DateTime.UtcNow + Timeout;
            lock (m_lock)
            {
                // Text already on the screen returns at once, so wait for text that the screen
                // after the command brings.
                while (!condition(m_screen))
                {
                    var left = end - DateTime.UtcNow;
                    // Once the process has ended, no new screen can come, so the wait stops early.
                    if (left <= TimeSpan.Zero || m_process.HasExited && !condition(m_screen))
                        throw new Xunit.Sdk.XunitException("Waited for " + what + "\nOutput:\n" + string.Join("\n", m_output.Skip(Math.Max(0, m_output.Count - 80))));
                    // Rounds of at most 200 ms let the time limit and the exit be checked even
                    // when nothing is printed.
                    Monitor.Wait(m_lock, left < TimeSpan.FromMilliseconds(200) ? left : TimeSpan.FromMilliseconds(200));
                }
                return m_screen;
            }
        }

        /// <summary>Waits for a line printed since the last command, such as a toast.</summary>
        public string WaitForOutput(string text)
        {
            // The condition ignores the screen and reads the raw output; taking m_lock again
            // inside WaitUntil works because Monitor locks are reentrant.
            WaitUntil(_ => { lock (m_lock) return m_output.Skip(m_mark).Any(l => l.Contains(text)); }, "output: " + text);
            lock (m_lock)
                return m_output.Skip(m_mark).First(l => l.Contains(text));
        }

        /// <summary>The number the screen gives the first line that holds the text.</summary>
        public int Number(string text)
        {
            var line = WaitFor(text).Split('\n').First(l => l.Contains(text));
            var at = line.IndexOf(text, StringComparison.Ordinal);
            // The number just before the text, else the first one after it on the line.
            var match = Regex.Match(line.Substring(0, at), @"\[(\d+)\][^\[]*$");
            if (!match.Success)
                match = Regex.Match(line.Substring(at), @"\[(\d+)\]");
            Assert.True(match.Success, "nothing to act on in: " + line);
            return int.Parse(match.Groups[1].Value);
        }

        public void Tap(string text) => Send("tap " + Number(text));

        /// <summary>Taps the button whose whole caption is the text, such as a keypad digit.</summary>
        public void Press(string caption)
        {
            // The whole line must match, so caption "1" finds "[5] 1" but not "[6] 10".
            var pattern = @"^\[(\d+)\] " + Regex.Escape(caption) + "$";
            var screen = WaitUntil(s => Regex.IsMatch(s, pattern, RegexOptions.Multiline), "a button: " + caption);
            Send("tap " + Regex.Match(screen, pattern, RegexOptions.Multiline).Groups[1].Value);
        }

        public void Hold(string text) => Send("hold " + Number(text));

        public void Type(string field, string value) => Send("type " + Number(field) + " " + value);

        public void Set(string field, string value) => Send("set " + Number(field) + " " + value);

        /// <summary>Ends the app as the user does, and waits for it.</summary>
        public int Quit()
        {
            if (!m_process.HasExited)
                Send("quit");
            // Returns the app's exit code for the test to check.
            Assert.True(m_process.WaitForExit((int)Timeout.TotalMilliseconds), "the app did not end");
            return m_process.ExitCode;
        }

        /// <summary>
        /// Waits up to five seconds, so it can check that a command made the app end on its own.
        /// </summary>
        public bool HasExited => m_process.WaitForExit(5000);

        public void Dispose()
        {
            if (!m_process.HasExited)
            {
                // Closing input gives the app end of input; an IOException from an already closed
                // pipe is ignored, and after five seconds the whole process tree is killed.
                try { m_process.StandardInput.Close(); } catch (IOException) { }
                if (!m_process.WaitForExit(5000))
                    m_process.Kill(true);
            }
            // A line starting "STDERR CRASH" or "STDERR Unhandled" fails the test even when its
            // steps passed.
            lock (m_lock)
                Assert.DoesNotContain(m_output, l => l.StartsWith("STDERR CRASH") || l.StartsWith("STDERR Unhandled"));
        }
    }
}

namespace MagnuM.Tests
{
    /// <summary>
    /// Saved data a test makes for itself: the app's storage file as the app writes it.
    /// </summary>
    public static class SavedData
    {
        /// <summary>
        /// Both settings are saved as false.
        /// </summary>
        public static string Folder(params (string name, string imei, string secret, string model)[] systems) =>
            Folder(false, false, systems);

        public static string Folder(bool autoConnect, bool savePassword, params (string name, string imei, string secret, string model)[] systems)
        {
            var folder = Directory.CreateTempSubdirectory("alarmapp-").FullName;
            var storage = Path.Combine(folder, "MagnuM");
            Directory.CreateDirectory(storage);
            // Values are joined into the JSON unescaped, so they must hold no quotes or
            // backslashes; PersonalCode is left out.
            var items = systems.Select(s => "{\"Name\":\"" + s.name + "\",\"SystemId\":\"" + s.imei + "\",\"SecretCode\":\"" + s.secret + "\",\"Model\":\"" + s.model + "\"}");
            // Same file name and folder that Storage gives its user data, so the app loads it at
            // start.
            File.WriteAllText(Path.Combine(storage, "UserData.json"),
                "{\"AlarmSystems\":[" + string.Join(",", items) + "],\"AppSettings\":{\"AutoConnect\":" + (autoConnect ? "true" : "false") +
                ",\"SavePassword\":" + (savePassword ? "true" : "false") + "}}");
            return folder;
        }
    }
}

namespace MagnuM.Tests
{
    /// <summary>
    /// A simulated MM350 for the alarm server's stand-in, written by the test that needs it.
    /// </summary>
    public class DeviceData
    {
        public const string Imei = "359000000000001";
        /// <summary>
        /// Public fields that a test changes before calling Write.
        /// </summary>
        public string SecretCode = "A1B2";
        public string PersonalCode = "1234";
        public string State = "FO1";
        public string Balance = "42.50";
        public string VIn = "3.78";
        public string Latitude = "48.464717";
        public string Longitude = "35.046183";
        public string Sensors = "t";
        public string[] Phones = { "+380501112233", "", "", "", "", "", "" };
        public int[] History = { 0, 1, 7 };

        /// <summary>The variable that points the stand-in at this device's file.</summary>
        public (string, string) Write()
        {
            // Each call makes a new folder, so two devices never share a file.
            var path = Path.Combine(Directory.CreateTempSubdirectory("alarmdevice-").FullName, "device.json");
            File.WriteAllText(path, "{\"Imei\":\"" + Imei + "\",\"SecretCode\":\"" + SecretCode + "\",\"PersonalCode\":\"" + PersonalCode +
                "\",\"State\":\"" + State + "\",\"GsmRssi\":\"7\",\"GpsSats\":\"9\",\"Balance\":\"" + Balance + "\",\"VIn\":\"" + VIn +
                "\",\"VOut\":\"12.6\",\"Latitude\":\"" + Latitude + "\",\"Longitude\":\"" + Longitude + "\",\"Sensors\":\"" + Sensors +
                "\",\"SensorLevels\":{\"SENS_SHOCK_W\":\"12\",\"SENS_SHOCK_M\":\"20\",\"SENS_TILT_W\":\"10\",\"SENS_TILT_M\":\"30\",\"DISTANCE\":\"500\"}" +
                ",\"Phones\":[" + string.Join(",", Phones.Select(p => "\"" + p + "\"")) + "],\"History\":[" + string.Join(",", History) + "]}");
            // Fits the environment parameter of Phone's constructor.
            return ("ALARM_DEVICE", path);
        }
    }
}
