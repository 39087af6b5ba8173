// 002's admin client background work and Device Assistant page, started as the example host starts them.
extern alias ObjectMetadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using CameraStandIn;
using ObjectMetadata::ObjectMetadata.Background;
using ObjectMetadata::ObjectMetadata.Common;
using VideoOS.Platform.StandIn;
using Xunit;
using Common = ObjectMetadata::RalvaRio.Common;

namespace Plugins.Tests.Part002
{
    /// <summary>
    /// Each test builds a DeviceAssistantHost (started cameras, the site, the event server's and
    /// admin client's plug-ins) and disposes it at the end, which closes pages, plug-ins and
    /// cameras. Tests either poll stored state through Wait, or show the Device Assistant page and
    /// drive its private handlers on the UI thread through Ui and Call, then read the tree, the
    /// upgrade control's grid and its button. Some tests hold a camera's answers with a
    /// ManualResetEventSlim hooked to CallReceived, so the page can be checked while a call is
    /// pending; each such event is set in a finally so a held call ends before the host is
    /// disposed, even when an assertion fails.
    /// </summary>
    public class DeviceAssistantTests
    {
        [Fact]
        public void KeyExchangeRewritesTheLegacyPasswordAsV2()
        {
            using (var admin = new DeviceAssistantHost())
            {
                // Polls for up to the default 20 seconds, since the stored property only changes
                // once the background key exchange has run.
                Assert.True(admin.Wait(() => admin.StoredPassword(admin.LegacyItemId).StartsWith("v2:")));
                // The rewritten value must still load as the same plain password the host wrote in
                // v1 form, so the rewrite kept its content.
                Assert.Equal("pw1", Common.MsCamItem.LoadAll()[admin.CameraIds[0]].Password);
            }
        }

        [Fact]
        public void ConfigurationChangeReloadsAndStoresTheMenuDirsEachCameraSupports()
        {
            using (var admin = new DeviceAssistantHost())
            {
                // Set before the plug-in's checks read the camera, so the support info it reports
                // has one dayNight entry.
                admin.Cams[0].SupportInfo = "{\"dayNight\":1}";
                Assert.True(admin.Wait(() => admin.StoredPassword(admin.LegacyItemId).StartsWith("v2:")));
                // A dayNight value of 1 gives MenuDirs "Day/Night;", each entry ending in a
                // semicolon; Lobby, whose support info is not set here, must store an empty
                // string.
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
                // Ordered by name so the check does not depend on tree order; ProbedCameras has
                // already waited until each listed camera is online or unauthorized.
                var cams = admin.ProbedCameras(page).OrderBy(c => c.Name).ToList();
                Assert.Equal(new[] { "Gate", "Lobby" }, cams.Select(c => c.Name));
                // As the camera reported them (admin.cgi get.system.information); the third maker's camera is not listed.
                Assert.Equal(new[] { "online Torvonix TC-2040 V1.2.0 LPR", "online Torvonix TC-3120 V2.0.1 CCTV" }, cams.Select(c => $"{c.Status} {c.CurModel} {c.CurFirmware} {c.MsType}"));

                // The Enter handler is invoked as focusing the box would invoke it, before the
                // text is set; the full MAC then leaves only Lobby listed.
                admin.Ui(() => { var box = DeviceAssistantHost.Find<TextBox>(page, "textSearch"); DeviceAssistantHost.Call(page, "textSearch_Enter", box, EventArgs.Empty); box.Text = "00:11:22:33:44:02"; });
                // Read through Ui, since the tree's nodes belong to the UI thread.
                Assert.Equal(new[] { "Lobby" }, admin.Ui(() => DeviceAssistantHost.Listed(page)).Select(c => c.Name));
            }
        }

        [Fact]
        public void DeviceAssistantSearchFindsACameraByItsModel()
        {
            using (var admin = new DeviceAssistantHost())
            {
                var page = admin.ShowDeviceAssistant();
                // Yard, of another model family, is not listed, which leaves Gate and Lobby.
                Assert.Equal(2, admin.ProbedCameras(page).Count);
                // Part of a model string is enough: "TC-3120" matches only Lobby's model.
                admin.Ui(() => { var box = DeviceAssistantHost.Find<TextBox>(page, "textSearch"); DeviceAssistantHost.Call(page, "textSearch_Enter", box, EventArgs.Empty); box.Text = "TC-3120"; });
                Assert.Equal(new[] { "Lobby" }, admin.Ui(() => DeviceAssistantHost.Listed(page)).Select(c => c.Name));
            }
        }

