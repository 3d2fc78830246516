/*
 * Exercises the built-in Demo system, which connects without any server. StartDemo opens a Phone,
 * for another model or folder if asked, taps Demo and waits until the control page shows its
 * command buttons. Each test then taps by visible label or entry number, waits for the new state
 * icon and the command that replaced it, and swipes left to the map or right to the settings
 * section.
 */
using System.IO;
using Xunit;

namespace MagnuM.Tests
{
    /// <summary>
    /// The demo systems of both builds, the control screen, the sections and the settings pages.
    /// </summary>
    public class DemoTests
    {
        private static Phone StartDemo(string model = null, string folder = null)
        {
            var phone = new Phone(folder, model);
            phone.Tap("Demo");
            // Waiting for a command_ line, not only the page name, makes sure the buttons are
            // drawn before a test taps one.
            phone.WaitFor("MainManipulationPage", "command_");
            return phone;
        }

        [Fact]
        public void DemoMM350_ShowsLevelsIconsAndButtons_AndAButtonChangesState()
        {
            using (var phone = new Phone())
            {
                phone.Tap("Demo");
                // Even the demo shows the loading dialog before its control page.
                phone.WaitForOutput("LOADING Connecting...");
                var screen = phone.WaitFor("MainManipulationPage", "command_");
                Assert.Matches(@"Battery \d+%", screen);
                Assert.Matches(@"\d\.\d V", screen);
                Assert.Matches(@"Balance \d+", screen);
                Assert.Contains("engine_off alarm_off serviceMode_off protect_off addCh1_off addCh2_off ahj_off", screen);
                // Counts five command slots, one for each "] command_" that follows an entry
                // number.
                Assert.Equal(5, System.Text.RegularExpressions.Regex.Matches(screen, @"\] command_").Count);

                phone.Tap("command_AlarmOn Alarm on");
                screen = phone.WaitFor("alarm_on", "command_AlarmOff Alarm off");
                // A demo command changes the state without bringing up the loading dialog.
                Assert.DoesNotContain("LOADING", screen);
            }
        }

        [Fact]
        public void DemoMM350_EachSlotOffersTheOppositeOfItsState()
        {
            using (var phone = StartDemo())
            {
                // Each tap waits for the state icon and the opposite command, so the slot then
                // offers what undoes it.
                phone.Tap("command_ProtectionOn Arm");
                phone.WaitFor("protect_on", "command_ProtectionOff Disarm");
                phone.Tap("command_BlockEngine Engine block");
                phone.WaitFor("engine_lock", "command_UnblockEngine Engine unblock");
                phone.Tap("command_AdditionalChannel_1_on Channel 1 on");
                phone.WaitFor("addCh1_on", "command_AdditionalChannel_1_off Channel 1 off");
                phone.Tap("command_AdditionalChannel_2_on Channel 2 on");
                phone.WaitFor("addCh2_on", "command_AdditionalChannel_2_off Channel 2 off");
                // Tapping by prefix finds the slot now labelled Engine unblock, and undoing it
                // brings back engine_off.
                phone.Tap("command_UnblockEngine");
                phone.WaitFor("engine_off", "command_BlockEngine Engine block");
            }
        }

        [Fact]
        public void DemoMB250_ButtonsChangeTheMode_AndFindGoesToTheMap()
        {
            using (var phone = StartDemo("MB250"))
            {
                // The MB250 demo starts in beacon mode and offers mode changes instead of the
                // MM350 slots.
                Assert.Contains("mode_beacon", phone.Screen);
                phone.Tap("Tracker mode");
                // Once the app has left beacon mode, the beacon command is offered back.
                phone.WaitFor("mode_tracker", "command_SetModeBeacon Beacon mode");
                phone.Tap("Protection mode");
                phone.WaitFor("mode_protection");
                phone.Tap("Power off");
                phone.WaitFor("mode_off");
                phone.Tap("Find on map");
                phone.WaitFor("==== MapPage", "pin ");
            }
        }

        [Fact]
        public void Sections_LeftAndRight_MapShowsTheDemoPin()
        {
            using (var phone = StartDemo())
            {
                phone.Send("left");
                var map = phone.WaitFor("==== MapPage");
                // The demo pin has fixed coordinates of its own, apart from the real device's.
                Assert.Matches(@"pin .* at 48\.513633, 34\.595973", map);
                phone.Send("right");
                phone.WaitFor("==== MainManipulationPage");
                // A second swipe right, after the control page, reaches the settings.
                phone.Send("right");
                phone.WaitFor("==== SettingsPage", "More commands");
            }
        }

