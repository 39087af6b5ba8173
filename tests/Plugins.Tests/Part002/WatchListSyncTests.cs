// 002's LPR Watch List page, List Synchronization: the chosen lists go to the chosen LPR cameras.
extern alias ObjectMetadata;
using System;
using System.Linq;
using System.Windows.Forms;
using ObjectMetadata::ObjectMetadata.Admin;
using Xunit;
using static ObjectMetadata::RalvaRio.Common;

namespace Plugins.Tests.Part002
{
    public class WatchListSyncTests
    {
        [Fact]
        public void ListsAreSynchronizedToTheChosenLprCameras()
        {
            Ui.Run(() =>
            {
                using (var host = new LprAdminHost())
                {
                    // Both lists are saved to the store, enabled and with one plate each, before
                    // the page is made.
                    foreach (var (name, plate) in new[] { ("Stolen", "ABC123"), ("Wanted", "XYZ789") })
                    {
                        var w = MsLprWatchItem.NewItem(name);
                        w.Enable = "True";
                        w.LprList.Add(new MsLprItem { Id = Guid.NewGuid(), Plate = plate, Note = "n" });
                        w.Save();
                    }
                    var page = host.Page<LPRWatchListControl>("LPR Watch List");
                    var sync = Ui.Get<LPRWatchListSync>(page, "_syncWatchList");
                    Ui.Click(page, "labelSync");
                    // Each picker answer is armed before the click that opens that modal picker,
                    // since the click returns only once the dialog closes.
                    Ui.OnModal<SelectItem>(d => Ui.Pick(d, "Stolen", "Wanted"));
                    Ui.Click(sync, "buttonList");
                    // The chosen plate type becomes the first field of each line the cameras
                    // receive ("White" below).
                    Ui.Get<ComboBox>(sync, "comboPlateType").SelectedItem = "White List";
                    Ui.OnModal<SelectItem>(d => Ui.Pick(d, "LPR Cam 1", "LPR Cam 2"));
                    Ui.Click(sync, "buttonDevice");
                    Ui.Click(sync, "buttonSync");

                    // Cast is deferred, so each evaluation inside the wait reads the grid's rows
                    // afresh; the third cell holds each camera's sync status. The wait uses
                    // AdminHost.Wait's default timeout.
                    var rows = Ui.Get<DataGridView>(sync, "dataCamera").Rows.Cast<DataGridViewRow>();
                    AdminHost.Wait(() => rows.Count() == 2 && rows.All(r => (string)r.Cells[2].Value == "Synchronize succeed"), "both cameras synchronized");
                    foreach (var cam in host.Cams)
                    {
                        Assert.Equal(new[] { "White,ABC123,,Always,n", "White,XYZ789,,Always,n" }, cam.LprList);
                        // The last camera call that carried a file must have a multipart form
                        // body.
                        Assert.StartsWith("------WebKitFormBoundary", cam.Calls.Last(c => c.File != null).Body, StringComparison.Ordinal);
                    }
                }
            });
        }

        [Fact]
        public void APageMadeAgainAfterTheFirstWasDisposedSynchronizes()
        {
            Ui.Run(() =>
            {
                using (var host = new LprAdminHost())
                {
                    var w = MsLprWatchItem.NewItem("Stolen");
                    w.LprList.Add(new MsLprItem { Id = Guid.NewGuid(), Plate = "ABC123", Note = "n" });
                    w.Save();
                    // The admin client releases a page it leaves and disposes it, then makes a new one.
                    var first = host.Page<LPRWatchListControl>("LPR Watch List");
                    // The first page is released and its window disposed as the admin client
                    // would; the page made next must still synchronize.
                    first.ItemMgr.ReleaseUserControl();
                    first.FindForm().Dispose();
                    var page = host.Page<LPRWatchListControl>("LPR Watch List");
                    var sync = Ui.Get<LPRWatchListSync>(page, "_syncWatchList");
                    Ui.Click(page, "labelSync");
                    // No plate type is chosen here, so each camera line starts with "Black"
                    // instead.
                    Ui.OnModal<SelectItem>(d => Ui.Pick(d, "Stolen"));
                    Ui.Click(sync, "buttonList");
                    Ui.OnModal<SelectItem>(d => Ui.Pick(d, "LPR Cam 1"));
                    Ui.Click(sync, "buttonDevice");
                    Ui.Click(sync, "buttonSync");

                    var rows = Ui.Get<DataGridView>(sync, "dataCamera").Rows.Cast<DataGridViewRow>();
                    // With one camera picked there is exactly one status row.
                    AdminHost.Wait(() => rows.Count() == 1 && (string)rows.Single().Cells[2].Value == "Synchronize succeed", "the camera synchronized");
                    Assert.Equal(new[] { "Black,ABC123,,Always,n" }, host.Cams[0].LprList);
                }
            });
        }
    }
}
