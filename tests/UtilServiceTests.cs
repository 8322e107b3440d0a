/*
 * Checks UtilService helpers: the code and time texts it builds and the broadcast address. It also
 * checks, through the STUBS_LOG lines, the calls made for the taskbar, the cursor clip and
 * shutdown.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

namespace RangeProtocol.Tests
{
    // STUBS_LOG is set for the whole process, so the classes that read it run one at a time.
    [Collection("STUBS_LOG")]
    public class UtilServiceTests
    {
        [Fact]
        public void GenerateCodeIs26CharactersOfTheText()
        {
            // The same text gives the same code, and a different text gives a different one.
            var code = UtilService.GenerateCode("movie.mp4+1");
            Assert.Matches(new Regex("^[0-9A-Z]{26}$"), code);
            Assert.Equal(code, UtilService.GenerateCode("movie.mp4+1"));
            Assert.NotEqual(code, UtilService.GenerateCode("movie.mp4+2"));
        }

        [Fact]
        public void TimeFomartCountsWholeHours()
        {
            // 3725 s is 1 h 2 min 5 s, and 90000 s gives 25 hours, so hours are not wrapped at 24.
            Assert.Equal("01:02:05", UtilService.TimeFomart(3725));
            Assert.Equal("25:00:00", UtilService.TimeFomart(90000));
        }

        [Fact]
        public void GetBoardCastIPEndsTheFirstIPv4AddressWith255()
        {
            var first = Dns.GetHostEntry(Dns.GetHostName()).AddressList
                .First(address => address.AddressFamily == AddressFamily.InterNetwork);
            var parts = first.ToString().Split('.');
            Assert.Equal(string.Join(".", parts.Take(3)) + ".255", UtilService.GetBoardCastIP());
        }

        [Fact]
        public void ShowTaskbarHidesTheTaskbarAndTheStartButton()
        {
            // Logged waits for four lines, of which only these two are checked.
            var log = Temp.Logged(() => UtilService.ShowTaskbar(false), 4);
            Assert.Contains("ShowWindow Shell_TrayWnd 0", log);
            Assert.Contains("ShowWindow Button 0", log);
        }

        [Fact]
        public void SetClipCursorClipsToTheRectangleOrFrees()
        {
            var log = Temp.Logged(() =>
            {
                UtilService.SetClipCursor(true, 100, 50, 800, 600);
                UtilService.SetClipCursor(false);
            }, 2);
            // The right and bottom edges are left plus width and top plus height: 100 + 800 = 900
            // and 50 + 600 = 650. With false, the log reads "none".
            Assert.Equal(new[] {"ClipCursor 100,50,900,650", "ClipCursor none"}, log);
        }

        [Fact]
        public void ShutdownEnablesThePrivilegeAndAsksForTheAction()
        {
            var log = Temp.Logged(() => UtilService.Shutdown(2), 2);
            // The privilege line must come before the shutdown line.
            Assert.Equal(new[] {"RtlAdjustPrivilege 19 1 0", "ZwShutdownSystem 2"}, log);
        }
    }
}
