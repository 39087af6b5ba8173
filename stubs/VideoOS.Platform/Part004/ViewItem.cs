// Stands in for the host SDK's smart-client view items (VideoOS.Platform.Client): the view-item
// plug-in a definition hands the host, the manager the host makes for each view item and whose
// properties it keeps in the view's definition, the WPF control the manager builds, and the window
// and mode the host gives that control. The WPF controls compile here and are not run.
// In setup mode the host shows the manager's Windows Forms properties control in its properties pane.
using System;
using System.Collections.Generic;

namespace VideoOS.Platform
{
    public enum Mode { ClientLive, ClientPlayback, ClientSetup }

    public abstract partial class PluginDefinition
    {
        public virtual List<Client.ViewItemPlugin> ViewItemPlugins => new List<Client.ViewItemPlugin>();
    }
}

namespace VideoOS.Platform.Client
{
    public abstract class ViewItemPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract ViewItemManager GenerateViewItemManager();
        public abstract void Init();
        public abstract void Close();
    }

    public abstract class ViewItemManager
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        protected ViewItemManager(string type)
        {
            Type = type;
        }

        public string Type { get; }

        /// <summary>Set by the host: the view item's place in its view.</summary>
        public FQID FQID { get; set; }

        public string GetProperty(string key)
        {
            string value;
            return _properties.TryGetValue(key, out value) ? value : null;
        }

        public void SetProperty(string key, string value)
        {
            _properties[key] = value;
        }

        /// <summary>The host writes the properties into the view's definition; here they stay in this object.</summary>
        public void SaveProperties()
        {
        }

        /// <summary>Called by the host once it has set the properties stored with the view.</summary>
        public virtual void PropertiesLoaded()
        {
        }

        public virtual ViewItemWpfUserControl GenerateViewItemWpfUserControl()
        {
            return null;
        }

        /// <summary>Called by the host in setup mode for the view item's control in the properties pane.</summary>
        public virtual PropertiesUserControl GeneratePropertiesUserControl()
        {
            return null;
        }
    }

    /// <summary>
    /// The view item's settings in the properties pane: the host calls Init once it has generated
    /// the control, and Save when the user leaves setup mode.
    /// </summary>
    public class PropertiesUserControl : System.Windows.Forms.UserControl
    {
        public virtual void Init()
        {
        }

        public virtual void Save()
        {
        }
    }

    public class WindowInformation
    {
        public Item ViewAndLayoutItem { get; set; }
        public Item Window { get; set; }
        public Mode Mode { get; set; }
    }

    public class ViewItemWpfUserControl : System.Windows.Controls.UserControl
    {
        public event EventHandler ClickEvent;
        public event EventHandler DoubleClickEvent;

        /// <summary>Set by the host before Init.</summary>
        public WindowInformation WindowInformation { get; set; }

        public virtual bool Selected { get; set; }

        public virtual bool ShowToolbar
        {
            get { return true; }
        }

        public virtual void Init()
        {
        }

        public virtual void Close()
        {
        }

        public virtual void Print()
        {
        }

        /// <summary>The host prints the view item's image with these texts; logged here.</summary>
        public void Print(string title, string description, string cameraName)
        {
            EnvironmentManager.Instance.Log("Host", false, "Print", title + " / " + description + " / " + cameraName);
        }

        public void FireClickEvent()
        {
            ClickEvent?.Invoke(this, EventArgs.Empty);
        }

        public void FireDoubleClickEvent()
        {
            DoubleClickEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ToolbarPluginWpfUserControl : System.Windows.Controls.UserControl
    {
    }
}
