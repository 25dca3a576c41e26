using Newtonsoft.Json.Linq;
using PrisaDex.TorralixGroupEditor;
using PrisaDex.TorralixGroupEditor.Network;
using PrisaDex.TorralixGroupEditor.Serialization;
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    public class GroupEditorTests
    {
        public GroupEditorTests()
        {
            // Constants reads this once, before the first test method that uses it runs.
            Environment.SetEnvironmentVariable("AllUsersProfile", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        }

        [Fact]
        public void ConfigMakesItsFolderReadsTheLaunchersFileAndKeepsKeysItDoesNotOwn()
        {
            Assert.Null(new TorralixConfig().GroupsSend.Value);
            Assert.True(Directory.Exists(Constants.TORRALIX_FOLDER));

            File.WriteAllText(Constants.CONFIG_PATH,
                "{ \"torralix\": { \"groups\": { \"send\": \"Public,\", \"recv\": \"Public,\" }, \"other\": 1 }, \"kept\": true }");
            var config = new TorralixConfig();
            Assert.Equal("Public,", config.GroupsSend.Value);
            Assert.Null(config.MulticastSendTtl.Value);
            Assert.Empty(config.PreferredAdapters.Value);

            config.GroupsSend.Value = "Studio";
            config.MulticastSendTtl.Value = 5;
            config.Save();

            JObject saved = JObject.Parse(File.ReadAllText(Constants.CONFIG_PATH));
            Assert.Equal("Studio", (string)saved["torralix"]["groups"]["send"]);
            Assert.Equal("Public,", (string)saved["torralix"]["groups"]["recv"]);
            Assert.Equal(1, (int)saved["torralix"]["other"]);
            Assert.True((bool)saved["kept"]);
            Assert.Equal(5, new TorralixConfig().MulticastSendTtl.Value);
        }

        [Fact]
        public void MulticastIsValidWantsDottedAddressesAndATtlFrom1To255()
        {
            var multicast = new MulticastData();
            multicast.NetPrefix.Value = "239.255.0.0";
            multicast.NetMask.Value = "255.255.0.0";
            multicast.TTL.Value = "255";
            Assert.True(multicast.IsValid);

            multicast.TTL.Value = "256";
            Assert.False(multicast.IsValid);
            multicast.TTL.Value = "0";
            Assert.False(multicast.IsValid);

            multicast.TTL.Value = "1";
            multicast.NetMask.Value = "255.255.0";
            Assert.False(multicast.IsValid);
            multicast.NetMask.Value = "255.255.0.256";
            Assert.False(multicast.IsValid);
        }

        [Fact]
        public void GroupManagerAddsRemovesAndSwapsInTheRightList()
        {
            var manager = new TorralixGroupManager();
            var send = new GroupModel("Studio", string.Empty, GroupType.Output);
            var receive = new GroupModel("Studio", string.Empty, GroupType.Receive);
            var source = new NetworkModel();
            manager.AddModel(send);
            manager.AddModel(receive);
            manager.AddModel(source);
            Assert.Same(send, Assert.Single(manager.OutputList));
            Assert.Same(receive, Assert.Single(manager.ReceiveList));

            var edited = (NetworkModel)source.Clone();
            manager.SwapNetworkModel(source, edited);
            Assert.Same(edited, Assert.Single(manager.NetworkList));

            manager.RemoveModel(receive);
            manager.RemoveModel(edited);
            Assert.Empty(manager.ReceiveList);
            Assert.Empty(manager.NetworkList);
            Assert.Single(manager.OutputList);
        }

        [Fact]
        public void AnEditedCloneLeavesTheOriginalAndNamesGoByTheirText()
        {
            var group = new GroupModel("Studio", "Cameras", GroupType.Output);
            var clone = (GroupModel)group.Clone();
            clone.Name.Value = "Edited";

            Assert.Equal("Studio", group.Name.Value);
            Assert.True(group.Name.Equals("Studio"));
            Assert.Equal("Studio", new XAttribute("group", group.Name).Value);
        }

        [Fact]
        public void ASecureSourceSavesItsEncodedAddressUntilItsAddressChanges()
        {
            var source = new NetworkModel("studio-cam", "CAM", "1", NetworkDeviceType.Camera, true, "ENCODED");
            Assert.Equal("ENCODED", source.Ip);

            source.DeviceIp = "other-cam";
            Assert.Equal("other-cam", source.Ip);
        }

        [Fact]
        public void NicInfoFindsTheLoopbackInterfaceByItsAddress()
        {
            NetworkInterface loopback = NicInfo.GetInterfaceFromIp("127.0.0.1");
            int index = NicInfo._NetworkInterfaces.IndexOf(loopback);

            Assert.True(index >= 0);
            Assert.Equal("Any Network Interface", NicInfo._InterfaceNames[0]);
            Assert.Equal(loopback.Name, NicInfo._InterfaceNames[index + 1]);
            Assert.Equal("127.0.0.1", NicInfo.GetIpV4Address(loopback.Name).ToString());
            Assert.Null(NicInfo.GetInterfaceFromIp("not an address"));
        }
    }
}
