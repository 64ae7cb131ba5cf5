// Stand-in for Windows Portable Devices (WPD): the GUID and property-key constants of
// PortableDevice.h that the MTP code names, with their real values.
using System;
using PortableDeviceApiLib;

namespace PortableDeviceConstants
{
    public static class PortableDeviceGuids
    {
        public static Guid WPD_CONTENT_TYPE_FUNCTIONAL_OBJECT = new Guid("99ED0160-17FF-4C44-9D98-1D7A6F941921");
        public static Guid WPD_CONTENT_TYPE_FOLDER = new Guid("27E2E392-A111-48E0-AB0C-E17705A05F85");
        public static Guid WPD_CONTENT_TYPE_AUDIO = new Guid("4AD2C85E-5E2D-45E5-8864-4F229E3C6CF0");
        public static Guid WPD_CONTENT_TYPE_VIDEO = new Guid("9261B03C-3D78-4519-85E3-02C5E1F50BB9");
        public static Guid WPD_CONTENT_TYPE_PLAYLIST = new Guid("1A33F7E4-AF13-48F5-994E-77369DFE04A3");

        public static Guid WPD_FUNCTIONAL_CATEGORY_DEVICE = new Guid("08EA466B-E3A4-4336-A1F3-A44D2B5C438C");
        public static Guid WPD_FUNCTIONAL_CATEGORY_STORAGE = new Guid("23F05BBC-15DE-4C2A-A55B-A9AF5CE412EF");

        public static Guid WPD_OBJECT_FORMAT_PROPERTIES_ONLY = new Guid("30010000-AE6C-4804-98BA-C57B46965FE7");
        public static Guid WPD_OBJECT_FORMAT_AIFF = new Guid("30070000-AE6C-4804-98BA-C57B46965FE7");
        public static Guid WPD_OBJECT_FORMAT_WAVE = new Guid("30080000-AE6C-4804-98BA-C57B46965FE7");
        public static Guid WPD_OBJECT_FORMAT_MP3 = new Guid("30090000-AE6C-4804-98BA-C57B46965FE7");
        public static Guid WPD_OBJECT_FORMAT_WMA = new Guid("B9010000-AE6C-4804-98BA-C57B46965FE7");
        public static Guid WPD_OBJECT_FORMAT_WMV = new Guid("B9810000-AE6C-4804-98BA-C57B46965FE7");
        public static Guid WPD_OBJECT_FORMAT_MP4 = new Guid("B9820000-AE6C-4804-98BA-C57B46965FE7");
        public static Guid WPD_OBJECT_FORMAT_WPLPLAYLIST = new Guid("BA100000-AE6C-4804-98BA-C57B46965FE7");
    }

    public static class PortableDevicePKeys
    {
        private static readonly Guid Object = new Guid("EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C");
        private static readonly Guid Media = new Guid("2ED8BA05-0AD3-42DC-B0D0-BC95AC396AC8");
        private static readonly Guid Client = new Guid("204D9F0C-2292-4080-9F42-40664E70F859");

        /// <summary>
        /// These keys, like the GUIDs above, are writable static fields rather than the constants
        /// of PortableDevice.h, so any code can overwrite them. KeysEqual below does the work of
        /// the SDK's IsEqualPropertyKey.
        /// </summary>
        public static _tagpropertykey WPD_OBJECT_PARENT_ID = Key(Object, 3);
        public static _tagpropertykey WPD_OBJECT_NAME = Key(Object, 4);
        public static _tagpropertykey WPD_OBJECT_FORMAT = Key(Object, 6);
        public static _tagpropertykey WPD_OBJECT_CONTENT_TYPE = Key(Object, 7);
        public static _tagpropertykey WPD_OBJECT_SIZE = Key(Object, 11);
        public static _tagpropertykey WPD_OBJECT_ORIGINAL_FILE_NAME = Key(Object, 12);
        public static _tagpropertykey WPD_OBJECT_REFERENCES = Key(Object, 14);
        public static _tagpropertykey WPD_FUNCTIONAL_OBJECT_CATEGORY = Key(new Guid("8F052D93-ABCA-4FC5-A5AC-B01DF4DBE598"), 2);
        public static _tagpropertykey WPD_CLIENT_NAME = Key(Client, 2);
        public static _tagpropertykey WPD_CLIENT_MAJOR_VERSION = Key(Client, 3);
        public static _tagpropertykey WPD_CLIENT_MINOR_VERSION = Key(Client, 4);
        public static _tagpropertykey WPD_CLIENT_REVISION = Key(Client, 5);
        public static _tagpropertykey WPD_RENDERING_INFORMATION_PROFILES = Key(new Guid("C53D039F-EE23-4A31-8590-7639879870B4"), 2);
        public static _tagpropertykey WPD_RESOURCE_DEFAULT = Key(new Guid("E81E79BE-34F0-41BF-B53F-F1A06AE87842"), 0);
        public static _tagpropertykey WPD_MEDIA_SUBSCRIPTION_CONTENT_ID = Key(Media, 5);
        public static _tagpropertykey WPD_MEDIA_USE_COUNT = Key(Media, 6);
        public static _tagpropertykey WPD_MEDIA_ARTIST = Key(Media, 24);
        public static _tagpropertykey WPD_MEDIA_ALBUM_ARTIST = Key(Media, 25);
        public static _tagpropertykey WPD_MEDIA_GENRE = Key(Media, 32);
        public static _tagpropertykey WPD_MUSIC_ALBUM = Key(new Guid("B324F56A-DC5D-46E5-B6DF-D2EA414888C6"), 3);

        private static _tagpropertykey Key(Guid fmtid, uint pid)
        {
            _tagpropertykey key = new _tagpropertykey();
            key.fmtid = fmtid;
            key.pid = pid;
            return key;
        }

        public static bool KeysEqual(_tagpropertykey a, _tagpropertykey b)
        {
            return a.fmtid == b.fmtid && a.pid == b.pid;
        }
    }
}
