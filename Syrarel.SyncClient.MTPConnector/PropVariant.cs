using System;
using System.Runtime.InteropServices;
using PortableDeviceApiLib;

namespace Syrarel.SyncClient.MTPConnector
{
    /// <summary>
    /// Reads and writes the bytes of a WPD PROPVARIANT: the VARTYPE at offset 0 and the value, here a
    /// pointer to a string or a GUID, at offset 8.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public struct PropVariant
    {
        private const ushort VT_LPWSTR = 31;
        private const ushort VT_CLSID = 72;

        [FieldOffset(0)]
        private ushort _vt;
        [FieldOffset(8)]
        private IntPtr _pointer;

        public static PropVariant FromWPDPropVariant(tag_inner_PROPVARIANT wpdPropVariant)
        {
            return (PropVariant)Reinterpret(wpdPropVariant, typeof(PropVariant));
        }

        /// <summary>
        /// The string is copied to task memory as a VT_LPWSTR, which the receiving collection owns.
        /// </summary>
        public static void StringToWPDPropVariant(string value, out tag_inner_PROPVARIANT wpdPropVariant)
        {
            PropVariant variant = new PropVariant();
            variant._vt = VT_LPWSTR;
            variant._pointer = Marshal.StringToCoTaskMemUni(value);
            wpdPropVariant = (tag_inner_PROPVARIANT)Reinterpret(variant, typeof(tag_inner_PROPVARIANT));
        }

        public Guid ToGuid()
        {
            if (_vt != VT_CLSID)
                throw new InvalidCastException("PROPVARIANT of type " + _vt + " is not a VT_CLSID.");
            return (Guid)Marshal.PtrToStructure(_pointer, typeof(Guid));
        }

        public string ToUniString()
        {
            if (_vt != VT_LPWSTR)
                throw new InvalidCastException("PROPVARIANT of type " + _vt + " is not a VT_LPWSTR.");
            return Marshal.PtrToStringUni(_pointer);
        }

        private static object Reinterpret(object source, Type targetType)
        {
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(targetType));
            try
            {
                Marshal.StructureToPtr(source, buffer, false);
                return Marshal.PtrToStructure(buffer, targetType);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
