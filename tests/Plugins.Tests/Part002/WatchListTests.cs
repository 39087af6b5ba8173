// 002's LPR Watch List page: lists made by hand and by import, exported, saved with their
// analytics events, renamed (the event follows), deleted with their event.
extern alias ObjectMetadata;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObjectMetadata::ObjectMetadata.Admin;
using ObjectMetadata::ObjectMetadata.Common;
using Plugins.Tests.Part001;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using Xunit;

namespace Plugins.Tests.Part002
{
    public class WatchListTests
    {
        /// <summary>Add in the plate dialog; returns the dialog's warning when it refused the plate.</summary>
        internal static string AddPlate(LPRWatchListConfig config, string plate, string note)
        {
            // The answer is armed before buttonAdd is clicked, since the plate dialog is modal;
            // the click returns only after the handler has saved or cancelled, so warning is set
            // by then. If Save leaves the warning label visible, the plate was refused and Cancel
            // closes the dialog; otherwise the result is null.
            string warning = null;
            Ui.OnModal<LPRConfig>(d =>
            {
                Ui.Get<Control>(d, "textName").Text = plate;
                Ui.Get<Control>(d, "textNote").Text = note;
                Ui.Click(d, "buttonSave");
                var warn = Ui.Get<Label>(d, "warnName");
                if (warn.Visible)
                {
                    warning = warn.Text;
                    Ui.Click(d, "buttonCancel");
                }
            });
            Ui.Click(config, "buttonAdd");
            return warning;
        }

        /// <summary>
        /// Names of all analytics events, sorted so that comparisons ignore their order.
        /// </summary>
        static string[] Events() => new AnalyticsEventFolder().AnalyticsEvents.Select(e => e.Name).OrderBy(n => n).ToArray();

