/*
 * Runs a WPF toolbar panel for a fisheye view in which the nine display layout check boxes act as
 * one radio group, with a separate box that switches fisheye rendering on or off. Each layout maps
 * to a DisplayTypeValue holding its checked flag and the name of the bound property, and the
 * control is its own DataContext, so XAML bindings read and write the IsChecked* properties.
 * Selecting a layout marks it, raises DisplayChangedEvent, then clears every other layout and
 * raises PropertyChanged for each one it clears. The current layout and the fisheye enable flag
 * live in the shared VideoRenderViewItemManager, which updateCheckBox re-reads when the selection
 * changes from outside the panel.
 */
using static Torvonix.Player.Render;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace VideoRender.Client
{
    /// <summary>
    /// FishEyeControlUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class FishEyeControlUserControl : VideoOS.Platform.Client.ToolbarPluginWpfUserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared owner of DisplayType and FishEyeEnable; this control reads both and writes
        /// FishEyeEnable, but never writes DisplayType itself.
        /// </summary>
        private readonly VideoRenderViewItemManager mViewItemManager = null;
        private InstallType mInstallType;
        /// <summary>
        /// Each key is one layout; the value's property name must equal the matching IsChecked*
        /// property, or OnPropertyChanged will not refresh that box.
        /// </summary>
        private Dictionary<DisplayType, DisplayTypeValue> mCheckBoxs;

        /// <summary>
        /// Raised without a null check, so a handler must be attached before any setter selects a
        /// new layout.
        /// </summary>
        public event EventDisplayChangedDelegate DisplayChangedEvent;
        public event PropertyChangedEventHandler PropertyChanged;

        public FishEyeControlUserControl(VideoRenderViewItemManager viewItemManager)
        {
            this.mViewItemManager = viewItemManager;
            mCheckBoxs = new Dictionary<DisplayType, DisplayTypeValue>();
            mCheckBoxs.Add(DisplayType.OriginFrame, new DisplayTypeValue(false, "IsChecked1O"));
            mCheckBoxs.Add(DisplayType.OnePTZ, new DisplayTypeValue(false, "IsChecked1P"));
            mCheckBoxs.Add(DisplayType.TwoPTZ, new DisplayTypeValue(false, "IsChecked2P"));
            mCheckBoxs.Add(DisplayType.FourR, new DisplayTypeValue(false, "IsChecked4R"));
            mCheckBoxs.Add(DisplayType.OneRectify3R, new DisplayTypeValue(false, "IsChecked1O3R"));
            mCheckBoxs.Add(DisplayType.OnePtzRectify1R, new DisplayTypeValue(false, "IsChecked1P1R"));
            mCheckBoxs.Add(DisplayType.OnePtzRectifys4R, new DisplayTypeValue(false, "IsChecked1P4R"));
            mCheckBoxs.Add(DisplayType.OnePtzRectifys6R, new DisplayTypeValue(false, "IsChecked1P6R"));
            mCheckBoxs.Add(DisplayType.OnePlusRectify8R, new DisplayTypeValue(false, "IsChecked1O8R"));
            // The manager's current layout must be one of the nine keys above, otherwise the
            // indexer throws KeyNotFoundException; the table is filled before InitializeComponent
            // so bindings read the right initial state.
            mCheckBoxs[viewItemManager.DisplayType].mChecked = true;

            InitializeComponent();
            this.DataContext = this;
            // Named controls exist only after InitializeComponent, so this assignment has to come
            // after it.
            this.checkbox_enable.IsChecked = viewItemManager.FishEyeEnable;
        }


        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Syncs the panel to a layout already chosen elsewhere: it raises no DisplayChangedEvent
        /// and passes false so FishEyeEnable is left as it is.
        /// </summary>
        public void updateCheckBox()
        {
            mCheckBoxs[mViewItemManager.DisplayType].mChecked = true;
            OnPropertyChanged(mCheckBoxs[mViewItemManager.DisplayType].mPropertyName);
            cancelOtherCheckBox(mViewItemManager.DisplayType, false);
        }

        public InstallType InstallType
        {
            get { return mInstallType; }
            set
            {
                mInstallType = value;
                // Panoram installs disable the 2P, 1P6R and 1O8R choices; every other install type
                // enables them.
                this.checkBox_2P.IsEnabled = mInstallType != InstallType._Panoram;
                this.checkBox_1P6R.IsEnabled = mInstallType != InstallType._Panoram;
                this.checkBox_1O8R.IsEnabled = mInstallType != InstallType._Panoram;
            }
        }

        public bool IsCheckedEnable
        {
            // Writes through to the manager without raising PropertyChanged, since this setter is
            // reached from the bound box itself.
            set { mViewItemManager.FishEyeEnable = value; }
            get { return mViewItemManager.FishEyeEnable; }
        }
        public bool IsChecked1O
        {
            set
            {
                // The assigned value is not read. A write to an already-selected layout returns
                // here, so the binding writing back true raises no second event and unchecking the
                // selected box leaves its flag set. A write to any other layout selects it.
                if (mCheckBoxs[DisplayType.OriginFrame].mChecked)
                {
                    return;
                }

                // The flag is set before the event, so during the event handlers see both this
                // layout and the previous one as checked until cancelOtherCheckBox runs.
                mCheckBoxs[DisplayType.OriginFrame].mChecked = true;
                DisplayChangedEvent(this, new DisplayChangedEventArgs(DisplayType.OriginFrame));
                cancelOtherCheckBox(DisplayType.OriginFrame);
            }
            get
            {
                return mCheckBoxs[DisplayType.OriginFrame].mChecked;
            }
        }
        public bool IsChecked1P
        {
            set
            {
                if (mCheckBoxs[DisplayType.OnePTZ].mChecked)
                {
                    return;
                }
                mCheckBoxs[DisplayType.OnePTZ].mChecked = true;
                DisplayChangedEvent(this, new DisplayChangedEventArgs(DisplayType.OnePTZ));
                cancelOtherCheckBox(DisplayType.OnePTZ);
            }
            get
            {
                return mCheckBoxs[DisplayType.OnePTZ].mChecked;
            }
        }
        public bool IsChecked2P
        {
            set
            {
                if (mCheckBoxs[DisplayType.TwoPTZ].mChecked)
                {
                    return;
                }
                mCheckBoxs[DisplayType.TwoPTZ].mChecked = true;
                DisplayChangedEvent(this, new DisplayChangedEventArgs(DisplayType.TwoPTZ));
                cancelOtherCheckBox(DisplayType.TwoPTZ);
            }
            get
            {
                return mCheckBoxs[DisplayType.TwoPTZ].mChecked;
            }
        }
        public bool IsChecked4R
        {
            set
            {
                if (mCheckBoxs[DisplayType.FourR].mChecked)
                {
                    return;
                }
                mCheckBoxs[DisplayType.FourR].mChecked = true;
                DisplayChangedEvent(this, new DisplayChangedEventArgs(DisplayType.FourR));
                cancelOtherCheckBox(DisplayType.FourR);
            }
            get
            {
                return mCheckBoxs[DisplayType.FourR].mChecked;
            }
        }
        public bool IsChecked1O3R
        {
            set
            {
                if (mCheckBoxs[DisplayType.OneRectify3R].mChecked)
                {
                    return;
                }
                mCheckBoxs[DisplayType.OneRectify3R].mChecked = true;
                DisplayChangedEvent(this, new DisplayChangedEventArgs(DisplayType.OneRectify3R));
                cancelOtherCheckBox(DisplayType.OneRectify3R);
            }
            get
            {
                return mCheckBoxs[DisplayType.OneRectify3R].mChecked;
            }
        }
        public bool IsChecked1P1R
        {
            set
            {
                if (mCheckBoxs[DisplayType.OnePtzRectify1R].mChecked)
                {
                    return;
                }
                mCheckBoxs[DisplayType.OnePtzRectify1R].mChecked = true;
                DisplayChangedEvent(this, new DisplayChangedEventArgs(DisplayType.OnePtzRectify1R));
                cancelOtherCheckBox(DisplayType.OnePtzRectify1R);
            }
            get
            {
                return mCheckBoxs[DisplayType.OnePtzRectify1R].mChecked;
            }
        }
        public bool IsChecked1P4R
        {
            set
            {
                if (mCheckBoxs[DisplayType.OnePtzRectifys4R].mChecked)
                {
                    return;
                }
                mCheckBoxs[DisplayType.OnePtzRectifys4R].mChecked = true;
                DisplayChangedEvent(this, new DisplayChangedEventArgs(DisplayType.OnePtzRectifys4R));
                cancelOtherCheckBox(DisplayType.OnePtzRectifys4R);
            }
            get
            {
                return mCheckBoxs[DisplayType.OnePtzRectifys4R].mChecked;
            }
        }
        public bool IsChecked1P6R
        {
            set
            {
                if (mCheckBoxs[DisplayType.OnePtzRectifys6R].mChecked)
                {
                    return;
                }
                mCheckBoxs[DisplayType.OnePtzRectifys6R].mChecked = true;
                DisplayChangedEvent(this, new DisplayChangedEventArgs(DisplayType.OnePtzRectifys6R));
                cancelOtherCheckBox(DisplayType.OnePtzRectifys6R);
            }
            get
            {
                return mCheckBoxs[DisplayType.OnePtzRectifys6R].mChecked;
            }
        }
        public bool IsChecked1O8R
        {
            set
            {
                if (mCheckBoxs[DisplayType.OnePlusRectify8R].mChecked)
                {
                    return;
                }
                mCheckBoxs[DisplayType.OnePlusRectify8R].mChecked = true;
                DisplayChangedEvent(this, new DisplayChangedEventArgs(DisplayType.OnePlusRectify8R));
                cancelOtherCheckBox(DisplayType.OnePlusRectify8R);
            }
            get
            {
                return mCheckBoxs[DisplayType.OnePlusRectify8R].mChecked;
            }
        }

        /// <summary>
        /// userOperator is true for clicks in the panel, which also turn fisheye on; for example,
        /// picking 4R while the feature is off sets FishEyeEnable and refreshes IsCheckedEnable
        /// before the old layout is cleared.
        /// </summary>
        private void cancelOtherCheckBox(DisplayType curDisplayType, bool userOperator = true)
        {
            if (userOperator && !mViewItemManager.FishEyeEnable)
            {
                mViewItemManager.FishEyeEnable = true;
                OnPropertyChanged("IsCheckedEnable");
            }
            // Only the mChecked fields of the stored objects change, never the dictionary's
            // entries, so indexing with ElementAt stays valid while flags are cleared; with nine
            // entries the repeated ElementAt walk costs little.
            for (int i = 0; i < mCheckBoxs.Count; ++i)
            {
                var keyvalue = mCheckBoxs.ElementAt(i);
                if (keyvalue.Key == curDisplayType)
                {
                    continue;
                }

                // PropertyChanged is raised only for boxes that were actually on: if OriginFrame
                // was selected and 4R is picked, just IsChecked1O is cleared and refreshed.
                if (keyvalue.Value.mChecked)
                {
                    mCheckBoxs[keyvalue.Key].mChecked = false;
                    OnPropertyChanged(keyvalue.Value.mPropertyName);
                }
            }
        }

        /// <summary>
        /// Must stay a class: the setters change mChecked through the dictionary indexer, which for
        /// a struct would not compile because the indexer returns a copy.
        /// </summary>
        private class DisplayTypeValue
        {
            public DisplayTypeValue(bool isChcked, string propertyName)
            {
                mChecked = isChcked;
                mPropertyName = propertyName;
            }
            public bool mChecked;
            public string mPropertyName;
        }
    }
}
