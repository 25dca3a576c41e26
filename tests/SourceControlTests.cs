/*
 * Tests how a SourceItem raises change events, and how the controller groups the source names it
 * reads from an environment variable by machine.
 */
using Components.UI.Controls.TorralixSourceControl;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests
{
    public class SourceControlTests
    {
        [Fact]
        public void SourceItemRaisesOnlyForANullOrChangedValue()
        {
            var item = new SourceItem();
            var raised = new List<string>();
            item.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            item.Path = null;            // null old value: replaced and raised, even with null
            item.Path = "STUDIO-PC";     // null old value
            item.Path = "STUDIO-PC";     // equal: kept
            item.Path = "OTHER-PC";      // changed

            // The equal assignment raises no event, so there are three events, not four.
            Assert.Equal(new[] { "Path", "Path", "Path" }, raised);
            Assert.Equal("OTHER-PC", item.Path);
        }

        [Fact]
        public void ControllerGroupsTheRuntimesSourcesByMachine()
        {
            // The entries are split on semicolons with uneven spacing, and the assertions below
            // expect trimmed names.
            Environment.SetEnvironmentVariable("TORRALIX_SOURCES", "STUDIO-PC (Camera 1); STUDIO-PC (Camera 2);OB-VAN (Program)");
            // The variable is set before Init and RefreshSourceList run.
            TorralixSourceController.Init();
            TorralixSourceController.RefreshSourceList();

            var groups = TorralixSourceController.GetCurrentSources;
            // Groups keep the order in which each machine first appears.
            Assert.Equal(new[] { "STUDIO-PC", "OB-VAN" }, groups.Select(group => group.Key));
            SourceItem camera = groups[0].Value[1];
            Assert.Equal("STUDIO-PC (Camera 2)", camera.FullName);
            // The short name is the text inside the parentheses, and Path is the machine name
            // before them.
            Assert.Equal("Camera 2", camera.ShortName);
            Assert.Equal("STUDIO-PC", camera.Path);
            Assert.Equal("STUDIO-PC (Camera 2)", camera.Source.name);
        }
    }
}
