/*
 * Tests FileManager's XML round trip, its folder scans and its choice of files to update, plus the
 * ordering given by FileInfo.CompareTo. Each test gets its own temporary folder, which Dispose
 * deletes with its contents; tests that read the program folder create GUID-named entries there
 * and remove them in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Lightning.Tests
{
    // 각 테스트는 새 임시 폴더(프로그램 폴더를 읽는 테스트는 프로그램 폴더)에 파일을 만들고 끝나면 지웁니다.
    public class FileManagerTests : IDisposable
    {
        private string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private string programFolder = AppDomain.CurrentDomain.BaseDirectory;

        public FileManagerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static FileInfo Info(string name, long size, DateTime lastWriteTime, string version)
        {
            FileInfo info = new FileInfo();
            info.Name = name;
            info.Size = size;
            info.LastWriteTime = lastWriteTime;
            info.Version = version;
            return info;
        }

        private static FileInfos List(params FileInfo[] infos)
        {
            FileInfos fileInfos = new FileInfos();
            fileInfos.Infos.AddRange(infos);
            return fileInfos;
        }

        [Fact]
        public void SavesAndLoadsAFileList()
        {
            DateTime time = new DateTime(2020, 1, 2, 3, 4, 5);
            string xmlFilePath = Path.Combine(folder, "list.xml");

            Assert.True(FileManager.SaveFileListsToXml(xmlFilePath, List(Info("bin/a.dll", 10, time, "1.2.3.4"))));

            FileInfo loaded = Assert.Single(FileManager.LoadXmlFileLists(xmlFilePath).Infos);
            Assert.Equal("bin/a.dll", loaded.Name);
            Assert.Equal(10, loaded.Size);
            Assert.Equal(time, loaded.LastWriteTime);
            Assert.Equal("1.2.3.4", loaded.Version);
        }

        [Fact]
        public void LoadGivesNullAndSaveFalseOnFailure()
        {
            // A well-formed file whose root is not a file list must load as null too, not as an
            // empty list.
            string otherXml = Path.Combine(folder, "other.xml");
            File.WriteAllText(otherXml, "<Other />");

            Assert.Null(FileManager.LoadXmlFileLists(Path.Combine(folder, "missing.xml")));
            Assert.Null(FileManager.LoadXmlFileLists(otherXml));
            // Saving into a folder that doesn't exist reports false instead of throwing.
            Assert.False(FileManager.SaveFileListsToXml(Path.Combine(folder, "missing", "list.xml"), new FileInfos()));
        }

        [Fact]
        public void ScansAFolderBelowABaseFolder()
        {
            string textPath = Path.Combine(folder, "rel", "a.txt");
            Directory.CreateDirectory(Path.Combine(folder, "rel", "sub"));
            File.WriteAllText(textPath, "abc");
            File.Copy(typeof(FileManager).Assembly.Location, Path.Combine(folder, "rel", "sub", "Lightning.dll"));

            FileInfos fileInfos = new FileInfos();
            FileManager.GetLocalFileInfo(folder, "rel", ref fileInfos);
            // A missing folder adds nothing and doesn't throw.
            FileManager.GetLocalFileInfo(folder, "missing", ref fileInfos);

            // Names are relative to the base folder with forward slashes, and the assertion fixes
            // their order.
            Assert.Equal(new[] { "rel/a.txt", "rel/sub/Lightning.dll" }, fileInfos.Infos.Select(i => i.Name));
            Assert.Equal(3, fileInfos.Infos[0].Size);
            Assert.Equal(File.GetLastWriteTime(textPath), fileInfos.Infos[0].LastWriteTime);
            Assert.Null(fileInfos.Infos[0].Version);
            Assert.Equal("1.0.0.0", fileInfos.Infos[1].Version);
        }

        [Fact]
        public void ScansAFolderBelowTheProgramFolder()
        {
            string directory = Guid.NewGuid().ToString("N");
            string path = Path.Combine(programFolder, directory);
            Directory.CreateDirectory(Path.Combine(path, "sub"));
            try
            {
                File.WriteAllText(Path.Combine(path, "sub", "a.txt"), "abc");

                FileInfos fileInfos = new FileInfos();
                FileManager.GetLocalFileInfo(directory, ref fileInfos);

                Assert.Equal(directory + "/sub/a.txt", Assert.Single(fileInfos.Infos).Name);
            }
            finally
            {
                Directory.Delete(path, true);
            }
        }

        [Fact]
        public void ReadsLocalCopiesFromTheProgramFolder()
        {
            string name = Guid.NewGuid().ToString("N") + ".txt";
            string path = Path.Combine(programFolder, name);
            File.WriteAllText(path, "abcd");
            try
            {
                // The server name has a bin/ folder part, yet the local copy is looked up by file
                // name alone in the program folder; missing.txt has no copy and is left out.
                FileInfos serverInfos = List(Info("bin/" + name, 1, DateTime.Now, null), Info("bin/missing.txt", 1, DateTime.Now, null));

                FileInfo local = Assert.Single(FileManager.GetLocalFileInfo(serverInfos).Infos);
                Assert.Equal(name, local.Name);
                Assert.Equal(4, local.Size);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ListsMissingAndOlderServerFilesWithTheirSize()
        {
            DateTime time = new DateTime(2020, 1, 1);
            // Traced: new.dll has no local copy and is listed, old.dll's 1.10 beats 1.9 and is
            // listed, same.dll is equal and is not, so TotalBytes is the server sizes 100 + 20 =
            // 120 rather than the local size of old.dll.
            FileInfos serverInfos = List(Info("bin/new.dll", 100, time, "1.0"), Info("bin/old.dll", 20, time, "1.10"), Info("bin/same.dll", 3, time, "1.0"));
            FileInfos localInfos = List(Info("old.dll", 1, time, "1.9"), Info("same.dll", 3, time, "1.0"));

            FileInfos updateInfos = FileManager.GetUpdateFileLists(serverInfos, localInfos);

            Assert.Equal(new[] { "bin/new.dll", "bin/old.dll" }, updateInfos.Infos.Select(i => i.Name));
            Assert.Equal(120, updateInfos.TotalBytes);
        }

        [Fact]
        public void ComparesVersionsFirstAndElseWriteTimes()
        {
            DateTime early = new DateTime(2020, 1, 1);
            DateTime late = early.AddDays(1);

            // 1.10 is newer than 1.9 because parts compare as numbers, and the version wins over
            // an earlier write time.
            Assert.True(Info("a", 0, early, "1.10").CompareTo(Info("a", 0, late, "1.9")) > 0);
            // When one side has no version, the write times decide, so the later null-version file
            // is newer than 2.0.
            Assert.True(Info("a", 0, late, null).CompareTo(Info("a", 0, early, "2.0")) > 0);
            // Although 3 is larger than 1, the result follows the later write time, so a one-part
            // version isn't compared as a version.
            Assert.True(Info("a", 0, early, "3").CompareTo(Info("a", 0, late, "1.0")) < 0);
            // Text after the numbers doesn't stop the comparison: 17514 is older than 17515
            // despite its later write time.
            Assert.True(Info("a", 0, late, "6.1.7601.17514 (win7sp1_rtm.101119-1850)").CompareTo(Info("a", 0, early, "6.1.7601.17515 (win7sp1_rtm.101119-1850)")) < 0);
        }
    }
}
