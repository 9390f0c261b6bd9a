using System;
using System.Collections.Generic;
using System.Net;


namespace Obvoto.EyeTVNetstream
{
	/// <summary>
	/// A list of tuners, compared with another list after both are sorted by IP.
	/// </summary>
	class TomaList : List<TomaId>
	{
		/// <summary>
		/// Sorts in numeric address order. Entries without an IP come first.
		/// </summary>
		public void SortByIpAddress()
		{
			Sort(delegate(TomaId a, TomaId b)
			{
				return String.CompareOrdinal(IpSortKey(a), IpSortKey(b));
			});
		}

		private static string IpSortKey(TomaId id)
		{
			if (id.IP.Length == 0)
				return "";
			byte[] address = IPAddress.Parse(id.IP).GetAddressBytes();
			return address.Length.ToString("D2") + BitConverter.ToString(address);
		}

		/// <summary>
		/// True when both lists have the same count and the entries at each place have the same
		/// four fields.
		/// </summary>
		public bool Equals(ref TomaList other)
		{
			if (Count != other.Count)
				return false;
			for (int i = 0; i < Count; i++)
			{
				if ((this[i].FriendlyName != other[i].FriendlyName) || (this[i].SerialNo != other[i].SerialNo)
					|| (this[i].UDN != other[i].UDN) || (this[i].IP != other[i].IP))
					return false;
			}
			return true;
		}

		public bool IsDeviceInList(TomaId device)
		{
			return Exists(id => id.UDN == device.UDN);
		}

		/// <summary>
		/// The entry with the device's UDN, else a new empty TomaId.
		/// </summary>
		public TomaId GetDeviceByUdn(TomaId device)
		{
			return Find(id => id.UDN == device.UDN) ?? new TomaId();
		}

		public string Dump()
		{
			string text = "";
			foreach (TomaId id in this)
			{
				text += id.Dump() + "\n";
			}
			return text;
		}
	}
}
