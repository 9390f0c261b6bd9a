/*
 * Works out whether the set of network tuner devices found by UPnP still matches the PBDA-IP
 * devices that Windows Media Center lists in the registry, and reports the first difference.
 * UpdateNetstreamDeviceList drives the run: it reads the registry list through
 * MceFindPbdaIpDevices and MceGetDevice, and it runs the UPnP search twice and only trusts the
 * result if both lists agree. It then classifies the difference as an added, removed or
 * readdressed device. When the Media Center shell process is not running, it clears matching
 * DirectShow filter registrations and reruns PBDA discovery. Event log output goes through the
 * inherited SetEventLog using the source and category set in the constructor.
 */
using System;
using System.IO;
using System.Net;
using System.Diagnostics;
using Microsoft.Win32;
using UPNPLib;


namespace Obvoto.EyeTVNetstream
{
	class TomaDeviceDiscovery : EsEventLog
	{
		/// <summary>
		/// Negative values are failures and positive values are detected changes, so callers and
		/// DumpDeviceChange can test the sign against NoChange.
		/// </summary>
		public enum MceDeviceChange
		{
			ErrorUpnpEnumeration_ListsNoEqual = -3,
			ErrorUpnpEnumeration = -2,
			ErrorMceEnumeration = -1,
			NoChange = 0,
			MceDeviceAdded,
			MceDeviceRemoved,
			MceDeviceIpChanged,
		}

		/// <summary>
		/// Result of one comparison run; ChangedDevice holds only the first device found for the
		/// reported Reason, not every difference.
		/// </summary>
		public class MceChangedDevice
		{
			public MceDeviceChange	Reason;
			public TomaId			ChangedDevice;

			public MceChangedDevice()
			{
                Reason			= MceDeviceChange.NoChange;
				ChangedDevice	= new TomaId();
			}

		}

		/// <summary>
		/// Holds the UPnP list from the last run that reached the end of UpdateNetstreamDeviceList;
		/// any early error return leaves it unchanged.
		/// </summary>
		private TomaList TomaDevices;
		private string regKeyMceUpnpDevices = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Media Center\\Service\\ehPrivJob\\AllowedTestUPnPTunerDevices";


		/// <summary>
		/// Sets the inherited event source and category so every SetEventLog call from this class
		/// is filed under UPnP.
		/// </summary>
		public TomaDeviceDiscovery()
		{
			EventSource		= TomaId.DeviceName;
			Category		= EventLogCategory.UPnP;
		}

