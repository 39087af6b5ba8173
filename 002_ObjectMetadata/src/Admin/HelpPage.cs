using System.Drawing;
using System.Windows.Forms;
using ObjectMetadata.Common;
using static RalvaRio.Common;

namespace ObjectMetadata.Admin
{
    /// <summary>
    /// Page of the plugin's top tree node: its name, version and what each node below it does.
    /// </summary>
    public class HelpPage : UserControl
    {
        /// <summary>
        /// Fixed 640x320 page: the title sits at the top, and the help label, anchored on all four
        /// sides, grows with the page.
        /// </summary>
        public HelpPage()
        {
            BackColor = Color.White;
            Font = MsFont.RegularFont;
            Size = new Size(640, 320);

            // Shows the shared node name, two spaces, then the version.
            var labelTitle = new Label
            {
                Text = SharedNodeName + "  " + GetVersionString(),
                Font = MsFont.BlackFont,
                ForeColor = MsColor.MsBlue,
                AutoSize = true,
                Location = new Point(24, 24),
            };
            // The node list is typed in by hand; it has to be edited whenever a node below the top
            // node is added, renamed or removed.
            var labelHelp = new Label
            {
                Text =
                    "Device Assistant: the " + ManufacturerName + " cameras of the system, their web pages and firmware upgrade.\n\n" +
                    "Action Management: camera actions and action presets, used by rules.\n\n" +
                    "Event Subscriptions: which cameras report each device event.\n\n" +
                    "LPR Watch List: license plate lists, their import and export, and their sync to cameras.\n\n" +
                    "Plugin Properties: the LPR listener that receives the cameras' plate events.\n\n" +
                    "Action Management, Event Subscriptions and Plugin Properties are shown to administrators only.",
                Location = new Point(24, 60),
                Size = new Size(592, 240),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom,
            };
            Controls.Add(labelTitle);
            Controls.Add(labelHelp);
        }
    }
}
