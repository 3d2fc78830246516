/*
 * Drives the app against the alarm server for an MM350 whose state comes from a DeviceData value.
 * Each test starts a Phone on a saved-systems folder holding "Real bike" with DeviceData.Imei and
 * a secret code, connects with a personal code, and then searches the screen text that WaitFor
 * returns. StartPhone, EnterCode and Connect form the usual path: tap the tile, wait for the code
 * page, press the digits, and wait for the control page with the balance shown. Tests that change
 * phones or sensors tap Ready, wait out the save, log out and connect again, so the values they
 * check come back from the device and not from the page they edited.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace MagnuM.Tests
{
    /// <summary>
    /// A real MM350 through the alarm server's stand-in: Protocol_1, DataTransfer and CryptoService.
    /// </summary>
    public class AlarmServerTests
    {
        /// <summary>
        /// The saved secret code must match the device's own for its answers to be read, so a test
        /// can pass a different one to keep the connect waiting. savePassword and a caller's folder
        /// change what the app keeps between starts.
        /// </summary>
        private static Phone StartPhone(DeviceData device, string secretCode = "A1B2", bool savePassword = false, string folder = null)
        {
            // A caller's folder wins over the built one, so savePassword has no effect whenever
            // folder is given.
            folder = folder ?? SavedData.Folder(false, savePassword, ("Real bike", DeviceData.Imei, secretCode, "MM350"));
            // device.Write() gives the device's data to the app as one environment pair, the same
            // shape as the ("ALARM_SERVER", "off") pair used further down to stop the server.
            return new Phone(folder, null, device.Write());
        }

        private static void EnterCode(Phone phone, string code)
        {
            // Waiting for the page first keeps the first digit from being pressed before the
            // keypad is there.
            phone.WaitFor("==== EnterPersonalCodePage");
            foreach (var digit in code)
                phone.Press(digit.ToString());
        }

        private static string Connect(Phone phone, string code = "1234")
        {
            phone.Tap("Real bike");
            EnterCode(phone, code);
            // Waits for the balance as well as the page name, because the page appears before the
            // device's answers fill it in. The returned text is what callers assert on.
            return phone.WaitFor("==== MainManipulationPage", "Balance 42.5");
        }

        /// <summary>
        /// Ready closes the page first and then sends its commands to the device; nothing on the
        /// screen marks their end, so Log out waits a moment for them to reach the device.
        /// </summary>
        private static void WaitForTheSave() => System.Threading.Thread.Sleep(3000);

        [Fact]
        public void Connect_AsksThePersonalCode_ThenShowsTheDevicesStateLevelsAndPosition()
        {
            using (var phone = StartPhone(new DeviceData()))
            {
                phone.Tap("Real bike");
                EnterCode(phone, "1234");
                // The loading dialog must show between the last digit and the control page.
                phone.WaitForOutput("LOADING Connecting...");
                var screen = phone.WaitFor("==== MainManipulationPage", "Balance 42.5");
                Assert.Contains("GSM ###- GPS ###- Last update", screen);
                Assert.Contains("engine_off alarm_off serviceMode_off protect_on addCh1_on addCh2_off ahj_off", screen);
                // V_IN 3.78 lies between 3.70 and 3.80: (378 - 370) * 13 / 5 + 4 = 24.8.
                Assert.Contains("Battery 25% 12.6 V Balance 42.5", screen);
                // While protection is on, the central button offers to disarm.
                Assert.Contains("command_ProtectionOff Disarm", screen);

                phone.Send("left");
                // The map pin sits at the coordinates the device reports.
                Assert.Matches(@"pin \S+ \S+ at 48\.464717, 35\.046183", phone.WaitFor("==== MapPage", "pin "));
            }
        }

        [Fact]
        public void ABalanceWithoutItsIntegerPart_ShowsItsFraction()
        {
            // ".50" has no digit before the point and must still be read as 0.5.
            using (var phone = StartPhone(new DeviceData { Balance = ".50" }))
            {
                phone.Tap("Real bike");
                EnterCode(phone, "1234");
                // The battery level comes after the balance.
                Assert.Contains("Balance 0.5\n", phone.WaitFor("==== MainManipulationPage", "Battery 25%"));
            }
        }

        [Fact]
        public void StateLetters_ShowAsTheirIcons()
        {
            // The letters set every icon at once; the asserts check each slot and the extra icons
            // shown after them.
            using (var phone = StartPhone(new DeviceData { State = "fSBDPIDIPIHO2" }))
            {
                var screen = Connect(phone);
                Assert.Contains("engine_lock alarm_on serviceMode_on protect_autoback addCh1_off addCh2_on ahj_off", screen);
                Assert.Contains("saddle luggage_boot support", screen);
                // Service mode decides the central command before anything else.
                Assert.Contains("command_AhjOn AhjOn", screen);
            }
        }

        [Fact]
        public void Commands_ChangeTheDevicesState_OnesWithoutAWireCodeWarn()
        {
            using (var phone = StartPhone(new DeviceData()))
            {
                Connect(phone);
                // Each tap waits for both the new state icon and the opposite command, so the next
                // tap acts on the updated page.
                phone.Tap("command_ProtectionOff Disarm");
                phone.WaitFor("protect_off", "command_ProtectionOn Arm");
                phone.Tap("command_BlockEngine");
                phone.WaitFor("engine_lock", "command_UnblockEngine");
                phone.Tap("command_AdditionalChannel_1_off");
                phone.WaitFor("addCh1_off", "command_AdditionalChannel_1_on");
                // For this device AlarmOn has no wire code, so the app reports it as invalid
                // instead of sending it.
                phone.Tap("command_AlarmOn");
                phone.WaitForOutput("Invalid command! : AlarmOn");

                // More commands is in the settings section, one swipe right of the control page.
                phone.Send("right");
                phone.Tap("More commands");
                phone.Tap("Anti-hijack on");
                phone.WaitForOutput("Invalid command! : AhjOn");
            }
        }

        [Fact]
        public void Phones_AreHeldByTheDevice_AndShownAfterReconnecting()
        {
            using (var phone = StartPhone(new DeviceData()))
            {
                Connect(phone);
                phone.Send("right");
                phone.Tap("Phones");
                // The device starts with one voice-notification number. Typing into the SMS field
                // then makes that number phone 1 in the SMS group.
                Assert.Contains("Phone 1: +380501112233 phoneGroup_VoiceNotification_1", phone.WaitFor("==== PhonesPage"));
                phone.Type("phoneGroup_SMSNotification_1", "+380679998877");
                phone.WaitFor("+380679998877");
                phone.Tap("Ready");
                phone.WaitFor("==== SettingsPage");
                WaitForTheSave();

                phone.Tap("Log out");
                // Reconnecting reads the phones back from the device.
                Connect(phone);
                phone.Send("right");
                phone.Tap("Phones");
                Assert.Contains("Phone 1: +380679998877 phoneGroup_SMSNotification_1", phone.WaitFor("==== PhonesPage", "+380679998877"));
            }
        }

        [Fact]
        public void Sensors_AreHeldByTheDevice_AndShownAfterReconnecting()
        {
            using (var phone = StartPhone(new DeviceData { Sensors = "t" }))
            {
                Connect(phone);
                phone.Send("right");
                phone.Tap("Sensors");
                var screen = phone.WaitFor("==== SensorsSettingsPage", "30°");
                // The device's "t" is the tilt sensor's warning zone, off; its levels are its own.
                Assert.Matches(@"Kick sensor sensor_Kick\nMain zone \[(\d+)\] \(on\) \[\d+\] 20\nWarning zone \[\d+\] \(on\) \[\d+\] 12\n", screen);
                Assert.Contains("Main zone [6] (on) [7] 0.5km", screen);
                Assert.Matches(@"Tilt sensor sensor_Tilt\nMain zone \[\d+\] \(on\) \[\d+\] 30°\nWarning zone \[\d+\] \(off\) \[\d+\] 10°", screen);

                // Entry numbers vary between runs, so the kick main zone's switch is read off the
                // screen before it is tapped.
                var kickMain = Regex.Match(screen, @"Kick sensor sensor_Kick\nMain zone \[(\d+)\]").Groups[1].Value;
                // Tapping the switch turns the kick main zone off, as the check after reconnecting
                // expects.
                phone.Send("tap " + kickMain);
                // 30° is the tilt main level, and tapping it opens the level slider.
                phone.Tap("30°");
                phone.Set("slider 1..90", "45");
                phone.WaitFor("45°");
                // The editor's own Ready is the one followed by the separator line, which keeps it
                // apart from the page's Ready tapped next.
                phone.Send("tap " + Regex.Match(phone.Screen, @"\[(\d+)\] Ready\n----").Groups[1].Value);
                phone.WaitUntil(s => !s.Contains("slider"), "the level editor to close");
                phone.Tap("Ready");
                phone.WaitFor("==== SettingsPage");
                WaitForTheSave();

                phone.Tap("Log out");
                Connect(phone);
                phone.Send("right");
                phone.Tap("Sensors");
                // Waiting for 45° makes sure the tilt level has come back from the device before
                // the screen is matched.
                screen = phone.WaitFor("==== SensorsSettingsPage", "45°");
                Assert.Matches(@"Kick sensor sensor_Kick\nMain zone \[\d+\] \(off\) \[\d+\] 20\n", screen);
                Assert.Matches(@"Tilt sensor sensor_Tilt\nMain zone \[\d+\] \(on\) \[\d+\] 45°\nWarning zone \[\d+\] \(off\)", screen);
            }
        }

        [Fact]
        public void History_ShowsTheDevicesAlarms_NewestFirst()
        {
            // The device holds alarms 0, 1 and 7. Newest first, the last of them (7) is listed
            // first, as Ignition, then 1 as Tilt sensor and 0 as Kick sensor.
            using (var phone = StartPhone(new DeviceData { History = new[] { 0, 1, 7 } }))
            {
                Connect(phone);
                phone.Send("right");
                phone.Tap("History");
                var screen = phone.WaitFor("==== HistoryPage", "Ignition");
                Assert.Matches(@"Ignition alarm_off\nTilt sensor alarm_off\nKick sensor alarm_off\n----", screen);
            }
        }

        [Fact]
        public void WrongPersonalCode_Alerts_AndTheNextTapAsksAgain()
        {
            using (var phone = StartPhone(new DeviceData()))
            {
                phone.Tap("Real bike");
                EnterCode(phone, "9999");
                // A wrong code ends on the list with an alert, not on the code page.
                phone.WaitFor("==== AlarmSystemsListPage", "ALERT Error: Wrong personal code");
                // yes closes the alert, and the tile is tapped again only once the alert is gone.
                phone.Send("yes");
                phone.WaitUntil(s => !s.Contains("ALERT"), "the alert to close");
                phone.Tap("Real bike");
                EnterCode(phone, "1234");
                phone.WaitFor("==== MainManipulationPage", "Balance 42.5");
            }
        }

        [Fact]
        public void UnknownImei_Alerts()
        {
            // This IMEI is not DeviceData.Imei, so no device answers for it and the connect ends
            // in the same alert as a stopped server.
            var folder = SavedData.Folder(("Real bike", "359000000000999", "A1B2", "MM350"));
            using (var phone = new Phone(folder, null, new DeviceData().Write()))
            {
                phone.Tap("Real bike");
                EnterCode(phone, "1234");
                phone.WaitFor("==== AlarmSystemsListPage", "ALERT Error: Could not connect to the server");
            }
        }

        [Fact]
        public void ServerStopped_Alerts()
        {
            var folder = SavedData.Folder(("Real bike", DeviceData.Imei, "A1B2", "MM350"));
            // There is no device data here: the only environment pair turns the alarm server off.
            using (var phone = new Phone(folder, null, ("ALARM_SERVER", "off")))
            {
                phone.Tap("Real bike");
                EnterCode(phone, "1234");
                phone.WaitFor("==== AlarmSystemsListPage", "ALERT Error: Could not connect to the server");
            }
        }

        [Fact]
        public void CancelInTheLoadingDialog_GoesBackToTheList()
        {
            // With another secret code the device's answers cannot be read: the connect waits.
            using (var phone = StartPhone(new DeviceData(), secretCode: "ZZZZ"))
            {
                phone.Tap("Real bike");
                EnterCode(phone, "1234");
                phone.WaitFor("LOADING Connecting...");
                // no cancels the dialog, and the list must come back without any alert.
                phone.Send("no");
                var screen = phone.WaitUntil(s => s.Contains("AlarmSystemsListPage") && !s.Contains("LOADING"), "the list without the dialog");
                Assert.DoesNotContain("ALERT", screen);
            }
        }

        [Theory]
        [InlineData("7")]
        [InlineData("SECRET-CODE-LONGER-THAN-A-KEY")]
        public void SecretCodes_ShorterOrLongerThanTheirKeyPart_Connect(string secretCode)
        {
            // The device and the saved system get the same code, one character long or longer than
            // a key, and the connect must still reach the control page.
            using (var phone = StartPhone(new DeviceData { SecretCode = secretCode }, secretCode))
                Connect(phone);
        }

        [Fact]
        public void SavePassword_KeepsTheCodeAcrossRestarts_WithoutItTheCodeIsAskedAgain()
        {
            var device = new DeviceData();
            // Passing true for savePassword keeps the personal code with the system.
            var kept = SavedData.Folder(false, true, ("Real bike", DeviceData.Imei, "A1B2", "MM350"));
            using (var phone = StartPhone(device, folder: kept))
            {
                Connect(phone);
                // Quitting ends the first run so the second start reads the same folder afresh.
                phone.Quit();
            }
            using (var phone = StartPhone(device, folder: kept))
            {
                phone.Tap("Real bike");
                // There is no code page: the kept code goes straight to the control page.
                phone.WaitFor("==== MainManipulationPage", "Balance 42.5");
            }

            var notKept = SavedData.Folder(("Real bike", DeviceData.Imei, "A1B2", "MM350"));
            using (var phone = StartPhone(device, folder: notKept))
            {
                Connect(phone);
                phone.Quit();
            }
            using (var phone = StartPhone(device, folder: notKept))
            {
                phone.Tap("Real bike");
                // Without savePassword, the same tap goes back to the code page.
                phone.WaitFor("==== EnterPersonalCodePage");
            }
        }
    }
}
