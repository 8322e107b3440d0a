/*
 * Exercises FileService on fresh temporary folders, each removed in finally even when an assertion
 * fails. The tests cover file codes, writing and reading text, opening a folder, listing files by
 * kind, and deleting a file that is still held open. The class shares the STUBS_LOG collection
 * with UtilServiceTests because OpenDirectory is checked through that log.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace RangeProtocol.Tests
{
    [Collection("STUBS_LOG")]
    public class FileServiceTests
    {
        [Fact]
        public void GetFileTicksCodesAnExistingFile()
        {
            var folder = Temp.Folder();
            var file = Path.Combine(folder, "movie.mp4");
            File.WriteAllText(file, "");
            try
            {
                // Assert.Throws takes only the exact type, so this passes only when a missing file
                // raises IOException itself and not a subclass such as FileNotFoundException.
                Assert.Matches(new Regex("^[0-9A-Z]{26}$"), FileService.GetFileTicks(file));
                Assert.Throws<IOException>(() => FileService.GetFileTicks(Path.Combine(folder, "missing.mp4")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void WriteFileKeepsTheTextForReadFile()
        {
            var folder = Temp.Folder();
            // The folder "new" does not exist yet, so WriteFile has to create it.
            var file = Path.Combine(folder, "new", "config.ini");
            try
            {
                FileService.WriteFile(file, "{\"volume\":3}");
                // The second write replaces the first text rather than adding to it.
                FileService.WriteFile(file, "{\"volume\":5}");
                Assert.Equal("{\"volume\":5}", FileService.ReadFile(file));
                // A file that is not there reads as an empty string instead of throwing.
                Assert.Equal("", FileService.ReadFile(Path.Combine(folder, "missing.ini")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void OpenDirectoryStartsExplorerOnAnExistingFolderOnly()
        {
            var folder = Temp.Folder();
            try
            {
                var log = Temp.Logged(() =>
                {
                    // A missing folder logs nothing, so the single expected line comes from the
                    // existing folder.
                    FileService.OpenDirectory(Path.Combine(folder, "missing"));
                    FileService.OpenDirectory(folder);
                }, 1);
                Assert.Equal(new[] {"Explorer " + folder}, log);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void GetFilesOfAKindSortedByPath()
        {
            var folder = Temp.Folder();
            // The mixed-case extensions show that matching ignores case, and h.txt fits no kind,
            // so it appears in no list.
            foreach (var name in new[] {"b.MP4", "a.mkv", "d.PNG", "c.jpg", "f.wma", "e.mp3", "g.json", "h.txt"})
                File.WriteAllText(Path.Combine(folder, name), "");
            // A folder named like a video, with a video inside it, shows that only files directly
            // in the folder are listed.
            Directory.CreateDirectory(Path.Combine(folder, "sub.mp4"));
            File.WriteAllText(Path.Combine(folder, "sub.mp4", "i.mp4"), "");
            var missing = Path.Combine(folder, "missing");
            try
            {
                string[] Paths(params string[] names) => names.Select(name => Path.Combine(folder, name)).ToArray();
                Assert.Equal(Paths("a.mkv", "b.MP4"), FileService.GetVideos(folder));
                Assert.Equal(Paths("c.jpg", "d.PNG"), FileService.GetImages(folder));
                Assert.Equal(Paths("e.mp3", "f.wma"), FileService.GetAudios(folder));
                Assert.Equal(Paths("g.json"), FileService.GetJsons(folder));
                // A folder that is not there yields empty lists, not an exception.
                Assert.Empty(FileService.GetVideos(missing).Concat(FileService.GetImages(missing))
                    .Concat(FileService.GetAudios(missing)).Concat(FileService.GetJsons(missing)));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void DeleteFileWaitsUntilTheFileIsReleased()
        {
            var folder = Temp.Folder();
            var free = Path.Combine(folder, "free.mp4");
            var locked = Path.Combine(folder, "locked.mp4");
            File.WriteAllText(free, "");
            File.WriteAllText(locked, "");
            try
            {
                var ran = false;
                FileService.WaitFileReady(free, () => ran = true);
                Assert.True(ran);
                FileService.DeleteFile(free);
                Assert.False(File.Exists(free));

                // FileShare.None keeps the file locked, so DeleteFile returns with the file still
                // present. Once the stream is closed, the file goes within the 5 s of WaitUntil,
                // so the deletion carries on after the call has returned.
                using (new FileStream(locked, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    FileService.DeleteFile(locked);
                    Assert.True(File.Exists(locked));
                }
                Temp.WaitUntil(() => !File.Exists(locked));
                Assert.False(File.Exists(locked));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
