/*
 * Covers the tracking server as the app reaches it from the map and history pages, after
 * connecting to the alarm device. Connected starts a Phone on a folder holding Real bike, enters
 * 1234 and waits for the control page, passing extra environment pairs such as a time zone or
 * NAVI_SERVER off. OpenLogin swipes to the map and opens the login page, and Register fills both
 * fields and taps Register. A login is kept in MagnuM/Navi User.json in the folder, so a later
 * start on the same folder is still logged in until Log out.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace MagnuM.Tests
{
    /// <summary>
    /// The tracking server through NaviService: the pin, the login page, the track and the events.
    /// </summary>
    public class NaviServerTests
    {
        private static Phone Connected(string folder = null, params (string, string)[] environment)
        {
            folder = folder ?? SavedData.Folder(("Real bike", DeviceData.Imei, "A1B2", "MM350"));
            var phone = new Phone(folder, null, environment);
            phone.Tap("Real bike");
            phone.WaitFor("==== EnterPersonalCodePage");
            foreach (var digit in "1234")
                phone.Press(digit.ToString());
            phone.WaitFor("==== MainManipulationPage", "Balance 42.5");
            return phone;
        }

        private static void OpenLogin(Phone phone)
        {
            phone.Send("left");
            phone.WaitFor("==== MapPage");
            phone.Tap("Log in");
            phone.WaitFor("==== NaviLoginPage");
        }

        private static void Register(Phone phone, string name, string password)
        {
            phone.Type("Name:", name);
            phone.Type("Password:", password);
            // Waiting for the masked password shows that both fields took their text before
            // Register is tapped.
            phone.WaitFor("Password: " + new string('*', password.Length));
            phone.Tap("Register");
        }

        [Fact]
        public void Map_ShowsAPinAtTheTrackersLastPosition_TheLastUpdateInLocalTime()
        {
            // The device reports no fix of its own: the pin is where the tracking server saw it.
            using (var phone = Connected(null, new DeviceData { Latitude = "", Longitude = "" }.Write(), ("TZ", "Europe/Kyiv")))
            {
                phone.Send("left");
                // Only the hour and minute of the pin's time are kept for the match.
                var pin = Regex.Match(phone.WaitFor("==== MapPage", "at 48.464717, 35.046183"), @"pin \S+ (\d\d:\d\d):\d\d").Groups[1].Value;
                // The server's last ping is the pin's time and the last update, both local.
                phone.Send("right");
                // The control page's last-update line must show the same hour and minute.
                Assert.Matches(@"Last update \S+ +" + pin + "\n", phone.WaitFor("==== MainManipulationPage"));
            }
        }

        [Fact]
        public void Login_EmptyField_Registration_WrongPassword_AndLogOut()
        {
            var folder = SavedData.Folder(("Real bike", DeviceData.Imei, "A1B2", "MM350"));
            using (var phone = Connected(folder))
            {
                OpenLogin(phone);
                // Log in with empty fields only raises a toast and the page stays.
                phone.Tap("Log in");
                phone.WaitForOutput("TOAST Error: Error: Please fill in every field");

                Register(phone, "rider", "secret");
                var screen = phone.WaitFor("Logged in as <rider>");
                // Once logged in, the page hides the password field.
                Assert.DoesNotContain("Password:", screen);
                Assert.Contains("\"Login\": \"rider\"", File.ReadAllText(Path.Combine(folder, "MagnuM", "Navi User.json")));

                phone.Tap("Log out");
                phone.WaitFor("ALERT Do you want to log out?");
                phone.Send("yes");
                // Logging out brings the login fields back.
                phone.WaitFor("Password:");
                phone.Type("Name:", "rider");
                phone.Type("Password:", "wrong");
                phone.WaitFor("Password: *****");
                phone.Press("Log in");
                // A wrong password ends in the same connect error as a stopped server.
                phone.WaitForOutput("TOAST Error: Error: Could not connect to the server");
                phone.Quit();
            }
            using (var phone = Connected(folder))
            {
                OpenLogin(phone);
                // After the logout, the next start shows the login fields again, because the wrong
                // login kept nothing.
                Assert.Contains("Password:", phone.Screen);
                Assert.DoesNotContain("Logged in as", phone.Screen);
            }
        }

        [Fact]
        public void LoggedIn_TheMapDrawsTodaysTrack_WithoutItsZeroPoints()
        {
            // A zone whose day, read as UTC, would hold none of the last hour's points.
            var zone = System.DateTime.UtcNow.Hour < 12 ? "Etc/GMT+12" : "Pacific/Kiritimati";
            // At 09:00 UTC, Etc/GMT+12 reads 21:00 on the day before; at 15:00 UTC, Kiritimati
            // reads 05:00 on the next day.
            using (var phone = Connected(null, ("TZ", zone)))
            {
                OpenLogin(phone);
                Register(phone, "tracker-user", "pw");
                phone.WaitFor("Logged in as <tracker-user>");
                // Ready leaves the login page for the map, which then asks for today's track.
                phone.Tap("Ready");
                // Five points today, one of them at 0, 0.
                phone.WaitFor("==== MapPage", "track: 4 points");
            }
        }

        [Fact]
        public void History_ShowsTheTrackersEvents_DatedInLocalTimeAndWithoutTags()
        {
            using (var phone = Connected(null, ("TZ", "Europe/Kyiv")))
            {
                phone.Send("right");
                phone.Tap("History");
                phone.WaitFor("==== HistoryPage");
                phone.Tap("hystory_btn_event");
                var screen = phone.WaitFor("Parked at home");
                // Unix seconds read back as today's local date and time (the server counts back
                // from its start, "Parked" three minutes).
                var now = System.TimeZoneInfo.ConvertTimeBySystemTimeZoneId(System.DateTime.UtcNow, "Europe/Kyiv");
                var today = now.ToString("dd/MM/yy");
                // " ?" allows a space before a one-digit hour, and both events must carry today's
                // local date.
                Assert.Matches(today + @"\n ?\d+:\d\d Ignition on\n" + today + @"\n ?\d+:\d\d Parked at home", screen);
                var parked = System.TimeSpan.Parse(Regex.Match(screen, @"(\d+:\d\d) Parked at home").Groups[1].Value);
                // The parked time must fall within ten minutes before now.
                Assert.InRange((now.TimeOfDay - parked).TotalMinutes, 0, 10);
            }
        }

        [Fact]
        public void TrackingServerStopped_TheAppGoesOn_TheMapKeepsItsPin_TheLoginWarns()
        {
            // Logged in before: the kept token makes the map ask the stopped server for its track.
            var folder = SavedData.Folder(("Real bike", DeviceData.Imei, "A1B2", "MM350"));
            using (var phone = Connected(folder))
            {
                OpenLogin(phone);
                Register(phone, "rider", "secret");
                phone.WaitFor("Logged in as <rider>");
                phone.Quit();
            }
            // The second run stops the tracking server but keeps the alarm server, so connecting
            // still works.
            using (var phone = Connected(folder, ("NAVI_SERVER", "off")))
            {
                OpenLogin(phone);
                phone.Tap("Log out");
                phone.WaitFor("ALERT Do you want to log out?");
                phone.Send("yes");
                // The register attempt fails with a toast and the app goes on.
                Register(phone, "rider", "secret");
                phone.WaitForOutput("TOAST Error: Error: Could not connect to the server");
                phone.Tap("Ready");
                Assert.Matches(@"pin .* at 48\.464717, 35\.046183\ntrack: 0 points", phone.WaitFor("==== MapPage", "pin "));
            }
        }
    }
}
