using System;


namespace Obvoto.EyeTVNetstream
{
	/// <summary>
	/// Runs the detection once and prints what changed.
	/// </summary>
	class Program
	{
		static void Main()
		{
			TomaDeviceDiscovery.MceChangedDevice change = new TomaDeviceDiscovery().UpdateNetstreamDeviceList(true);
			Console.WriteLine(change.Reason);
			Console.WriteLine(change.ChangedDevice.Dump());
		}
	}
}
