using System.Windows.Forms;

namespace ObjectMetadata.Admin
{
    /// <summary>
    /// Page of the Plugin Properties node: hosts PluginPropConfig, which does the work.
    /// </summary>
    public class PulginConfigControl : MsNodeControl
    {
        /// <summary>
        /// Set by the constructor and cleared in Close, so PluginPropConfig reaches the open page.
        /// </summary>
        public static PulginConfigControl Instance;

        private PluginPropConfig _config = new PluginPropConfig();

        public PulginConfigControl()
        {
            Instance = this;
            AutoScroll = true;
            _config.Dock = DockStyle.Fill;
            Controls.Add(_config);
        }

        public override void FillContent()
        {
            _config.LoadData();
        }

        public override bool Save()
        {
            return _config.Save();
        }

        public override void Close()
        {
            _config.CloseControl();
            Instance = null;
        }

        /// <summary>
        /// Asks the admin window holding the page to run its own Save command (Ctrl+S).
        /// </summary>
        public void SendSave(Form form)
        {
            if (form == null)
                return;
            form.Activate();
            SendKeys.Send("^s");
        }
    }
}
