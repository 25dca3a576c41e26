using System;
using System.IO;

namespace PrisaDex.TorralixGroupEditor
{
	/// <summary>
	/// The files that the editor keeps in the TORRALIX folder under %AllUsersProfile%, which it shares
	/// with the launcher.
	/// </summary>
	public static class Constants
	{
		public static readonly string TORRALIX_FOLDER = Path.Combine(Environment.GetEnvironmentVariable("AllUsersProfile"), "TORRALIX");

		/// <summary>
		/// The TORRALIX config, JSON that the launcher reads and writes too.
		/// </summary>
		public static readonly string CONFIG_PATH = Path.Combine(TORRALIX_FOLDER, "torralix-config.v1.json");

		/// <summary>
		/// The memos of the groups and of the remote sources that are not the device plugin's.
		/// </summary>
		public static readonly string MEMO_CONFIG_PATH = Path.Combine(TORRALIX_FOLDER, "MemoConfig.xml");

		/// <summary>
		/// The device plugin's JSON, whose "Sources" object holds its remote devices.
		/// </summary>
		public static readonly string PLUGIN_CONFIG_PATH = Path.Combine(TORRALIX_FOLDER, "PluginConfig.json");
	}
}
