/*
 * Runs the detection against a fake network, registry, event log and Media Center, then checks the
 * change it reports and its side effects. The static constructor sets the environment once, before
 * any registry or event log use. The instance constructor rebuilds the per-test state, and the
 * helpers write Media Center entries, filter keys and device description files that the detection
 * then reads. A fake ehprivjob.exe leaves a mark file, so a test can tell whether and how
 * discovery ran.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]


namespace Obvoto.EyeTVNetstream
{
	/// <summary>
	/// Runs TomaDeviceDiscovery on a registry folder, an event log folder, a device folder and a
	/// windir of its own, in the build's output folder. Media Center is not running unless a test
	/// starts an ehshell. The registry folder stays between tests, since Mono holds open keys.
	/// </summary>
	public class TomaDeviceDiscoveryTests
	{
		/// <summary>
		/// Each subkey is one Media Center entry, named "Name (serial)" or "Name#n", with DeviceUDN
		/// and Host values.
		/// </summary>
		const string MceKey			= "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Media Center\\Service\\ehPrivJob\\AllowedTestUPnPTunerDevices";
		/// <summary>
		/// Instance subkeys with a FriendlyName value; the tests expect only the one whose name
		/// contains "Toma" to be deleted.
		/// </summary>
		const string ReceiverKey	= "SOFTWARE\\Classes\\CLSID\\{FD0A5AF4-B41D-11D2-9C95-00C04F7971E0}\\Instance";
		const string Pbda			= "urn:schemas-microsoft-com:device:tv:pbda:1";

		static readonly string Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "run");
		static readonly string Devices = Path.Combine(Root, "network");
		static readonly string EventLogDir = Path.Combine(Root, "eventlog");
		/// <summary>
		/// Written only by the fake ehprivjob.exe, so its existence means discovery ran.
		/// </summary>
		static readonly string DiscoveryMark = Path.Combine(Root, "discovery-ran");

		/// <summary>
		/// Environment variables are set here, once, because the registry and event log paths must
		/// be fixed before their first use.
		/// </summary>
		static TomaDeviceDiscoveryTests()
		{
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventLogDir);
			Environment.SetEnvironmentVariable("windir", Root);
			string ehprivjob = Path.Combine(Root, "ehome", "ehprivjob.exe");
			Directory.CreateDirectory(Path.GetDirectoryName(ehprivjob));
			// The script prints many lines, then writes its own arguments to the mark file.
			File.WriteAllText(ehprivjob, "#!/bin/sh\nseq 100000\necho \"$*\" > '" + DiscoveryMark + "'\n");
			// WaitForExit ensures the script is executable before any test can run it.
			Process.Start("chmod", "+x " + ehprivjob).WaitForExit();
		}

		public TomaDeviceDiscoveryTests()
		{
			// Passing false avoids an exception when SOFTWARE does not exist yet.
			Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
			foreach (string dir in new string[] { Devices, EventLogDir })
			{
				if (Directory.Exists(dir))
					Directory.Delete(dir, true);
				Directory.CreateDirectory(dir);
			}
			// File.Delete does not throw for a missing file.
			File.Delete(DiscoveryMark);
			// Reset here because one test clears UPNP_DEVICE_DIR.
			Environment.SetEnvironmentVariable("UPNP_DEVICE_DIR", Devices);
			AddFilter("Toma", "Toma Tuner");
			AddFilter("Other", "Other Vendor Tuner");
		}

		static void AddFilter(string key, string friendlyName)
		{
			Registry.LocalMachine.CreateSubKey(ReceiverKey + "\\" + key).SetValue("FriendlyName", friendlyName);
		}

		static void AddMceEntry(string keyName, string udn, string host)
		{
			RegistryKey key = Registry.LocalMachine.CreateSubKey(MceKey + "\\" + keyName);
			key.SetValue("DeviceUDN", udn);
			key.SetValue("Host", host);
		}

		/// <summary>
		/// Elements carry no namespace; AnnounceDevice's root sets the default namespace they
		/// inherit. An embedded device goes inside deviceList, where the search still finds it.
		/// </summary>
		static string Device(string type, string udn, string upc, string url, string embedded = "")
		{
			return "<device><deviceType>" + type + "</deviceType><friendlyName>Tuner " + udn + "</friendlyName>"
				+ "<UDN>" + udn + "</UDN><UPC>" + upc + "</UPC><presentationURL>" + url + "</presentationURL>"
				+ "<deviceList>" + embedded + "</deviceList></device>";
		}

		static void AnnounceDevice(string file, string device)
		{
			File.WriteAllText(Path.Combine(Devices, file), "<root xmlns=\"urn:schemas-upnp-org:device-1-0\">" + device + "</root>");
		}

		static void AnnounceTuner(string udn, string ip)
		{
			AnnounceDevice(udn + ".xml", Device(Pbda, udn, "0FD9-1", "http://" + ip + "/"));
		}

		static bool FilterExists(string key)
		{
			return Registry.LocalMachine.OpenSubKey(ReceiverKey + "\\" + key) != null;
		}

		static TomaDeviceDiscovery.MceDeviceChange Detect(out TomaId changedDevice)
		{
			// The 30-second limit makes a hanging detection fail instead of blocking the run.
			Task<TomaDeviceDiscovery.MceChangedDevice> run = Task.Run(() => new TomaDeviceDiscovery().UpdateNetstreamDeviceList(false));
			Assert.True(run.Wait(30000), "detection hangs");
			TomaDeviceDiscovery.MceChangedDevice change = run.Result;
			changedDevice = change.ChangedDevice;
			return change.Reason;
		}

		[Fact]
		public void NewTunerIsAddedFiltersClearedAndDiscoveryRun()
		{
			AnnounceTuner("uuid:a", "127.0.0.1");

			TomaId changed;
			// The tuner has no Media Center entry, so it is added: the Toma filter is deleted, the
			// other filter is kept, and discovery runs.
			Assert.Equal(TomaDeviceDiscovery.MceDeviceChange.MceDeviceAdded, Detect(out changed));
			Assert.Equal("uuid:a", changed.UDN);
			Assert.False(FilterExists("Toma"));
			Assert.True(FilterExists("Other"));
			Assert.Equal("/PBDADiscovery /ex /v", File.ReadAllText(DiscoveryMark).Trim());
			string log = "";
			foreach (string entry in Directory.GetFiles(EventLogDir, "*.log", SearchOption.AllDirectories))
				log += File.ReadAllText(entry);
			Assert.Contains("A device was added to WMC", log);
		}

		[Fact]
		public void RootEntryMissingFromUpnpIsRemovedButTunerEntryIsNot()
		{
			// The "#2" child entry's UDN is never announced, yet it yields no change, because
			// child entries are not compared.
			AddMceEntry("Tuner (1)", "uuid:a", "127.0.0.1");
			AddMceEntry("Tuner (1)#2", "uuid:a-tuner", "127.0.0.1");
			AnnounceTuner("uuid:a", "127.0.0.1");

			TomaId changed;
			Assert.Equal(TomaDeviceDiscovery.MceDeviceChange.NoChange, Detect(out changed));
			Assert.True(FilterExists("Toma"));
			Assert.False(File.Exists(DiscoveryMark));

			// Once the announcement is gone, the root entry counts as removed; the filter is
			// cleared, but discovery does not run.
			File.Delete(Path.Combine(Devices, "uuid:a.xml"));
			Assert.Equal(TomaDeviceDiscovery.MceDeviceChange.MceDeviceRemoved, Detect(out changed));
			Assert.Equal("uuid:a", changed.UDN);
			Assert.False(FilterExists("Toma"));
			Assert.False(File.Exists(DiscoveryMark));
		}

		[Fact]
		public void MovedTunerIsAnIpChange()
		{
			// Same UDN, but a different host, so the change is an IP change: the filter is kept,
			// and discovery runs.
			AddMceEntry("Tuner (1)", "uuid:a", "127.0.0.9");
			AnnounceTuner("uuid:a", "127.0.0.1");

			TomaId changed;
			Assert.Equal(TomaDeviceDiscovery.MceDeviceChange.MceDeviceIpChanged, Detect(out changed));
			Assert.Equal("127.0.0.1", changed.IP);
			Assert.True(FilterExists("Toma"));
			Assert.True(File.Exists(DiscoveryMark));
		}

		[Fact]
		public void NothingIsDeletedOrRunWhileMediaCenterRuns()
		{
			string ehshell = Path.Combine(Root, "ehshell");
			// A running process named ehshell makes Media Center look active.
			File.Copy("/bin/sleep", ehshell, true);
			Process mediaCenter = Process.Start(ehshell, "60");
			try
			{
				AnnounceTuner("uuid:a", "127.0.0.1");

				TomaId changed;
				// The change is still reported, but nothing is deleted and discovery does not run.
				Assert.Equal(TomaDeviceDiscovery.MceDeviceChange.MceDeviceAdded, Detect(out changed));
				Assert.True(FilterExists("Toma"));
				Assert.False(File.Exists(DiscoveryMark));
			}
			finally
			{
				mediaCenter.Kill();
				mediaCenter.WaitForExit();
			}
		}

		[Fact]
		public void MediaCenterKeyNamesAndHostsAreParsed()
		{
			TomaDeviceDiscovery discovery = new TomaDeviceDiscovery();
			TomaId id = new TomaId();
			// "Name (123)" splits into name and serial; "Name#123" keeps the whole key as
			// FriendlyName; "Name" returns false and becomes the serial.
			Assert.True(discovery.MceGetDevice_ParseSerialFromKeyname("Name (123)", ref id));
			Assert.Equal("Name", id.FriendlyName);
			Assert.Equal("123", id.SerialNo);
			Assert.True(discovery.MceGetDevice_ParseSerialFromKeyname("Name#123", ref id));
			Assert.Equal("Name#123", id.FriendlyName);
			Assert.Equal("123", id.SerialNo);
			Assert.False(discovery.MceGetDevice_ParseSerialFromKeyname("Name", ref id));
			Assert.Equal("Name", id.SerialNo);

			// A host that is not an IP address leaves IP empty.
			AddMceEntry("Tuner (1)", "uuid:a", "tuner.local");
			RegistryKey key = Registry.LocalMachine.OpenSubKey(MceKey + "\\Tuner (1)");
			id = discovery.MceGetDevice("Tuner (1)", ref key);
			Assert.Equal("uuid:a", id.UDN);
			Assert.Equal("", id.IP);
		}

		[Fact]
		public void UpnpFindsThisMakersTunersOnly()
		{
			AnnounceTuner("uuid:a", "127.0.0.1");
			// The PBDA device embedded in the gateway is found, while other.xml is left out
			// because of its UPC.
			AnnounceDevice("gateway.xml", Device("urn:schemas-upnp-org:device:InternetGatewayDevice:1", "uuid:g", "0FD9-9", "http://127.0.0.3/",
				Device(Pbda, "uuid:b", "0FD9-2", "http://127.0.0.2/")));
			AnnounceDevice("other.xml", Device(Pbda, "uuid:o", "1234-1", "http://127.0.0.4/"));

			TomaDeviceDiscovery discovery = new TomaDeviceDiscovery();
			TomaList found = new TomaList();
			Assert.True(discovery.UPnpFindNetstreamDevices(ref found));
			// Sorted because the order of the files is not defined.
			found.SortByIpAddress();
			Assert.Equal(new string[] { "uuid:a", "uuid:b" }, found.ConvertAll(id => id.UDN));
			Assert.Equal(new string[] { "127.0.0.1", "127.0.0.2" }, found.ConvertAll(id => id.IP));

			AnnounceDevice("named.xml", Device(Pbda, "uuid:n", "0FD9-3", "http://tuner.local/"));
			Assert.True(discovery.UPnpFindNetstreamDevices(ref found));
			Assert.Equal("", found.Find(id => id.UDN == "uuid:n").IP);

			// With the folder unset, the search throws; the method returns false and leaves the
			// caller's list reference unchanged.
			Environment.SetEnvironmentVariable("UPNP_DEVICE_DIR", null);
			TomaList given = found;
			Assert.False(discovery.UPnpFindNetstreamDevices(ref found));
			Assert.Same(given, found);
		}
	}
}
