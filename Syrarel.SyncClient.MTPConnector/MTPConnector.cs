using PortableDeviceApiLib;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections.Generic;
using PortableDeviceConstants;


namespace Syrarel.SyncClient.MTPConnector
{
    public class MTPConnector
    {
        /// <summary>
        /// The dictionary is keyed by the device ID strings that PortableDeviceManager.GetDevices
        /// returns.
        /// </summary>
        private Dictionary<string, MTPDevice> _devices = new Dictionary<string, MTPDevice>();

        public Dictionary<String, MTPDevice> Devices
        {
            get { return _devices; }

            // Assigning this replaces the whole cache, including devices that GetConnectedDevices
            // already added.
            set { _devices = value; }
        }

        /// <summary>
        /// This returns the IDs only and leaves the _devices cache untouched.
        /// </summary>
        public string[] EnumerateConnectedDevices()
        {
            uint count = 0;
            string[] devices;

            PortableDeviceManager devmgr = new PortableDeviceManagerClass();

            // The first call with a null array only reports the device count. The second fills an
            // array of that size, which is empty when no device is connected.
            devmgr.GetDevices(null, ref count);
            devices = new string[count];
            devmgr.GetDevices(devices, ref count);

            return devices;
        }

        /// <summary>
        /// MTPConnector does not implement IDisposable, so callers must call this explicitly. The
        /// disposed devices stay in the dictionary.
        /// </summary>
        public void Dispose()
        {
            foreach (MTPDevice device in _devices.Values)
            {
                device.Dispose();

            }
        }

        public void GetConnectedDevices()
        {
            uint deviceCount = 0;
            string[] devices;

            PortableDeviceManager devmgr = new PortableDeviceManagerClass();

            devmgr.GetDevices(null, ref deviceCount);
            devices = new string[deviceCount];
            devmgr.GetDevices(devices, ref deviceCount);

            foreach (string device in devices)
            {
                // Entries are only ever added here. A device ID already cached keeps its earlier
                // MTPDevice and names, and IDs that are no longer connected stay in the
                // dictionary.
                if (!_devices.ContainsKey(device))
                {
                    uint friendlyNameLength = 0;
                    ushort[] name;
                    uint manufacturerLength = 0;
                    ushort[] manufacturer;
                    uint descriptionLength = 0;
                    ushort[] description;

                    // Each name is read with two calls: the first passes null to get the length in
                    // UTF-16 units, and the second fills a buffer of that length.
                    devmgr.GetDeviceFriendlyName(device, null, ref friendlyNameLength);
                    name = new ushort[friendlyNameLength];
                    devmgr.GetDeviceFriendlyName(device, name, ref friendlyNameLength);

                    devmgr.GetDeviceManufacturer(device, null, ref manufacturerLength);
                    manufacturer = new ushort[manufacturerLength];
                    devmgr.GetDeviceManufacturer(device, manufacturer, ref manufacturerLength);

                    devmgr.GetDeviceDescription(device, null, ref descriptionLength);
                    description = new ushort[descriptionLength];
                    devmgr.GetDeviceDescription(device, description, ref descriptionLength);

                    MTPDevice dev = new MTPDevice(device, ArrayOfUInt16ToString(name), ArrayOfUInt16ToString(manufacturer), ArrayOfUInt16ToString(description));
                    _devices.Add(device, dev);

                    DebugWriteDeviceInfo(dev);
                }
            }
        }

        public static void DebugWriteDeviceInfo(MTPDevice device)
        {
        }

        /// <summary>
        /// Only devices already cached by GetConnectedDevices or set through Devices are
        /// enumerated.
        /// </summary>
        public void EnumerateDevices()
        {
            foreach (MTPDevice device in _devices.Values)
            {
                device.Enumerate();
            }

        }

        /// <summary>
        /// Every child of parentID is treated as a playlist. Only those whose references test empty
        /// are deleted.
        /// </summary>
        public void RemoveEmptyPlaylists(MTPDevice device, string parentID)
        {
            List<string> playlists = GetPlaylists(device, parentID);

            // The ID list is fetched before the loop, so deleting objects on the device does not
            // change the collection being enumerated.
            foreach (string playlist in playlists)
            {
                if (device.AreObjectReferencesEmpty(playlist))
                {
                    device.DeleteObject(playlist);
                }
            }
        }

        /// <summary>
        /// This returns every child object ID under parentID, with no check of content type or
        /// format.
        /// </summary>
        public List<string> GetPlaylists(MTPDevice device, string parentID)
        {
            return device.GetChildObjects(parentID);
        }

