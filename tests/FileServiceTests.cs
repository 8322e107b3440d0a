using System.IO;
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
            var file = Path.Combine(folder, "new", "config.ini");
            try
            {
                FileService.WriteFile(file, "{\"volume\":3}");
                FileService.WriteFile(file, "{\"volume\":5}");
                Assert.Equal("{\"volume\":5}", FileService.ReadFile(file));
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
    }
}
