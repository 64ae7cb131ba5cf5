// Stand-in for Windows Portable Devices (WPD): the object store of a player, kept on disk so that
// every program on the machine sees the same players.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using PortableDeviceConstants;
using PortableDeviceTypesLib;

namespace PortableDeviceApiLib
{
    /// <summary>
    /// A player is the folder $WPD_STUB_DEVICES/&lt;device id&gt;. Its store.xml has the names as
    /// attributes of the root (&lt;device FriendlyName="" Manufacturer="" Description=""&gt;) and one
    /// &lt;object id=""&gt; per device object, each property an element named after its WPD key,
    /// with type="uint", "ulong", "guid" or "refs" (&lt;ref&gt; children) unless it is a string. A
    /// file's data is data/&lt;object id&gt;. A folder without store.xml, or a store without objects,
    /// is a player named after its folder with a DEVICE root and one storage.
    /// </summary>
    internal class DeviceStore
    {
        internal const int E_NOT_FOUND = unchecked((int)0x80070490);

        private static readonly Dictionary<string, _tagpropertykey> Keys = typeof(PortableDevicePKeys).GetFields()
            .ToDictionary(field => field.Name, field => (_tagpropertykey)field.GetValue(null));

        private readonly string _folder;
        private readonly XDocument _store;

        internal static string Folder(string deviceID)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("WPD_STUB_DEVICES"), deviceID);
        }

        internal static string[] DeviceIDs()
        {
            string root = Environment.GetEnvironmentVariable("WPD_STUB_DEVICES");
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
                return new string[0];
            return Directory.GetDirectories(root).Select(Path.GetFileName).OrderBy(id => id, StringComparer.Ordinal).ToArray();
        }

        internal DeviceStore(string deviceID)
        {
            _folder = Folder(deviceID);
            string file = Path.Combine(_folder, "store.xml");
            _store = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("device", new XAttribute("FriendlyName", deviceID)));
            if (Find("DEVICE") == null)
            {
                PortableDeviceValuesClass device = new PortableDeviceValuesClass();
                device.SetStringValue(ref PortableDevicePKeys.WPD_OBJECT_NAME, "DEVICE");
                device.SetGuidValue(ref PortableDevicePKeys.WPD_OBJECT_CONTENT_TYPE, ref PortableDeviceGuids.WPD_CONTENT_TYPE_FUNCTIONAL_OBJECT);
                device.SetGuidValue(ref PortableDevicePKeys.WPD_FUNCTIONAL_OBJECT_CATEGORY, ref PortableDeviceGuids.WPD_FUNCTIONAL_CATEGORY_DEVICE);
                _store.Root.Add(new XElement("object", new XAttribute("id", "DEVICE")));
                Write("DEVICE", device);

                PortableDeviceValuesClass storage = new PortableDeviceValuesClass();
                storage.SetStringValue(ref PortableDevicePKeys.WPD_OBJECT_PARENT_ID, "DEVICE");
                storage.SetStringValue(ref PortableDevicePKeys.WPD_OBJECT_NAME, "Internal Storage");
                storage.SetGuidValue(ref PortableDevicePKeys.WPD_OBJECT_CONTENT_TYPE, ref PortableDeviceGuids.WPD_CONTENT_TYPE_FUNCTIONAL_OBJECT);
                storage.SetGuidValue(ref PortableDevicePKeys.WPD_FUNCTIONAL_OBJECT_CATEGORY, ref PortableDeviceGuids.WPD_FUNCTIONAL_CATEGORY_STORAGE);
                Create(storage);
            }
        }

        internal string Name(string attribute)
        {
            return (string)_store.Root.Attribute(attribute) ?? "";
        }

        internal void Save()
        {
            _store.Save(Path.Combine(_folder, "store.xml"));
        }

        internal string DataPath(string objectID)
        {
            return Path.Combine(Directory.CreateDirectory(Path.Combine(_folder, "data")).FullName, objectID);
        }

        private XElement Find(string objectID)
        {
            return _store.Root.Elements("object").FirstOrDefault(element => (string)element.Attribute("id") == objectID);
        }

        private XElement Get(string objectID)
        {
            XElement element = Find(objectID);
            if (element == null)
                throw new COMException("Element not found.", E_NOT_FOUND);
            return element;
        }

        internal List<string> Children(string parentID)
        {
            return _store.Root.Elements("object").Where(element => (string)element.Element("WPD_OBJECT_PARENT_ID") == parentID)
                .Select(element => (string)element.Attribute("id")).ToList();
        }

        /// <summary>Ids are "o" and a number never given before on this player.</summary>
        internal string Create(PortableDeviceValuesClass values)
        {
            int next = (int?)_store.Root.Attribute("NextId") ?? 1;
            string objectID = "o" + next;
            _store.Root.SetAttributeValue("NextId", next + 1);
            _store.Root.Add(new XElement("object", new XAttribute("id", objectID)));
            Write(objectID, values);
            return objectID;
        }

        internal void Delete(string objectID)
        {
            Get(objectID).Remove();
            string data = Path.Combine(_folder, "data", objectID);
            if (File.Exists(data))
                File.Delete(data);
        }

        internal void Write(string objectID, PortableDeviceValuesClass values)
        {
            XElement element = Get(objectID);
            foreach (KeyValuePair<_tagpropertykey, object> pair in values.Items)
            {
                // Any key not declared in PortableDevicePKeys makes First throw
                // InvalidOperationException, so only those keys can be stored. WPD's property
                // values accept any property key.
                string name = Keys.First(key => PortableDevicePKeys.KeysEqual(key.Value, pair.Key)).Key;
                XElement property = new XElement(name);
                if (pair.Value is PortableDevicePropVariantCollectionClass)
                {
                    property.SetAttributeValue("type", "refs");
                    foreach (tag_inner_PROPVARIANT reference in ((PortableDevicePropVariantCollectionClass)pair.Value).Items)
                        property.Add(new XElement("ref", PortableDeviceValuesClass.ToString(reference)));
                }
                else
                {
                    property.Value = pair.Value.ToString();
                    if (!(pair.Value is string))
                        property.SetAttributeValue("type", pair.Value is uint ? "uint" : pair.Value is ulong ? "ulong" : "guid");
                }
                element.Elements(name).Remove();
                element.Add(property);
            }
        }

        /// <summary>All the object's properties, or only those in keys when keys is given.</summary>
        internal PortableDeviceValuesClass Read(string objectID, PortableDeviceKeyCollection keys)
        {
            PortableDeviceValuesClass values = new PortableDeviceValuesClass();
            foreach (XElement property in Get(objectID).Elements())
            {
                _tagpropertykey key = Keys[property.Name.LocalName];
                if (keys != null && !keys.Keys.Exists(wanted => PortableDevicePKeys.KeysEqual(wanted, key)))
                    continue;
                switch ((string)property.Attribute("type"))
                {
                    case "uint": values.Set(key, uint.Parse(property.Value)); break;
                    case "ulong": values.Set(key, ulong.Parse(property.Value)); break;
                    case "guid": values.Set(key, new Guid(property.Value)); break;
                    case "refs":
                        PortableDevicePropVariantCollectionClass references = new PortableDevicePropVariantCollectionClass();
                        foreach (XElement reference in property.Elements("ref"))
                            references.Items.Add(PortableDeviceValuesClass.FromString(reference.Value));
                        values.Set(key, references);
                        break;
                    default: values.Set(key, property.Value); break;
                }
            }
            return values;
        }
    }
}
