// Stand-in for the SimpleDiskUtils plug-in: free space in MB of the drive that holds a path.
using System.IO;
using System.Linq;

namespace SimpleDiskUtils
{
    public class DiskUtils
    {
        public static int CheckAvailableSpace(string drive)
        {
            string full = Path.GetFullPath(drive).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            var holder = DriveInfo.GetDrives()
                .Where(d => full.StartsWith(Root(d), System.StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => Root(d).Length)
                .First();
            return (int)(holder.AvailableFreeSpace / (1024 * 1024));
        }

        private static string Root(DriveInfo d) => d.RootDirectory.FullName.TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
    }
}
