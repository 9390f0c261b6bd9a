using System;
using System.Diagnostics;


namespace Obvoto.EyeTVNetstream
{
	/// <summary>
	/// Event ids of the entries written to the Windows event log.
	/// </summary>
	enum EventId
	{
		RunNetstreamDetection = 1,
		RunFirstNetstreamDetection,
		MceDeviceDetectionError,
		RunPbdaDiscovery,
	}

	enum EventLogCategory
	{
		UPnP = 1,
	}

	/// <summary>
	/// Writes Windows event log entries under the EventSource and Category that the derived
	/// constructor sets.
	/// </summary>
	class EsEventLog
	{
		protected string			EventSource;
		protected EventLogCategory	Category;

		/// <summary>
		/// An entry marked debugOnly is only written in a Debug build.
		/// </summary>
		protected void SetEventLog(string text, EventId id, EventLogEntryType type, bool debugOnly = false)
		{
#if !DEBUG
			if (debugOnly)
				return;
#endif
			EventLog.WriteEntry(EventSource, text, type, (int)id, (short)Category);
		}

		/// <summary>
		/// Writes the exception's text under event id 0.
		/// </summary>
		protected void SetExceptionEventLog(Exception e, EventLogEntryType type)
		{
			SetEventLog(e.ToString(), 0, type);
		}
	}
}
