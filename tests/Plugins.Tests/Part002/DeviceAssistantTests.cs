// 002's admin client background work and Device Assistant page, started as the example host starts them.
extern alias ObjectMetadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using ObjectMetadata::ObjectMetadata.Background;
using ObjectMetadata::ObjectMetadata.Common;
using Xunit;
using Common = ObjectMetadata::RalvaRio.Common;

namespace Plugins.Tests.Part002
{
    public class DeviceAssistantTests
    {
        [Fact]
        public void KeyExchangeRewritesTheLegacyPasswordAsV2()
        {
            using (var admin = new DeviceAssistantHost())
            {
                Assert.True(admin.Wait(() => admin.StoredPassword(admin.LegacyItemId).StartsWith("v2:")));
                Assert.Equal("pw1", Common.MsCamItem.LoadAll()[admin.CameraIds[0]].Password);
            }
        }

        [Fact]
        public void ConfigurationChangeReloadsAndStoresTheMenuDirsEachCameraSupports()
        {
            using (var admin = new DeviceAssistantHost())
            {
                admin.Cams[0].SupportInfo = "{\"dayNight\":1}";
                Assert.True(admin.Wait(() => admin.StoredPassword(admin.LegacyItemId).StartsWith("v2:")));
                Assert.True(admin.Wait(() => Common.MsCamItem.LoadAll()[admin.CameraIds[0]].MenuDirs == "Day/Night;"));
                Assert.Equal("", Common.MsCamItem.LoadAll()[admin.CameraIds[1]].MenuDirs);
            }
        }

        [Fact]
        public void DeviceAssistantTreeListsTheManufacturersCamerasAndFindsOneByMac()
        {
            using (var admin = new DeviceAssistantHost())
            {
                var page = admin.ShowDeviceAssistant();
                var cams = admin.ProbedCameras(page).OrderBy(c => c.Name).ToList();
                Assert.Equal(new[] { "Gate", "Lobby" }, cams.Select(c => c.Name));
                // As the camera reported them (admin.cgi get.system.information); the third maker's camera is not listed.
                Assert.Equal(new[] { "online Torvonix TC-2040 V1.2.0 LPR", "online Torvonix TC-3120 V2.0.1 CCTV" }, cams.Select(c => $"{c.Status} {c.CurModel} {c.CurFirmware} {c.MsType}"));

                admin.Ui(() => { var box = DeviceAssistantHost.Find<TextBox>(page, "textSearch"); DeviceAssistantHost.Call(page, "textSearch_Enter", box, EventArgs.Empty); box.Text = "00:11:22:33:44:02"; });
                Assert.Equal(new[] { "Lobby" }, admin.Ui(() => DeviceAssistantHost.Listed(page)).Select(c => c.Name));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FirmwareUpgradeOfTheCheckedCamerasRunsToCompletion(bool wrongPassword)
        {
            using (var admin = new DeviceAssistantHost(wrongPassword))
            {
                var page = admin.ShowDeviceAssistant();
                var tree = DeviceAssistantHost.Find<TreeView>(page, "treeIpcList");
                Assert.Equal(2, admin.ProbedCameras(page).Count);
                admin.Ui(() => tree.SelectedNode = tree.Nodes[0]);
                var upgrade = admin.Ui(() => DeviceAssistantHost.Find<ObjectMetadata::ObjectMetadata.Admin.CameraUpgradeControl>(page, "CameraUpgradeControl"));
                var grid = DeviceAssistantHost.Find<DataGridView>(upgrade, "dataCamera");
                var progress = new Dictionary<string, List<string>>();
                admin.Ui(() =>
                {
                    grid.CellValueChanged += (s, e) =>
                    {
                        if (e.ColumnIndex == 6 && e.RowIndex >= 0 && grid.Rows[e.RowIndex].Tag is MsCam c)
                            (progress.TryGetValue(c.Name, out var l) ? l : progress[c.Name] = new List<string>()).Add(((string)grid[6, e.RowIndex].Value).Trim());
                    };
                    DeviceAssistantHost.Call(upgrade, "buttonStart_MouseClick", null, null);
                });
                // Check for updates: the reachable cameras offer their new firmware; then check all and upgrade.
                int offered = wrongPassword ? 1 : 2;
                Assert.True(admin.Wait(() => grid.Rows.Cast<DataGridViewRow>().Count(r => (CheckBoxState)r.Cells[0].Value == CheckBoxState.UncheckedNormal) == offered));
                admin.Ui(() =>
                {
                    DeviceAssistantHost.Call(upgrade, "dataCamera_CellMouseClick", grid, new DataGridViewCellMouseEventArgs(0, -1, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
                    DeviceAssistantHost.Call(upgrade, "buttonUpgrade_MouseClick", null, null);
                });
                Assert.True(admin.Wait(() => DeviceAssistantHost.Find<Control>(upgrade, "buttonUpgrade").Text == "Done", 60));

                // "-1": no upgrade yet; then the progress the camera reported; "suc" once it answers again after its restart.
                var expected = new List<string> { "-1", "0", "25", "50", "75", "100", "suc" };
                Assert.Equal(expected, progress["Gate"]);
                Assert.Equal(wrongPassword ? expected.Take(1) : expected, progress["Lobby"]);
                Assert.Equal(new[] { "V1.3.0", wrongPassword ? "V2.0.1" : "V2.1.0" }, admin.Cams.Take(2).Select(c => c.Firmware));
                // After the upgrade each row is probed again: status and the firmware the camera now reports.
                string Row(string name) => grid.Rows.Cast<DataGridViewRow>().Where(r => ((MsCam)r.Tag).Name == name)
                    .Select(r => ((StatusTextDisplayData)r.Cells[1].Value).StatusText + " " + r.Cells[4].Value).Single();
                Assert.True(admin.Wait(() => Row("Gate") == " V1.3.0"));
                Assert.Equal(wrongPassword ? "[unauthorized] -" : " V2.1.0", admin.Ui(() => Row("Lobby")));
                // Done: the page returns to its first step.
                admin.Ui(() => DeviceAssistantHost.Call(upgrade, "buttonUpgrade_MouseClick", null, null));
            }
        }
    }
}
