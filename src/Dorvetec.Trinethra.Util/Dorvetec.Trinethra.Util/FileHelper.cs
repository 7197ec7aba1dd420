/*
 * Static file-system helpers: the program's base folder without a trailing separator, the total
 * bytes of a folder tree, the free space on the drive holding a path, and whether a file can be
 * opened exclusively.
 */
using System;
using System.IO;
using System.Linq;

namespace Dorvetec.Trinethra.Util
{
    public static class FileHelper
    {
        public static string GetWorkingDirectory()
        {
            // E.g. a base directory "C:\App\" becomes "C:\App".
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        }

        public static long GetDirectorySize(DirectoryInfo directory)
        {
            if (!directory.Exists)
            {
                return 0;
            }
            return directory.GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
        }

        public static long GetTotalFreeSpace(string driveName)
        {
            var root = Path.GetPathRoot(Path.GetFullPath(driveName));
            return new DriveInfo(root).TotalFreeSpace;
        }
    }

    public static class FileDirectoryHelper
    {
        public static bool IsFileLocked(FileInfo file)
        {
            try
            {
                // Opens the file for exclusive read-write; an IOException counts as locked, and
                // other exceptions such as access denial propagate to the caller.
                using (file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }
    }
}
