/*
 * Holds small shared contracts: an event delegate for target monitors, and a monitor with start,
 * pause, resume and stop calls that raises a sync notification. It also holds plugin exception
 * collection, a deserialization callback and several enums.
 */
namespace Syrarel.SyncClient.Common
{
    using System;
    using System.Collections.Generic;
    using System.Web.Services.Protocols;
    using System.Timers;
    using System.Windows.Forms;

	public delegate void TargetMonitorEventHandler(Object sender, TargetMonitorEventArgs e);
}

namespace Syrarel.SyncClient.Common
{
	public interface IPluginTargetMonitor
	{
		event TargetMonitorEventHandler NotifySync;

		void StartMonitor();
		void PauseMonitor();
		void ResumeMonitor();
		void StopMonitor();
	}
}
namespace Syrarel.SyncClient.Common
{
	using System;
	using System.Collections.Generic;

	public interface IPluginWorker
	{
		void AddPluginException(Exception ex);
		List<Exception> GetPluginExceptions();
	}
}

namespace Syrarel.SyncClient.Common
{
	public interface IXMLDeserialization
	{
		void OnDeserializationComplete();
	}
}

namespace Syrarel.SyncClient.Common
{
	using System;

	/// <summary>
	/// Marked as flags, so Download (1) and Sync (2) combine to 3, and Unknown is 0, the empty set.
	/// </summary>
	[FlagsAttribute()]
	public enum PerformSyncType
	{
		Unknown = 0,
		Download = 1,
		Sync = 2
	}
}

namespace Syrarel.SyncClient.Common
{
	public enum StatusStyle
	{
		/// <summary>
		/// Values start at 1, so a default StatusStyle of 0 matches no named member.
		/// </summary>
		X_OF_Y = 1,
		PROGRESS_BAR = 2,
	}
}

namespace Syrarel.SyncClient.Common
{
	using System;

	/// <summary>
	/// Unlike PerformSyncType, DownloadSync is its own value (2) and not a combination of bits.
	/// </summary>
	[Serializable]
	public enum SyncType
	{
		Download = 0,
		Sync = 1,
		DownloadSync = 2,
	}
}

namespace Syrarel.SyncClient.Common
{
	public enum WorkerType
	{
		ProcessMonitor = 1
	}
}

namespace Syrarel.SyncClient.Common
{
	public interface WorkerInfo
	{
		WorkerType WorkerType { get;}
	}
}
