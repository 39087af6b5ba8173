/*
 * Defines event data that carries a read-only display type, and two view item toolbar plugins that
 * add overflow-menu buttons to one view item plugin in the live and playback workspaces. Each
 * plugin class fixes where its button may appear and creates one instance per view item. The
 * platform gives each instance its view item and window, and the instance stores them. When the
 * button is used, the instance sends a message through EnvironmentManager with both FQIDs, so a
 * receiver can tell which view item the request is for. The copy button sends on Activate, while
 * the settings button sends on every change to its checked state.
 */
using static Torvonix.Player.Render;
using System;
using System.Drawing;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.UI.Controls;

namespace VideoRender.Client
{
    /// <summary>
    /// Event data whose DisplayType is set once in the constructor and can only be read afterwards.
    /// </summary>
    public class DisplayChangedEventArgs : EventArgs
    {
        public  DisplayChangedEventArgs(DisplayType displayType)
        {
            mDisplayType = displayType;
        }
        private readonly DisplayType mDisplayType;
        public DisplayType DisplayType
        {
            get { return mDisplayType; }
        }
    }

    #region 复制图片到粘贴板
    /// <summary>
    /// 复制图片至剪粘板
    /// </summary>
    internal class ViewItemToolBarCopyToClipboardButtonInstance : ViewItemToolbarPluginInstance
    {
        public ViewItemToolBarCopyToClipboardButtonInstance(VideoOSIconSourceBase icon)
        {
            mIcon = icon;
        }

        private VideoOSIconSourceBase mIcon;
        private Item mViewItemInstance;
        private Item mWindow;
        /// <summary>
        /// Activate reads both stored items, so Init must run first or Activate throws a
        /// NullReferenceException.
        /// </summary>
        public override void Init(Item viewItemInstance, Item window)
        {
            mViewItemInstance = viewItemInstance;
            mWindow = window;
            Tooltip = Title = "Copy to clipboard";
            IconSource = mIcon;
        }

        public override void Activate()
        {
            // Uses the same SettingButtonMessageData type as the settings button, but the message
            // id is different and show keeps its default value.
            Message message = new Message(VideoRenderDefinition.CopyToClipboardButtonId);
            message.Data = new VideoRenderDefinition.SettingButtonMessageData
            {
                ViewItemInstanceFQID = mViewItemInstance.FQID,
                WindowFQID = mWindow.FQID,
            };
            // Only receivers registered for CopyToClipboardButtonId get this message, and they use
            // the two FQIDs to find the target view item and window.
            EnvironmentManager.Instance.SendMessage(message);
        }

        public override void Close()
        {
        }
    }

    internal class ViewItemToolBarCopyToClipboardButton : ViewItemToolbarPlugin
    {
        private VideoOSIconSourceBase mIcon;

        public ViewItemToolBarCopyToClipboardButton()
            : base()
        {
            mIcon = new VideoOSIconBuiltInSource()
            {
                Icon = VideoOSIconBuiltInSource.Icons.CopyToClipboard
            };
        }

        public override Guid Id
        {
            get { return VideoRenderDefinition.ToolbarCopyPluginId; }
        }

        public override string Name
        {
            get { return "Set view item background action view item toolbar plugin"; }
        }

        public override ToolbarPluginOverflowMode ToolbarPluginOverflowMode
        {
            get
            {
                // The button never appears directly on the view item toolbar and is reached only
                // through the overflow menu.
                return ToolbarPluginOverflowMode.AlwaysInOverflow;
            }
        }

        public override ToolbarPluginType ToolbarPluginType
        {
            get
            {
                // An Action button triggers Activate on the instance, unlike the settings button,
                // which reacts to IsChecked changes.
                return ToolbarPluginType.Action;
            }
        }

        public override void Init()
        {
            // The three lists limit the button to view items of
            // VideoRenderDefinition.ViewItemPluginId, in the live and playback workspaces only,
            // and only while the workspace is in the Normal state.
            ViewItemToolbarPlaceDefinition.ViewItemIds = new System.Collections.Generic.List<System.Guid> { VideoRenderDefinition.ViewItemPluginId };
            ViewItemToolbarPlaceDefinition.WorkSpaceIds = new System.Collections.Generic.List<System.Guid> { ClientControl.LiveBuildInWorkSpaceId, ClientControl.PlaybackBuildInWorkSpaceId };
            ViewItemToolbarPlaceDefinition.WorkSpaceStates = new System.Collections.Generic.List<WorkSpaceState>
            {
                WorkSpaceState.Normal,
            };
        }

