/*
 * Wraps one portable device opened through the Windows Portable Devices COM API and gives the sync
 * client the object operations it needs: listing children, finding and creating folders, reading
 * and writing properties and references, deleting objects and reading an object's data into a
 * stream. The constructor runs setup in a fixed order: open the device with client identification,
 * get the content interface, get the properties interface from it, collect storage object IDs,
 * then look for an icon on the first storage. Every later call relies on the content and
 * properties interfaces obtained there. Copying a file onto the device goes to a separate file
 * manager, keyed by the device ID.
 */
using System;
using System.Collections.Generic;

namespace Syrarel.SyncClient.MTPConnector
{
	using PortableDeviceApiLib;
	using PortableDeviceTypesLib;
	using System.Runtime.InteropServices.ComTypes;
	using log4net;
	using System.IO;
    using System.Security.AccessControl;
	using PortableDeviceConstants;
	using System.Runtime.InteropServices;
	using System.Drawing;
    using Syrarel.Mobile.MTPFileManager;
	/// <summary>
	/// Identity strings are stored as the caller passes them and are not read back from the device.
	/// </summary>
	public class MTPDevice
	{
        private readonly ILog _log = LogManager.GetLogger(typeof(MTPDevice));

        /// <summary>
        /// Upload helper that receives this device's ID on each call and does not use the
        /// interfaces opened here.
        /// </summary>
        private MTPFileManager _mtpFileManager = new MTPFileManager();
        
        private string _deviceID = "";
		private string _friendlyName = "";
		private string _manufacturer = "";
		private string _description = "";
		/// <summary>
		/// Object IDs of the device's storage functional objects, in enumeration order; filled
		/// during construction and read by PrimaryStorageID.
		/// </summary>
		private List<string> _storageIDs = new List<string>();
		
		/// <summary>
		/// Set by InitializeDevice: the opened device, its content interface, and the properties
		/// interface taken from that content interface; _device becomes null after Dispose.
		/// </summary>
		private IPortableDevice _device;
		private IPortableDeviceContent _deviceContent;
		private IPortableDeviceProperties _deviceProperties;
        /// <summary>
        /// Built from the device's icon file when one is found on the first storage; stays null
        /// otherwise.
        /// </summary>
        private System.Drawing.Icon _deviceIcon;

		/// <summary>
		/// The device is opened and scanned right away, so any exception from opening or
		/// enumerating propagates out of the constructor.
		/// </summary>
		public MTPDevice(string deviceID, string friendlyName, string manufacturer, string description)
		{
			this._deviceID = deviceID;
			this._friendlyName = friendlyName;
			this._manufacturer = manufacturer;
			this._description = description;
			this.InitializeDevice();
		}

        public string DeviceID
        {
            get { return _deviceID; }
            set { _deviceID = value; }
        }

        /// <summary>
        /// Passes this device's ID and every argument unchanged to the file manager and returns its
        /// result.
        /// </summary>
        public string CopyFileToDevice(string sourceFilePath, string origFilename, string title, string parentID,
                                       Guid contentType, Guid formatType, EventHandler copyStatusHandler)
        {
            return _mtpFileManager.CopyFileToDevice (DeviceID, sourceFilePath, origFilename, title, parentID, contentType, formatType, copyStatusHandler);
        }


        /// Device Information

