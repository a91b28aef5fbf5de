// Stand-in for DirectShowLib's video input enumeration: one device per /sys/class/video4linux
// entry, named by its name file, with the path /dev/<entry>.
using System;
using System.IO;
using System.Linq;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public class DsDevice
    {
        public string Name { get; private set; }
        public string DevicePath { get; private set; }

        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            const string folder = "/sys/class/video4linux";
            // Any category other than video input gives an empty array in this stub, while
            // DirectShowLib enumerates devices of the category asked for.
            if (category != FilterCategory.VideoInputDevice || !Directory.Exists(folder))
                return new DsDevice[0];
            return Directory.GetFileSystemEntries(folder).OrderBy(e => e).Select(e => new DsDevice
            {
                Name = File.Exists(Path.Combine(e, "name")) ? File.ReadAllText(Path.Combine(e, "name")).Trim() : Path.GetFileName(e),
                DevicePath = "/dev/" + Path.GetFileName(e)
            }).ToArray();
        }
    }
}