        [Fact]
        public void CameraWhoseAddressIsNoUriIsListedAndGetsItsUpgradeRow()
        {
            // Hall answers only when let, so the first check still runs and the cameras are listed as loaded.
            var answer = new ManualResetEventSlim();
            // Hall holds each call it receives until answer is set, for at most 20 seconds.
            var hall = new Camera { Name = "Hall", UserName = "admin", Password = "pw4", Model = "Torvonix TC-2040", Mac = "00:11:22:33:44:04", VcaSupport = 1 }.Start();
            hall.CallReceived += (c, call) => answer.Wait(20000);
            // Door has no running camera behind it, and its address is a bare IP with no scheme.
            var door = new SiteHardware { Name = "Door", Address = "10.0.0.9", UserName = "admin", Password = "pw5", Model = "Torvonix TC-2040", Mac = "00:11:22:33:44:05", Cameras = { new SiteDevice { Name = "Door" } } };
            using (hall)
            using (var admin = new DeviceAssistantHost(false, new SiteHardware { Name = hall.Name, Address = hall.Address, UserName = hall.UserName, Password = hall.Password, Model = hall.Model, Mac = hall.Mac, Cameras = { new SiteDevice { Name = hall.Name } } }, door))
            {
                try
                {
                    // Waits until the background's AllMsCams dictionary holds Door's camera before
                    // the page is shown, so the page's first fill can list it.
                    Assert.True(admin.Wait(() => AdminHost.Assistant("AllMsCams") is System.Collections.IDictionary c && c.Contains(door.Cameras[0].Id)));
                    var page = admin.ShowDeviceAssistant();
                    Assert.Contains("Door", admin.Ui(() => DeviceAssistantHost.Listed(page)).Select(c => c.Name));
                    var tree = DeviceAssistantHost.Find<TreeView>(page, "treeIpcList");
                    // Selecting the root node brings up the upgrade control for every listed
                    // camera.
                    admin.Ui(() => tree.SelectedNode = tree.Nodes[0]);
                    var upgrade = admin.Ui(() => DeviceAssistantHost.Find<ObjectMetadata::ObjectMetadata.Admin.CameraUpgradeControl>(page, "CameraUpgradeControl"));
                    var grid = DeviceAssistantHost.Find<DataGridView>(upgrade, "dataCamera");
                    admin.Ui(() => DeviceAssistantHost.Call(upgrade, "buttonStart_MouseClick", null, null));
                    // Rows keyed by camera name, with cell 2 holding each row's address.
                    var rows = admin.Ui(() => grid.Rows.Cast<DataGridViewRow>().ToDictionary(r => ((MsCam)r.Tag).Name, r => (string)r.Cells[2].Value));
                    // Hall and Door are listed beside Gate and Lobby although Hall has not
                    // answered and Door's address is no URI; Yard has no row.
                    Assert.Equal(new[] { "Door", "Gate", "Hall", "Lobby" }, rows.Keys.OrderBy(n => n));
                    Assert.Equal("10.0.0.9", rows["Door"]);
                }
                finally
                {
                    // Released even on failure, so Hall's held calls end before the host is
                    // disposed.
                    answer.Set();
                }
            }
        }