        /// <summary>
        /// The items are device object IDs of tracks already on the device, not host file paths. An
        /// empty list still creates a playlist object with no references.
        /// </summary>
        public string CreatePlaylist(IPortableDevice device, string parentID, string playlistName, List<string> playlistItemObjectIDs)
        {
            IPortableDeviceContent content;
            device.Content(out content);
            
            IPortableDeviceValues playlistDeviceValues = (IPortableDeviceValues) new PortableDeviceTypesLib.PortableDeviceValuesClass();

            //WPD_OBJECT_FORMAT_WPLPLAYLIST
            Guid playlistFormat = new Guid("ba050000-ae6c-4804-98ba-c57b46965fe7");

            //Set the parentID where this playlist will be created on the device.
            playlistDeviceValues.SetStringValue(ref PortableDevicePKeys.WPD_OBJECT_PARENT_ID, parentID);

            //Set a valid filename for the playlist
            playlistDeviceValues.SetStringValue(ref PortableDevicePKeys.WPD_OBJECT_ORIGINAL_FILE_NAME, CreatePlaylistFilename(playlistName));

            //Set the display name on the device for this playlist.  This would normally be the filename without the extension
            playlistDeviceValues.SetStringValue(ref PortableDevicePKeys.WPD_OBJECT_NAME, playlistName);

            //Specify the object format which will determine the Content-Type.  For playlists, the format is WPD_OBJECT_FORMAT_WPLPLAYLIST
            playlistDeviceValues.SetGuidValue(ref PortableDevicePKeys.WPD_OBJECT_FORMAT, ref playlistFormat);

            //Specify the resource type.  In this case, the object type will be treated as a playlist because of the "ContentType" property.
            playlistDeviceValues.SetGuidValue(ref PortableDevicePKeys.WPD_OBJECT_CONTENT_TYPE, ref PortableDeviceGuids.WPD_CONTENT_TYPE_PLAYLIST);

            //Use the IPortableDevicePropVariantCollection interface to contain a collection of object identifiers.
            IPortableDevicePropVariantCollection propVariants = (IPortableDevicePropVariantCollection) new PortableDeviceTypesLib.PortableDevicePropVariantCollectionClass();

            //Loop through the playlist object identifiers.
            for (int i = 0; i < playlistItemObjectIDs.Count; i++)
            {
                // No initialisation is needed because StringToWPDPropVariant fills it as an out
                // parameter.
                PortableDeviceApiLib.tag_inner_PROPVARIANT propVariant;

                //Marshal the current string identifier into a PROPVARIANT structure.
                PropVariant.StringToWPDPropVariant(playlistItemObjectIDs[i], out propVariant);

                //Add the property to the collection.
                propVariants.Add(ref propVariant);
            }

            //Set the collection as the value of the WPD_OBJECT_REFERENCES playlist property.
            playlistDeviceValues.SetIPortableDevicePropVariantCollectionValue(ref PortableDevicePKeys.WPD_OBJECT_REFERENCES, propVariants);

            //Create the playlist on the device, but don't upload any resource data (specified as NULL).
            String newObjectID = "";
            // No resource data is sent. The device fills newObjectID with the ID of the created
            // object.
            content.CreateObjectWithPropertiesOnly(playlistDeviceValues, ref newObjectID);

            return newObjectID;
        }

        private string CreatePlaylistFilename(string playlistName)
        {
            // Only the stored file name gets the extension, so "Road" becomes "Road.pla" while the
            // display name stays "Road".
            return playlistName + ".pla";
        }

