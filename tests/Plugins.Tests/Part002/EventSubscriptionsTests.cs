// 002's Event Subscriptions page: device events subscribed and removed through the page,
// saved as the host's hardware device events.
extern alias ObjectMetadata;
using System.Linq;
using System.Windows.Forms;
using ObjectMetadata::ObjectMetadata.Admin;
using ObjectMetadata::ObjectMetadata.Common;
using VideoOS.Platform;
using Xunit;

namespace Plugins.Tests.Part002
{
    /// <summary>
    /// Drives the Event Subscriptions page through its private ColOperation_ButtonClick handler,
    /// with the row of an event and a column, 0 to add and 1 to remove, and answers the dialogs it
    /// opens from host.Answers in the order queued. Saved reads the effect straight from the site's
    /// first recording server, for example "Gate:MotionStart,MotionStop; Lobby:" once both motion
    /// events are added to Gate.
    /// </summary>
    public class EventSubscriptionsTests
    {
        /// <summary>The saved state: for each camera, its events that are enabled and used.</summary>
        static string Saved() => string.Join("; ", Configuration.Instance.Site.RecordingServers[0].Hardware.Select(h =>
            h.Name + ":" + string.Join(",", h.Cameras[0].Events.Where(e => e.Enabled && e.EventUsed).Select(e => e.Name))));

        /// <summary>
        /// Single throws when the event is absent or listed twice.
        /// </summary>
        static int Row(DataGridView grid, string evt) => grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == evt).Index;

        static string Devices(DataGridView grid, string evt) => ((LinkTextDisplayData)grid.Rows[Row(grid, evt)].Cells[1].Value).GetFullText();

        [Fact]
        public void TwoEventsAreSubscribedOnOneCameraThenAllRemoved()
        {
            using (var host = new AdminHost())
            {
                var page = host.Page<CameraEventControl>("Event Subscriptions");
                var grid = AdminHost.Field<DataGridView>(page, "dataEvent");
                Assert.Equal(new[] { "Input Activated", "Motion Started", "Motion Stopped" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));
                Assert.Equal("Gate:; Lobby:", Saved());

                // Queued before the click: the camera names the add dialog gives back.
                host.Answers.Enqueue(new[] { "Gate" });
                AdminHost.Call(page, "ColOperation_ButtonClick", Row(grid, "Motion Started"), 0);
                Assert.Equal("Gate:MotionStart; Lobby:", Saved());
                host.Answers.Enqueue(new[] { "Gate" });
                AdminHost.Call(page, "ColOperation_ButtonClick", Row(grid, "Motion Stopped"), 0);
                Assert.Equal("Gate:MotionStart,MotionStop; Lobby:", Saved());

                // The page is built again, so its grid shows what was saved rather than its
                // earlier rows.
                page = host.Page<CameraEventControl>("Event Subscriptions");
                grid = AdminHost.Field<DataGridView>(page, "dataEvent");
                Assert.Equal("Gate (1 camera selected)", Devices(grid, "Motion Started"));
                Assert.Equal("Gate (1 camera selected)", Devices(grid, "Motion Stopped"));

                // Removing asks for confirmation, answered with OK.
                host.Answers.Enqueue(DialogResult.OK);
                AdminHost.Call(page, "ColOperation_ButtonClick", Row(grid, "Motion Started"), 1);
                Assert.Equal("Gate:MotionStop; Lobby:", Saved());
                host.Answers.Enqueue(DialogResult.OK);
                AdminHost.Call(page, "ColOperation_ButtonClick", Row(grid, "Motion Stopped"), 1);
                Assert.Equal("Gate:; Lobby:", Saved());
                // Once its last camera is removed, the event's devices cell is empty.
                Assert.Equal("", Devices(grid, "Motion Stopped"));
            }
        }
    }
}