		/// <summary>
		/// Compares the UPnP and registry device lists and returns the change, or an error reason
		/// if either enumeration fails or the two UPnP passes disagree.
		/// </summary>
		public MceChangedDevice UpdateNetstreamDeviceList(bool dumpListToEventLog)
		{
			MceChangedDevice changedDevice = new MceChangedDevice();

			changedDevice.Reason = MceDeviceChange.NoChange;

			string logMessage = "UpdateNetstreamDeviceList() while MCE is ";
			logMessage += (MceIsRunning()) ? "running" : "not running";

			SetEventLog(logMessage, EventId.RunNetstreamDetection, EventLogEntryType.Information, true);

			/*
			 * check DirectShow stuff
			 */
			EnumDirectShowFilters(FilterType.Receiver);
			// Both filter enumerations only read the registry and have no effect on the result.
			EnumDirectShowFilters(FilterType.Tuner);
			/*
			 * get Toma devices from MCE
			 */
			TomaList mceDevices = new TomaList();
			// A failed registry read returns at once, before any UPnP search runs.
			bool found = MceFindPbdaIpDevices(ref mceDevices);
			if (!found)
			{
				SetEventLog("MceFindPbdaIpDevices() FAILED", EventId.RunNetstreamDetection, EventLogEntryType.Warning, true);
				changedDevice.Reason = TomaDeviceDiscovery.MceDeviceChange.ErrorMceEnumeration;
				return changedDevice;
			}
			// Sorting both lists by IP keeps the dumps in the same order; later membership checks
			// go through IsDeviceInList and do not depend on order.
			mceDevices.SortByIpAddress();

			/*
			 * find Toma devices via UPnP
			 */
			TomaList curDevices = new TomaList();
			found = UPnpFindNetstreamDevices(ref curDevices);
			if (found)
			{
				TomaList check = new TomaList();
				// A second UPnP pass guards against a search that returns a partial list; if this
				// pass fails, found becomes false and the run reports ErrorUpnpEnumeration below.
				found = UPnpFindNetstreamDevices(ref check);
				if (found)
				{
					curDevices.SortByIpAddress();
					check.SortByIpAddress();
					// Both lists were sorted just before, so devices that arrive in a different
					// order still compare as equal.
					if (!curDevices.Equals(ref check))
					{
						SetEventLog("UPnpFindNetstreamDevices() returned a different list the 2nd time -> IGNORE" +
							"\n\nUPnP device list 1:\n" + curDevices.Dump() +
							"\n\nUPnP device list 2:\n" + check.Dump(),
							EventId.RunNetstreamDetection, EventLogEntryType.Warning);
						changedDevice.Reason = TomaDeviceDiscovery.MceDeviceChange.ErrorUpnpEnumeration_ListsNoEqual;
						return changedDevice;
					}
				}
			}

			if (!found)
			{
				SetEventLog("UPnpFindNetstreamDevices() FAILED", EventId.RunNetstreamDetection, EventLogEntryType.Error);
				changedDevice.Reason = TomaDeviceDiscovery.MceDeviceChange.ErrorUpnpEnumeration;
				return changedDevice;
			}

			foreach (TomaId curDevice in curDevices)
			{
				// The first UPnP device that is missing from the registry list is reported as
				// added.
				if (!mceDevices.IsDeviceInList(curDevice))
				{
					changedDevice.ChangedDevice	= curDevice;
					changedDevice.Reason		= MceDeviceChange.MceDeviceAdded;
					break;
				}
			}

			// Child entries in the registry list are skipped, so only root devices are expected in
			// the UPnP list. This loop runs after the added check, so if both cases occur, the
			// removal overwrites the addition.
			foreach (TomaId mceDevice in mceDevices)
			{
				if (!mceDevice.IsChildDevice())
				{
					if (!curDevices.IsDeviceInList(mceDevice))
					{
						changedDevice.ChangedDevice	= mceDevice;
						changedDevice.Reason		= MceDeviceChange.MceDeviceRemoved;
						break;
					}
				}
			}

			// IP changes are checked only when no device was added or removed. The loop does not
			// stop at the first match, so the last UPnP device with a changed address is the one
			// reported.
			if (changedDevice.Reason == MceDeviceChange.NoChange)
			{
				foreach (TomaId curDevice in curDevices)
				{
					TomaId mceId = mceDevices.GetDeviceByUdn(curDevice);
					// An empty UDN from GetDeviceByUdn means no registry entry shares the UDN, so
					// the device is not compared.
					if (mceId.UDN.Length > 0)
					{
						if (mceId.IP != curDevice.IP)
						{
							changedDevice.ChangedDevice	= curDevice;
							changedDevice.Reason		= MceDeviceChange.MceDeviceIpChanged;
						}
					}
				}
			}


			// dump device change
			//
			if ((dumpListToEventLog) || (changedDevice.Reason != MceDeviceChange.NoChange))
			{
				// DumpDeviceChange is always passed true here, so it writes the full lists
				// whenever it is called.
				DumpDeviceChange(true, changedDevice, mceDevices, curDevices);
			}

			// next steps
			//
			if (!MceIsRunning())
			{
				// These actions are taken only while the Media Center shell is not running. Each
				// error reason has returned before this point, so only the four non-error values
				// can reach the switch.
				switch (changedDevice.Reason)
				{
					case TomaDeviceDiscovery.MceDeviceChange.NoChange:
						{
						}
						break;

					case TomaDeviceDiscovery.MceDeviceChange.MceDeviceAdded:
						{
							DeleteDirectShowFilters(FilterType.Receiver);
							DeleteDirectShowFilters(FilterType.Tuner);
							MceRunPbdaDiscovery();
						}
						break;

					case TomaDeviceDiscovery.MceDeviceChange.MceDeviceIpChanged:
						{
							MceRunPbdaDiscovery();
						}
						break;

					case TomaDeviceDiscovery.MceDeviceChange.MceDeviceRemoved:
						{
							DeleteDirectShowFilters(FilterType.Receiver);
							DeleteDirectShowFilters(FilterType.Tuner);

							// If no UPnP device remains after a removal, discovery is skipped and
							// only the filters are deleted.
							if (curDevices.Count > 0)
							{
								MceRunPbdaDiscovery();
							}
						}
						break;
				}
			}
			
			TomaDevices = curDevices;
			return changedDevice;
		}