        /// <summary>
        /// The walk is nested. Content types are queried per functional category GUID, and formats
        /// per content type GUID.
        /// </summary>
        private static void GetCapabilities(PortableDeviceClass device)
        {
            IPortableDeviceCapabilities deviceCapabilities;
            device.Capabilities(out deviceCapabilities);

            IPortableDevicePropVariantCollection functionalCategories;
            deviceCapabilities.GetFunctionalCategories(out functionalCategories);

            uint count = 0;
            functionalCategories.GetCount(ref count);

            //Loop through the functional categories
            for (uint i = 0; i < count; i++)
            {
                // The struct is initialised because GetAt takes it by ref.
                PortableDeviceApiLib.tag_inner_PROPVARIANT wpdCategory = new PortableDeviceApiLib.tag_inner_PROPVARIANT();

                functionalCategories.GetAt(i, ref wpdCategory);
                PropVariant category = PropVariant.FromWPDPropVariant(wpdCategory);

                Guid categoryGuid = category.ToGuid();

                //Get Content Types accessible within this functional category
                IPortableDevicePropVariantCollection pContentTypes;
                deviceCapabilities.GetSupportedContentTypes(ref categoryGuid, out pContentTypes);

                uint contentTypeCount = 0;
                pContentTypes.GetCount(ref contentTypeCount);

                for (uint j = 0; j < contentTypeCount; j++)
                {
                    PortableDeviceApiLib.tag_inner_PROPVARIANT wpdContentType =
                        new PortableDeviceApiLib.tag_inner_PROPVARIANT();

                    //Get each Content Type
                    pContentTypes.GetAt(j, ref wpdContentType);

                    PropVariant contentType = PropVariant.FromWPDPropVariant(wpdContentType);

                    Guid contentTypeGuid = contentType.ToGuid();

                    IPortableDevicePropVariantCollection pFormats;

                    //Get Formats of the gives content type
                    deviceCapabilities.GetSupportedFormats(ref contentTypeGuid, out pFormats);

                    uint formatCount = 0;
                    pFormats.GetCount(ref formatCount);

                    for (uint k = 0; k < formatCount; k++)
                    {
                        PortableDeviceApiLib.tag_inner_PROPVARIANT wpdFormat =
                            new PortableDeviceApiLib.tag_inner_PROPVARIANT();
                        //Get each of the formats
                        pFormats.GetAt(k, ref wpdFormat);

                        PropVariant format = PropVariant.FromWPDPropVariant(wpdFormat);

                        format.ToGuid();
                    }
                }
            }
        }

        /// <summary>
        /// This views the COM object behind the given IStream as IPortableDeviceDataStream through
        /// QueryInterface, rather than through a managed cast.
        /// </summary>
        public static IPortableDeviceDataStream GetIPortableDeviceDataStream(PortableDeviceApiLib.IStream stream)
        {
            IntPtr pDataStream;

            //{88E04DB3-1012-4D64-9996-F703A950D3F4} is IID_IPortableDeviceDataStream -
            //IPortableDeviceDataStream is one way we can send data (e.g, a song file, or image file, 
            // or somesuch to an MTP device
            Guid IID_IPortableDeviceDataStream = new Guid("88E04DB3-1012-4D64-9996-F703A950D3F4");

            //1st line:  Get the COM interface pointer to an object that implements IStream
            //2nd line:  Call QueryInterface on pIStream, searching through objects for 
            // an interface that matches IID_IPortableDeviceDataStream (as far as I can tell that seems to be the
            // marshalling speak for "cast this as"
            IntPtr pIStream = Marshal.GetComInterfaceForObject(stream, typeof(PortableDeviceApiLib.IStream));
            // On success pDataStream holds an interface pointer to the same COM object that pIStream
            // refers to.
            Marshal.QueryInterface(pIStream, ref IID_IPortableDeviceDataStream, out pDataStream);

            //Cast the pointer pDataStream (returned from QueryInterface) as a IPortableDeviceDataStream interface
            IPortableDeviceDataStream wpdStream = (IPortableDeviceDataStream)Marshal.GetTypedObjectForIUnknown(pDataStream, typeof(IPortableDeviceDataStream));
            // The typed object holds its own reference, so both raw pointers are released.
            Marshal.Release(pDataStream);
            Marshal.Release(pIStream);

            return wpdStream;
        }

        /// <summary>
        /// The file name and display name are fixed. No format is set, and the new object ID is not
        /// passed back to the caller.
        /// </summary>
        public static void WriteFileWithoutData(PortableDeviceApiLib.PortableDeviceClass device, string parentID, string filePath)
        {
            PortableDeviceApiLib.IPortableDeviceValues fileDeviceValues = (PortableDeviceApiLib.
                IPortableDeviceValues)new PortableDeviceTypesLib.PortableDeviceValuesClass();

            // Set parent id of the file we're going to add.  Probably be the parent id of a playlist.
            fileDeviceValues.SetStringValue(ref PortableDevicePKeys.WPD_OBJECT_PARENT_ID, parentID);
            fileDeviceValues.SetStringValue(ref PortableDevicePKeys.WPD_OBJECT_ORIGINAL_FILE_NAME, "MyPlaylistTest.pls");

            //set name and content type
            fileDeviceValues.SetStringValue(ref PortableDevicePKeys.WPD_OBJECT_NAME, "MyPlaylistTest.pls");

            fileDeviceValues.SetGuidValue(ref PortableDevicePKeys.WPD_OBJECT_CONTENT_TYPE, ref PortableDeviceGuids.WPD_CONTENT_TYPE_PLAYLIST);

            //Count the values in fileDeviceValues
            uint valueCount = 0;
            // valueCount receives the number of properties set, four here.
            fileDeviceValues.GetCount(ref valueCount);

            //Get IPortableDeviceContent interface from the device we're sending it to
            IPortableDeviceContent content;
            device.Content(out content);

            //Create a new object on the device - passing fileDeviceValues with its populated data, but without resource data
            String newObjectID = "";

            content.CreateObjectWithPropertiesOnly(fileDeviceValues, ref newObjectID);

        }

