using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PrisaDex.TorralixGroupEditor.Serialization
{
	/// <summary>
	/// The TORRALIX config file, torralix-config.v1.json, which the launcher reads and writes too. Each
	/// setting sits at its path under "torralix", and one missing from the file reads as null. Save
	/// writes the settings back and keeps every other key of the file.
	/// </summary>
	public sealed class TorralixConfig
	{
		private readonly JObject root;
		private readonly List<Action> writers = new List<Action>();

		public TorralixConfig()
		{
			// The editor's files go into this folder, so it has to exist before any of them is written.
			Directory.CreateDirectory(Constants.TORRALIX_FOLDER);
			this.root = File.Exists(Constants.CONFIG_PATH) ? JObject.Parse(File.ReadAllText(Constants.CONFIG_PATH)) : new JObject();

			this.GroupsSend = this.bind<string>("groups.send");
			this.GroupsRecv = this.bind<string>("groups.recv");
			this.NetworkIps = this.bind<string>("network.ips");
			this.NetworkDiscovery = this.bind<string>("network.discovery");
			this.Proxy = this.bind<string>("proxy");
			this.MulticastSendNetmask = this.bind<string>("multicast.send.netmask");
			this.MulticastSendNetPrefix = this.bind<string>("multicast.send.netprefix");
			this.MulticastSendEnabled = this.bind<bool?>("multicast.send.enabled");
			this.MulticastSendTtl = this.bind<int?>("multicast.send.ttl");
			this.UdpRecvEnabled = this.bind<bool?>("udp.recv.enabled");
			this.TcpRecvEnabled = this.bind<bool?>("tcp.recv.enabled");
			this.UnicastRecvEnabled = this.bind<bool?>("unicast.recv.enabled");
			this.PreferredAdapters = this.bind("adapters.preferred", new string[0]);
		}

		public ObservableValue<string> GroupsSend { get; }

		public ObservableValue<string> GroupsRecv { get; }

		public ObservableValue<string> NetworkIps { get; }

		public ObservableValue<string> NetworkDiscovery { get; }

		public ObservableValue<string> Proxy { get; }

		public ObservableValue<string> MulticastSendNetmask { get; }

		public ObservableValue<string> MulticastSendNetPrefix { get; }

		public ObservableValue<bool?> MulticastSendEnabled { get; }

		public ObservableValue<int?> MulticastSendTtl { get; }

		public ObservableValue<bool?> UdpRecvEnabled { get; }

		public ObservableValue<bool?> TcpRecvEnabled { get; }

		public ObservableValue<bool?> UnicastRecvEnabled { get; }

		public ObservableValue<string[]> PreferredAdapters { get; }

		public void Save()
		{
			this.writers.ForEach(write => write());
			File.WriteAllText(Constants.CONFIG_PATH, this.root.ToString());
		}

		/// <summary>
		/// Reads the setting at path, or fallback when the file has none, and has Save write it back.
		/// </summary>
		private ObservableValue<T> bind<T>(string path, T fallback = default(T))
		{
			string fullPath = "torralix." + path;
			JToken token = this.root.SelectToken(fullPath);
			string[] keys = fullPath.Split('.');
			var setting = new ObservableValue<T>(token == null || token.Type == JTokenType.Null ? fallback : token.ToObject<T>());

			this.writers.Add(() =>
			{
				JObject parent = this.root;
				foreach (string key in keys.Take(keys.Length - 1))
				{
					parent = parent[key] as JObject ?? (JObject) (parent[key] = new JObject());
				}

				parent[keys.Last()] = setting.Value == null ? JValue.CreateNull() : JToken.FromObject(setting.Value);
			});
			return setting;
		}
	}
}