		/// <summary>
		/// Builds a readable report of the reason, the first changed device for positive reasons,
		/// and the counts of both lists, then logs it together with both full dumps.
		/// </summary>
		private void DumpDeviceChange(bool dumpListToEventLog, MceChangedDevice deviceChange, TomaList mceDevices, TomaList curDevices)
		{
			string reason = "";
			switch(deviceChange.Reason)
			{
				case MceDeviceChange.ErrorUpnpEnumeration_ListsNoEqual:
					reason = "UPnP enumeration returned a different list the 2nd time";
					break;
				case MceDeviceChange.ErrorUpnpEnumeration:
					reason = "UPnP enumeration failed";
					break;
				case MceDeviceChange.ErrorMceEnumeration:
					reason = "WMC PBDA-IP enumeration failed";
					break;
				case MceDeviceChange.NoChange:
					reason = "No change detected";
					break;
				case MceDeviceChange.MceDeviceAdded:
					reason = "A device was added to WMC";
					break;
				case MceDeviceChange.MceDeviceIpChanged:
					reason = "IP change detected";
					break;
				case MceDeviceChange.MceDeviceRemoved:
					reason = "A device was removed from WMC";
					break;
			}

			string text = "";

			text += "\n" + reason + "\n";
			// Error reasons and NoChange have no meaningful ChangedDevice, so its block is left
			// out for them.
			if (deviceChange.Reason > MceDeviceChange.NoChange)
			{
				text += "\n--------------------------------------------------------";
				text += "\n First changed device : ";
				text += "\n--------------------------------------------------------";
				text += "\n" + deviceChange.ChangedDevice.Dump();
				text += "\n";
			}
			text += "\n--------------------------------------------------------";
			text += "\n Summary : ";
			text += "\n--------------------------------------------------------";
			text += "\n UPnP devices:\t" + curDevices.Count.ToString() + " root device(s)";
			text += "\n WMC devices: \t" + mceDevices.Count.ToString() + " root and tuner device(s)";
			text += "\n";

			if (dumpListToEventLog)
			{
				SetEventLog(text +
					"\n--------------------------------------------------------\n UPnP devices\n--------------------------------------------------------\n" + curDevices.Dump() +
					"\n--------------------------------------------------------\n WMC devices\n--------------------------------------------------------\n" + mceDevices.Dump() + "\n",
					EventId.RunFirstNetstreamDetection, EventLogEntryType.Information);
			}
		}

		/// <summary>
		/// Searches UPnP for the PBDA TV device type and keeps the devices that pass IsToma. The
		/// out list is replaced only when the whole search succeeds; on failure the caller's list
		/// is untouched.
		/// </summary>
		public bool UPnpFindNetstreamDevices(ref TomaList netstreamDevices)
		{
			bool success = true;
			TomaList allDevices = new TomaList();
	
			try
			{
				UPnPDeviceFinderClass	deviceFinder	= new UPnPDeviceFinderClass();
				IUPnPDevices			devices			= deviceFinder.FindByType("urn:schemas-microsoft-com:device:tv:pbda:1", 0);

				foreach (UPnPDevice device in devices)
				{
					if (IsToma(device))
					{
						TomaId id=new TomaId();
						// A device whose properties cannot be read is logged and skipped, and the
						// search continues with the other devices.
						try
						{
							id.FriendlyName = device.FriendlyName;
							id.SerialNo		= device.SerialNumber;
							id.UDN			= device.UniqueDeviceName;

							Uri presentationUri	= new Uri(device.PresentationURL);
							try
							{
								// The IP comes from the host part of the presentation URL. A host
								// that is not a literal IP address leaves IP at its default
								// without any log entry.
								id.IP = IPAddress.Parse(presentationUri.Host).ToString();
							}
							catch
							{
							}
							allDevices.Add(id);
						}
						catch (Exception e)
						{
							SetExceptionEventLog(e, EventLogEntryType.Error);
						}
					}
				}
			}
			catch (Exception e)
			{
				SetExceptionEventLog(e, EventLogEntryType.Error);
				success = false;
			}
			if (success)
			{
				netstreamDevices = allDevices;
			}

			return success;
		}


