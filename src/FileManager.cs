/*
 * Builds, stores and compares lists of file records (name, size, last write time, version).
 * XmlSerializer reads and writes these lists as XML files. Local lists come from scanning disk,
 * either recursively under a folder or by looking up each entry of a server list.
 * GetUpdateFileLists matches server and local records by bare file name. It keeps server records
 * that have no local match or whose local match compares as older through FileInfo.CompareTo,
 * which prefers dotted version numbers and otherwise uses write times.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Lightning
{
    // FileInfos Xml 파일에서 역질렬화해서 가져옵니다. 
    // 역질렬화 실패하면 null을 리턴합니다. 
    public static class FileManager
    {
        /// <summary>
        /// Any exception, such as a missing file or malformed XML, returns null instead of an empty
        /// list, so callers must check for null before reading Infos.
        /// </summary>
        public static FileInfos LoadXmlFileLists(string xmlFilePath)
        {
            FileInfos liFiles = new FileInfos();
            try
            {
                XmlSerializer XmlFormat = new XmlSerializer(typeof(FileInfos));
                // The using block closes the reader even when Deserialize throws, before control
                // reaches the catch.
                using (TextReader reader = new StreamReader(xmlFilePath))
                {
                    liFiles = XmlFormat.Deserialize(reader) as FileInfos;
                }
            }
            catch(System.Exception e)
            {
                return null;
            }

            return liFiles;
        }

        // FileInfos 를 시리얼화 해서 Xml 파일로 만들어줍니다.
        public static bool SaveFileListsToXml(string xmlFilePath, FileInfos fileInfos)
        {
            // Any exception returns false. StreamWriter creates the target file or overwrites an
            // existing one.
            try
            {
                XmlSerializer XmlFormat = new XmlSerializer(typeof(FileInfos));

                TextWriter writer = new StreamWriter(xmlFilePath);
                XmlFormat.Serialize(writer, fileInfos);
                writer.Close();
            }
            catch(System.Exception e)
            {
                return false;
            }

            return true;
        }

        // directory 경로에 있는 <파일이름, 크기>를 모두 가져옵니다. 
        public static void GetLocalFileInfo(string BaseDirectory, string directory, ref FileInfos fileInfos)
        {
            // Disk paths are joined with a backslash, but stored names use "/": directory "data"
            // holding subfolder "img" with "x.png" yields the entry "data/img/x.png".
            string BasePath = BaseDirectory + "\\";
            FileInfo fileInfo;

            // A missing folder adds nothing and is not reported, so a wrong path gives an
            // unchanged list rather than an error.
            if (!Directory.Exists(BasePath + directory))
            {
                return;
            }

            DirectoryInfo fileDir = new DirectoryInfo(BasePath + directory);
            System.IO.FileInfo[] fList = fileDir.GetFiles();

            foreach (System.IO.FileInfo fl in fList)
            {
                fileInfo = new FileInfo();
                fileInfo.Name = directory + "/" + fl.Name;
                fileInfo.Size = fl.Length;
                fileInfo.LastWriteTime = fl.LastWriteTime;

                // Files without a version resource get a null FileVersion, which makes CompareTo
                // fall back to LastWriteTime for them.
                System.Diagnostics.FileVersionInfo fv = System.Diagnostics.FileVersionInfo.GetVersionInfo(fl.FullName);

                fileInfo.Version = fv.FileVersion;
                fileInfos.Infos.Add(fileInfo);
            }

            // Files of the current folder are added before recursing, so the list is in
            // depth-first order: a folder's own files, then each subfolder's tree.
            DirectoryInfo[] dirs = fileDir.GetDirectories();
            foreach(DirectoryInfo di in dirs)
            {
                GetLocalFileInfo(BaseDirectory, directory + "/" + di.Name, ref fileInfos);
            }

            return;
        }

        /// <summary>
        /// Unlike the recursive overloads, this one stores bare file names and only checks the
        /// application base folder. Server entries with no file there are left out of the result.
        /// </summary>
        public static FileInfos GetLocalFileInfo(FileInfos serverInfos)
        {
            String basePath = System.AppDomain.CurrentDomain.BaseDirectory;
            FileInfos localInfos = new FileInfos();

            foreach(var info in serverInfos.Infos)
            {
                // Path.GetFileName drops the folder part, so "data/img/x.png" is looked up as
                // "x.png" directly in the base folder.
                var sourceFilePath = Path.Combine(basePath, Path.GetFileName(info.Name));
                if (!File.Exists(sourceFilePath))
                    continue;

                System.IO.FileInfo fileinfo = new System.IO.FileInfo(sourceFilePath);

                FileInfo localInfo = new FileInfo();
                localInfo.Name = fileinfo.Name;
                localInfo.Size = fileinfo.Length;
                localInfo.LastWriteTime = fileinfo.LastWriteTime;

                System.Diagnostics.FileVersionInfo fv = System.Diagnostics.FileVersionInfo.GetVersionInfo(fileinfo.FullName);

                localInfo.Version = fv.FileVersion;

                localInfos.Infos.Add(localInfo);
            }


            return localInfos;
        }

        // directory 경로에 있는 <파일이름, 크기>를 모두 가져옵니다. 
        public static void GetLocalFileInfo(string directory, ref FileInfos fileInfos)
        {
            // Same walk as the overload above, but rooted at the application base folder. It
            // recurses through this overload, so every level keeps that root.
            string BasePath = System.AppDomain.CurrentDomain.BaseDirectory + "\\";
            FileInfo fileInfo;

            if (!Directory.Exists(BasePath + directory))
            {
                return;
            }

            DirectoryInfo fileDir = new DirectoryInfo(BasePath + directory);
            System.IO.FileInfo[] fList = fileDir.GetFiles();

            foreach (System.IO.FileInfo fl in fList)
            {
                fileInfo = new FileInfo();
                fileInfo.Name = directory + "/" + fl.Name;
                fileInfo.Size = fl.Length;
                fileInfo.LastWriteTime = fl.LastWriteTime;

                System.Diagnostics.FileVersionInfo fv = System.Diagnostics.FileVersionInfo.GetVersionInfo(fl.FullName);

                fileInfo.Version = fv.FileVersion;

                fileInfos.Infos.Add(fileInfo);
            }

            DirectoryInfo[] dirs = fileDir.GetDirectories();
            foreach (DirectoryInfo di in dirs)
            {
                GetLocalFileInfo(directory + "/" + di.Name, ref fileInfos);
            }

            return;
        }

        /// <summary>
        /// 서버와 로컬에 있는 파일의 이름으로 로컬에 파일이 없거나 서버에 있는 파일이 더 새로운 경우
        /// 서버에 있는 파일 정보를 반환합니다.
        /// </summary>
        /// <param name="serverInfos"></param>
        /// <param name="localInfos"></param>
        /// <returns></returns>
        public static FileInfos GetUpdateFileLists(FileInfos serverInfos, FileInfos localInfos)
        {
            // Every server record is checked against every local record, so the cost grows with
            // the product of the two list sizes.
            FileInfos updateInfos = new FileInfos();
            bool NeedUpdate = false;
            foreach (FileInfo serverFI in serverInfos.Infos)
            {
                // A server record counts as needed until a local record with the same name proves
                // to be equal or newer.
                NeedUpdate = true;
                foreach (FileInfo localFI in localInfos.Infos)
                {
                    // Only bare names are compared, so same-named files in different folders all
                    // match the same local entries.
                    if (Path.GetFileName(localFI.Name) == Path.GetFileName(serverFI.Name))
                    {
                        // An older local match does not end the scan: a later same-named local
                        // entry that is equal or newer can still clear the flag.
                        if (localFI.CompareTo(serverFI) < 0)
                        {
                        }
                        else
                        {
                            NeedUpdate = false;
                            break;
                        }
                    }
                }

                if (NeedUpdate)
                {
                    // The server's own record object is added, not a copy, so both lists share it.
                    updateInfos.Infos.Add(serverFI);
                }
            }

            return updateInfos;
        }
    }

    // FileInfos 리스트
    [System.Serializable]
    public class FileInfos
    {
        // FileInfo 리스트 
        public List<FileInfo> Infos;

        public FileInfos()
        {
            // Infos is created here so an empty list is never null. XmlSerializer also uses this
            // parameterless constructor when deserializing.
            Infos = new List<FileInfo>();
        }

        /// <summary>
        /// TotalBytes is recomputed on every read and is 0 for an empty list. It is read-only, so
        /// XmlSerializer does not write it to XML.
        /// </summary>
        public long TotalBytes
        {
            get
            {
                long Bytes = 0;

                foreach (FileInfo Info in Infos)
                {
                    Bytes += Info.Size;
                }

                return Bytes;
            }
        }
    }

    // 파일 정보
    [System.Serializable]
    public class FileInfo : IComparable<FileInfo>
    {
        // 상대주소 이름
        private string _name;
        /// <summary>
        /// The recursive scanners store a relative path with "/" separators here, while the
        /// base-folder lookup stores only the file name.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        // 파일 크기(바이트)
        private long _size;
        public long Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
            }
        }

        private DateTime _lastWriteTime;
        /// <summary>
        /// This holds the local time reported by the file system. It decides comparisons whenever a
        /// usable version string is missing.
        /// </summary>
        public DateTime LastWriteTime
        {
            get
            {
                return _lastWriteTime;
            }
            set
            {
                _lastWriteTime = value;
            }
        }

        // 파일 버전 정보
        private string _version;
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
            }
        }


        #region IComparable<FileInfo> 멤버


        /// <summary>
        /// Version numbers win over LastWriteTime only when both sides have one and both contain a
        /// '.'; otherwise the write times decide. A build tag after the number, as in
        /// "6.1.7601.17514 (win7sp1_rtm.101119-1850)", is left out, and each '.'-separated part is
        /// parsed as an int. When the shared leading parts match, more parts win: "1.2.5" is newer
        /// than "1.2".
        /// </summary>
        public int CompareTo(FileInfo other)
        {
            // If either side lacks a version, only write times are compared, so a newer timestamp
            // wins even when the other file has a version.
            if (null == Version || null == other.Version)
            {
                return LastWriteTime.CompareTo(other.LastWriteTime);
            }

            // 비교 버젼에 . 이(가) 없다면 지원할 수 없는 버젼 정보이므로 다른 정보로 비교
            if (Version.IndexOf('.') < 0 || other.Version.IndexOf('.') < 0)
            {
                return LastWriteTime.CompareTo(other.LastWriteTime);
            }

            // Everything from the first space or '(' onward is removed before splitting on '.'.
            // Each part then goes through Convert.ToInt32, so a non-numeric part such as "2a"
            // throws FormatException out through GetUpdateFileLists.
            string[] arrstrsource = Version.Split(' ', '(')[0].Split('.');
            string[] arrstrother = other.Version.Split(' ', '(')[0].Split('.');

            int numbersource = 0;
            int numberother = 0;
            for (int i = 0; i < arrstrsource.Length && i < arrstrother.Length; i++)
            {
                numbersource = Convert.ToInt32(arrstrsource[i]);
                numberother = Convert.ToInt32(arrstrother[i]);

                // Parts compare as numbers, not text, so "1.10" is newer than "1.9". The first
                // differing part decides the result.
                if (numbersource != numberother)
                    return numbersource.CompareTo(numberother);
            }

            // Every shared part matched, so the version with more parts is the newer one.
            return arrstrsource.Length.CompareTo(arrstrother.Length);
        }

        #endregion
    }
}