        [Fact]
        public void Phones_ANumberTypedAndReady_StaysWithTheSystem()
        {
            using (var phone = StartDemo())
            {
                phone.Send("right");
                phone.Tap("Phones");
                phone.WaitFor("==== PhonesPage", "SMS notifications");
                // This is phone 2's voice field, and the number must still be there when the page
                // opens again.
                phone.Type("phoneGroup_VoiceNotification_2", "+380501112233");
                phone.WaitFor("+380501112233");
                phone.Tap("Ready");
                phone.WaitFor("==== SettingsPage");
                phone.Tap("Phones");
                Assert.Contains("Phone 2: +380501112233 phoneGroup_VoiceNotification_2", phone.WaitFor("==== PhonesPage"));
            }
        }

        [Fact]
        public void Sensors_SwitchOffALevelSliderAndReady()
        {
            using (var phone = StartDemo())
            {
                phone.Send("right");
                phone.Tap("Sensors");
                var screen = phone.WaitFor("==== SensorsSettingsPage", "Tilt sensor");
                // Group 1 is the zone's on/off switch and group 2 its level. The demo's tilt main
                // level starts at 1°.
                var tiltMain = System.Text.RegularExpressions.Regex.Match(screen, @"Tilt sensor sensor_Tilt\nMain zone \[(\d+)\] \(on\) \[(\d+)\] 1°");
                Assert.True(tiltMain.Success, screen);
                phone.Send("tap " + tiltMain.Groups[2].Value);
                // 45.4 on the slider shows as 45°, so the level is kept in whole degrees.
                phone.Set("slider 1..90", "45.4");
                phone.WaitFor("Main zone [" + tiltMain.Groups[1].Value + "] (on) [" + tiltMain.Groups[2].Value + "] 45°");
                // The editor's Ready is the one directly above the separator line, not the page's
                // Ready.
                var editorReady = System.Text.RegularExpressions.Regex.Match(phone.Screen, @"\[(\d+)\] Ready\n----");
                phone.Send("tap " + editorReady.Groups[1].Value);
                phone.WaitUntil(s => !s.Contains("slider"), "the level editor to close");
                // Tapping the switch after the editor closes turns the zone off.
                phone.Send("tap " + tiltMain.Groups[1].Value);
                phone.WaitFor("Main zone [" + tiltMain.Groups[1].Value + "] (off)");
                phone.Tap("Ready");
                phone.WaitFor("==== SettingsPage");
            }
        }

        [Fact]
        public void History_ShowsTheDemosAlarmsAndEvents()
        {
            using (var phone = StartDemo())
            {
                phone.Send("right");
                phone.Tap("History");
                // Alarms show first; hystory_btn_event switches the list to events, among them
                // Power On.
                phone.WaitFor("==== HistoryPage", "Undefined alarm_off");
                phone.Tap("hystory_btn_event");
                phone.WaitFor("Power On");
                // Back returns to the settings page.
                phone.Tap("Back");
                phone.WaitFor("==== SettingsPage");
            }
        }

        [Fact]
        public void AppSettings_AreSaved_AndAutoConnectConnectsTheFirstSystemAtTheNextStart()
        {
            // The folder holds one saved system, so auto connect has a first system to pick.
            var folder = SavedData.Folder(("Garage bike", "111", "s1", "MM350"));
            using (var phone = StartDemo(folder: folder))
            {
                phone.Send("right");
                phone.Tap("Application");
                phone.WaitFor("==== AppSettingsPage");
                phone.Tap("Connect at start");
                // Connect at start is entry 2 on this page.
                phone.WaitFor("Connect at start [2] (on)");
                phone.Tap("Ready");
                phone.WaitFor("==== SettingsPage");
                phone.Quit();
            }
            // The setting lands in MagnuM/UserData.json under the folder.
            Assert.Contains("\"AutoConnect\": true", File.ReadAllText(Path.Combine(folder, "MagnuM", "UserData.json")));
            using (var phone = new Phone(folder))
                phone.WaitFor("==== EnterPersonalCodePage");
        }

        [Fact]
        public void LogOut_AndBackOnTheControlScreen_Disconnect_BackOnTheListEndsTheApp()
        {
            using (var phone = StartDemo())
            {
                phone.Send("right");
                // Log out from settings returns to the list.
                phone.Tap("Log out");
                phone.WaitFor("==== AlarmSystemsListPage");
                phone.Tap("Demo");
                phone.WaitFor("==== MainManipulationPage");
                // back on the control page disconnects and shows the list.
                phone.Send("back");
                phone.WaitFor("==== AlarmSystemsListPage");
                // back on the list ends the app, so HasExited is already true.
                phone.Send("back");
                Assert.True(phone.HasExited);
            }
        }
    }
}