        /// <summary>
        /// With wrongPassword Lobby's own password is "changed" while the site still holds "pw2",
        /// so only Gate can be reached for its offer: offered is 1 instead of 2.
        /// </summary>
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
                    // Hooked on the UI thread before Start is clicked, so no change to column 6
                    // (progress) is missed.
                    grid.CellValueChanged += (s, e) =>
                    {
                        // RowIndex below zero is the header; rows without an MsCam tag are
                        // skipped.
                        if (e.ColumnIndex == 6 && e.RowIndex >= 0 && grid.Rows[e.RowIndex].Tag is MsCam c)
                            (progress.TryGetValue(c.Name, out var l) ? l : progress[c.Name] = new List<string>()).Add(((string)grid[6, e.RowIndex].Value).Trim());
                    };
                    DeviceAssistantHost.Call(upgrade, "buttonStart_MouseClick", null, null);
                });
                // Check for updates: the reachable cameras offer their new firmware; then check all and upgrade.
                int offered = wrongPassword ? 1 : 2;
                // A row whose checkbox turns UncheckedNormal has been offered firmware; the count
                // must reach offered.
                Assert.True(admin.Wait(() => grid.Rows.Cast<DataGridViewRow>().Count(r => (CheckBoxState)r.Cells[0].Value == CheckBoxState.UncheckedNormal) == offered));
                admin.Ui(() =>
                {
                    // A click on column 0 at row -1, the header, checks every offered row; Upgrade
                    // then starts them together.
                    DeviceAssistantHost.Call(upgrade, "dataCamera_CellMouseClick", grid, new DataGridViewCellMouseEventArgs(0, -1, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
                    DeviceAssistantHost.Call(upgrade, "buttonUpgrade_MouseClick", null, null);
                });
                // Up to 60 seconds, as each upgraded camera restarts before it answers again.
                Assert.True(admin.Wait(() => DeviceAssistantHost.Find<Control>(upgrade, "buttonUpgrade").Text == "Done", 60));

                // "-1": no upgrade yet; then the progress the camera reported; "suc" once it answers again after its restart.
                var expected = new List<string> { "-1", "0", "25", "50", "75", "100", "suc" };
                Assert.Equal(expected, progress["Gate"]);
                // With the wrong password Lobby never leaves its first value, "-1".
                Assert.Equal(wrongPassword ? expected.Take(1) : expected, progress["Lobby"]);
                // The cameras' own firmware: Gate now reports its NewFirmware, Lobby V2.1.0 or,
                // when unreachable, still V2.0.1.
                Assert.Equal(new[] { "V1.3.0", wrongPassword ? "V2.0.1" : "V2.1.0" }, admin.Cams.Take(2).Select(c => c.Firmware));
                // After the upgrade each row is probed again: status and the firmware the camera now reports.
                string Row(string name) => grid.Rows.Cast<DataGridViewRow>().Where(r => ((MsCam)r.Tag).Name == name)
                    .Select(r => ((StatusTextDisplayData)r.Cells[1].Value).StatusText + " " + r.Cells[4].Value).Single();
                // A reachable camera's status text is empty, so its row string starts with a
                // space.
                Assert.True(admin.Wait(() => Row("Gate") == " V1.3.0"));
                Assert.Equal(wrongPassword ? "[unauthorized] -" : " V2.1.0", admin.Ui(() => Row("Lobby")));
                // Done: the page returns to its first step.
                admin.Ui(() => DeviceAssistantHost.Call(upgrade, "buttonUpgrade_MouseClick", null, null));
            }
        }

        [Fact]
        public void FirmwareOfferArrivingDuringAnUpgradeLeavesUpgradeOff()
        {
            using (var admin = new DeviceAssistantHost())
            {
                var page = admin.ShowDeviceAssistant();
                var tree = DeviceAssistantHost.Find<TreeView>(page, "treeIpcList");
                Assert.Equal(2, admin.ProbedCameras(page).Count);
                // Lobby answers its firmware lookup only when let.
                var offer = new ManualResetEventSlim();
                // Only Lobby's checkupdate calls are held; its other calls answer at once.
                admin.Cams[1].CallReceived += (c, call) => { if (call.Url.Contains("checkupdate")) offer.Wait(20000); };
                admin.Ui(() => tree.SelectedNode = tree.Nodes[0]);
                var upgrade = admin.Ui(() => DeviceAssistantHost.Find<ObjectMetadata::ObjectMetadata.Admin.CameraUpgradeControl>(page, "CameraUpgradeControl"));
                var grid = DeviceAssistantHost.Find<DataGridView>(upgrade, "dataCamera");
                var button = DeviceAssistantHost.Find<MsButtonSecond>(upgrade, "buttonUpgrade");
                DataGridViewRow Row(string name) => grid.Rows.Cast<DataGridViewRow>().Single(r => ((MsCam)r.Tag).Name == name);
                try
                {
                    admin.Ui(() => DeviceAssistantHost.Call(upgrade, "buttonStart_MouseClick", null, null));
                    // Waits until Gate alone has its offer, while Lobby's lookup is still held.
                    Assert.True(admin.Wait(() => (CheckBoxState)Row("Gate").Cells[0].Value == CheckBoxState.UncheckedNormal));
                    admin.Ui(() =>
                    {
                        // Gate's own checkbox cell is clicked rather than the header, so only Gate
                        // upgrades.
                        DeviceAssistantHost.Call(upgrade, "dataCamera_CellMouseClick", grid, new DataGridViewCellMouseEventArgs(0, Row("Gate").Index, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
                        DeviceAssistantHost.Call(upgrade, "buttonUpgrade_MouseClick", null, null);
                    });
                    // Gate is upgrading when Lobby's offer comes in.
                    offer.Set();
                    // Column 5 shows Lobby's offered firmware once its held lookup answers.
                    Assert.True(admin.Wait(() => (string)Row("Lobby").Cells[5].Value == "V2.1.0"));
                    // Lobby's offer, arriving mid-upgrade, must leave the button disabled with its
                    // text still "Upgrade".
                    Assert.Equal((false, "Upgrade"), admin.Ui(() => (button.Enable, button.Text)));
                    Assert.True(admin.Wait(() => button.Text == "Done", 60));
                    admin.Ui(() => DeviceAssistantHost.Call(upgrade, "buttonUpgrade_MouseClick", null, null));
                }
                finally
                {
                    // Released even on failure, so Lobby's held lookup ends before the host is
                    // disposed.
                    offer.Set();
                }
            }
        }
    }
}
