/*
 * Exposes one shared MTPConnector through a process-wide singleton. Its setter swaps the connector
 * for every user of Instance.
 */
using PortableDeviceApiLib;
using PortableDeviceTypesLib;
using Syrarel.Mobile.MTPFileManager;
using System.Windows.Forms;

namespace Syrarel.SyncClient.MTPPlugin
{
    public class MTPDeviceManager
    {
        #region Fields

        private MTPConnector.MTPConnector _mtpConnector = new MTPConnector.MTPConnector();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// An explicit static constructor keeps Instance from being created before the class is
        /// first used.
        /// </summary>
        static MTPDeviceManager()
        { }


        private MTPDeviceManager()
        { }

        #endregion Constructors

        #region Properties

        public static readonly MTPDeviceManager Instance = new MTPDeviceManager();

        public MTPConnector.MTPConnector MtpConnector
        {
            get { return _mtpConnector; }
            set { _mtpConnector = value; }
        }

        #endregion Properties

    }
}
