/*
 * Stand-in for DirectShowLib (the package is not served here): only the video input device list
 * that the app's CameraModel reads. On Windows it asks the system device enumerator for the
 * devices of the category and reads each device's FriendlyName; elsewhere it lists the
 * video4linux devices by number, the order OpenCV opens them by index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    /// <summary>
    /// Device categories.
    /// </summary>
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    /// <summary>
    /// A device of a category, by its name.
    /// </summary>
    public class DsDevice
    {
        private static readonly Guid CLSID_SYSTEM_DEVICE_ENUM = new Guid("62BE5D10-60EB-11d0-BD3B-00A0C911CE86");

        public DsDevice(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// The devices of a category, in the order the system lists them.
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            if (OperatingSystem.IsWindows())
            {
                return GetWindowsDevicesOfCat(category);
            }

            if (category != FilterCategory.VideoInputDevice || !Directory.Exists("/sys/class/video4linux"))
            {
                return new DsDevice[0];
            }

            return Directory.GetDirectories("/sys/class/video4linux", "video*")
                .Select(d => (Number: int.TryParse(Path.GetFileName(d).Substring(5), out int n) ? n : int.MaxValue, Dir: d))
                .OrderBy(d => d.Number)
                .Select(d => new DsDevice(File.Exists(Path.Combine(d.Dir, "name"))
                    ? File.ReadAllText(Path.Combine(d.Dir, "name")).Trim()
                    : Path.GetFileName(d.Dir)))
                .ToArray();
        }

        private static DsDevice[] GetWindowsDevicesOfCat(Guid category)
        {
            var devices = new List<DsDevice>();
            var devEnum = (ICreateDevEnum)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_SYSTEM_DEVICE_ENUM));
            // S_FALSE and no enumerator when the category holds no device.
            if (devEnum.CreateClassEnumerator(ref category, out IEnumMoniker enumMoniker, 0) != 0 || enumMoniker == null)
            {
                return devices.ToArray();
            }

            var monikers = new IMoniker[1];
            Guid propertyBagId = typeof(IPropertyBag).GUID;
            while (enumMoniker.Next(1, monikers, IntPtr.Zero) == 0)
            {
                monikers[0].BindToStorage(null, null, ref propertyBagId, out object bag);
                string name = null;
                if (bag is IPropertyBag propertyBag && propertyBag.Read("FriendlyName", out object value, IntPtr.Zero) == 0)
                {
                    name = value as string;
                }
                devices.Add(new DsDevice(name ?? string.Empty));
                Marshal.ReleaseComObject(monikers[0]);
            }
            Marshal.ReleaseComObject(enumMoniker);
            return devices.ToArray();
        }

        [ComImport, Guid("29840822-5B84-11D0-BD3B-00A0C911CE86"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ICreateDevEnum
        {
            [PreserveSig]
            int CreateClassEnumerator([In] ref Guid clsidDeviceClass, out IEnumMoniker enumMoniker, [In] int flags);
        }

        [ComImport, Guid("55272A00-42CB-11CE-8135-00AA004BB851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IPropertyBag
        {
            [PreserveSig]
            int Read([In, MarshalAs(UnmanagedType.LPWStr)] string propName, [Out, MarshalAs(UnmanagedType.Struct)] out object value, [In] IntPtr errorLog);

            [PreserveSig]
            int Write([In, MarshalAs(UnmanagedType.LPWStr)] string propName, [In, MarshalAs(UnmanagedType.Struct)] ref object value);
        }
    }
}