        [Fact]
        public void ListsMadeByHandAndByImportAreExportedSavedRenamedAndDeletedWithTheirEvents()
        {
            // A fresh temp folder for each run holds the CSV files the dialogs read and write.
            string dir = Path.Combine(Path.GetTempPath(), "p002-lpr-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Ui.Run(() =>
            {
                using (var host = new LprAdminHost())
                {
                    var page = host.Page<LPRWatchListControl>("LPR Watch List");
                    var lists = Ui.Get<MsItemListControl>(page, "_controlWatchList");
                    var config = Ui.Get<LPRWatchListConfig>(page, "_configWatchList");

                    // By hand: two plates; a duplicate and an over-long plate are refused.
                    Ui.Click(lists.ButtonAdd);
                    Assert.Null(AddPlate(config, "ABC123", "first"));
                    Assert.Null(AddPlate(config, "XYZ789", "second"));
                    // "abc123" is refused as a duplicate of "ABC123", so the duplicate check
                    // ignores case.
                    Assert.Equal("Duplicate license plate number. Change and try again!", AddPlate(config, "abc123", ""));
                    Ui.Click(config, "buttonSave");
                    // Saving the new list creates one analytics event under the list's default
                    // name.
                    Assert.Equal(new[] { "LPR Watch List 1" }, Events());

                    // By import: three plates and an over-long one; the result names the bad row, whose file is saved.
                    string csv = Path.Combine(dir, "plates.csv");
                    // A header, three valid plates and one 33-character plate; only the three
                    // valid plates are imported.
                    File.WriteAllText(csv, "License Plate,Note\r\nDEF111,a\r\nDEF222,b\r\n" + new string('X', 33) + ",too long\r\nDEF333,c\r\n");
                    Ui.Click(lists.ButtonAdd);
                    string result = null;
                    // The dialogs nest: the import dialog opens the file dialog and then the
                    // result dialog from within its own modal loop. Each inner answer is therefore
                    // armed inside the outer handler, just before the click that opens its dialog.
                    Ui.OnModal<LPRImport>(d =>
                    {
                        Ui.OnFileDialog(csv);
                        Ui.Click(d, "buttonFile");
                        Ui.OnModal<LPRImportResult>(r =>
                        {
                            result = Ui.Get<Label>(r, "labelResult").Text;
                            Ui.OnFileDialog(Path.Combine(dir, "failed.csv"));
                            Ui.Click(r, "buttonDownload");
                            r.Close();
                        });
                        Ui.Click(d, "buttonSave");
                    });
                    Ui.Click(config, "buttonImport");
                    Assert.Equal("Import 3 license plate(s) successfully!", result);
                    // The failed-rows file repeats the bad row's fields and adds the error text.
                    Assert.Contains(new string('X', 33) + ",too long,License plate data error", File.ReadAllText(Path.Combine(dir, "failed.csv")));

                    // Export the checked plates, save, rename the list: its event follows.
                    Ui.ClickCell(Ui.Get<DataGridView>(config, "dataLpr"), 0, 0);
                    Ui.ClickCell(Ui.Get<DataGridView>(config, "dataLpr"), 0, 2);
                    Ui.OnFileDialog(Path.Combine(dir, "export.csv"));
                    Ui.Click(config, "buttonExport");
                    Assert.Equal(new[] { "License Plate,Note", "\"DEF111\",\"a\"", "\"DEF333\",\"c\"" }, File.ReadAllLines(Path.Combine(dir, "export.csv")));
                    // The imported list is saved, which creates its event, and then renamed to
                    // "Stolen" and saved again. The events then show the first list's event and
                    // one under the new name, and no event remains under the imported list's
                    // earlier name.
                    Ui.Click(config, "buttonSave");
                    Ui.Get<Control>(config, "textName").Text = "Stolen";
                    Ui.Click(config, "buttonSave");
                    Assert.Equal(new[] { "LPR Watch List 1", "Stolen" }, Events());
                    // The first list still holds only its two hand-added plates; the refused
                    // duplicate was never added.
                    Assert.Equal(new[] { "ABC123", "XYZ789" }, ObjectMetadata::RalvaRio.Common.MsLprWatchItem.LoadAll().Values.Single(w => w.Name == "LPR Watch List 1").LprList.Select(p => p.Plate));

                    // Deleting a list offers to delete its event too (checked at first).
                    Ui.OnModal<Prompt>(p => Ui.Click(p.Controls.OfType<MsButtonMain>().Single()));
                    var stolen = lists.ListView.Items.Cast<ListViewItem>().Single(i => i.Text == "Stolen");
                    // The page's private handler for a row's operate button is invoked with the
                    // "Stolen" row, as that click would invoke it.
                    page.GetType().GetMethod("WatchListView_OperateButtonClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Invoke(page, new object[] { lists.ListView, new ListViewItemMouseClickEventArgs(stolen, null) });
                    Assert.Equal(new[] { "LPR Watch List 1" }, Events());
                    // Both the "Stolen" list and its event are gone from the store.
                    Assert.Equal(new[] { "LPR Watch List 1" }, ObjectMetadata::RalvaRio.Common.MsLprWatchItem.LoadAll().Values.Select(w => w.Name));
                }
            });
        }

        [Fact]
        public void APlateAddedToANewListAfterASearchIsShown()
        {
            Ui.Run(() =>
            {
                using (var host = new LprAdminHost())
                {
                    var page = host.Page<LPRWatchListControl>("LPR Watch List");
                    var lists = Ui.Get<MsItemListControl>(page, "_controlWatchList");
                    var config = Ui.Get<LPRWatchListConfig>(page, "_configWatchList");
                    // rows is deferred, so each use below reads the grid as it is at that moment;
                    // cell 1 holds the plate.
                    var rows = Ui.Get<DataGridView>(config, "dataLpr").Rows.Cast<DataGridViewRow>();
                    Ui.Click(lists.ButtonAdd);
                    AddPlate(config, "ABC123", "first");
                    Ui.Click(config, "buttonSave");

                    // A search that matches nothing hides the plate; a new list then shows the placeholder again.
                    var search = Ui.Get<Control>(config, "textSearch");
                    // OnEnter runs first, as focus would, before the text is typed. "zzz" matches
                    // no plate, so the row is hidden.
                    AdminHost.Call(search, "OnEnter", EventArgs.Empty);
                    search.Text = "zzz";
                    Assert.False(rows.Single().Visible);
                    Ui.Click(lists.ButtonAdd);
                    // Adding a list puts the search box back to its "Search" placeholder, so the
                    // new list's plate is shown.
                    Assert.Equal("Search", search.Text);
                    AddPlate(config, "KLM456", "second");
                    Assert.Equal(new[] { ("KLM456", true) }, rows.Select(r => ((string)r.Cells[1].Value, r.Visible)));
                }
            });
        }

        [Fact]
        public void AListSavedOnThePageIsMatchedByTheRunningListener()
        {
            Ui.Run(() =>
            {
                using (var host = new LprAdminHost())
                {
                    int port = EventServerServicesTests.FreePort();
                    // Turns on the LPR listener at the free port, over HTTPS and with credentials,
                    // through the event server, before the page saves its list.
                    Assert.Equal(200, EventServer.Send("SetLpr", "{\"port\":\"" + port + "\",\"useHttps\":\"True\",\"enable\":\"True\",\"user\":\"lpr\",\"pass\":\"secret\"}").StatusCode);
                    var page = host.Page<LPRWatchListControl>("LPR Watch List");
                    var config = Ui.Get<LPRWatchListConfig>(page, "_configWatchList");
                    Ui.Click(Ui.Get<MsItemListControl>(page, "_controlWatchList").ButtonAdd);
                    AddPlate(config, "KLM456", "blocked");
                    Ui.Click(config, "buttonSave");

                    EventServer.Delivered();
                    // Events are counted first so that Single checks that this one post raised
                    // exactly one event.
                    int before = EnvironmentManager.Instance.RaisedEvents.Count;
                    Assert.Equal(200, LprReceiverTests.Send(port, LprReceiverTests.Post("LPR", host.Cams[1].Mac, "KLM456")));
                    var raised = (VideoOS.Platform.Data.AnalyticsEvent)EnvironmentManager.Instance.RaisedEvents.Skip(before).Single();
                    // The post carries Cam 2's MAC. The raised event names the list holding the
                    // plate, and its source is the camera with that MAC.
                    Assert.Equal(("LPR Watch List 1", host.Cams[1].Name), (raised.EventHeader.Name, raised.EventHeader.Source.Name));
                }
            });
        }
    }
}
