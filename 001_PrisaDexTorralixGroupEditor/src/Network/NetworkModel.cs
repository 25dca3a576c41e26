namespace PrisaDex.TorralixGroupEditor.Network
{
	/// <summary>
	/// Camera (0) is the kind that the device plugin serves; a TorralixSource is a plain remote
	/// TORRALIX source, whose address goes to NetworkIps.
	/// </summary>
	public enum NetworkDeviceType
	{
		Camera,
		TorralixSource
	}

	public sealed class NetworkDevice
	{
		public NetworkDeviceType DeviceType { get; set; }

		/// <summary>
		/// True for the kinds that the device plugin serves.
		/// </summary>
		public bool IsHx1Source => this.DeviceType == NetworkDeviceType.Camera;
	}

	/// <summary>
	/// A remote source: a device that the plugin serves, or a plain remote TORRALIX source.
	/// </summary>
	public sealed class NetworkModel : BaseModel
	{
		private string deviceIp;

		public NetworkModel()
			: this(string.Empty, string.Empty, string.Empty, NetworkDeviceType.Camera, false, null)
		{
		}

		public NetworkModel(string ip, string deviceName, string deviceChannel, NetworkDeviceType deviceType, bool useSecurity, string encodedIp)
		{
			this.deviceIp = ip;
			this.DeviceName = deviceName;
			this.DeviceChannel = deviceChannel;
			this.Device = new NetworkDevice { DeviceType = deviceType };
			this.UseSecureConnection = new ObservableValue<bool>(useSecurity);
			this.EncodedDeviceIp = encodedIp;
		}

		/// <summary>
		/// The readable address. Changing it drops the encoded address, which was made from the old one.
		/// </summary>
		public string DeviceIp
		{
			get { return this.deviceIp; }
			set
			{
				if (value != this.deviceIp)
				{
					this.EncodedDeviceIp = null;
				}

				this.deviceIp = value;
			}
		}

		public string DeviceName { get; set; }

		public string DeviceChannel { get; set; }

		public NetworkDevice Device { get; }

		public ObservableValue<bool> UseSecureConnection { get; }

		public string EncodedDeviceIp { get; private set; }

		/// <summary>
		/// The address that is saved: the encoded one for a secure source that has one, else DeviceIp.
		/// </summary>
		public string Ip => this.UseSecureConnection.Value && !string.IsNullOrEmpty(this.EncodedDeviceIp) ? this.EncodedDeviceIp : this.DeviceIp;

		public override object Clone()
		{
			return new NetworkModel(this.DeviceIp, this.DeviceName, this.DeviceChannel, this.Device.DeviceType, this.UseSecureConnection.Value, this.EncodedDeviceIp);
		}
	}
}
