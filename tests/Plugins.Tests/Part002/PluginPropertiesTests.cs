// 002's Plugin Properties page: this machine's addresses, a new LPR port saved through the event
// server (its listener moves), a port in use refused with the server's message, post settings synced.
extern alias ObjectMetadata;
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;
using ObjectMetadata::ObjectMetadata.Admin;
using ObjectMetadata::ObjectMetadata.Common;
using Plugins.Tests.Part001;
using Xunit;

namespace Plugins.Tests.Part002
{
    public class PluginPropertiesTests
    {
        /// <summary>
        /// True only when a TCP connect to the loopback port is accepted; a refused connect raises
        /// SocketException and gives false, which is how the test sees which port the LPR listener
        /// is on.
        /// </summary>
        static bool Listening(int port)
        {
            try { using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, port); return true; } }
            catch (SocketException) { return false; }
        }

        /// <summary>Types the port and presses Save; returns the text of the notice the page shows.</summary>
        static string SavePort(PluginPropConfig config, int port)
        {
            // Notices already open are taken first so that the wait below picks up only a notice
            // raised by this save; without this, a notice left over from an earlier save could be
            // read again.
            var shown = Application.OpenForms.OfType<Notify>().ToList();
            Ui.Get<Control>(config, "textHttpsPort").Text = port.ToString();
            Ui.Click(config, "buttonSave");
            Notify notice = null;
            AdminHost.Wait(() => (notice = Application.OpenForms.OfType<Notify>().Except(shown).LastOrDefault()) != null, "a notice", 10000);
            // The notice must hold exactly one Label, whose text is a title and a message joined
            // by a newline, e.g. "Success\nSave Configuration successful!". It is then closed so
            // it does not stay among the open forms.
            string text = notice?.Controls.OfType<Label>().Single().Text;
            notice?.Close();
            return text;
        }

        [Fact]
        public void SavesANewPortRefusesOneInUseAndSyncsThePostSettings()
        {
            Ui.Run(() =>
            {
                using (var host = new LprAdminHost())
                {
                    var page = host.Page<PulginConfigControl>("Plugin Properties");
                    var config = Ui.Get<PluginPropConfig>(page, "_config");
                    var addresses = Ui.Get<ComboBox>(config, "comboLprAddr");
                    AdminHost.Wait(() => addresses.Items.Count > 0, "addresses", 10000);
                    var mine = NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address.ToString()).ToList();
                    // Every address the page offers must be one of this machine's unicast
                    // addresses.
                    Assert.All(addresses.Items.Cast<string>(), a => Assert.Contains(a, mine));

                    // The answer is armed before the click because the click opens the picker
                    // modally and returns only once the picker is answered.
                    Ui.OnModal<SelectItem>(d => Ui.Pick(d, "LPR Cam 1"));
                    Ui.Click(config, "buttonLprDevice");
                    int port = EventServerServicesTests.FreePort();
                    Assert.Equal("Success\nSave Configuration successful!", SavePort(config, port));
                    Assert.True(Listening(port));
                    Assert.Equal(port, ObjectMetadata::RalvaRio.Common.MsPluginPropItem.Load().Port);

                    // Port 0 lets the OS choose a free port, which this listener then holds. The
                    // page's save of that port must be refused, and the stored port must stay as
                    // it was.
                    var blocker = new TcpListener(IPAddress.Any, 0);
                    blocker.Start();
                    try
                    {
                        Assert.Equal("Error\nPort is already in use.", SavePort(config, ((IPEndPoint)blocker.LocalEndpoint).Port));
                        Assert.Equal(port, ObjectMetadata::RalvaRio.Common.MsPluginPropItem.Load().Port);
                    }
                    finally { blocker.Stop(); }

                    // Saving the working port again after the refusal still succeeds.
                    Assert.Equal("Success\nSave Configuration successful!", SavePort(config, port));
                    Ui.Click(config, "buttonSync");
                    var result = Ui.Get<Control>(config, "textSyncResult");
                    AdminHost.Wait(() => result.Text.Contains("LPR Cam 1"), "the sync result", 10000);
                    Assert.Equal("LPR Cam 1: Synchronize succeed.", result.Text.Trim());
                    // Only LPR Cam 1 was picked, so only it got a post address ending in
                    // ":port/lpr" and a post template; Cam 2 keeps no post address.
                    Assert.Contains(":" + port + "/lpr", host.Cams[0].LprPost);
                    Assert.NotNull(host.Cams[0].PostTemplate);
                    Assert.Null(host.Cams[1].LprPost);
                }
            });
        }
    }
}
