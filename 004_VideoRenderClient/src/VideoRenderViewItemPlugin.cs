/*
 * Registers the fisheye view item with the smart client under ViewItemPluginId. It creates one
 * manager per view item and hands each the settings toolbar button received at construction, so
 * all managers share that single button.
 */
using System;
using VideoOS.Platform.Client;

namespace VideoRender.Client
{
    /// <summary>
    /// The fisheye view item the smart client offers; each view item gets its own manager.
    /// </summary>
    public class VideoRenderViewItemPlugin : ViewItemPlugin
    {
        private readonly ViewItemToolBarSettingButton mSettingButton;

        public VideoRenderViewItemPlugin(ViewItemToolBarSettingButton settingButton)
        {
            mSettingButton = settingButton;
        }

        public override Guid Id
        {
            get { return VideoRenderDefinition.ViewItemPluginId; }
        }

        public override string Name
        {
            get { return "Fisheye Dewarping"; }
        }

        /// <summary>
        /// Called once per view item; every manager gets the same button instance.
        /// </summary>
        public override ViewItemManager GenerateViewItemManager()
        {
            return new VideoRenderViewItemManager(mSettingButton);
        }

        public override void Init()
        {
        }

        public override void Close()
        {
        }
    }
}
