using System;


namespace Obvoto.EyeTVNetstream
{
	/// <summary>
	/// One tuner, as UPnP announces it or as Media Center lists it. Each field is "" until set.
	/// </summary>
	class TomaId
	{
		/// <summary>
		/// The event log source, and the text that marks this maker's DirectShow filter instances by
		/// their FriendlyName.
		/// </summary>
		public const string DeviceName = "Toma";

		public string	FriendlyName	= "";
		public string	SerialNo		= "";
		public string	UDN				= "";
		public string	IP				= "";

		/// <summary>
		/// True for a Media Center tuner entry: its key has the "Name#123" form, and the whole key
		/// stays its FriendlyName.
		/// </summary>
		public bool IsChildDevice()
		{
			return FriendlyName.Contains("#");
		}

		public string Dump()
		{
			return " Friendly name:\t" + FriendlyName
				+ "\n Serial number:\t" + SerialNo
				+ "\n UDN:          \t" + UDN
				+ "\n IP:           \t" + IP;
		}
	}
}
