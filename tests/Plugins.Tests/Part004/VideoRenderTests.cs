/*
 * Tests the definition, view item manager and toolbar buttons without a running host.
 * StartDefinition starts the definition and then each plug-in it exposes, as the host would.
 * Listen captures the button messages through the message bus, and NewItem gives each test fresh
 * items so messages can be matched by instance. The last test loads a SearchSite so the properties
 * panel has cameras to show.
 */
extern alias VideoRender;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using VideoRender::VideoRender.Client;
using Xunit;
using static Torvonix.Player.Render;

namespace Plugins.Tests.Part004
{
    /// <summary>
    /// The fisheye view plug-in (004) as the smart client loads it: the definition, its view item
    /// plug-in and manager, and the two toolbar buttons. The view and the settings panel are WPF
    /// and are not run.
    /// </summary>
    public class VideoRenderTests
    {
        /// <summary>
        /// The definition is started before its plug-ins because their lists come from it.
        /// </summary>
        private static VideoRenderDefinition StartDefinition()
        {
            var definition = new VideoRenderDefinition();
            definition.Init();
            foreach (var plugin in definition.ViewItemPlugins) plugin.Init();
            foreach (var plugin in definition.ViewItemToolbarPlugins) plugin.Init();
            return definition;
        }

        private static Item NewItem(Guid kind, string name)
        {
            // Each call gets a new object id under the master site with no parent, so tests can
            // tell the view item from the window by reference.
            return new Item(new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.Empty, Guid.NewGuid(), FolderType.No, kind), name);
        }

        /// <summary>Starts a toolbar button's instance on a view item and collects what it sends under messageId.</summary>
        private static List<VideoRenderDefinition.SettingButtonMessageData> Listen(string messageId, out object registration)
        {
            // Every message under messageId is cast to SettingButtonMessageData, and the handler
            // returns null. Callers must pass registration to UnRegisterReceiver so later tests
            // don't receive these messages.
            var received = new List<VideoRenderDefinition.SettingButtonMessageData>();
            registration = EnvironmentManager.Instance.RegisterReceiver(
                (message, destination, sender) => { received.Add((VideoRenderDefinition.SettingButtonMessageData)message.Data); return null; },
                new MessageIdFilter(messageId));
            return received;
        }

        [Fact]
        public void Definition_hands_the_host_one_view_item_plugin_and_the_two_toolbar_buttons_on_its_view_items()
        {
            var definition = StartDefinition();

            Assert.StartsWith(VideoRender::RalvaRio.Common.SharedNodeName, definition.Name);
            var viewItemPlugin = Assert.Single(definition.ViewItemPlugins);
            Assert.Equal(VideoRenderDefinition.ViewItemPluginId, viewItemPlugin.Id);
            // Order matters: the copy button is at index 0 and the settings button at index 1, and
            // the other tests index into this list.
            Assert.Equal(new[] { VideoRenderDefinition.ToolbarCopyPluginId, VideoRenderDefinition.ToolbarSettingPluginId },
                definition.ViewItemToolbarPlugins.Select(p => p.Id));
            foreach (var toolbar in definition.ViewItemToolbarPlugins)
                Assert.Equal(new[] { VideoRenderDefinition.ViewItemPluginId }, toolbar.ViewItemToolbarPlaceDefinition.ViewItemIds);

            // Each view item's manager holds the settings button the definition hands the host.
            var manager = Assert.IsType<VideoRenderViewItemManager>(viewItemPlugin.GenerateViewItemManager());
            // Same instance, not just the same type, so unchecking through the manager reaches the
            // button the host placed.
            Assert.Same(definition.ViewItemToolbarPlugins[1], manager.mSettingButton);
        }

