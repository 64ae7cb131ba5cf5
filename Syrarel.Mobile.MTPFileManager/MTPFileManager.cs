/*
 * Uploads one host file to a portable device: it opens the device by id, describes the new object
 * with WPD properties, streams the file into the stream returned by object creation, commits it
 * and returns the device-assigned object id. The device session lasts only for the call and is
 * closed on every exit path.
 */
using System;
using System.IO;
using PortableDeviceApiLib;
using PortableDeviceConstants;

namespace Syrarel.Mobile.MTPFileManager
{
    /// <summary>
    /// Copies host files onto a portable device through Windows Portable Devices.
    /// </summary>
    public class MTPFileManager
    {
        public MTPFileManager()
        {
        }

        /// <summary>
        /// Opens the device, creates the object under parentID and writes the file's bytes in chunks
        /// of the device's optimal size, raising copyStatusHandler after each chunk with the bytes
        /// sent so far and the file size, both boxed as int. Returns the new object's id.
        /// </summary>
        public string CopyFileToDevice(string deviceID, string sourceFilePath, string origFilename, string title, string parentID,
                                       Guid contentType, Guid formatType, EventHandler copyStatusHandler)
        {
            IPortableDevice device = new PortableDeviceApiLib.PortableDevice();
            device.Open(deviceID, (IPortableDeviceValues)new PortableDeviceTypesLib.PortableDeviceValues());
            try
            {
                IPortableDeviceContent content;
                device.Content(out content);

                // The size read here is declared to the device as the object size and is also used
                // as the progress total.
                int total = (int)new FileInfo(sourceFilePath).Length;
                IPortableDeviceValues values = (IPortableDeviceValues)new PortableDeviceTypesLib.PortableDeviceValues();
                values.SetStringValue(ref PortableDevicePKeys.WPD_OBJECT_PARENT_ID, parentID);
                values.SetStringValue(ref PortableDevicePKeys.WPD_OBJECT_ORIGINAL_FILE_NAME, origFilename);
                values.SetStringValue(ref PortableDevicePKeys.WPD_OBJECT_NAME, title);
                values.SetGuidValue(ref PortableDevicePKeys.WPD_OBJECT_CONTENT_TYPE, ref contentType);
                values.SetGuidValue(ref PortableDevicePKeys.WPD_OBJECT_FORMAT, ref formatType);
                values.SetUnsignedLargeIntegerValue(ref PortableDevicePKeys.WPD_OBJECT_SIZE, (ulong)total);

                PortableDeviceApiLib.IStream wpdStream;
                uint optimalBufferSize = 0;
                string cookie = null;
                // Creation returns a write stream plus the device's preferred transfer size in
                // optimalBufferSize, which sizes the copy buffer below.
                content.CreateObjectWithPropertiesAndData(values, out wpdStream, ref optimalBufferSize, ref cookie);
                System.Runtime.InteropServices.ComTypes.IStream targetStream = (System.Runtime.InteropServices.ComTypes.IStream)wpdStream;

                byte[] buffer = new byte[optimalBufferSize];
                int transfered = 0;
                using (FileStream source = File.OpenRead(sourceFilePath))
                {
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Only the first read bytes are written, so a short final chunk sends no
                        // stale buffer data; IntPtr.Zero skips the written-count output.
                        targetStream.Write(buffer, read, IntPtr.Zero);
                        transfered += read;
                        // copyStatusHandler is invoked with no null check, so callers must supply
                        // one. For example, a 10,000-byte file with a 4,096-byte buffer reports
                        // 4,096, then 8,192, then 10,000.
                        copyStatusHandler(this, new MTPCopyStatusEventArgs(transfered, total));
                    }
                }
                // Commit finalizes the object, and its id is read afterwards from the same stream
                // viewed as IPortableDeviceDataStream.
                targetStream.Commit(0);

                string newObjectID;
                ((IPortableDeviceDataStream)wpdStream).GetObjectID(out newObjectID);
                return newObjectID;
            }
            finally
            {
                // Close runs even when creation, writing or commit throws.
                device.Close();
            }
        }
    }
}
