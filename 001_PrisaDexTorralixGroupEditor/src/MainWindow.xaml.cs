/*
 * Backs a WPF window that edits send and receive group lists, remote network sources, multicast
 * settings, receive mode, adapter filter, proxy and discovery server. The constructor loads three
 * stores in order: the memo XML (group memos and network sources), the plugin JSON's Sources
 * object, and the torralixConfig values. It then binds the window to torralixGroupManager, whose
 * Output, Receive and Network lists the dialogs and delete handlers edit. SaveChanges writes
 * everything back and closes the window, joining group names into a comma list that
 * parseReceiveSendGroupNames reads back, with names that contain commas quoted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Components.UI.Controls;
using Components.UI.WindowedControls;
using Framework.UI;
using PrisaDex.TorralixGroupEditor.Network;
using PrisaDex.TorralixGroupEditor.Serialization;
using Newtonsoft.Json.Linq;

namespace PrisaDex.TorralixGroupEditor
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Persistently stores the contents of the TORRALIX config JSON file.
		/// </summary>
		private readonly TorralixConfig torralixConfig = new TorralixConfig();

		/// <summary>
		/// Used for content manipulation (i.e. Adding/Removing/Editing Send Groups) at run-time.
		/// </summary>
		private readonly TorralixGroupManager torralixGroupManager = new TorralixGroupManager();
		
		/// <summary>
		/// Persistent data
		/// </summary>
		private readonly Dictionary<string, string> memoRecDictionary = new Dictionary<string, string>();
		/// <summary>
		/// Memo text per group name: memoRecDictionary holds receive-group memos and this one
		/// output-group memos. Both are seeded with a Public entry before the memo XML is read.
		/// </summary>
		private readonly Dictionary<string, string> memoSendDictionary = new Dictionary<string, string>();

		/// <summary>
		/// Main Window Constructor
		/// </summary>
		public MainWindow()
		{
			this.InitializeComponent();
			
			// Network Interface Filtering ComboBox - Initialization
            this.NICFilteringComboBox.ItemsSource = NicInfo._InterfaceNames;

			// Any exception during loading is swallowed, so the window still opens. Loading stops
			// at the failing step, and every later step is skipped, including the DataContext
			// binding at the end of initializeData.
			try
			{
				this.initializeData();
			}
			catch
			{
				// This error generally occurs when the TORRALIX config or memo file on the users machine differs from here.
				
				// Forgo loading the persistent data
			}
		}

		/// <summary>
		/// Populates the memo dictionaries with the data stored in the memo XML.
		/// </summary>
		private void initializeMemoData()
		{
			// Public is seeded first so it has a memo even when the XML lacks one; a Public entry
			// in the file overwrites it through the ContainsKey branch below.
			this.memoRecDictionary.Add("Public", "All ungrouped TORRALIX sources");
			this.memoSendDictionary.Add("Public", "All ungrouped TORRALIX sources");

			
			// A missing file is created with empty output, receive and network sections, so
			// SaveChanges can later load it and find each section.
			if (!File.Exists(Constants.MEMO_CONFIG_PATH))
			{
				var root = new XElement("torralix_group_memos");
				root.Add(new XElement("output"));
				root.Add(new XElement("receive"));
				root.Add(new XElement("network"));
				
				XDocument doc = new XDocument(root);
				doc.Save(Constants.MEMO_CONFIG_PATH);
			}
			else
			{
				try
				{
					var doc = XDocument.Load(Constants.MEMO_CONFIG_PATH);
					
					// If the root or output element is missing, output is null and Count() throws,
					// which lands in the outer catch and replaces the file with an empty one.
					var output = doc.Element("torralix_group_memos")?.Element("output")?.Descendants("memo");
					for (int i = 0; i < output.Count(); i++)
					{
						var element = output.ElementAt(i);
						// Missing attributes become empty strings, so a memo without a group
						// attribute is stored under the empty key; a later memo for the same group
						// overwrites the earlier text.
						var group = element.Attribute("group")?.Value ?? String.Empty;
						var text = element.Attribute("text")?.Value ?? String.Empty;

						if (this.memoSendDictionary.ContainsKey(group))
						{
							this.memoSendDictionary[group] = text;
						}
						else
						{
							this.memoSendDictionary.Add(group, text);
						}
					}
				
					var receive = doc.Element("torralix_group_memos")?.Element("receive")?.Descendants("memo");
					for (int i = 0; i < receive.Count(); i++)
					{
						var element = receive.ElementAt(i);
						var group = element.Attribute("group")?.Value ?? String.Empty;
						var text = element.Attribute("text")?.Value ?? String.Empty;

						if (this.memoRecDictionary.ContainsKey(group))
						{
							this.memoRecDictionary[group] = text;
						}
						else
						{
							this.memoRecDictionary.Add(group, text);
						}
					}
					
					// Network entries are read in their own try so a file lacking the network
					// section keeps the group memos already loaded; the null section makes Count()
					// throw into the inner catch, which adds the section and saves.
					try
					{
						var network = doc.Element("torralix_group_memos")?.Element("network")?.Descendants("memo");
						for (int i = 0; i < network.Count(); i++)
						{
							var element = network.ElementAt(i);
							
							bool useSecurity = false;
							var ipAddress = element.Attribute("ip")?.Value ?? string.Empty;
							var displayIpAddress = element.Attribute("display_ip")?.Value ?? string.Empty;
							var deviceName = element.Attribute("device_name")?.Value ?? string.Empty;
							var deviceChannel = element.Attribute("device_channel")?.Value ?? string.Empty;
							// An unparsable device_type gives 0 and an unparsable use_security
							// gives false, since TryParse sets the out value to its default on
							// failure.
							Int32.TryParse((element.Attribute("device_type")?.Value) ?? string.Empty, out int deviceType);
							Boolean.TryParse((element.Attribute("use_security")?.Value) ?? string.Empty, out useSecurity);
							
							// For secure entries the ip attribute is passed both as the device
							// address and as the encoded address; otherwise the encoded address is
							// null.
							var encodedIpAddress = useSecurity ? ipAddress : null;

							torralixGroupManager.NetworkList.Add(new NetworkModel(ipAddress, deviceName, deviceChannel, (NetworkDeviceType) deviceType, useSecurity, encodedIpAddress));
						}
					}
					catch
					{
						// Previous memo config may not have network information included, if so create the element and save it.
						doc.Element("torralix_group_memos").Add(new XElement("network"));
						doc.Save(Constants.MEMO_CONFIG_PATH);
					}
				}
				catch
				{
					// Delete old memo file and create a fresh new one.
					var root = new XElement("torralix_group_memos");
					root.Add(new XElement("output"));
					root.Add(new XElement("receive"));
					root.Add(new XElement("network"));

					var doc = new XDocument(root);
					doc.Save(Constants.MEMO_CONFIG_PATH);
				}
			}
		}

		/// <summary>
		/// Populates the network dictionary with the data stored in the PluginConfig JSON
		/// </summary>
		private void initializeRemoteDeviceConfig()
		{
			if (File.Exists(Constants.PLUGIN_CONFIG_PATH))
			{
				// Only the Sources object is read; if it is absent or not an object, the as-cast
				// gives null and no remote devices are added. Text that is not valid JSON throws
				// to the catch in initializeData.
				var pluginConfig = JObject.Parse(File.ReadAllText(Constants.PLUGIN_CONFIG_PATH))["Sources"] as JObject;

				if (pluginConfig != null)
				{
					foreach (KeyValuePair<string, JToken> nameSourcePair in pluginConfig)
					{
						// Each property of Sources is one device. A value that is not an object
						// leaves sourceObj null, and the first GetValue call after the try throws,
						// so the remaining sources are not loaded.
						var sourceObj = nameSourcePair.Value as JObject;
						int deviceTypeInt = 0;
						try
						{
							// A missing or non-numeric Device_Type makes the cast throw, and the
							// device type stays 0.
							deviceTypeInt = (int) sourceObj.GetValue("Device_Type");
						}
						catch
						{
							// ignored
						}
						
						// Use_Security is compared as text, so either a JSON true (which casts to
						// "True") or the string "true" in any letter case enables it.
						bool useSecurity = String.Equals((String)sourceObj.GetValue("Use_Security"), "true", StringComparison.OrdinalIgnoreCase);
						var ipAddress = (String)sourceObj.GetValue("IP");
						var displayIpAddress = (String)sourceObj.GetValue("Display_IP");
						// Secure sources show Display_IP and keep IP as the encoded address.
						// SaveChanges writes them back the same way, so a load-save cycle keeps
						// both values.
						var serverIp = useSecurity ? displayIpAddress : ipAddress;
						var encodedIpAddress = useSecurity ? ipAddress : null;

						var networkModel = new NetworkModel(serverIp, (String)sourceObj.GetValue("Device_Name"), (String)sourceObj.GetValue("Device_Channel"), (NetworkDeviceType) deviceTypeInt, useSecurity, encodedIpAddress);
						this.torralixGroupManager.NetworkList.Add(networkModel);
					}
				}
			}
		}

		/// <summary>
		/// Required due to the memo being stored in two separate dictionaries.
		/// This function acts as a unification of the memo dictionaries.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		private string memoLookup(string key, GroupType type)
		{
			// Only Output and Receive have memo stores; any other type, or a name without a memo,
			// yields an empty string.
			if (type == GroupType.Output)
			{
				if (this.memoSendDictionary.ContainsKey(key))
				{
					return this.memoSendDictionary[key];
				}
			}
			else if (type == GroupType.Receive)
			{
				if (this.memoRecDictionary.ContainsKey(key))
				{
					return this.memoRecDictionary[key];
				}
			}

			return String.Empty;
		}

		/// <summary>
		/// Splits a group list on commas and honours double quotes. Between entries, commas and
		/// spaces are skipped; a quote opens a name that the next quote closes; any other character
		/// starts a bare name that runs to the next comma, with the comma stored as the closing
		/// character. Example: Public, "A,B",C gives Public, then A,B, then C, the last one added
		/// after the loop. Spaces inside or after a bare name are kept, and an empty pair of quotes
		/// adds nothing.
		/// </summary>
		private List<string> parseReceiveSendGroupNames(string groupNameStr)
		{
			var groupsList = new List<string>();

			string currentGroupName = "";
			char quoteChar = '\0';
			for(int i = 0; i < groupNameStr.Length; i++)
			{
				char c = groupNameStr[i];
				// The branch is taken once a name has started or a quote is open; quoteChar is the
				// character that ends the current name.
				if ((currentGroupName != null && currentGroupName.Length > 0) || quoteChar != '\0')
				{
					if (c == quoteChar)
					{
						// An empty quoted name adds nothing but still closes the quote.
						if (currentGroupName.Length > 0)
						{
							groupsList.Add(currentGroupName);
							currentGroupName = "";
						}
						quoteChar = '\0';
					}
					else
					{
						currentGroupName += c.ToString();
					}
				}
				else
				{
					if (c == ',' || c == ' ') {
						// ignore blank entries
					} else if(c == '\"') {
						quoteChar = c;
					} else {
						currentGroupName += c.ToString();
						quoteChar = ',';
					}
				}
			}
			// A bare last name has no closing comma, and an unclosed quoted name has no closing
			// quote, so whatever text remains is added here.
			if (currentGroupName.Length > 0)
			{
				groupsList.Add(currentGroupName);
			}
			return groupsList;
		}

		/// <summary>
		/// Populates the GUI with properties stored in the TORRALIX config JSON and MemoConfig.xml
		/// </summary>
		private void initializeData()
		{	
			// Memos are loaded first because the group models built below take their memo text
			// from memoLookup.
			this.initializeMemoData();
			// A plugin config that does not parse loads no remote devices, and the rest still loads,
			// so that a save does not write empty groups over the stored ones.
			try
			{
				this.initializeRemoteDeviceConfig();
			}
			catch
			{
				// ignored
			}

			// Handling for receiving TORRALIX Sources via Groups
            if (string.IsNullOrEmpty(this.torralixConfig.GroupsRecv.Value))
			{
				// An empty or missing receive list in the config shows only the Public group with
				// the default memo.
				GroupModel model = new GroupModel("Public", "All ungrouped TORRALIX sources", GroupType.Receive);
				this.torralixGroupManager.ReceiveList.Add(model);
			}
			else
			{	
				// Each parsed name becomes a receive group, in config order, with its memo from
				// the XML or an empty memo.
				this.parseReceiveSendGroupNames(this.torralixConfig.GroupsRecv.Value)?.ForEach(groupName =>
				{
					GroupModel model = new GroupModel(groupName, this.memoLookup(groupName, GroupType.Receive), GroupType.Receive);
					this.torralixGroupManager.ReceiveList.Add(model);
				});
			}
			
			// Handling for sending TORRALIX Sources via Groups
            if (string.IsNullOrEmpty(this.torralixConfig.GroupsSend.Value))
			{
				// Output groups follow the same rules: an empty config value gives Public alone,
				// and otherwise each parsed name is added with its output memo.
				GroupModel model = new GroupModel("Public", "All ungrouped TORRALIX sources", GroupType.Output);
				this.torralixGroupManager.OutputList.Add(model);
			}
			else
			{
				this.parseReceiveSendGroupNames(this.torralixConfig.GroupsSend.Value)?.ForEach(groupName =>
				{
					GroupModel model = new GroupModel(groupName, this.memoLookup(groupName, GroupType.Output), GroupType.Output);
					this.torralixGroupManager.OutputList.Add(model);
				});
			}

			// Multicast Persistent Values - These should always have the standard minimal defaults if they aren't set up properly yet
			this.torralixGroupManager.MulticastData.TTL.Value = this.torralixConfig.MulticastSendTtl.Value != null ? ((int) this.torralixConfig.MulticastSendTtl.Value).ToString() : "1";
			this.torralixGroupManager.MulticastData.NetMask.Value = this.torralixConfig.MulticastSendNetmask.Value ?? "255.255.0.0";
			this.torralixGroupManager.MulticastData.NetPrefix.Value = this.torralixConfig.MulticastSendNetPrefix.Value ?? "239.255.0.0";
			this.torralixGroupManager.MulticastData.IsEnabled.Value = this.torralixConfig.MulticastSendEnabled.Value ?? false;

			// Receive Mode Initialization
			if (this.torralixConfig.UdpRecvEnabled.Value != null && (this.torralixConfig.TcpRecvEnabled.Value != null ||
			    this.torralixConfig.UnicastRecvEnabled.Value != null))
			{
				// Index 0 means all three modes on, 1 UDP only, 2 unicast only, 3 TCP only and 4
				// all off; SaveChanges uses the same mapping in reverse. Any other combination,
				// such as UDP and TCP without unicast, leaves the combo selection unchanged.
				if (this.torralixConfig.UdpRecvEnabled.Value == true && this.torralixConfig.TcpRecvEnabled.Value == true &&
				         this.torralixConfig.UnicastRecvEnabled.Value == true)
				{
					this.ReceiveModeComboBox.SelectedIndex = 0;
				}
				else if (this.torralixConfig.UdpRecvEnabled.Value == true && this.torralixConfig.TcpRecvEnabled.Value == false &&
				         this.torralixConfig.UnicastRecvEnabled.Value == false)
				{
					this.ReceiveModeComboBox.SelectedIndex = 1;
				}
				else if (this.torralixConfig.UdpRecvEnabled.Value == false && this.torralixConfig.TcpRecvEnabled.Value == false &&
				         this.torralixConfig.UnicastRecvEnabled.Value == true)
				{
					this.ReceiveModeComboBox.SelectedIndex = 2;
				}
				else if (this.torralixConfig.UdpRecvEnabled.Value == false && this.torralixConfig.TcpRecvEnabled.Value == true &&
				         this.torralixConfig.UnicastRecvEnabled.Value == false)
				{
					this.ReceiveModeComboBox.SelectedIndex = 3;
				}
				else if (this.torralixConfig.UdpRecvEnabled.Value == false && this.torralixConfig.TcpRecvEnabled.Value == false &&
				         this.torralixConfig.UnicastRecvEnabled.Value == false)
				{
					this.ReceiveModeComboBox.SelectedIndex = 4;
				}
			}
			else
			{
				// An unset UDP flag, or TCP and unicast flags that are both unset, falls back to
				// all modes on.
				this.ReceiveModeComboBox.SelectedIndex = 0;
			}
			
			// The combo holds a single choice, so more than one preferred adapter is shown as
			// filtering unchecked with no selection.
			if(this.torralixConfig.PreferredAdapters.Value.Length > 1)
            {
				this.NICFilteringCheckBox.IsChecked = false;
				this.NICFilteringComboBox.SelectedIndex = -1;
			}
            else if(this.torralixConfig.PreferredAdapters.Value.Length == 0)
            {
				this.NICFilteringCheckBox.IsChecked = false;
				// Index 0 is the any-adapter entry, as the selection handler treats it.
				this.NICFilteringComboBox.SelectedIndex = 0;
			}
			else if(this.torralixConfig.PreferredAdapters.Value.Length == 1)
            {
				// A single adapter address is matched to a current interface. Positions are offset
				// by one because the combo's first entry is the any-adapter item. If no interface
				// has that address, the controls keep their state.
				var iface = NicInfo.GetInterfaceFromIp(this.torralixConfig.PreferredAdapters.Value[0]);
				if(iface != null)
                {
					var selectedIdx = NicInfo._NetworkInterfaces.IndexOf(iface) + 1;
					this.NICFilteringCheckBox.IsChecked = true;
					this.NICFilteringComboBox.SelectedIndex = selectedIdx;
                }
            }
			else
            {
				this.NICFilteringCheckBox.IsChecked = false;
				this.NICFilteringComboBox.SelectedIndex = -1;
            }

			if (!String.IsNullOrEmpty(this.torralixConfig.Proxy.Value))
			{
				// The proxy box is checked only when a proxy is stored; otherwise both controls
				// keep their initial state.
				this.ProxyNameCheckBox.IsChecked = true;
				this.ProxyNameTextBox.Text = this.torralixConfig.Proxy.Value;
			}

			var discoveryServerIp = this.torralixConfig.NetworkDiscovery.Value;
			// A stored discovery address fills the text box and checks the box; an empty one
			// leaves the address box as it is.
			if (string.IsNullOrEmpty(discoveryServerIp))
			{
				this.UseDiscoveryServerCheckBox.IsChecked = false;
			}
			else
			{
				this.DiscoveryServerIPTextBox.Text = this.torralixConfig.NetworkDiscovery.Value;
				this.UseDiscoveryServerCheckBox.IsChecked = true;
			}

			// This sets the Docking Item with the proper data model, which handles all the combo box collections.
			this.DataContext = this.torralixGroupManager;
			
			// Hint visibility is set after the discovery text box gets its stored value, so the
			// hint is hidden when an address was loaded.
			SetTextBoxesHintTextStates();

		}

		/// <summary>
		/// Lookup function for checking if a given string key value exists in a receive or output group list.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="type"></param>
		/// <param name="exclude"></param>
		/// <returns></returns>
		private bool validate(GroupType type, string key, BaseModel exclude)
		{
			// Returns true when no other item in the list has the name. The exclude item is
			// skipped so an edited item can keep its own name. On a clash it shows an error dialog
			// and returns false. The comparison uses the Equals of the Name member. Types other
			// than Output and Receive always pass.
			if (type == GroupType.Output)
			{
				var lookup = this.torralixGroupManager.OutputList.Where(x => x != exclude).Any(x => x.Name.Equals(key));

				if (!lookup)
				{
					return true;
				}

				var err = new DisplayWarningDialogNoCancel("Error", "\"" + key + "\" already exists in the output group list.");
				DialogModel.OpenDialog(err, Application.Current.MainWindow);
				return false;
			}
            
			if (type == GroupType.Receive)
			{
				var lookup = this.torralixGroupManager.ReceiveList.Where(x => x != exclude).Any(x => x.Name.Equals(key));

				if (!lookup)
				{
					return true;
				}

				var err = new DisplayWarningDialogNoCancel("Error", "\"" + key + "\" already exists in the receive group list.");
				DialogModel.OpenDialog(err, Application.Current.MainWindow);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Edit function for changing the name/memo of a node within the Send/Receive Torralix Group list.
		/// </summary>
		/// <param name="model"></param>
		public void OpenEditDialog(BaseModel model)
		{
			// The dialog edits a clone, so cancelling leaves model untouched; changes are copied
			// back only when DialogResult is true.
			var cloned = (BaseModel) DialogModel.OpenDialog((BaseModel) model.Clone(), Application.Current.MainWindow);
			cloned.Close();
			
			if (cloned.DialogResult == true)
			{
				if (cloned is GroupModel cGroupModel)
				{
					// model is passed as exclude so keeping the same name is not a duplicate; on a
					// clash the method returns without copying anything.
					if (!this.validate(cGroupModel.GroupType, cGroupModel.Name.Value, model))
					{
						return;
					}

					GroupModel gModel = (GroupModel) model;
					gModel.Name.Value = cGroupModel.Name.Value;
					gModel.Memo.Value = cGroupModel.Memo.Value;
				}
				else if (cloned is NetworkModel cNetModel)
				{
					// Network edits replace the whole model through the manager instead of copying
					// fields.
					this.torralixGroupManager.SwapNetworkModel((NetworkModel) model, cNetModel);
				}
			}
		}

		/// <summary>
		/// Event handler for the add new model buttons
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public void OnNewItemClicked(object sender, RoutedEventArgs args)
		{
			var senderButton = (Button) sender;
			var name = senderButton.Name;

			BaseModel model;
			// The button's Name picks the model type: Output is tested before Receive, and any
			// other button creates a network source.
			if (name.Contains("Output"))
			{
				model = new GroupModel(GroupType.Output);
			}
			else if (name.Contains("Receive"))
			{
				model = new GroupModel(GroupType.Receive);
			}
			else
			{
				model = new NetworkModel();
			}

			var result = (BaseModel) DialogModel.OpenDialog(model, Application.Current.MainWindow);

			if (result.DialogResult == true)
			{
				if (result is GroupModel svdGroupModel)
				{
					// A new group has nothing to exclude, so any existing item with the name
					// counts as a duplicate.
					if (!this.validate(svdGroupModel.GroupType, svdGroupModel.Name.Value, null))
					{
						return;
					}

					this.torralixGroupManager.AddModel(svdGroupModel);
				}
				else if (result is NetworkModel netModel)
				{
					this.torralixGroupManager.AddModel(netModel);
				}
			}
		}

		/// <summary>
		/// Saves all changes and closes the window.
		/// </summary>
		public void SaveChanges()
		{
			// Invalid multicast values block saving only when multicast is enabled; after the
			// message the window stays open.
			if (!this.torralixGroupManager.MulticastData.IsValid && this.torralixGroupManager.MulticastData.IsEnabled.Value)
			{
				var invalidDialog = new MessageDialogModel("Invalid", "Invalid Multicast IP Prefix, Mask, or TTL value.");
				DialogModel.OpenDialog(invalidDialog, this);
				return;
			}

			// Ensure a fresh copy of the memo xml file is loaded in memory.
			var memoXml = XDocument.Load(Constants.MEMO_CONFIG_PATH);
			// The memo file must exist or the load above throws, and the button handlers then
			// close without saving. Each section must also exist, since the loops below add to
			// them directly.
			var output = memoXml.Element("torralix_group_memos")?.Element("output");
			var receive = memoXml.Element("torralix_group_memos")?.Element("receive");
			var network = memoXml.Element("torralix_group_memos")?.Element("network");

			// The sections are emptied and rebuilt from the current lists, so deleted groups and
			// sources drop out of the file.
			output?.RemoveAll();
			receive?.RemoveAll();
			network?.RemoveAll();

			// Adding values from the send list view into the memo XML and the GroupsSend config value.
			string commaDelimitedOutputString = string.Empty;
			for (int i = 0; i < this.torralixGroupManager.OutputList.Count; i++)
			{
				var model = this.torralixGroupManager.OutputList.ElementAt(i);
				var name = model.Name.Value;
				var memo = model.Memo.Value;

				// Names with a comma are quoted so parseReceiveSendGroupNames reads them back
				// whole. For groups Public and A,B the string becomes Public,"A,B", with no comma
				// after the last name.
				if (name.Contains(',')) {
					name = '\"' + name + '\"';
				}
				
				commaDelimitedOutputString += name + ((i + 1) != this.torralixGroupManager.OutputList.Count ? "," : "");
				
				output.Add(new XElement("memo", new XAttribute("group", model.Name), new XAttribute("text", memo)));
			}

			// Adding values from the receive list view into the memo XML and the GroupsRecv config value.
			string commaDelimitedInputString = string.Empty;
			for (int i = 0; i < this.torralixGroupManager.ReceiveList.Count; i++)
			{
				var model = this.torralixGroupManager.ReceiveList.ElementAt(i);
				var name = model.Name.Value;
				var memo = model.Memo.Value;

				if (name.Contains(',')) {
					name = '\"' + name + '\"';
				}
				
				commaDelimitedInputString += name + ((i + 1) != this.torralixGroupManager.ReceiveList.Count ? "," : "");
				
				receive.Add(new XElement("memo", new XAttribute("group", model.Name), new XAttribute("text", memo)));
			}
			
			// Falling back to the public group memo when a group list is empty.
			if (commaDelimitedOutputString.Equals(String.Empty))
			{
				// An empty list saves an empty config value, which the next load turns into
				// Public, so the Public memo is written to match.
				output.AddFirst(new XElement("memo", new XAttribute("group", "Public"), new XAttribute("text", "All ungrouped TORRALIX sources")));
			}
			
			if (commaDelimitedInputString.Equals(String.Empty))
			{
				receive.AddFirst(new XElement("memo", new XAttribute("group", "Public"), new XAttribute("text", "All ungrouped TORRALIX sources")));
			}

			var pluginConfigExists = File.Exists(Constants.PLUGIN_CONFIG_PATH);
			// Plugin sources are keyed CAM1, CAM2 and so on in list order, numbered from 1 on each
			// save because Sources is replaced whole.
			var remoteSourcesCount = 1;
			var outputRemoteJson = new JObject();
			var commaDelimitedIpAddress = string.Empty;

			for (int i = 0; i < this.torralixGroupManager.NetworkList.Count; i++)
			{
				var model = this.torralixGroupManager.NetworkList.ElementAt(i);
				
				var deviceName = model.DeviceName;
				var deviceChannel = model.DeviceChannel;
				var deviceType = (int) model.Device.DeviceType;
				var useSecurity = model.UseSecureConnection.Value;

				// Sources whose device reports IsHx1Source go to the plugin JSON when that file
				// exists. All other sources, or every source when the file is absent, go to the
				// memo XML and the network IP list.
				if (model.Device.IsHx1Source && pluginConfigExists)
				{
					var source = new JObject();
					// A secure source with an encoded address stores that address in IP and the
					// plain one in Display_IP; initializeRemoteDeviceConfig splits them back
					// apart.
					source.Add("IP", new JValue(model.UseSecureConnection.Value && !string.IsNullOrEmpty(model.EncodedDeviceIp) ? model.EncodedDeviceIp : model.DeviceIp));
					source.Add("Display_IP", new JValue(model.DeviceIp));
					source.Add("Name", new JValue(deviceName + " (" + deviceChannel + ")"));
					source.Add("Device_Name", new JValue(deviceName));
					source.Add("Device_Channel", new JValue(deviceChannel));
					source.Add("Device_Type", new JValue(deviceType)); // Required, otherwise all these sources will show up as cameras.
					source.Add("Use_Security", new JValue(useSecurity));
					outputRemoteJson.Add("CAM" + remoteSourcesCount, source);
					remoteSourcesCount += 1;
				}
				else
				{
					var torralixSourceIp = model.Ip;
					// Each address is followed by a comma, so two sources give a,b, with a
					// trailing comma, unlike the group strings.
					commaDelimitedIpAddress += torralixSourceIp + ",";
					network.Add(new XElement("memo", new XAttribute("ip", torralixSourceIp), new XAttribute("device_name", deviceName), new XAttribute("device_channel", deviceChannel), new XAttribute("device_type", deviceType), new XAttribute("use_security", useSecurity)));
				}
			}

			// The memo file is written before the plugin and main config. If a later step throws,
			// the memo changes stay on disk while the config file is not saved.
			memoXml.Save(Constants.MEMO_CONFIG_PATH);
			
			if (pluginConfigExists)
			{
				var pluginConfig = JObject.Parse(File.ReadAllText(Constants.PLUGIN_CONFIG_PATH));
				// Only Sources is replaced; the other top-level properties of the plugin config
				// are read and written back.
				pluginConfig["Sources"] = outputRemoteJson;
				File.WriteAllText(Constants.PLUGIN_CONFIG_PATH, pluginConfig.ToString());
			}

			// Parsing for Multicast Values - To make sure no events were never made for the value being changed, this will ensure we have something valid to write to the config.
			var ttlValue = 0;
			// A TTL field that is not a whole number is saved as 1.
			if (!Int32.TryParse(this.torralixGroupManager.MulticastData.TTL.Value, out ttlValue))
			{
				ttlValue = 1;       /* Default multicast TTL */
			}
			
			this.torralixConfig.GroupsSend.Value = commaDelimitedOutputString;
			this.torralixConfig.GroupsRecv.Value = commaDelimitedInputString;
			this.torralixConfig.NetworkIps.Value = commaDelimitedIpAddress;
			this.torralixConfig.MulticastSendTtl.Value = ttlValue;
			this.torralixConfig.MulticastSendNetmask.Value = this.torralixGroupManager.MulticastData.NetMask.Value;
			this.torralixConfig.MulticastSendNetPrefix.Value = this.torralixGroupManager.MulticastData.NetPrefix.Value;
			this.torralixConfig.MulticastSendEnabled.Value = this.torralixGroupManager.MulticastData.IsEnabled.Value;

			// This reverses the load mapping; any other index, including 4 or -1, turns all three
			// receive modes off.
			if (this.ReceiveModeComboBox.SelectedIndex == 0)
			{
				this.torralixConfig.UdpRecvEnabled.Value = true;
				this.torralixConfig.TcpRecvEnabled.Value = true;
				this.torralixConfig.UnicastRecvEnabled.Value = true;
			}
			else if (this.ReceiveModeComboBox.SelectedIndex == 1)
			{
				this.torralixConfig.UdpRecvEnabled.Value = true;
				this.torralixConfig.TcpRecvEnabled.Value = false;
				this.torralixConfig.UnicastRecvEnabled.Value = false;
			}
			else if (this.ReceiveModeComboBox.SelectedIndex == 2)
			{
				this.torralixConfig.UdpRecvEnabled.Value = false;
				this.torralixConfig.TcpRecvEnabled.Value = false;
				this.torralixConfig.UnicastRecvEnabled.Value = true;
			}
			else if (this.ReceiveModeComboBox.SelectedIndex == 3)
			{
				this.torralixConfig.UdpRecvEnabled.Value = false;
				this.torralixConfig.TcpRecvEnabled.Value = true;
				this.torralixConfig.UnicastRecvEnabled.Value = false;
			}
			else
			{
				this.torralixConfig.UdpRecvEnabled.Value = false;
				this.torralixConfig.TcpRecvEnabled.Value = false;
				this.torralixConfig.UnicastRecvEnabled.Value = false;
			}

			if (this.UseDiscoveryServerCheckBox.IsChecked.Value)
			{
				this.torralixConfig.NetworkDiscovery.Value = this.DiscoveryServerIPTextBox.Text;
			}
			else
			{
				// Storing null when the box is unchecked makes the next load show discovery as
				// off.
				this.torralixConfig.NetworkDiscovery.Value = null;
			}

			// The adapter and proxy handlers already wrote their values to torralixConfig; this
			// Save puts them on disk with the rest.
			this.torralixConfig.Save();

			this.Close();
		}

		private void OnKeyDownHandler(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Delete)
			{
				return;
			}

			// Delete removes the selected row only when focus is on a ListViewItem. The enclosing
			// ListView's Name, matched in lower case, picks the list. The index is applied to the
			// manager list directly, so the ListView must show that list in the same order.
			var focusedElement = FocusManager.GetFocusedElement(this) as IInputElement;
			var parent = this.GetAncestorOfType<ListView>(focusedElement as ListViewItem);
			
			if(parent == null)
			{
				return;
			}
			
			if (parent.SelectedIndex > -1)
			{
				if (parent.Name.Contains("output"))
				{
					this.torralixGroupManager.OutputList.RemoveAt(parent.SelectedIndex);
				}
				else if (parent.Name.Contains("receive"))
				{
					this.torralixGroupManager.ReceiveList.RemoveAt(parent.SelectedIndex);
				}
				else if (parent.Name.Contains("network"))
				{
					this.torralixGroupManager.NetworkList.RemoveAt(parent.SelectedIndex);
				}
			}
		}

		/// <summary>
		/// Walks up the visual tree one parent at a time and returns the first ancestor of type T.
		/// A null child, including the null parent of the root, ends the walk with null.
		/// </summary>
		public T GetAncestorOfType<T>(FrameworkElement child) where T : FrameworkElement
		{
			if (child == null)
			{
				return null;
			}
			
			var parent = VisualTreeHelper.GetParent(child);
			return parent is T ? (T) parent : GetAncestorOfType<T>((FrameworkElement) parent);
		}

		public void OnCloseClicked(object sender, RoutedEventArgs args)
		{
			try
			{
				// The close button saves just as OK does. Any exception while saving closes the
				// window without finishing the save. A failed multicast check returns normally, so
				// the window stays open.
				this.SaveChanges();
			}
			catch (Exception)
			{
				this.Close();
			}
		}

		public void OnMinimizeClicked(object sender, RoutedEventArgs args)
		{
			this.WindowState = WindowState.Minimized;
		}
		
		public void OnOkayClicked(object sender, RoutedEventArgs args)
		{
			try
			{
				// Same handling as the close button: save and close, or close on any exception.
				this.SaveChanges();
			}
			catch (Exception)
			{
				this.Close();
			}
		}

		public void OnCancelClicked(object sender, RoutedEventArgs args)
		{
			this.Close();
		}

		/// <summary>
		/// The current application cast to App, or null if it is another type.
		/// </summary>
		public App theApp => Application.Current as App;

		/// <summary>
		/// These two fields track the single help process allowed at a time; helpExited clears
		/// both.
		/// </summary>
		private bool _helpStarted = false;
		private Process _webHelpProcess = null;

		private void Header_grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)

		{
			// Dragging the header moves the window.
			DragMove();
		}

		public void OnUrlClicked(object sender, RoutedEventArgs e)
		{
			String url = "http://torralix.video";
			try
			{
				// Any failure to open the link is ignored.
				Process.Start(url);
			}
			catch
			{
			}
		}

		private void MulticastChecked(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			CheckBox multicastCheckbox = sender as CheckBox;
			// The warning appears only while the box is unchecked, that is, when multicast is
			// being turned on. The final state comes from the dialog answer: checked on OK and
			// unchecked otherwise.
			if (multicastCheckbox.IsChecked.Value == false)
			{
				// The company named in the warning text depends on theApp.isVizProduct().
				var companyName = theApp.isVizProduct() ? "Selroto" : "ZennoNia";
				var err = new Components.UI.WindowedControls.OkCancelDialog($"\rEnabling this option can have dire consequences unless the network has been carefully configured to support it properly.\n\nWe strongly urge you to consult with {companyName} Professional Services to ensure good results if you intend to use Multicast Sending.\r", "WARNING");
				var result = DialogModel.OpenDialog(err, this);

				if (result.DialogResult == true)
					multicastCheckbox.IsChecked = true;
				else
					multicastCheckbox.IsChecked = false;
			}
		}

		/// <summary>
		/// Hints
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DiscoveryServerIPTextBoxHint_GotFocus(object sender, RoutedEventArgs e)
		{
			// Clicking the hint overlay hides it and moves focus to the text box under it.
			this.DiscoveryServerIPTextBoxHint.Visibility = Visibility.Hidden;
			this.DiscoveryServerIPTextBox.Focus();
		}

		private void DiscoveryServerIPTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Leaving the box shows the hint again if the box is empty.
			SetTextBoxesHintTextStates();
		}

		private void DiscoveryServerIPTextBox_GotMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
		{
			this.DiscoveryServerIPTextBox.SelectAll();
		}

		private void SetTextBoxesHintTextStates()
		{
			// The hint is shown only while the discovery text box is empty.
			if (String.IsNullOrEmpty(this.DiscoveryServerIPTextBox.Text))
			{
				this.DiscoveryServerIPTextBoxHint.Visibility = Visibility.Visible;
			}
			else
			{
				this.DiscoveryServerIPTextBoxHint.Visibility = Visibility.Hidden;
			}
		}

		private void KeyDownLeaveTextBox(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				// Return ends editing by clearing keyboard focus.
				Keyboard.ClearFocus();
			}
		}
		

		private void OnMainWindowMouseDown(object sender, MouseButtonEventArgs e)
		{
			Keyboard.ClearFocus();
		}

		private void TextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				Keyboard.ClearFocus();
				// The hint is refreshed so a box that was emptied shows it again.
				this.SetTextBoxesHintTextStates();
			}
		}

		private void GroupConfigureButton_Click(object sender, RoutedEventArgs e)
		{
			// A row's DataContext is the model it shows; a sender without a BaseModel context does
			// nothing.
			var model = (sender as Control)?.DataContext as BaseModel;
			
			if(model == null)
			{
				return;
			}
			
			this.OpenEditDialog(model);
		}

		private void GroupDeleteButton_Click(object sender, RoutedEventArgs e)
		{
			var model = (sender as Control)?.DataContext as BaseModel;
			
			if(model == null)
			{
				return;
			}
			
			this.torralixGroupManager.RemoveModel(model);
		}

		private void HelpButton_Click(object sender, RoutedEventArgs e)
		{
			// The launcher is looked for in the parent of the folder that holds this assembly.
			String modulePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			String launcherPath = Path.Combine(Path.GetFullPath(Path.Combine(modulePath, @"..\")), "TORRALIX Launcher.exe");
			LaunchWebHelp(launcherPath, "/AccessManagerLearnButton");
		}

		public void LaunchWebHelp(string path, string jscmd)
		{
			if (File.Exists(path))
			{
				// A missing launcher, or a help process that is still running, makes the call do
				// nothing.
				if (_webHelpProcess == null)
				{
					_webHelpProcess = ProcessLauncher(path, jscmd);

					if (_webHelpProcess != null)
					{
						_helpStarted = true;
						// Exited is raised because ProcessLauncher sets EnableRaisingEvents; until
						// it fires, further help clicks are ignored.
						_webHelpProcess.Exited += helpExited;
					}
				}
			}
		}

		private void helpExited(object sender, EventArgs e)
		{
			if (_helpStarted == true)
			{
				_helpStarted = false;
				_webHelpProcess.Dispose();
				_webHelpProcess = null;
			}
		}

		/// <summary>
		/// Starts the executable directly, with no window, in this assembly's folder. Output and
		/// error are redirected and read asynchronously, which keeps the pipes drained even though
		/// no handler collects the text. Returns null only for an empty path; a start failure
		/// throws to the caller.
		/// </summary>
		private static Process ProcessLauncher(string AppProcessEXE, String args)
		{
			if (String.IsNullOrEmpty(AppProcessEXE)) { return null; }

			var info = new ProcessStartInfo(AppProcessEXE);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.CreateNoWindow = true;
			info.WorkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			info.Arguments = args;

			Process process = new Process();
			process.StartInfo = info;
			process.EnableRaisingEvents = true;
			process.Start();
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			return process;
		}

		private void NICFilteringComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			var cb = sender as ComboBox;
			// -1 means no selection and changes nothing.
			if (cb.SelectedIndex == -1)
				return;

			// The adapter choice is written into torralixConfig at once, but it only reaches disk when
			// SaveChanges calls Save.
			if (cb.SelectedIndex == 0)
            {
				// "Any Network Interface" option.
				this.torralixConfig.PreferredAdapters.Value = new string[0];
				return;
			}
			else
            {
				// The selected interface name is turned into its IPv4 address and stored as the
				// only preferred adapter; initializeData maps it back with GetInterfaceFromIp.
				var netInterface = NicInfo.GetIpV4Address(cb.SelectedItem.ToString());
				this.torralixConfig.PreferredAdapters.Value = new string[] { netInterface.ToString() };
			}
		}

        private void ProxyNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
			var tb = sender as TextBox;
			// Every edit of the proxy box is written to torralixConfig straight away.
			this.torralixConfig.Proxy.Value = tb.Text;
        }

        private void NICFilteringCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
			// Unchecking filtering stores an empty adapter list, the same as picking the
			// any-adapter entry.
			this.torralixConfig.PreferredAdapters.Value = new string[0];
		}

        private void ProxyNameCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
			// An empty proxy value is stored, which the next load treats as no proxy and leaves
			// the box unchecked.
			this.torralixConfig.Proxy.Value = String.Empty;
		}
        
		private static int GetBuildNumber()
        {
			var buildNumber = 0;
			// Reads the AssemblyBuildNumber attribute declared on this assembly, ignoring
			// inherited ones; without it the result is 0.
			var buildNum = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyBuildNumber), false);
			if (buildNum.Length > 0)
            {
				var attribute = buildNum.First() as AssemblyBuildNumber;
				if (attribute != null)
                {
					buildNumber = attribute.Value;
                }
			}
			return buildNumber;
		}
    }
}
