// Stand-in for Windows Portable Devices (WPD), the PortableDeviceApi COM library: the device
// manager, the device, its content, properties and resources. Every subfolder of the folder named
// by the environment variable WPD_STUB_DEVICES is one connected player; its id is the subfolder's
// name and its objects live in that folder (see DeviceStore).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using PortableDeviceConstants;
using PortableDeviceTypesLib;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace PortableDeviceApiLib
{
    public struct _tagpropertykey
    {
        public Guid fmtid;
        public uint pid;
    }

    /// <summary>
    /// PROPVARIANT as WPD lays it out: 16 bytes, the VARTYPE at offset 0 and the value (inline, or a
    /// pointer to it) at offset 8.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public struct tag_inner_PROPVARIANT
    {
        [FieldOffset(0)] public ushort vt;
        [FieldOffset(8)] public ulong value;
    }

    public interface PortableDeviceManager
    {
        void GetDevices(string[] pPnPDeviceIDs, ref uint pcPnPDeviceIDs);
        void GetDeviceFriendlyName(string pszPnPDeviceID, ushort[] pDeviceFriendlyName, ref uint pcchDeviceFriendlyName);
        void GetDeviceManufacturer(string pszPnPDeviceID, ushort[] pDeviceManufacturer, ref uint pcchDeviceManufacturer);
        void GetDeviceDescription(string pszPnPDeviceID, ushort[] pDeviceDescription, ref uint pcchDeviceDescription);
    }

    public class PortableDeviceManagerClass : PortableDeviceManager
    {
        /// <summary>
        /// With a null array only the count is reported; otherwise up to count ids are filled in.
        /// </summary>
        public void GetDevices(string[] pPnPDeviceIDs, ref uint pcPnPDeviceIDs)
        {
            string[] ids = DeviceStore.DeviceIDs();
            if (pPnPDeviceIDs != null)
                Array.Copy(ids, pPnPDeviceIDs, Math.Min(ids.Length, (int)pcPnPDeviceIDs));
            pcPnPDeviceIDs = (uint)ids.Length;
        }

        public void GetDeviceFriendlyName(string pszPnPDeviceID, ushort[] pDeviceFriendlyName, ref uint pcchDeviceFriendlyName)
        {
            CopyName(new DeviceStore(pszPnPDeviceID).Name("FriendlyName"), pDeviceFriendlyName, ref pcchDeviceFriendlyName);
        }

        public void GetDeviceManufacturer(string pszPnPDeviceID, ushort[] pDeviceManufacturer, ref uint pcchDeviceManufacturer)
        {
            CopyName(new DeviceStore(pszPnPDeviceID).Name("Manufacturer"), pDeviceManufacturer, ref pcchDeviceManufacturer);
        }

        public void GetDeviceDescription(string pszPnPDeviceID, ushort[] pDeviceDescription, ref uint pcchDeviceDescription)
        {
            CopyName(new DeviceStore(pszPnPDeviceID).Name("Description"), pDeviceDescription, ref pcchDeviceDescription);
        }

        // The length counts the terminating zero, as WPD's does.
        private static void CopyName(string name, ushort[] buffer, ref uint length)
        {
            // Only the characters are copied, and no terminating zero is written into the buffer.
            // WPD writes a zero-terminated string.
            if (buffer != null)
                for (int i = 0; i < name.Length && i < buffer.Length; i++)
                    buffer[i] = name[i];
            length = (uint)name.Length + 1;
        }
    }

    public interface IPortableDevice
    {
        void Open(string pszPnPDeviceID, IPortableDeviceValues pClientInfo);
        void Content(out IPortableDeviceContent ppContent);
        void Capabilities(out IPortableDeviceCapabilities ppCapabilities);
        void Close();
    }

    public class PortableDeviceClass : IPortableDevice
    {
        private string _deviceID;

        /// <summary>
        /// pClientInfo is ignored, and no connection is opened; only the id is kept. WPD uses
        /// pClientInfo to identify the client and opens a connection to the device.
        /// </summary>
        public void Open(string pszPnPDeviceID, IPortableDeviceValues pClientInfo)
        {
            if (!Directory.Exists(DeviceStore.Folder(pszPnPDeviceID)))
                throw new COMException("The device is not connected.", DeviceStore.E_NOT_FOUND);
            _deviceID = pszPnPDeviceID;
        }

        public void Content(out IPortableDeviceContent ppContent)
        {
            ppContent = new PortableDeviceContent(_deviceID);
        }

        public void Capabilities(out IPortableDeviceCapabilities ppCapabilities)
        {
            // WPD returns an IPortableDeviceCapabilities object here. This stub always throws, so
            // any caller that asks for capabilities fails.
            throw new NotImplementedException("The stand-in player reports no capabilities.");
        }

        public void Close()
        {
            _deviceID = null;
        }
    }

    /// <summary>The coclass name the callers create.</summary>
    public class PortableDevice : PortableDeviceClass
    {
    }

    public interface IPortableDeviceCapabilities
    {
        void GetFunctionalCategories(out IPortableDevicePropVariantCollection ppCategories);
        void GetSupportedContentTypes(ref Guid Category, out IPortableDevicePropVariantCollection ppContentTypes);
        void GetSupportedFormats(ref Guid ContentType, out IPortableDevicePropVariantCollection ppFormats);
    }

    public interface IPortableDeviceContent
    {
        void EnumObjects(uint dwFlags, string pszParentObjectID, IPortableDeviceValues pFilter, out IEnumPortableDeviceObjectIDs ppenum);
        void Properties(out IPortableDeviceProperties ppProperties);
        void Transfer(out IPortableDeviceResources ppResources);
        void CreateObjectWithPropertiesOnly(IPortableDeviceValues pValues, ref string ppszObjectID);
        void CreateObjectWithPropertiesAndData(IPortableDeviceValues pValues, out IStream ppData, ref uint pdwOptimalWriteBufferSize, ref string ppszCookie);
        void Delete(uint dwOptions, IPortableDevicePropVariantCollection pObjectIDs, ref IPortableDevicePropVariantCollection ppResults);
    }

    public interface IEnumPortableDeviceObjectIDs
    {
        void Next(uint cObjects, out string pObjIDs, ref uint pcFetched);
    }

    public interface IPortableDeviceProperties
    {
        void GetValues(string pszObjectID, IPortableDeviceKeyCollection pKeys, out IPortableDeviceValues ppValues);
        void SetValues(string pszObjectID, IPortableDeviceValues pValues, out IPortableDeviceValues ppResults);
    }

    public interface IPortableDeviceResources
    {
        void GetStream(string pszObjectID, ref _tagpropertykey Key, uint dwMode, ref uint pdwOptimalBufferSize, out IStream ppStream);
    }

    public interface IStream : System.Runtime.InteropServices.ComTypes.IStream
    {
    }

    public interface IPortableDeviceDataStream : IStream
    {
        void GetObjectID(out string ppszObjectID);
    }

    public interface IPortableDeviceValues
    {
        void GetCount(ref uint pcelt);
        void GetAt(uint index, ref _tagpropertykey pKey, ref tag_inner_PROPVARIANT pValue);
        void SetStringValue(ref _tagpropertykey key, string Value);
        void GetStringValue(ref _tagpropertykey key, out string pValue);
        void SetUnsignedIntegerValue(ref _tagpropertykey key, uint Value);
        void GetUnsignedIntegerValue(ref _tagpropertykey key, out uint pValue);
        void SetUnsignedLargeIntegerValue(ref _tagpropertykey key, ulong Value);
        void SetGuidValue(ref _tagpropertykey key, ref Guid Value);
        void GetGuidValue(ref _tagpropertykey key, out Guid pValue);
        void GetErrorValue(ref _tagpropertykey key, out int pValue);
        void SetIPortableDevicePropVariantCollectionValue(ref _tagpropertykey key, IPortableDevicePropVariantCollection pValue);
        void GetIPortableDevicePropVariantCollectionValue(ref _tagpropertykey key, out IPortableDevicePropVariantCollection ppValue);
        void GetIPortableDeviceValuesCollectionValue(ref _tagpropertykey key, out IPortableDeviceValuesCollection ppValue);
    }

    public interface IPortableDeviceValuesCollection
    {
        void GetCount(ref uint pcElems);
        void GetAt(uint dwIndex, out IPortableDeviceValues ppValues);
    }

    public interface IPortableDevicePropVariantCollection
    {
        void GetCount(ref uint pcElems);
        void GetAt(uint dwIndex, ref tag_inner_PROPVARIANT pValue);
        void Add(ref tag_inner_PROPVARIANT pValue);
    }

    public interface IPortableDeviceKeyCollection
    {
        void Add(ref _tagpropertykey key);
    }

    /// <summary>
    /// One open player's objects. Every call reads the store afresh, so edits made on disk by another
    /// program (a raised use count, say) are seen at once.
    /// </summary>
    internal class PortableDeviceContent : IPortableDeviceContent, IPortableDeviceProperties, IPortableDeviceResources
    {
        private const uint BufferSize = 65536;
        private readonly string _deviceID;

        internal PortableDeviceContent(string deviceID)
        {
            _deviceID = deviceID;
        }

        public void EnumObjects(uint dwFlags, string pszParentObjectID, IPortableDeviceValues pFilter, out IEnumPortableDeviceObjectIDs ppenum)
        {
            ppenum = new ObjectIDEnumerator(new DeviceStore(_deviceID).Children(pszParentObjectID));
        }

        public void Properties(out IPortableDeviceProperties ppProperties)
        {
            ppProperties = this;
        }

        public void Transfer(out IPortableDeviceResources ppResources)
        {
            ppResources = this;
        }

        public void CreateObjectWithPropertiesOnly(IPortableDeviceValues pValues, ref string ppszObjectID)
        {
            DeviceStore store = new DeviceStore(_deviceID);
            ppszObjectID = store.Create((PortableDeviceValuesClass)pValues);
            store.Save();
        }

        /// <summary>
        /// The object appears when the returned stream is committed; the stream then knows its id.
        /// A player counts the plays of what it holds, so the new object starts with use count 0.
        /// </summary>
        public void CreateObjectWithPropertiesAndData(IPortableDeviceValues pValues, out IStream ppData, ref uint pdwOptimalWriteBufferSize, ref string ppszCookie)
        {
            PortableDeviceValuesClass values = new PortableDeviceValuesClass();
            values.SetUnsignedIntegerValue(ref PortableDevicePKeys.WPD_MEDIA_USE_COUNT, 0);
            values.Items.AddRange(((PortableDeviceValuesClass)pValues).Items);
            // The size is always 65536, and ppszCookie is left untouched. In WPD the driver
            // reports its own optimal buffer size.
            pdwOptimalWriteBufferSize = BufferSize;
            ppData = new DeviceStream(new MemoryStream(), delegate (byte[] data)
            {
                DeviceStore store = new DeviceStore(_deviceID);
                string objectID = store.Create(values);
                File.WriteAllBytes(store.DataPath(objectID), data);
                store.Save();
                return objectID;
            });
        }

        public void Delete(uint dwOptions, IPortableDevicePropVariantCollection pObjectIDs, ref IPortableDevicePropVariantCollection ppResults)
        {
            // dwOptions is ignored, and ppResults is never set. In WPD, a supplied ppResults
            // receives one result for each requested object.
            DeviceStore store = new DeviceStore(_deviceID);
            foreach (tag_inner_PROPVARIANT id in ((PortableDevicePropVariantCollectionClass)pObjectIDs).Items)
                store.Delete(PortableDeviceValuesClass.ToString(id));
            store.Save();
        }

        public void GetValues(string pszObjectID, IPortableDeviceKeyCollection pKeys, out IPortableDeviceValues ppValues)
        {
            ppValues = new DeviceStore(_deviceID).Read(pszObjectID, (PortableDeviceKeyCollection)pKeys);
        }

        public void SetValues(string pszObjectID, IPortableDeviceValues pValues, out IPortableDeviceValues ppResults)
        {
            DeviceStore store = new DeviceStore(_deviceID);
            // Every key is written and reported as S_OK. A WPD device may refuse a key, such as a
            // read-only property, and then reports an error for that key.
            store.Write(pszObjectID, (PortableDeviceValuesClass)pValues);
            store.Save();
            // One result per key written: S_OK.
            PortableDeviceValuesClass results = new PortableDeviceValuesClass();
            foreach (KeyValuePair<_tagpropertykey, object> pair in ((PortableDeviceValuesClass)pValues).Items)
                results.Set(pair.Key, 0);
            ppResults = results;
        }

        public void GetStream(string pszObjectID, ref _tagpropertykey Key, uint dwMode, ref uint pdwOptimalBufferSize, out IStream ppStream)
        {
            // Key and dwMode are ignored, and the buffer size is always 65536. The stream always
            // reads the object's data file, whereas WPD can also open a resource for writing.
            pdwOptimalBufferSize = BufferSize;
            ppStream = new DeviceStream(File.OpenRead(new DeviceStore(_deviceID).DataPath(pszObjectID)), null);
        }
    }

    internal class ObjectIDEnumerator : IEnumPortableDeviceObjectIDs
    {
        private readonly Queue<string> _ids;

        internal ObjectIDEnumerator(IEnumerable<string> ids)
        {
            _ids = new Queue<string>(ids);
        }

        public void Next(uint cObjects, out string pObjIDs, ref uint pcFetched)
        {
            // At most one id is returned per call, whatever cObjects asks for, and an empty queue
            // gives 0 fetched with no error. WPD fills up to cObjects ids and returns S_FALSE when
            // fewer remain.
            pcFetched = _ids.Count > 0 ? 1u : 0u;
            pObjIDs = _ids.Count > 0 ? _ids.Dequeue() : null;
        }
    }

    /// <summary>
    /// A resource stream: reads an object's data, or collects new data and hands it to the commit
    /// callback, which creates the object and returns its id.
    /// </summary>
    internal class DeviceStream : IPortableDeviceDataStream
    {
        private readonly Stream _stream;
        private readonly Func<byte[], string> _commit;
        private string _objectID;

        internal DeviceStream(Stream stream, Func<byte[], string> commit)
        {
            _stream = stream;
            _commit = commit;
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int read = _stream.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt32(pcbRead, read);
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            _stream.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt32(pcbWritten, cb);
        }

        public void Commit(int grfCommitFlags)
        {
            if (_commit != null)
                _objectID = _commit(((MemoryStream)_stream).ToArray());
            _stream.Dispose();
        }

        public void GetObjectID(out string ppszObjectID)
        {
            ppszObjectID = _objectID;
        }

        public void Clone(out System.Runtime.InteropServices.ComTypes.IStream ppstm) { throw new NotImplementedException(); }
        public void CopyTo(System.Runtime.InteropServices.ComTypes.IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotImplementedException(); }
        public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotImplementedException(); }
        public void Revert() { throw new NotImplementedException(); }
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { throw new NotImplementedException(); }
        public void SetSize(long libNewSize) { throw new NotImplementedException(); }
        public void Stat(out STATSTG pstatstg, int grfStatFlag) { throw new NotImplementedException(); }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotImplementedException(); }
    }
}
