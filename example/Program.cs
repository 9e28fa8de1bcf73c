/*
 * Drives the FileManager flow from the command line: a folder below a base folder is scanned,
 * saved to the XML path and read back as the server list, which is then matched against copies in
 * the program folder to print what is out of date.
 */
using System;

namespace Lightning.Example
{
    // 릴리스 폴더의 파일 목록을 Xml 로 저장하고 다시 읽어서,
    // 프로그램 폴더에 없거나 오래된 파일과 그 크기를 출력합니다.
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exit codes: 2 for a wrong argument count, 1 when the list can't be read back, 0
            // otherwise.
            if (args.Length != 3)
            {
                Console.WriteLine("usage: Example BASE DIR LIST.xml");
                return 2;
            }

            FileInfos releaseInfos = new FileInfos();
            FileManager.GetLocalFileInfo(args[0], args[1], ref releaseInfos);
            FileManager.SaveFileListsToXml(args[2], releaseInfos);

            FileInfos serverInfos = FileManager.LoadXmlFileLists(args[2]);
            if (null == serverInfos)
            {
                Console.WriteLine("can't load the file list " + args[2]);
                return 1;
            }

            FileInfos localInfos = FileManager.GetLocalFileInfo(serverInfos);
            FileInfos updateInfos = FileManager.GetUpdateFileLists(serverInfos, localInfos);

            foreach (FileInfo info in updateInfos.Infos)
            {
                Console.WriteLine(info.Name + " " + info.Size + " " + info.Version);
            }
            Console.WriteLine("total bytes: " + updateInfos.TotalBytes);

            return 0;
        }
    }
}
