using System.Globalization;
using System.Linq;

namespace PrisaDex.TorralixGroupEditor
{
	/// <summary>
	/// The multicast sending settings, as the Advanced tab edits them.
	/// </summary>
	public sealed class MulticastData
	{
		public ObservableValue<string> TTL { get; } = new ObservableValue<string>();

		public ObservableValue<string> NetMask { get; } = new ObservableValue<string>();

		public ObservableValue<string> NetPrefix { get; } = new ObservableValue<string>();

		public ObservableValue<bool> IsEnabled { get; } = new ObservableValue<bool>();

		/// <summary>
		/// The prefix and the mask are dotted IPv4 addresses and the TTL a whole number from 1 to 255.
		/// </summary>
		public bool IsValid => isDottedIpV4(this.NetPrefix.Value) && isDottedIpV4(this.NetMask.Value)
			&& int.TryParse(this.TTL.Value, out int ttl) && ttl >= 1 && ttl <= 255;

		private static bool isDottedIpV4(string text)
		{
			string[] parts = text?.Split('.');
			return parts?.Length == 4 && parts.All(part => byte.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out byte _));
		}
	}
}