        public static string ArrayOfUInt16ToString(ushort[] theArray)
        {
            var text = "";
            for (int n = 0; n < theArray.Length; n++)
            {
                // Every zero element is skipped, not only the terminator the length query
                // includes. For example {0x41, 0x42, 0} gives "AB", and an empty array gives "".
                if (theArray[n] != 0) text += (char)theArray[n];
            }
            return text;
        }

        /// <summary>
        /// Unlike CreatePlaylist, this sets no content type, uses filename unchanged as both file
        /// name and display name, and returns the new ID through the ref parameter.
        /// </summary>
        public static void CreatePlaylistObject(PortableDeviceApiLib.PortableDeviceClass pPortableDevice, string parentID, string filename, 
            ref string[] refObjectIDs, ref string newObjectID)
        {
            IPortableDeviceContent contents;
            pPortableDevice.Content(out contents);

            // Create initial values for creation of the playlist.
            IPortableDeviceValues objectProperties = (IPortableDeviceValues)new PortableDeviceTypesLib.PortableDeviceValuesClass();
            objectProperties.SetStringValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_PARENT_ID, parentID);
            objectProperties.SetStringValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_ORIGINAL_FILE_NAME,
                            filename);
            objectProperties.SetStringValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_NAME, filename);

            objectProperties.SetGuidValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_FORMAT,
                            ref PortableDeviceConstants.PortableDeviceGuids.WPD_OBJECT_FORMAT_WPLPLAYLIST);

            // Create the object and specify that there is no resource data
            IPortableDevicePropVariantCollection propVariantCollection = (IPortableDevicePropVariantCollection)
                new PortableDeviceTypesLib.PortableDevicePropVariantCollectionClass();

            //Loop through the song identifiers that should be added to the playlist
            for (int i = 0; i < refObjectIDs.Length; i++)
            {
                PortableDeviceApiLib.tag_inner_PROPVARIANT propVariant;

                // Val is a device object identifier, not a file system path
                PropVariant.StringToWPDPropVariant(refObjectIDs[i], out propVariant);

                //Add the current property to the collection
                propVariantCollection.Add(ref propVariant);
            }

            //Specify the playlist object identifiers by specifying the added collection for the WPD_OBJECT_REFERENCES property
            objectProperties.SetIPortableDevicePropVariantCollectionValue(ref PortableDeviceConstants.PortableDevicePKeys.WPD_OBJECT_REFERENCES, propVariantCollection);

            contents.CreateObjectWithPropertiesOnly(objectProperties, ref newObjectID);
        }

        public static int StreamCopyHostToDevice(System.IO.Stream sourceStream, PortableDeviceApiLib.IStream destinationStream, uint optimalBufferSize)
        {
            // The chunk size comes from the caller. With a size of zero, Read returns 0 on the
            // first pass, so nothing is copied and the method returns 0.
            byte[] data = new byte[optimalBufferSize];//this should match the optimal buffer size

            



            //Create/Cast an IStream from a PortableDevice (note the destinationStream IS NOT really an IStream, its a IPortableDeviceDataStream.  However, 
            // they each (apparently) share the same interface)
            System.Runtime.InteropServices.ComTypes.IStream tempDestinationStream = (System.Runtime.InteropServices.ComTypes.IStream) destinationStream;

            //Initialize a bunch of counting variables to we can trace stream copy progress
            int numBytesRead = 0;
            int totalNumBytesWritten = 0;

            do
            {
                numBytesRead = sourceStream.Read(data, 0, (int)optimalBufferSize);

                //write the bytes to the stream
                tempDestinationStream.Write(data, numBytesRead, new IntPtr(0)); //pcbWritten - needs better documentation

                totalNumBytesWritten += numBytesRead;

            }
            while (numBytesRead > 0);

            return totalNumBytesWritten;
        }

    }
}
