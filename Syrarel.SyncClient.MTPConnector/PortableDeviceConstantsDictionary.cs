/*
 * Builds reverse-lookup tables once, by reflection, that turn portable-device GUID and
 * property-key constants back into their field names. The static constructor fills both
 * dictionaries from the public fields of the two constants classes. The lookup methods then read
 * those dictionaries and return "Unknown" for any value that no field holds.
 */
using System;
using System.Collections.Generic;
using PortableDeviceApiLib;
using System.Reflection;

namespace Syrarel.SyncClient.MTPConnector
{
    public class PortableDeviceConstantsDictionary
    {
        private static Dictionary<Guid, string> PortableDeviceGuidsDictionary;
        private static Dictionary<string, string> PortableDevicePKeyDictionary;

        /// <summary>
        /// Add throws on a repeated key, so two fields holding the same value would make this
        /// static constructor, and so the whole class, fail.
        /// </summary>
        static PortableDeviceConstantsDictionary()
        {
            PortableDeviceGuidsDictionary = new Dictionary<Guid, string>();
            PortableDevicePKeyDictionary = new Dictionary<string, string>();

            Type guidsType = typeof(PortableDeviceConstants.PortableDeviceGuids);
            FieldInfo[] guidFields = guidsType.GetFields();
            foreach (FieldInfo fieldInfo in guidFields)
            {
                PortableDeviceGuidsDictionary.Add((Guid)fieldInfo.GetValue(null), fieldInfo.Name);
            }

            Type pkeysType = typeof(PortableDeviceConstants.PortableDevicePKeys);
            FieldInfo[] pkeyFields = pkeysType.GetFields();
            foreach (FieldInfo fieldInfo in pkeyFields)
            {
                _tagpropertykey key = (_tagpropertykey)fieldInfo.GetValue(null);
                // The key text is the fmtid GUID string followed by the pid in decimal, so pid 12
                // appends "12". GetNameForPortableDevicePKey builds its lookup key the same way.
                PortableDevicePKeyDictionary.Add(key.fmtid.ToString() + key.pid.ToString(), fieldInfo.Name);
            }
        }

        public static string GetNameForPortableDeviceGuid(Guid guid)
        {
            if (PortableDeviceGuidsDictionary.ContainsKey(guid))
            {
                return PortableDeviceGuidsDictionary[guid];
            }

            return "Unknown";
        }

        public static string GetNameForPortableDevicePKey(_tagpropertykey key)
        {
            string identifier = key.fmtid.ToString() + key.pid.ToString();

            if (PortableDevicePKeyDictionary.ContainsKey(identifier))
            {
                return PortableDevicePKeyDictionary[identifier];
            }

            return "Unknown";
        }
    }
}
