/*
 * Checks the list of saved systems built from a SavedData folder, where each tuple gives name,
 * IMEI, secret code and model. Tests add, rename, move and delete systems through the detail page,
 * then start a new Phone on the same folder to see that the change was written. Fields on that
 * page are reached by entry number, which Number reads from the line under each label.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace MagnuM.Tests
{
    /// <summary>
    /// The list of saved systems: start, add, edit, move, delete, and the checks before a connect.
    /// </summary>
    public class ListTests
    {
        [Fact]
        public void Start_ShowsSavedSystemsAsTiles_DemoAndAddTile()
        {
            using (var phone = new Phone(SavedData.Folder(("Garage bike", "111", "s1", "MM350"), ("City bike", "222", "", "MB250"))))
            {
                var screen = phone.WaitFor("AddAlarm");
                // Demo always holds entry 1.
                Assert.Contains("[1] Demo", screen);
                // An MM350 tile shows motoType_1, an MB250 tile bikeType_1.
                Assert.Contains("motoType_1 Garage bike", screen);
                Assert.Contains("bikeType_1 City bike", screen);
            }
        }

        [Fact]
        public void AddSystem_ReadySavesIt_AndItIsThereAfterRestart()
        {
            // The folder is empty, so there are no saved systems until Ready.
            var folder = Directory.CreateTempSubdirectory("alarmapp-").FullName;
            using (var phone = new Phone(folder))
            {
                phone.Tap("AddAlarm");
                var detail = phone.WaitFor("Secret code").Split('\n');
                phone.Send("type " + Number(detail, "Name") + " My bike");
                phone.Send("type " + Number(detail, "IMEI") + " 359000000000001");
                phone.Send("type " + Number(detail, "Secret code") + " 4321");
                // The code shows masked, one star per digit, which confirms the typing landed.
                phone.WaitFor("****");
                phone.Tap("Ready");
                phone.WaitFor("AlarmSystemsListPage", "motoType_1 My bike");
                // Quit returns the app's exit code, and 0 means it ended normally before the
                // folder is read again.
                Assert.Equal(0, phone.Quit());
            }
            using (var phone = new Phone(folder))
                phone.WaitFor("motoType_1 My bike");
        }

        /// <summary>The entry on the line after a field's label.</summary>
        private static int Number(string[] lines, string label)
        {
            // The label must be a whole line, and the line after it must start with "[n]". For
            // example, "[12] My bike" gives IndexOf(']') = 3 and Substring(1, 2) = "12".
            var index = System.Array.FindIndex(lines, l => l == label);
            return int.Parse(lines[index + 1].Substring(1, lines[index + 1].IndexOf(']') - 1));
        }

        [Fact]
        public void LongPress_EditsMovesToTopAndDeletes_EachSaved()
        {
            var folder = SavedData.Folder(("First", "111", "s1", "MM350"), ("Second", "222", "s2", "MM350"));
            using (var phone = new Phone(folder))
            {
                // Holding a tile opens its detail page, which has Move to top.
                phone.Hold("Second");
                var detail = phone.WaitFor("Move to top").Split('\n');
                phone.Send("type " + Number(detail, "Name") + " Renamed");
                phone.Tap("Move to top");
                // The button hides once used, before Ready saves the new order.
                phone.WaitUntil(s => !s.Contains("Move to top"), "the button to hide");
                phone.Tap("Ready");
                var list = phone.WaitFor("AlarmSystemsListPage", "Renamed");
                Assert.True(list.IndexOf("Renamed") < list.IndexOf("First"));
                phone.Quit();
            }
            using (var phone = new Phone(folder))
            {
                var list = phone.WaitFor("Renamed");
                Assert.True(list.IndexOf("Renamed") < list.IndexOf("First"));
                phone.Hold("First");
                // Delete removes the tile without a Ready.
                phone.Tap("Delete");
                phone.WaitUntil(s => s.Contains("AlarmSystemsListPage") && !s.Contains("First"), "the tile to go");
                phone.Quit();
            }
            using (var phone = new Phone(folder))
                Assert.DoesNotContain("First", phone.WaitFor("Renamed"));
        }

        [Fact]
        public void Tap_WithoutImeiOrSecretCode_AlertsAndNothingConnects()
        {
            // One system lacks its IMEI and the other its secret code. Each tap must stop at an
            // alert naming the empty field, worded in Russian, before any loading starts.
            using (var phone = new Phone(SavedData.Folder(("No imei", "", "s1", "MM350"), ("No secret", "333", "", "MM350"))))
            {
                phone.Tap("No imei");
                phone.WaitFor("ALERT Ошибка: Поле \"IMEI\"");
                phone.Send("yes");
                phone.Tap("No secret");
                phone.WaitFor("ALERT Ошибка: Поле \"Секретный код\"");
                phone.Send("yes");
                var screen = phone.WaitUntil(s => !s.Contains("ALERT"), "the alert to close");
                Assert.Contains("AlarmSystemsListPage", screen);
                Assert.DoesNotContain("LOADING", screen);
            }
        }

        [Fact]
        public void Tap_SavedMB250_AsksTheCodeThenEndsInTheManagersAlert()
        {
            // This MB250 has an empty secret code yet still reaches the code page, unlike the
            // MM350 in the test above.
            using (var phone = new Phone(SavedData.Folder(("City bike", "222", "", "MB250"))))
            {
                phone.Tap("City bike");
                phone.WaitFor("==== EnterPersonalCodePage", "Enter code:");
                // Three digits are enough here to end in the connect alert.
                phone.Press("1");
                phone.Press("2");
                phone.Press("3");
                phone.WaitFor("AlarmSystemsListPage", "ALERT Error: Could not connect to the server");
            }
        }

        [Theory]
        [InlineData(6, 8)]
        [InlineData(2, 6)]
        public void List_HasRoomForEverySystemAndOneAddTile(int systems, int tiles)
        {
            // The IMEIs are 101, 102 and so on. All systems are MM350, so each tile carries
            // motoType_1.
            var saved = Enumerable.Range(1, systems).Select(i => ("Bike " + i, "10" + i, "s", "MM350")).ToArray();
            using (var phone = new Phone(SavedData.Folder(saved)))
            {
                var lines = phone.WaitFor("Bike " + systems).Split('\n');
                // Counts system tiles, the add tile and the Empty fillers; Demo is not counted.
                // With 2 systems that is 2 + 1 + 3 = 6, and with 6 systems it is 6 + 1 + 1 = 8.
                var tileLines = lines.Where(l => l.Contains("motoType_1") || l.Contains("AddAlarm") || l.Contains("Empty")).ToList();
                Assert.Equal(tiles, tileLines.Count);
                // The add tile comes right after the last system.
                Assert.Contains("AddAlarm", tileLines[systems]);
            }
        }
    }
}