        public override void Close()
        {
        }

        public override ViewItemToolbarPluginInstance GenerateViewItemToolbarPluginInstance()
        {
            // Each call creates a new instance, but every instance shares the single icon object
            // built in the constructor.
            return new ViewItemToolBarCopyToClipboardButtonInstance(mIcon);
        }
    }
    #endregion

    #region 播放时设置显示模式
    /// <summary>
    /// 设置播放模式
    /// </summary>
    public class ViewItemToolBarSettingButtonInstance : ViewItemToolbarPluginInstance
    {
        public ViewItemToolBarSettingButtonInstance(VideoOSIconSourceBase icon)
        {
            mIcon = icon;
        }

        private VideoOSIconSourceBase mIcon;
        private Item mViewItemInstance;
        private Item mWindow;

        public override void Init(Item viewItemInstance, Item window)
        {
            mViewItemInstance = viewItemInstance;
            mWindow = window;
            Tooltip = Title = "Fisheye Dewarping Settings";
            IconSource = mIcon;
        }

        /// <summary>
        /// Sends the new checked state as show, so checking the button gives true and unchecking it
        /// gives false, for the same view item and window.
        /// </summary>
        public override void OnIsCheckedChanged()
        {
            Message message = new Message(VideoRenderDefinition.SettingButtonId);
            if (IsChecked)
            {
                message.Data = new VideoRenderDefinition.SettingButtonMessageData
                {
                    ViewItemInstanceFQID = mViewItemInstance.FQID,
                    WindowFQID = mWindow.FQID,
                    show = true
                };
            }
            else
            {
                message.Data = new VideoRenderDefinition.SettingButtonMessageData
                {
                    ViewItemInstanceFQID = mViewItemInstance.FQID,
                    WindowFQID = mWindow.FQID,
                    show = false
                };
            }
            EnvironmentManager.Instance.SendMessage(message);
        }

        public override void Close()
        {
            // After Close, a later OnIsCheckedChanged would throw, because it reads both of these
            // fields.
            mViewItemInstance = null;
            mWindow = null;
        }
    }
    /// <summary>
    /// 设置播放模式
    /// </summary>
    public class ViewItemToolBarSettingButton : ViewItemToolbarPlugin
    {
        private VideoOSIconSourceBase mIcon;
        /// <summary>
        /// Holds only the most recently generated instance, so with several view items open it
        /// points to the last one created.
        /// </summary>
        public ViewItemToolBarSettingButtonInstance mSettingButtonInstance;
        public ViewItemToolBarSettingButton()
            : base()
        {
            mIcon = new VideoOSIconBuiltInSource()
            {
                Icon = VideoOSIconBuiltInSource.Icons.Setup
            };
        }

        public override Guid Id
        {
            get { return VideoRenderDefinition.ToolbarSettingPluginId; }
        }

        public override string Name
        {
            get { return "Set view item background action view item toolbar plugin"; }
        }

        public override ToolbarPluginOverflowMode ToolbarPluginOverflowMode
        {
            get
            {
                return ToolbarPluginOverflowMode.AlwaysInOverflow;
            }
        }

        public override ToolbarPluginType ToolbarPluginType
        {
            get
            {
                return ToolbarPluginType.Auxiliary;
            }
        }

        public override void Init()
        {
            // Uses the same placement as the copy button, so both buttons appear on the same view
            // items and workspaces.
            ViewItemToolbarPlaceDefinition.ViewItemIds = new System.Collections.Generic.List<System.Guid> { VideoRenderDefinition.ViewItemPluginId };
            ViewItemToolbarPlaceDefinition.WorkSpaceIds = new System.Collections.Generic.List<System.Guid> { ClientControl.LiveBuildInWorkSpaceId, ClientControl.PlaybackBuildInWorkSpaceId };
            ViewItemToolbarPlaceDefinition.WorkSpaceStates = new System.Collections.Generic.List<WorkSpaceState>
            {
                WorkSpaceState.Normal,
            };
        }

        public override void Close()
        {
            // Drops the reference to the last generated instance.
            mSettingButtonInstance = null;
        }

        public override ViewItemToolbarPluginInstance GenerateViewItemToolbarPluginInstance()
        {
            mSettingButtonInstance = new ViewItemToolBarSettingButtonInstance(mIcon);
            return mSettingButtonInstance;
        }
    }
    #endregion
}
