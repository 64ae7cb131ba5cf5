/*
 * Accepts a device only when its ID is in the configured known devices with a Sync preference;
 * unknown devices and other preferences are rejected.
 */
namespace Syrarel.SyncClient.MTPPlugin
{
	using MTPConnector;
	public static class DeviceFilter
	{
		internal static bool Check(MTPDevice device)
		{
			MTPPluginConfig config = MTPPluginConfigManager.Instance.Config;

			if (config.KnownDevices.ContainsKey(device.DeviceID))
			{
				if (config.KnownDevices[device.DeviceID].SyncPreference == KnownMTPDeviceSyncPreference.Sync)
				{
					return true;
				}
			}

			return false;
		}
	}
}
