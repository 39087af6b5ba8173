// 002's Action Management page: actions and presets made, tested on the camera stand-ins and
// saved through the page's own controls, and its refusals.
extern alias ObjectMetadata;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ObjectMetadata::ObjectMetadata.Admin;
using ObjectMetadata::ObjectMetadata.Common;
using Plugins.Tests.Part001;
using Xunit;
using static RalvaRio.Common;

namespace Plugins.Tests.Part002
{
    /// <summary>
    /// The tests drive the page as a user would through AdminHost: they reach its private controls
    /// by field name with reflection, click them, and wait for the dialog texts with Saw.
    /// </summary>
    public class ActionManagementTests
    {
        /// <summary>
        /// The row is matched by exact text in the named list's ListView. SingleOrDefault gives
        /// null when no row matches and throws when two rows share the name.
        /// </summary>
        static ListViewItem Row(CameraActionControl page, string list, string name) =>
            AdminHost.Field<MsItemListControl>(page, list).ListView.Items.Cast<ListViewItem>().SingleOrDefault(i => i.Text == name);

        /// <summary>The user presses the mouse on a row of a list (selects it).</summary>
        static void Select(CameraActionControl page, string list, string name)
        {
            // The protected OnMouseDown is invoked with a left press 10 pixels inside the row's
            // bounds, so the ListView's own mouse handling selects the row. A missing row throws
            // at Bounds.
            var lv = AdminHost.Field<MsItemListControl>(page, list).ListView;
            var b = Row(page, list, name).Bounds;
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(lv, new object[] { new MouseEventArgs(MouseButtons.Left, 1, b.X + 10, b.Y + 10, 0) });
        }

        /// <summary>The page after a rule action Wiper on all the site's cameras is saved, chosen and made a preset of (Save as Action Preset).</summary>
        static CameraActionControl WiperPresetPage(AdminHost host, out MsActionItem action)
        {
            // The action is saved, then changed to UserDefine with every camera the
            // DeviceAssistant knows (comma-joined Guids) and saved again, before the page is
            // opened and the row selected.
            action = EventServer.SaveAction("Wiper", "True");
            action.Builtin = "UserDefine";
            action.Devs = string.Join(",", ((System.Collections.IDictionary)AdminHost.Assistant("AllMsCams")).Keys.Cast<Guid>());
            action.Save();
            var page = host.Page<CameraActionControl>("Action Management");
            Select(page, "_controlAction", "Wiper");
            AdminHost.Click(AdminHost.Field<CameraActionConfig>(page, "_configAction"), "buttonPreset");
            return page;
        }

        [Fact]
        public void ActionIsMadeTestedOnTwoCamerasSavedAndFoundAgain()
        {
            using (var host = new AdminHost())
            {
                var page = host.Page<CameraActionControl>("Action Management");
                var config = AdminHost.Field<CameraActionConfig>(page, "_configAction");
                // buttonAdd opens an empty action to fill in.
                AdminHost.Click(AdminHost.Field<MsItemListControl>(page, "_controlAction"), "buttonAdd");
                AdminHost.Field<TextBox>(config, "textName").Text = "Wiper";
                AdminHost.Field<TextBox>(config, "textUrl").Text = "/cgi-bin/wiper.cgi?run=1";
                AdminHost.Field<RichTextBox>(config, "textBody").Text = "{\"wiper\":1}";
                // The picker's answer is queued before buttonDevice is clicked, because the host's
                // timer answers the dialog from the queue once it is open.
                host.Answers.Enqueue(new[] { "Gate", "Lobby" });
                AdminHost.Click(config, "buttonDevice");
                AdminHost.Click(config, "buttonTest");
                host.Saw("This action has been successfully tested on all devices!");
                foreach (var cam in host.Cams)
                {
                    // Each camera's calls are filtered to this URL, and Single requires exactly
                    // one, sent with that camera's own credentials.
                    var call = EventServer.Answered(cam, 1).Single(c => c.Url == "/cgi-bin/wiper.cgi?run=1");
                    Assert.Equal(("POST", "{\"wiper\":1}", cam.UserName, cam.Password), (call.Method, call.Body, call.User, call.Password));
                }

                AdminHost.Click(config, "buttonSave");
                host.Saw("Save Action data successfully!");
                // The saved action must appear among the rule definitions under its
                // manufacturer-prefixed name, and reopening the page must reload its URL.
                Assert.Contains(host.Server.ActionManager.GetActionDefinitions(), d => d.Name.EndsWith(" Wiper"));
                page = host.Page<CameraActionControl>("Action Management");
                Select(page, "_controlAction", "Wiper");
                Assert.Equal("/cgi-bin/wiper.cgi?run=1", AdminHost.Field<TextBox>(AdminHost.Field<CameraActionConfig>(page, "_configAction"), "textUrl").Text);
            }
        }