		/// <summary>
		/// Builds a device entry from a registry subkey: name and serial come from the key name,
		/// and UDN and Host come from its values. Any failure is logged and the partly filled entry
		/// is still returned.
		/// </summary>
		public TomaId MceGetDevice(string deviceKeyName, ref RegistryKey deviceKey)
		{
			TomaId id = new TomaId();
			try
			{
				MceGetDevice_ParseSerialFromKeyname(deviceKeyName, ref id);
				id.UDN			= deviceKey.GetValue("DeviceUDN", "").ToString();
				try
				{ 
					string host = deviceKey.GetValue("Host", "").ToString();
					// Parsing and then calling ToString normalizes the address text so it compares
					// equal to the UPnP form; an unparsable Host is silently left unset.
					id.IP = IPAddress.Parse(host).ToString();
				}
				catch
				{
				}
			}
			catch (Exception e)
			{
				SetExceptionEventLog(e, EventLogEntryType.Error);
			}
			return id;
		}

		/// <summary>
		/// Splits a key name into friendly name and serial. For example, "Name (123)" gives "Name"
		/// and "123". The fallback form "Name#45" keeps the whole key as the friendly name and uses
		/// "45" as the serial.
		/// </summary>
		public bool MceGetDevice_ParseSerialFromKeyname(string deviceKeyName, ref TomaId id)
		{
			id.FriendlyName	= deviceKeyName;
			id.SerialNo		= deviceKeyName;
			
			bool success = false;
			bool unexpectedText = false;

			// Trailing parenthesis form: the text before the last '(' becomes the friendly name
			// and the text after it, minus ')', becomes the serial. A missing space before '(' is
			// flagged but still accepted.
			if (deviceKeyName.EndsWith(")"))
			{
				int pos = deviceKeyName.LastIndexOf('(');
				if (pos >= 0)
				{
					id.FriendlyName	= deviceKeyName.Substring(0, pos);
					if (!id.FriendlyName.EndsWith(" "))
						unexpectedText = true;
					id.SerialNo		= deviceKeyName.Substring(pos + 1);
					
					id.FriendlyName	= id.FriendlyName.TrimEnd(' ');
					id.SerialNo		= id.SerialNo.TrimEnd(')');
					success			= true;
				}
			}
			// Fallback form using the last '#'. If neither form matches, both fields keep the
			// whole key name and false is returned.
			if (!success)
			{
				int pos = deviceKeyName.LastIndexOf('#');
				if (pos >= 0)
				{
					id.FriendlyName	= deviceKeyName;
					id.SerialNo		= deviceKeyName.Substring(pos + 1);
					
					id.FriendlyName	= id.FriendlyName.TrimEnd(' ');
					id.SerialNo		= id.SerialNo.TrimEnd(' ');
					success			= true;
				}
			}
			if (success)
			{
				if (id.FriendlyName.Length == 0)
					unexpectedText = true;
				if (id.SerialNo.Length == 0)
					unexpectedText = true;
				
				int numSerial = -1;
				// A non-numeric or empty serial only triggers the warning; success stays true and
				// the text serial is still used.
				if (!Int32.TryParse(id.SerialNo, out numSerial))
					unexpectedText = true;
				
			}
			else
			{
				unexpectedText = true;
			}
			if (unexpectedText)
			{
				string text = "WMC device enumeration: "
					+ "Unexpected registry key name in\n  " + regKeyMceUpnpDevices
					+ "\n  "
					+ "\n  Key name:     \t" + deviceKeyName
					+ "\n  -> use\n  Friendly name:\t" + id.FriendlyName
					+ "\n  Serial number:\t" + id.SerialNo;
				SetEventLog(text, EventId.MceDeviceDetectionError, EventLogEntryType.Warning);
			}
			
			return success;
		}

