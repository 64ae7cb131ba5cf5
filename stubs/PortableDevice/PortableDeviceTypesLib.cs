// Stand-in for Windows Portable Devices (WPD), the PortableDeviceTypes COM library: property
// value maps, PROPVARIANT collections and key collections, held in memory.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PortableDeviceApiLib;
using PortableDeviceConstants;

namespace PortableDeviceTypesLib
{
    /// <summary>
    /// Keys with their values in the order set: string, uint, ulong, Guid, int (an error code) or a
    /// PROPVARIANT collection.
    /// </summary>
    public class PortableDeviceValuesClass : IPortableDeviceValues
    {
        private const ushort VT_ERROR = 10, VT_UNKNOWN = 13, VT_UI4 = 19, VT_UI8 = 21, VT_LPWSTR = 31, VT_CLSID = 72;

        internal readonly List<KeyValuePair<_tagpropertykey, object>> Items = new List<KeyValuePair<_tagpropertykey, object>>();

        internal void Set(_tagpropertykey key, object value)
        {
            int index = Items.FindIndex(pair => PortableDevicePKeys.KeysEqual(pair.Key, key));
            KeyValuePair<_tagpropertykey, object> item = new KeyValuePair<_tagpropertykey, object>(key, value);
            if (index < 0)
                Items.Add(item);
            else
                Items[index] = item;
        }

        private T Get<T>(_tagpropertykey key)
        {
            int index = Items.FindIndex(pair => PortableDevicePKeys.KeysEqual(pair.Key, key));
            if (index < 0)
                throw new COMException("Element not found.", DeviceStore.E_NOT_FOUND);
            if (!(Items[index].Value is T))
                throw new COMException("Type mismatch.", unchecked((int)0x80020005));
            return (T)Items[index].Value;
        }

        public void GetCount(ref uint pcelt) { pcelt = (uint)Items.Count; }
        public void SetStringValue(ref _tagpropertykey key, string Value) { Set(key, Value); }
        public void GetStringValue(ref _tagpropertykey key, out string pValue) { pValue = Get<string>(key); }
        public void SetUnsignedIntegerValue(ref _tagpropertykey key, uint Value) { Set(key, Value); }
        public void GetUnsignedIntegerValue(ref _tagpropertykey key, out uint pValue) { pValue = Get<uint>(key); }
        public void SetUnsignedLargeIntegerValue(ref _tagpropertykey key, ulong Value) { Set(key, Value); }
        public void SetGuidValue(ref _tagpropertykey key, ref Guid Value) { Set(key, Value); }
        public void GetGuidValue(ref _tagpropertykey key, out Guid pValue) { pValue = Get<Guid>(key); }
        public void GetErrorValue(ref _tagpropertykey key, out int pValue) { pValue = Get<int>(key); }
        public void SetIPortableDevicePropVariantCollectionValue(ref _tagpropertykey key, IPortableDevicePropVariantCollection pValue) { Set(key, pValue); }
        public void GetIPortableDevicePropVariantCollectionValue(ref _tagpropertykey key, out IPortableDevicePropVariantCollection ppValue) { ppValue = Get<IPortableDevicePropVariantCollection>(key); }
        public void GetIPortableDeviceValuesCollectionValue(ref _tagpropertykey key, out IPortableDeviceValuesCollection ppValue) { ppValue = Get<IPortableDeviceValuesCollection>(key); }

        /// <summary>
        /// The value as a PROPVARIANT; strings and GUIDs are copied to task memory, as WPD does. A
        /// collection is VT_UNKNOWN without a pointer: there is no COM object to point at.
        /// </summary>
        public void GetAt(uint index, ref _tagpropertykey pKey, ref tag_inner_PROPVARIANT pValue)
        {
            pKey = Items[(int)index].Key;
            object value = Items[(int)index].Value;
            pValue = new tag_inner_PROPVARIANT();
            if (value is string)
                pValue = FromString((string)value);
            else if (value is Guid)
            {
                IntPtr guid = Marshal.AllocCoTaskMem(16);
                Marshal.StructureToPtr(value, guid, false);
                pValue.vt = VT_CLSID;
                pValue.value = (ulong)guid.ToInt64();
            }
            else if (value is uint)
            {
                pValue.vt = VT_UI4;
                pValue.value = (uint)value;
            }
            else if (value is ulong)
            {
                pValue.vt = VT_UI8;
                pValue.value = (ulong)value;
            }
            else if (value is int)
            {
                pValue.vt = VT_ERROR;
                pValue.value = (uint)(int)value;
            }
            else
                pValue.vt = VT_UNKNOWN;
        }

        internal static tag_inner_PROPVARIANT FromString(string value)
        {
            tag_inner_PROPVARIANT variant = new tag_inner_PROPVARIANT();
            variant.vt = VT_LPWSTR;
            variant.value = (ulong)Marshal.StringToCoTaskMemUni(value).ToInt64();
            return variant;
        }

        internal static string ToString(tag_inner_PROPVARIANT variant)
        {
            if (variant.vt != VT_LPWSTR)
                throw new COMException("Type mismatch.", unchecked((int)0x80020005));
            return Marshal.PtrToStringUni(new IntPtr((long)variant.value));
        }
    }

    /// <summary>The coclass name the callers create.</summary>
    public class PortableDeviceValues : PortableDeviceValuesClass
    {
    }

    public class PortableDevicePropVariantCollectionClass : IPortableDevicePropVariantCollection
    {
        internal readonly List<tag_inner_PROPVARIANT> Items = new List<tag_inner_PROPVARIANT>();

        public void GetCount(ref uint pcElems) { pcElems = (uint)Items.Count; }
        /// <summary>
        /// The stored PROPVARIANT itself is handed back, so for a VT_LPWSTR the caller and the
        /// collection share one block of task memory. WPD gives the caller its own copy, which the
        /// caller then clears.
        /// </summary>
        public void GetAt(uint dwIndex, ref tag_inner_PROPVARIANT pValue) { pValue = Items[(int)dwIndex]; }
        /// <summary>
        /// The struct is kept as passed, without the copy WPD makes, so the caller's memory stays
        /// referenced by the collection.
        /// </summary>
        public void Add(ref tag_inner_PROPVARIANT pValue) { Items.Add(pValue); }
    }

    /// <summary>The coclass name the callers create.</summary>
    public class PortableDevicePropVariantCollection : PortableDevicePropVariantCollectionClass
    {
    }

    public class PortableDeviceKeyCollection : IPortableDeviceKeyCollection
    {
        internal readonly List<_tagpropertykey> Keys = new List<_tagpropertykey>();

        public void Add(ref _tagpropertykey key) { Keys.Add(key); }
    }
}