        [Fact]
        public void PresetOfAnActionIsTestedAndSavedAndKeepsItsActionFromDeletion()
        {
            using (var host = new AdminHost())
            {
                var page = WiperPresetPage(host, out var action);
                var preset = AdminHost.Field<CameraPresetConfig>(page, "_configPreset");
                AdminHost.Click(preset, "buttonTest");
                host.Saw("This action has been successfully tested on all devices!");
                // The preset test must have sent the action's URL and body to every camera.
                Assert.All(host.Cams, c => Assert.Contains(EventServer.Answered(c, 1), x => x.Url == action.Url && x.Body == action.Body));
                AdminHost.Click(preset, "buttonSave");
                host.Saw("Save Action Preset data successfully!");
                // Exactly one preset is stored. Its name is built from the action's name, Action
                // holds the action's id as a string, and Devs holds the action's camera list.
                var saved = MsPresetItem.LoadAll().Values.Single();
                Assert.Equal(("Wiper on cameras", action.FQID.ObjectId.ToString(), action.Devs), (saved.Name, saved.Action, saved.Devs));

                int shown = host.Shown.Count;
                // The private handler is called directly with the row's click arguments, as the
                // row's operate button would raise it. With no queued answers the host's user
                // answers any Prompt with OK.
                AdminHost.Call(page, "ActionListView_OperateButtonClick", null, new ListViewItemMouseClickEventArgs(Row(page, "_controlAction", "Wiper"), null));
                Assert.StartsWith("This action has been referenced by Action Preset and cannot be deleted!", host.Shown.Last());
                AdminHost.Call(page, "ActionListView_OperateButtonClick", null, new ListViewItemMouseClickEventArgs(Row(page, "_controlAction", "Day Mode"), null));
                // Day Mode also produces exactly one dialog, and the final list shows that neither
                // Day Mode nor the referenced Wiper was deleted.
                Assert.Equal(shown + 1, host.Shown.Count);
                Assert.Equal(new[] { "Day Mode", "Night Mode", "Reboot", "Wiper" }, MsActionItem.LoadAll().Values.Select(a => a.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public void PresetWhoseActionIsChangedDuringItsTestIsNotSavedUntested()
        {
            using (var host = new AdminHost())
            {
                var preset = AdminHost.Field<CameraPresetConfig>(WiperPresetPage(host, out _), "_configPreset");
                // The first camera answers the test only once the user has picked another action.
                var answer = new ManualResetEventSlim();
                // The handler keeps camera 0 from answering for up to 20 s, until the combo has
                // been switched to another action.
                host.Cams[0].CallReceived += (c, call) => answer.Wait(20000);
                AdminHost.Click(preset, "buttonTest");
                var combo = AdminHost.Field<ComboBox>(preset, "comboAction");
                // Any action other than Wiper is picked, so the selection no longer matches the
                // one that was tested.
                combo.SelectedItem = combo.Items.Cast<VideoOS.Platform.Item>().First(a => a.Name != "Wiper");
                answer.Set();
                host.Saw("This action has been successfully tested on all devices!");
                AdminHost.Click(preset, "buttonSave");
                // The test still reports success, but Save refuses because the selected action was
                // not the one tested, and no preset is stored.
                host.Saw("Please click the Test button and ensure that the action is successfully tested on all devices!");
                Assert.Empty(MsPresetItem.LoadAll());
            }
        }

        [Fact]
        public void ActionWithoutANameIsNotSaved()
        {
            using (var host = new AdminHost())
            {
                var page = host.Page<CameraActionControl>("Action Management");
                var config = AdminHost.Field<CameraActionConfig>(page, "_configAction");
                AdminHost.Click(AdminHost.Field<MsItemListControl>(page, "_controlAction"), "buttonAdd");
                // The name is left empty while the URL and body are valid, so only the name check
                // can refuse the save.
                AdminHost.Field<TextBox>(config, "textUrl").Text = "/cgi-bin/wiper.cgi?run=1";
                AdminHost.Field<RichTextBox>(config, "textBody").Text = "{\"wiper\":1}";
                AdminHost.Click(config, "buttonSave");
                var warn = AdminHost.Field<Label>(config, "warnName");
                Assert.True(warn.Visible);
                Assert.Equal("Please input the correct Name", warn.Text);
                // Only the three built-in actions stay stored; the unnamed one was not added.
                Assert.Equal(3, MsActionItem.LoadAll().Count);
            }
        }
    }
}