		/// <summary>
		/// Reads every subkey under the Media Center allowed UPnP tuner key into a new list. A
		/// missing root key gives an empty list and still counts as success.
		/// </summary>
		private bool MceFindPbdaIpDevices(ref TomaList netstreamDevices)
		{
			bool success = true;

			TomaList allDevices = new TomaList();
			try
			{
				RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(regKeyMceUpnpDevices);
				if (rootKey != null)
				{
					string[] keyNames = rootKey.GetSubKeyNames();
					foreach (string keyName in keyNames)
					{
						RegistryKey deviceKey = rootKey.OpenSubKey(keyName);
						TomaId id = MceGetDevice(keyName, ref deviceKey);
						// A subkey that cannot be opened yields a null key; MceGetDevice logs the
						// resulting exception, and the entry is still added.
						deviceKey?.Close();
						id.Dump();

						allDevices.Add(id);	// add to ALL device list (we do not always add to the TomaDevices list)
					}
					rootKey.Close();
				}
			}
			catch (Exception e)
			{
				SetExceptionEventLog(e, EventLogEntryType.Error);
				success = false;
			}
			if (success)
			{
				netstreamDevices = allDevices;
			}

			return success;
		}

		/// <summary>
		/// Writes the new IP into the Host value of every registry entry whose parsed serial
		/// matches newId.
		/// </summary>
		private void MceUpdateIpAddresses(TomaId newId)
		{
			try
			{
				RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(regKeyMceUpnpDevices, true);
				string[] keyNames = rootKey.GetSubKeyNames();
				foreach (string keyName in keyNames)
				{
					RegistryKey deviceKey = rootKey.OpenSubKey(keyName, true);
					TomaId id = MceGetDevice(keyName, ref deviceKey);
					if (newId.SerialNo == id.SerialNo)
						deviceKey.SetValue("Host", newId.IP);
				}
			}
			catch (Exception e)
			{
				SetExceptionEventLog(e, EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// Reuses one Process object to stop and then start the ehRecvr service through net.exe.
		/// </summary>
		private void MceRestartEhrecvr()
		{
			try
			{
				string systemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);

				Process p = new Process();
				p.StartInfo.FileName				= Path.Combine(systemPath, "net.exe");
				p.StartInfo.WorkingDirectory		= systemPath;
				p.StartInfo.Arguments				= "stop ehRecvr";
				p.StartInfo.RedirectStandardOutput	= true;
				p.StartInfo.UseShellExecute			= false;
				p.StartInfo.CreateNoWindow			= true;
				p.Start();
				// Reading redirected output to the end before WaitForExit keeps the child from
				// blocking on a full output pipe.
				p.StandardOutput.ReadToEnd();
				p.WaitForExit();

				p.StartInfo.Arguments = "start ehRecvr";
				p.Start();
				p.StandardOutput.ReadToEnd();
				p.WaitForExit();
			}
			catch (Exception e)
			{
				SetExceptionEventLog(e, EventLogEntryType.Error);
			}

		}

		/// <summary>
		/// Treats Media Center as running when a process named ehshell exists, compared
		/// case-insensitively.
		/// </summary>
		private bool MceIsRunning()
		{
			Process[] procList = Process.GetProcesses();

			foreach (Process proc in procList)
			{
				if (proc.ProcessName.ToLower() == "ehshell")
				{
					return true;
				}
			}
			return false;
		}



		private static Guid	guidDigitalReceiver	= new Guid("{FD0A5AF4-B41D-11D2-9C95-00C04F7971E0}");
		private static Guid	guidDigitalTuner	= new Guid("{71985F48-1CA1-11D3-9CC8-00C04F7971E0}");
		private static Guid	guidAnalogTuner		= new Guid("{A799A800-A46D-11D0-A18C-00A02401DCD4}");
		private static string regKeyDShowDigitalReceivers = "SOFTWARE\\Classes\\CLSID\\{FD0A5AF4-B41D-11D2-9C95-00C04F7971E0}\\Instance"; 
		private static string regKeyDShowDigitalTuners    = "SOFTWARE\\Classes\\CLSID\\{71985F48-1CA1-11D3-9CC8-00C04F7971E0}\\Instance"; 
		/// <summary>
		/// Selects which of the two DirectShow instance registry keys an operation works on.
		/// </summary>
		private enum FilterType
		{
			Receiver,
			Tuner
		}
		/// <summary>
		/// Opens each filter instance subkey of the chosen category and reads its FriendlyName
		/// without using it; errors are only logged.
		/// </summary>
		private void EnumDirectShowFilters(FilterType type)
		{
			try
			{
				RegistryKey rootKey = null;
				switch (type)
				{
					case FilterType.Receiver:
						rootKey = Registry.LocalMachine.OpenSubKey(regKeyDShowDigitalReceivers);
						break;
					case FilterType.Tuner:
						rootKey = Registry.LocalMachine.OpenSubKey(regKeyDShowDigitalTuners);
						break;
				}
				if (rootKey != null)
				{
					string[] keyNames = rootKey.GetSubKeyNames();
					foreach (string keyName in keyNames)
					{
						RegistryKey deviceKey = rootKey.OpenSubKey(keyName);
						string friendlyName = deviceKey.GetValue("FriendlyName", "").ToString();
						deviceKey.Close();
					}
					rootKey.Close();
				}
			}
			catch (Exception e)
			{
				SetExceptionEventLog(e, EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// Removes every DirectShow filter instance of the chosen category whose FriendlyName
		/// contains TomaId.DeviceName, so the next PBDA discovery can register them again.
		/// </summary>
		private void DeleteDirectShowFilters(FilterType type)
		{
			string search;
			switch (type)
			{
				case FilterType.Receiver:
					search = regKeyDShowDigitalReceivers;
					break;
				case FilterType.Tuner:
					search = regKeyDShowDigitalTuners;
					break;
				default:
					return;
			}
			try
			{
				// Full control on the instance key is needed because subkeys are deleted from it.
				RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(search,
					RegistryKeyPermissionCheck.ReadWriteSubTree,
					System.Security.AccessControl.RegistryRights.FullControl);
				if (rootKey != null)
				{
					string[] keyNames = rootKey.GetSubKeyNames();
					foreach (string keyName in keyNames)
					{
						RegistryKey deviceKey = rootKey.OpenSubKey(keyName, true);
						string friendlyName = deviceKey.GetValue("FriendlyName", "").ToString();
						// The subkey handle is closed before DeleteSubKey removes that key; a
						// failed delete is logged and the loop goes on to the next subkey.
						deviceKey.Close();
						if (friendlyName.Contains(TomaId.DeviceName))
						{
							try
							{
								rootKey.DeleteSubKey(keyName);
							}
							catch (Exception e)
							{
								SetExceptionEventLog(e, EventLogEntryType.Information);
							}
						}
					}
					rootKey.Close();
				}
			}
			catch (Exception e)
			{
				SetExceptionEventLog(e, EventLogEntryType.Information);
			}
		}

		/// <summary>
		/// Keeps only devices whose UPC contains the fixed marker text.
		/// </summary>
		private bool IsToma(UPnPDevice device)
		{
			string upc = device.UPC;
			return upc.Contains("0FD9-");
		}

		/// <summary>
		/// Runs ehprivjob.exe from the Media Center directory with the PBDA discovery switches and
		/// blocks until it exits. It does nothing when that directory does not exist.
		/// </summary>
		public void MceRunPbdaDiscovery()
		{
			if (IsMceInstalled())
			{
				bool isMceRunning = MceIsRunning();
				SetEventLog("Run PBDA Discovery", EventId.RunPbdaDiscovery, EventLogEntryType.Information, !isMceRunning);

				string dir = MceGetDirectory();
				Process p = new Process();
				p.StartInfo.FileName				= Path.Combine(dir, "ehprivjob.exe");
				p.StartInfo.WorkingDirectory		= dir;
				p.StartInfo.Arguments				= "/PBDADiscovery /ex /v";
				p.StartInfo.RedirectStandardOutput	= true;
				p.StartInfo.UseShellExecute			= false;
				p.StartInfo.CreateNoWindow			= true;
				p.Start();
				p.StandardOutput.ReadToEnd();
				p.WaitForExit();
			}
		}

		/// <summary>
		/// The Media Center directory is the ehome folder under the windir environment path.
		/// </summary>
		private static string MceGetDirectory()
		{
			string windowsPath	= Environment.GetEnvironmentVariable("windir");
			string dir			= Path.Combine(windowsPath, "ehome");
			return dir;
		}

		/// <summary>
		/// Only checks that the ehome directory exists; no executable is checked for.
		/// </summary>
		private static bool IsMceInstalled()
		{
			string dir = MceGetDirectory();
			if (Directory.Exists(dir))
				return true;
			return false;
		}
	}
}
