// Stand-in for Windows' UPnP device finder (UPNPLib): reads UPnP device descriptions from a folder instead of searching the network.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;


namespace UPNPLib
{
	/// <summary>
	/// Finds devices by type. In place of an SSDP search of the network it reads UPnP device description
	/// documents, one file for each device on the network, from the folder named by UPNP_DEVICE_DIR.
	/// </summary>
	public class UPnPDeviceFinderClass
	{
		internal static readonly XNamespace DeviceNamespace = "urn:schemas-upnp-org:device-1-0";

		/// <summary>
		/// Returns every device, root or embedded, whose deviceType equals typeUri. Throws when UPNP_DEVICE_DIR
		/// is unset or its folder is missing, as the finder fails when it cannot search.
		/// </summary>
		public IUPnPDevices FindByType(string typeUri, int flags)
		{
			UPnPDevices devices = new UPnPDevices();
			foreach (string file in Directory.GetFiles(Environment.GetEnvironmentVariable("UPNP_DEVICE_DIR"), "*.xml"))
			{
				foreach (XElement device in XDocument.Load(file).Descendants(DeviceNamespace + "device"))
				{
					if (UPnPDevice.Property(device, "deviceType") == typeUri)
					{
						devices.Add(new UPnPDevice(device));
					}
				}
			}
			return devices;
		}
	}

	/// <summary>
	/// The devices that a search found.
	/// </summary>
	public interface IUPnPDevices : IEnumerable
	{
	}

	class UPnPDevices : List<UPnPDevice>, IUPnPDevices
	{
	}

	/// <summary>
	/// One device of a description document. Each property is "" where its element is absent.
	/// </summary>
	public class UPnPDevice
	{
		public string FriendlyName		{ get; }
		public string SerialNumber		{ get; }
		public string UniqueDeviceName	{ get; }
		public string PresentationURL	{ get; }
		public string UPC				{ get; }

		internal UPnPDevice(XElement device)
		{
			FriendlyName		= Property(device, "friendlyName");
			SerialNumber		= Property(device, "serialNumber");
			UniqueDeviceName	= Property(device, "UDN");
			PresentationURL		= Property(device, "presentationURL");
			UPC					= Property(device, "UPC");
		}

		internal static string Property(XElement device, string name)
		{
			return (string)device.Element(UPnPDeviceFinderClass.DeviceNamespace + name) ?? "";
		}
	}
}
