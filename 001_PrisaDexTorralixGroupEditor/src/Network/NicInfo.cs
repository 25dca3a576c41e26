using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace PrisaDex.TorralixGroupEditor.Network
{
	/// <summary>
	/// The network interfaces that network interface filtering offers.
	/// </summary>
	public static class NicInfo
	{
		/// <summary>
		/// The interfaces that are up and have an IPv4 address. Linux reports its loopback as Unknown
		/// rather than Up, so loopback counts as up.
		/// </summary>
		public static readonly List<NetworkInterface> _NetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces()
			.Where(nic => (nic.OperationalStatus == OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
				&& ipV4Addresses(nic).Any())
			.ToList();

		/// <summary>
		/// "Any Network Interface", then the names of _NetworkInterfaces in the same order.
		/// </summary>
		public static readonly List<string> _InterfaceNames = new[] { "Any Network Interface" }
			.Concat(_NetworkInterfaces.Select(nic => nic.Name))
			.ToList();

		/// <summary>
		/// The interface of _NetworkInterfaces that holds ip, or null.
		/// </summary>
		public static NetworkInterface GetInterfaceFromIp(string ip)
		{
			return _NetworkInterfaces.FirstOrDefault(nic => ipV4Addresses(nic).Any(address => address.ToString() == ip));
		}

		public static IPAddress GetIpV4Address(string name)
		{
			return ipV4Addresses(_NetworkInterfaces.First(nic => nic.Name == name)).First();
		}

		private static IEnumerable<IPAddress> ipV4Addresses(NetworkInterface nic)
		{
			return nic.GetIPProperties().UnicastAddresses
				.Select(unicast => unicast.Address)
				.Where(address => address.AddressFamily == AddressFamily.InterNetwork);
		}
	}
}