        [Fact]
        public void Copy_button_sends_copy_to_clipboard_with_the_view_item_and_window()
        {
            var definition = StartDefinition();
            Item viewItem = NewItem(Kind.View, "view item"), window = NewItem(Kind.Window, "window");
            var instance = definition.ViewItemToolbarPlugins[0].GenerateViewItemToolbarPluginInstance();
            instance.Init(viewItem, window);

            object registration;
            // The receiver is registered before Activate so the message it sends is caught.
            var received = Listen(VideoRenderDefinition.CopyToClipboardButtonId, out registration);
            try
            {
                instance.Activate();
            }
            finally
            {
                EnvironmentManager.Instance.UnRegisterReceiver(registration);
            }

            // One Activate sends exactly one message, carrying the same FQID objects the instance
            // was given.
            var data = Assert.Single(received);
            Assert.Same(viewItem.FQID, data.ViewItemInstanceFQID);
            Assert.Same(window.FQID, data.WindowFQID);
        }

        [Fact]
        public void Settings_button_sends_show_and_hide_and_is_unchecked_through_the_manager()
        {
            var definition = StartDefinition();
            var manager = (VideoRenderViewItemManager)definition.ViewItemPlugins[0].GenerateViewItemManager();
            Item viewItem = NewItem(Kind.View, "view item"), window = NewItem(Kind.Window, "window");
            var instance = definition.ViewItemToolbarPlugins[1].GenerateViewItemToolbarPluginInstance();
            instance.Init(viewItem, window);

            object registration;
            var received = Listen(VideoRenderDefinition.SettingButtonId, out registration);
            try
            {
                // Checking the button sends show true. Unchecking it through the manager's
                // reference sends show false, so the manager's instance must be the one just
                // created.
                instance.IsChecked = true;
                // What the view does on entering setup mode.
                manager.mSettingButton.mSettingButtonInstance.IsChecked = false;
            }
            finally
            {
                EnvironmentManager.Instance.UnRegisterReceiver(registration);
            }

            // The order must be true then false, one message per change.
            Assert.Equal(new[] { true, false }, received.Select(d => d.show));
            Assert.All(received, d => Assert.Same(viewItem.FQID, d.ViewItemInstanceFQID));
            Assert.All(received, d => Assert.Same(window.FQID, d.WindowFQID));
        }

        [Fact]
        public void Manager_gives_the_renderer_the_display_type_the_settings_panel_set()
        {
            var manager = (VideoRenderViewItemManager)StartDefinition().ViewItemPlugins[0].GenerateViewItemManager();
            // Before any panel change the manager reports OriginFrame.
            Assert.Equal(DisplayType.OriginFrame, manager.FisheyeDisplayType);

            // What the view does when the settings panel raises DisplayChangedEvent.
            manager.DisplayType = DisplayType.OnePtzRectifys4R;

            Assert.Equal(DisplayType.OnePtzRectifys4R, manager.FisheyeDisplayType);
        }

        [Fact]
        public void Properties_control_sets_the_camera_install_mode_and_lens_angle_the_manager_hands_the_view()
        {
            // The site is loaded so the camera tree lists the three cameras by name.
            var site = new Part003.SearchSite();
            site.Load();
            var manager = (VideoRenderViewItemManager)StartDefinition().ViewItemPlugins[0].GenerateViewItemManager();
            int changes = 0;
            manager.PropertyChangedEvent += (sender, e) => changes++;

            // What the host does in setup mode, and the user's picks in the properties pane.
            var properties = manager.GeneratePropertiesUserControl();
            properties.Init();
            // Flattens the control tree depth first, each parent before its children.
            IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
            var controls = All(properties).ToList();
            // Each Single requires the panel to hold exactly one TreeView, one ComboBox and one
            // NumericUpDown, and a top-level node named Cam 2.
            controls.OfType<TreeView>().Single().Nodes.Cast<TreeNode>().Single(n => n.Text == "Cam 2").Checked = true;
            controls.OfType<ComboBox>().Single().SelectedItem = InstallType._Panoram;
            // NumericUpDown throws if 200 is outside its Minimum to Maximum range.
            controls.OfType<NumericUpDown>().Single().Value = 200;
            // Save is what passes the three picks to the manager.
            properties.Save();

            Assert.Equal(site.Cam2.Id, manager.SelectedCamera.FQID.ObjectId);
            Assert.Equal(InstallType._Panoram, manager.FisheyeMode);
            Assert.Equal(200, manager.FishEyeFOVAngle);
            // Three values change, yet Save raises PropertyChangedEvent only once.
            Assert.Equal(1, changes);
        }
    }
}