        public string FriendlyName
        {
            get
            {
                return this._friendlyName;
            }
            set
            {
                this._friendlyName = value;
            }
        }
        public string Manufacturer
        {
            get
            {
                return this._manufacturer;
            }
            set
            {
                this._manufacturer = value;
            }
        }
        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                this._description = value;
            }
        }

		public IPortableDevice Device
		{
			get
			{
				return this._device;
			}
		}

		/// <summary>
		/// Lists the direct children of the root object "DEVICE" and keeps those whose functional
		/// category is storage, reading each child's full property set to get that one GUID.
		/// Clearing first keeps a repeated call from duplicating IDs.
		/// </summary>
		private void FetchStorageIDs()
		{
			this._storageIDs.Clear();
			IEnumPortableDeviceObjectIDs objectIDsEnumerator;
			this._deviceContent.EnumObjects(0, "DEVICE", null, out objectIDsEnumerator);
			uint fetched = 0;
			do
			{
				string nextObjectID;
				// One ID is requested per call; fetched becomes 0 once the enumeration is
				// exhausted, which both skips the body and ends the loop.
				objectIDsEnumerator.Next(1, out nextObjectID, ref fetched);
				if (fetched > 0)
				{
					Guid functionalCategory;
					this.GetPropertiesForObject(nextObjectID).GetGuidValue(ref PortableDevicePKeys.WPD_FUNCTIONAL_OBJECT_CATEGORY, out functionalCategory);
					if (functionalCategory == PortableDeviceGuids.WPD_FUNCTIONAL_CATEGORY_STORAGE)
						this._storageIDs.Add(nextObjectID);
				}
			} while (fetched > 0);
		}

        public Icon DeviceIcon
        {
            get { return this._deviceIcon; }
            set { this._deviceIcon = value; }
        }
        /// <summary>
        /// Scans only the immediate children of the given storage, not subfolders, and compares
        /// each object's original file name with devicon.fil regardless of case. The first match is
        /// loaded and the scan stops; with no match the icon is left unchanged.
        /// </summary>
        private void FetchDeviceIcon(string storageID)
        {
            IEnumPortableDeviceObjectIDs objectIDsEnumerator;
            this._deviceContent.EnumObjects(0, storageID, null, out objectIDsEnumerator);
            uint fetched = 0;
            do
            {
                string nextObjectID;

                objectIDsEnumerator.Next(1, out nextObjectID, ref fetched);
                if (fetched > 0)
                {
                    string lowerObjectFilename;

                    this.GetPropertiesForObject(nextObjectID).GetStringValue(ref PortableDevicePKeys.WPD_OBJECT_ORIGINAL_FILE_NAME, out lowerObjectFilename);
                    if (lowerObjectFilename.ToLower() == "devicon.fil")
                    {
                        this.LoadDeviceIcon(nextObjectID);
                        break;
                    }
                }
            } while (fetched > 0);
        }
        
        /// <summary>
        /// The whole object is read into memory first, then the stream is rewound to position 0 so
        /// the Icon constructor reads from the start rather than from the end just written.
        /// </summary>
        private void LoadDeviceIcon(string deviceImageObjectID)
        {
            using (MemoryStream iconImage = new MemoryStream ())
            {
                this.CopyFileFromDeviceToStream (iconImage, deviceImageObjectID);
                iconImage.Position = 0;
                _deviceIcon = new Icon(iconImage);
            }
        }

		private void TestCopyEventHandler(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// The first storage found during construction, or an empty string when the device reported
		/// none; it is not refreshed later.
		/// </summary>
		public string PrimaryStorageID
		{
			get
			{
				if (this._storageIDs.Count > 0)
					return this._storageIDs[0];
				else
					return "";
			}
		}
		
		/// <summary>
		/// The order matters: the content interface needs the opened device, the properties
		/// interface comes from the content interface, and the storage and icon scans use both. The
		/// icon is only searched for when at least one storage exists.
		/// </summary>
		private void InitializeDevice()
		{
			this.OpenDevice();
			this.InitializeDeviceContentInterface();
			this.InitializeDevicePropertiesInterface();
			this.FetchStorageIDs();
            if (this._storageIDs.Count > 0)
            {
                this.FetchDeviceIcon(this._storageIDs[0]);
            }

		}

		/// <summary>
		/// Creates the COM device object and opens it by device ID, passing a values collection
		/// that names the client and gives version 1.0.0.
		/// </summary>
		private void OpenDevice()
		{
			this._device = new PortableDeviceApiLib.PortableDevice();
			IPortableDeviceValues clientInformation = (IPortableDeviceValues)new PortableDeviceTypesLib.PortableDeviceValues();
			/// Clients should always identify themselves even though the parameters are optional
			clientInformation.SetStringValue(ref PortableDevicePKeys.WPD_CLIENT_NAME, "Syrarel Sync Client MTP Plugin");
			clientInformation.SetUnsignedIntegerValue(ref PortableDevicePKeys.WPD_CLIENT_MAJOR_VERSION, 1);
			clientInformation.SetUnsignedIntegerValue(ref PortableDevicePKeys.WPD_CLIENT_MINOR_VERSION, 0);
			clientInformation.SetUnsignedIntegerValue(ref PortableDevicePKeys.WPD_CLIENT_REVISION, 0);
			this._device.Open(this._deviceID, clientInformation);
		}

		/// <summary>
		/// Closes the device once; the null check makes a second call do nothing.
		/// </summary>
		public void Dispose()
		{
			if (this._device != null)
			{
				this._device.Close();
				this._device = null;

			}
		}

		private void InitializeDeviceContentInterface()
		{
			this._device.Content(out this._deviceContent);
		}

		private void InitializeDevicePropertiesInterface()
		{
			this._deviceContent.Properties(out this._deviceProperties);
		}

		public void Enumerate()
		{
			this.StartEnumerate();
		}

		private void StartEnumerate()
		{
			// Starts a depth-first walk at the root object, visiting each object's properties
			// before its children.
			this.EnumerateObject("DEVICE", "");
		}

		/// <summary>
		/// Recursion depth equals the depth of the device's object tree.
		/// </summary>
		private void EnumerateObject(string objectID, string indent)
		{
			this.EnumerateProperties(objectID, indent);
			// Strings are immutable, so the longer indent reaches only this object's children,
			// four spaces per level; a grandchild of the root gets eight spaces, and siblings at
			// the caller's level keep theirs.
			indent += "    ";
			List<string> childObjectIDs = this.GetChildObjects(objectID);
			foreach (string childObjectID in childObjectIDs)
				this.EnumerateObject(childObjectID, indent);
		}

		/// <summary>
		/// Builds a text form for each property: format and content type give the GUID plus a
		/// looked-up name, rendering profiles give the names of each profile's attribute keys,
		/// references are joined with commas, use count is read as an unsigned integer, and
		/// anything else is read as a string.
		/// </summary>
		private void EnumerateProperties(string objectID, string indent)
		{
			IPortableDeviceKeyCollection keyCollection = (IPortableDeviceKeyCollection)new PortableDeviceKeyCollection();
			/// Retrieve all properties for object specified

			IPortableDeviceValues results;
			// A null key collection requests every property of the object.
			this._deviceProperties.GetValues(objectID, null, out results);
			uint resultsCount = 0;
			results.GetCount(ref resultsCount);
			for (uint resultsIndex = 0; resultsIndex < resultsCount; resultsIndex++)
			{
				_tagpropertykey key = new _tagpropertykey();
				tag_inner_PROPVARIANT val = new tag_inner_PROPVARIANT();
				results.GetAt(resultsIndex, ref key, ref val);
				PropVariant variant = PropVariant.FromWPDPropVariant(val);
				string valueInformation = "";
				// A property that cannot be read in the expected form, such as a value that is not
				// a string reaching the final branch, throws and is skipped by the empty catch, so
				// one bad property does not stop the loop.
				try
				{
					if (PortableDevicePKeys.KeysEqual(key, PortableDevicePKeys.WPD_OBJECT_FORMAT))
					{
						Guid format;
						results.GetGuidValue(ref key, out format);
						valueInformation = format.ToString() + " - " + PortableDeviceConstantsDictionary.GetNameForPortableDeviceGuid(format);
					}
					else if (PortableDevicePKeys.KeysEqual(key, PortableDevicePKeys.WPD_OBJECT_CONTENT_TYPE))
					{
						Guid contentType;
						results.GetGuidValue(ref key, out contentType);
						valueInformation = contentType.ToString() + " - " + PortableDeviceConstantsDictionary.GetNameForPortableDeviceGuid(contentType);
					}
					else if (PortableDevicePKeys.KeysEqual(key, PortableDevicePKeys.WPD_RENDERING_INFORMATION_PROFILES))
					{
						IPortableDeviceValuesCollection renderingInfoProfiles;
						results.GetIPortableDeviceValuesCollectionValue(ref key, out renderingInfoProfiles);
						uint renderingInfoProfileCount = 0;
						renderingInfoProfiles.GetCount(ref renderingInfoProfileCount);
						for (uint renderingInfoProfilesIndex = 0; renderingInfoProfilesIndex < renderingInfoProfileCount; renderingInfoProfilesIndex++)
						{
							valueInformation += "PROFILE\r\n";
							IPortableDeviceValues renderingInfoProfile;
							renderingInfoProfiles.GetAt(renderingInfoProfilesIndex, out renderingInfoProfile);
							uint renderingInfoAttributeCount = 0;
							renderingInfoProfile.GetCount(ref renderingInfoAttributeCount);
							for (uint renderingInfoAttributeIndex = 0; renderingInfoAttributeIndex < renderingInfoAttributeCount; renderingInfoAttributeIndex++)
							{
								tag_inner_PROPVARIANT rendererInfoAttributeValue = new tag_inner_PROPVARIANT();
								_tagpropertykey renderingInfoAttributeKey = new _tagpropertykey();
								renderingInfoProfile.GetAt(renderingInfoAttributeIndex, ref renderingInfoAttributeKey, ref rendererInfoAttributeValue);
								// Only attribute key names are collected, not their values; each
								// profile's list is headed by a PROFILE line.
								valueInformation += PortableDeviceConstantsDictionary.GetNameForPortableDevicePKey(renderingInfoAttributeKey)+"\r\n";
							}
						}
					}
					else if (PortableDevicePKeys.KeysEqual(key, PortableDevicePKeys.WPD_OBJECT_REFERENCES))
					{
						IPortableDevicePropVariantCollection references;
						results.GetIPortableDevicePropVariantCollectionValue(ref key, out references);
						valueInformation = "References: ";
						uint valueSize = 0;
						references.GetCount(ref valueSize);
						// With no entries the text is "References: None."; with two IDs a and b it
						// becomes "References: a, b".
						if (valueSize == 0)
							valueInformation += "None.";
						for (uint referenceIndex = 0; referenceIndex < valueSize; referenceIndex++)
						{
							tag_inner_PROPVARIANT referenceToAdd = new tag_inner_PROPVARIANT();
							references.GetAt(referenceIndex, ref referenceToAdd);
							string referenceID = PropVariant.FromWPDPropVariant(referenceToAdd).ToUniString();
							if (referenceIndex > 0)
								valueInformation += ", ";
							valueInformation += referenceID;
						}
					}
                    else if (PortableDevicePKeys.KeysEqual (key, PortableDevicePKeys.WPD_MEDIA_USE_COUNT))
                    {
                        uint useCount = 0;
                        // A failed read counts as a use count of 0 rather than skipping the
                        // property.
                        try
                        {
                            results.GetUnsignedIntegerValue(ref PortableDevicePKeys.WPD_MEDIA_USE_COUNT, out useCount);
                        }
                        catch
                        {
                            useCount = 0;
                        }
                        valueInformation += useCount.ToString ();
                    }
					else
					{
						results.GetStringValue(ref key, out valueInformation);
					}
				}
				catch
				{

				}
		    }
		}

        /// <summary>
        /// Replaces the object's references with the given IDs in list order. It reads the object's
        /// current properties, overwrites the references key in that set and writes the whole set
        /// back through SetPropertiesForObject, so the write gets its retry. An empty list writes
        /// an empty collection.
        /// </summary>
        public void SetObjectReferences(string objectID, List<string> referenceObjectIDs)
        {
            IPortableDeviceValues values = this.GetPropertiesForObject(objectID);
            IPortableDevicePropVariantCollection references = (IPortableDevicePropVariantCollection)new PortableDevicePropVariantCollection();
            for (int i = 0; i < referenceObjectIDs.Count; i++)
            {
                tag_inner_PROPVARIANT referenceProperty;
                PropVariant.StringToWPDPropVariant(referenceObjectIDs[i], out referenceProperty);
                references.Add(ref referenceProperty);
            }
            values.SetIPortableDevicePropVariantCollectionValue(ref PortableDevicePKeys.WPD_OBJECT_REFERENCES, references);
            this.SetPropertiesForObject(objectID, values);
        }

		/// <summary>
		/// Storage scan, icon scan, reference update and reference check all read this full set and
		/// then use one key from it.
		/// </summary>
		public IPortableDeviceValues GetPropertiesForObject(string objectID)
		{
			// Retrieve all properties for the specified object
			IPortableDeviceValues properties = null;
			this._deviceProperties.GetValues(objectID, null, out properties);
			return properties;
		}
		/// <summary>
		/// Returns the per-property results collection from the device, which DebugSetValuesResults
		/// can walk.
		/// </summary>
		public IPortableDeviceValues SetPropertiesForObject(string objectID, IPortableDeviceValues pValues)
		{
            const int MaxNumberOfRetries = 3;
            const int WaitPeriod = 1000;
            int tryCount = 0;

			// Set the specified properties
			IPortableDeviceValues results = null;
            while (true)
            {
                try
                {
                    this._deviceProperties.SetValues(objectID, pValues, out results);
                }
                catch (COMException exception)
                {
                    // Only this one COM error code is retried: up to three more attempts, one
                    // second apart, so at most about three seconds of waiting. After that, or for
                    // any other COM error, the exception is rethrown.
                    if (exception.ErrorCode == -2147024726)
                    {
                        if (tryCount < MaxNumberOfRetries)
                        {
                            tryCount++;
                            System.Threading.Thread.Sleep(WaitPeriod);
                            continue;
                        }
                    }
                    throw;
                }
                // Only a successful SetValues call ends up here.
                break;
            }
			return results;
		}

		/// <summary>
		/// Walks a results set returned by SetPropertiesForObject and reads the error value
		/// recorded for each key.
		/// </summary>
		public void DebugSetValuesResults(IPortableDeviceValues results)
		{
			uint resultCount = 0;
			results.GetCount(ref resultCount);
			for (uint resultIndex = 0; resultIndex < resultCount; resultIndex++)
			{
				PortableDeviceApiLib._tagpropertykey key = new PortableDeviceApiLib._tagpropertykey();
				PortableDeviceApiLib.tag_inner_PROPVARIANT value = new PortableDeviceApiLib.tag_inner_PROPVARIANT();
				results.GetAt(resultIndex, ref key, ref value);
				int error;
				results.GetErrorValue(ref key, out error);
			}
		}

		/// <summary>
		/// Creates a properties-only object of folder content type under parentID, using the same
		/// name as display name and original file name, and returns the ID the device assigns. It
		/// does not check for an existing folder of that name; GetFolder does that lookup.
		/// </summary>
		public string CreateFolder(string parentID, string folderName)
		{
			IPortableDeviceValues folderProperties = (IPortableDeviceValues)new PortableDeviceTypesLib.PortableDeviceValues();
			folderProperties.SetStringValue(ref PortableDevicePKeys.WPD_OBJECT_PARENT_ID, parentID);
			folderProperties.SetStringValue(ref PortableDevicePKeys.WPD_OBJECT_ORIGINAL_FILE_NAME, folderName);
			folderProperties.SetStringValue(ref PortableDevicePKeys.WPD_OBJECT_NAME, folderName);
			folderProperties.SetGuidValue(ref PortableDevicePKeys.WPD_OBJECT_FORMAT, ref PortableDeviceGuids.WPD_OBJECT_FORMAT_PROPERTIES_ONLY);
			folderProperties.SetGuidValue(ref PortableDevicePKeys.WPD_OBJECT_CONTENT_TYPE, ref PortableDeviceGuids.WPD_CONTENT_TYPE_FOLDER);

		    string folderObjectID = "";

            this._deviceContent.CreateObjectWithPropertiesOnly(folderProperties, ref folderObjectID);

            return folderObjectID;
		}
		/// <summary>
		/// Searches only the direct children of parentID, requesting just name, format and content
		/// type for each. It returns the first properties-only folder whose name matches exactly,
		/// case-sensitive, or an empty string when none does.
		/// </summary>
		public string GetFolder(string parentID, string folderName)
		{
            string folderObjectID = "";
			List<string> childObjectIDs = this.GetChildObjects(parentID);
			foreach (string childObjectID in childObjectIDs)
			{
				IPortableDeviceKeyCollection keyCollection = (IPortableDeviceKeyCollection)new PortableDeviceKeyCollection();
				keyCollection.Add(ref PortableDevicePKeys.WPD_OBJECT_NAME);
				keyCollection.Add(ref PortableDevicePKeys.WPD_OBJECT_FORMAT);
				keyCollection.Add(ref PortableDevicePKeys.WPD_OBJECT_CONTENT_TYPE);
				IPortableDeviceValues propertyMap;
				this._deviceProperties.GetValues(childObjectID, keyCollection, out propertyMap);
				Guid objectContentType;
				propertyMap.GetGuidValue(ref PortableDevicePKeys.WPD_OBJECT_CONTENT_TYPE, out objectContentType);
				Guid objectFormat;
				propertyMap.GetGuidValue(ref PortableDevicePKeys.WPD_OBJECT_FORMAT, out objectFormat);
				string objectName;
				propertyMap.GetStringValue(ref PortableDevicePKeys.WPD_OBJECT_NAME, out objectName);
				if (objectContentType == PortableDeviceGuids.WPD_CONTENT_TYPE_FOLDER &&
					objectFormat == PortableDeviceGuids.WPD_OBJECT_FORMAT_PROPERTIES_ONLY &&
					objectName == folderName)
				{
				    folderObjectID = childObjectID;
					break;
				}
			}
		    return folderObjectID;
		}

		/// <summary>
		/// True only when the references collection has zero entries.
		/// </summary>
		public bool AreObjectReferencesEmpty(string objectID)
		{
			IPortableDeviceValues values = this.GetPropertiesForObject(objectID);
			IPortableDevicePropVariantCollection referencesCollection;
			values.GetIPortableDevicePropVariantCollectionValue(
				ref PortableDevicePKeys.WPD_OBJECT_REFERENCES, out referencesCollection);
			uint valueCount = 0;
			referencesCollection.GetCount(ref valueCount);
			if (valueCount == 0)
				return true;
			return false;
		}

		/// <summary>
		/// Returns the direct children's IDs in device order; an object with no children yields an
		/// empty list, and passing "DEVICE" lists the top-level objects.
		/// </summary>
		public List<string> GetChildObjects(string objectID)
		{
			List<string> childObjectIDs = new List<string>();
			IEnumPortableDeviceObjectIDs objectIDsEnumerator;
			this._deviceContent.EnumObjects(0, objectID, null, out objectIDsEnumerator);
			uint fetched = 0;
			do
			{
				string childObjectID;
				objectIDsEnumerator.Next(1, out childObjectID, ref fetched);
				if (fetched > 0)
					childObjectIDs.Add(childObjectID);
			} while (fetched > 0);
			return childObjectIDs;
		}

		/// <summary>
		/// Deletes one object by wrapping its ID in a one-item collection of the kind Delete
		/// expects.
		/// </summary>
		public void DeleteObject(string objectID)
		{
			IPortableDevicePropVariantCollection objectIDsToDelete = (IPortableDevicePropVariantCollection)new PortableDevicePropVariantCollection();
			PortableDeviceApiLib.tag_inner_PROPVARIANT idToDelete;
			PortableDeviceApiLib.IPortableDevicePropVariantCollection deleteErrors = (IPortableDevicePropVariantCollection)new PortableDevicePropVariantCollection();
			PropVariant.StringToWPDPropVariant(objectID, out idToDelete);
			objectIDsToDelete.Add(ref idToDelete);
			this._deviceContent.Delete(0, objectIDsToDelete, ref deleteErrors);
		}

		/// <summary>
		/// Opens the object's default resource for reading; the device reports its preferred
		/// transfer size through optimalTransferSizeBytes, which sets the buffer length. Each pass
		/// asks for up to that many bytes and writes however many were read, stopping after a read
		/// that returns 0. targetStream is left at its end, so a caller reading it back must
		/// rewind, as LoadDeviceIcon does.
		/// </summary>
		public void CopyFileFromDeviceToStream(System.IO.Stream targetStream, string sourceObjectID)
		{
			IPortableDeviceResources resources;
			uint optimalTransferSizeBytes = 0;
			uint transferOptions = 0;
			this._deviceContent.Transfer(out resources);
			PortableDeviceApiLib.IStream wpdStream;
			resources.GetStream(sourceObjectID, ref PortableDevicePKeys.WPD_RESOURCE_DEFAULT, transferOptions, ref optimalTransferSizeBytes, out wpdStream);
			// The interop stream from the device library is cast to the framework's COM IStream to
			// use its Read signature.
			System.Runtime.InteropServices.ComTypes.IStream sourceStream = wpdStream as System.Runtime.InteropServices.ComTypes.IStream;
			byte[] fileBits = new byte[optimalTransferSizeBytes];
		    int bytesRead = 0;
			do
			{
				// Native memory receives the byte count from Read; it is allocated on every pass
				// and freed in finally even if Read or Write throws.
				IntPtr bytesReadBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(long));
				try
				{
					sourceStream.Read(fileBits, (int)optimalTransferSizeBytes, bytesReadBuffer);
					bytesRead = System.Runtime.InteropServices.Marshal.ReadInt32(bytesReadBuffer);
					targetStream.Write(fileBits, 0, bytesRead);
				}
				finally
				{
					System.Runtime.InteropServices.Marshal.FreeHGlobal(bytesReadBuffer);
				}
			} while (bytesRead > 0);
		    sourceStream.Commit(0);
		}
	}

}
