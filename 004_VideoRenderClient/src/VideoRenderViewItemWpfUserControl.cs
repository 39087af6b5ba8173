/*
 * Shows one camera's video, live or recorded, inside a Smart Client view item through a renderer
 * that can dewarp fisheye images or apply digital zoom. In live mode a BitmapLiveSource raises an
 * event per frame, and the handler draws it on the UI thread. In playback mode a background fetch
 * thread pulls frames from a BitmapVideoSource, driven by playback time and command messages, and
 * hands each frame to the UI thread, waiting until it is drawn. ModeHandler closes both sessions
 * and opens the one for the window's mode; new playback sources reach the fetch thread through
 * mBitmapVideoSourceNext and its lock. The renderer draws into InteropImage once per WPF
 * composition frame, and mouse, wheel and arrow keys steer the fisheye view or the digital zoom.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Data;
using VideoOS.Platform.Live;
using VideoOS.Platform.Messaging;
using System.Windows.Media;


namespace VideoRender.Client
{
    /// <summary>
    /// Interaction logic for VideoRenderViewItemWpfUserControl.xaml
    /// </summary>
    public partial class VideoRenderViewItemWpfUserControl : ViewItemWpfUserControl
    {
        /// <summary>
        /// When set, the fetch thread calls ResetResolution once a playback source exists, then
        /// clears the flag.
        /// </summary>
        private bool mSetResolution = false;

        /// <summary>
        /// Registrations made in the constructor for the two toolbar buttons; Close unregisters
        /// each one, then sets the list to null.
        /// </summary>
        private List<object> mMessageRegistrationObjects = new List<object>();
        private VideoRenderViewItemManager mViewItemManager;
        /// <summary>
        /// Created in the constructor but started only in InitRender when the layout loads; Close
        /// stops, disposes and nulls it, and every handler checks it for null, so input arriving
        /// after Close does nothing.
        /// </summary>
        private Torvonix.Player.Render mRender = null;
        /// <summary>
        /// RenderingTime of the last composition frame that requested a render, used to skip a
        /// second Rendering callback in the same frame.
        /// </summary>
        TimeSpan lastRender = new TimeSpan();
        /// <summary>
        /// Whether the layout had a non-zero pixel size at the last SizeChanged; the Rendering
        /// handler is attached only while this is true, so attaching and detaching happen once per
        /// change.
        /// </summary>
        bool lastVisible = false;


        //liveSearchSource
        private BitmapLiveSource mBitmapLiveSource = null;
        /// <summary>
        /// Set before the live source is closed; the content handler disposes and drops any frame
        /// that arrives while it is true.
        /// </summary>
        private bool mStopLive = true;
        //
        private Item mSelectedCameraItem;

        //2. player
        private BitmapVideoSource mBitmapVideoSource = null;
        /// <summary>
        /// A playback source created on the UI thread but not yet initialised; the fetch thread
        /// swaps it into mBitmapVideoSource. Every write to it runs under
        /// mBitmapVideoSourceNextLock.
        /// </summary>
        private BitmapVideoSource mBitmapVideoSourceNext = null; // dispose when switching camera item
        private readonly object mBitmapVideoSourceNextLock = new object();
        /// <summary>
        /// The time the fetch thread wants shown, with MinValue meaning nothing to fetch.
        /// ShowBitmap moves it to each drawn frame's time, and the fetch thread's outer error
        /// handler resets it to MinValue.
        /// </summary>
        private DateTime mNextToFetchTime = DateTime.MinValue;
        /// <summary>
        /// Latest time from the playback controller; the fetch thread uses it once, in preference
        /// to mNextToFetchTime, and resets it to MinValue. A newer message before then overwrites
        /// it.
        /// </summary>
        private DateTime mUserPlaySelctedTime = DateTime.MinValue;
        /// <summary>
        /// One of "Stop", "Forward" or "Reverse"; the fetch thread only tests for "Stop".
        /// </summary>
        private string mMode = "Stop";
        /// <summary>
        /// DateTime of the frame last drawn by ShowBitmap2, compared there and in the fetch thread
        /// to avoid drawing or fetching the same frame twice.
        /// </summary>
        private DateTime mCurrentShownTime = DateTime.MinValue;
        /// <summary>
        /// Registration handles from SetUpApplicationEventListeners, unregistered and nulled in
        /// RemoveApplicationEventListeners.
        /// </summary>
        private object mPlaybackTimeReceiver = null;
        private object mPlaybackCommandReceiver = null;
        private object mModeChangedReceiver = null;
        private object mThemeChangedReceiver = null;

        /// <summary>
        /// Forces ShowBitmap2 to draw even when the frame time equals mCurrentShownTime, and the
        /// fetch thread to consider a fetch; ShowBitmap2 clears it once it draws.
        /// </summary>
        private bool mRedisplay = false;
        /// <summary>
        /// Set by ClosePlaybackSession and cleared only by OpenPlaybackSession under the lock;
        /// while it stays set the fetch thread drops its source and exits.
        /// </summary>
        private bool mStopPlayback = false;

        //3. player
        private enum MyPlayCommand { None, Start, End, NextSequence, PrevSequence, NextFrame, PrevFrame }

        /// <summary>
        /// One pending step command from the playback controller. The fetch thread runs it only
        /// while the view is Selected and then resets it to None; a newer command overwrites one
        /// not yet run.
        /// </summary>
        private MyPlayCommand mNextCommand;

        //2. player
        private Thread mFetchThread = null;
        /// <summary>
        /// Set only by Close; it ends the fetch thread's loop and lets ShowBitmap abort a draw that
        /// has not begun.
        /// </summary>
        private bool mStop = false;
        /// <summary>
        /// Previous and next frame times around the last drawn frame. A time strictly inside that
        /// bracket is served by the frame on screen: with PreviousTime 09:59:59.960 and NextTime
        /// 10:00:00.040, a request for 10:00:00.020 fetches nothing.
        /// </summary>
        private PlaybackTimeInformationData mCurrentTimeInformation = null;
        /// <summary>
        /// True from the moment ShowBitmap posts a draw until ShowBitmap2 finishes it; the fetch
        /// thread starts no new command or fetch while it is set.
        /// </summary>
        private bool mRequestInProgress = false;
        //2. player


        //1.live
        private int mWidth = 0;
        /// <summary>
        /// This and mWidth hold the layout's size in device pixels, rounded down to an even number
        /// by Layout_SizeChanged.
        /// </summary>
        private int mHeight = 0;
        /// <summary>
        /// Digital zoom factor used while fisheye is off, kept between 0.1 and 1.0; 1 means no
        /// zoom. The wheel changes it, and OpenFishEye resets it to 1.
        /// </summary>
        private float mZoom = 1;

        /// <summary>
        /// Clock of the running fisheye wheel animation, or null when none runs. The tick and
        /// completion handlers compare their clock with it, so an interrupted animation's late
        /// events are ignored.
        /// </summary>
        private AnimationClock mClock = null;
        /// <summary>
        /// The animation and its tick handler are kept so they can be unhooked when a new wheel
        /// event interrupts them or Close runs.
        /// </summary>
        private DoubleAnimation mDoubleAnimation = null;
        private EventHandler mEventHandler = null;
        /// <summary>
        /// Counts wheel events that interrupted a running animation since the last one completed;
        /// each adds 1 to both ends of the next animation's range, and completion resets it to 0.
        /// </summary>
        private double mAnimationStep;
        /// <summary>
        /// The fisheye settings overlay passed to the constructor; Init adds it to the layout
        /// hidden, and Close removes it.
        /// </summary>
        private FishEyeControlUserControl mFisheyeUserControl;
        /// <summary>
        /// Registers the two toolbar receivers, builds the XAML and creates the renderer; the
        /// renderer is not started until the layout's Loaded event runs InitRender.
        /// </summary>
        public VideoRenderViewItemWpfUserControl(VideoRenderViewItemManager viewItemManager,FishEyeControlUserControl fishEyeControl)
        {
            mViewItemManager = viewItemManager;

            // Setup Message Receivers
            mMessageRegistrationObjects.Add(EnvironmentManager.Instance.RegisterReceiver(
                new MessageReceiver(ToolBarSettingButtonClicked),
                new MessageIdFilter(VideoRenderDefinition.SettingButtonId)));

            mMessageRegistrationObjects.Add(EnvironmentManager.Instance.RegisterReceiver(
                new MessageReceiver(ToolBarCopyToClipboardButtonClicked),
                new MessageIdFilter(VideoRenderDefinition.CopyToClipboardButtonId)));

            InitializeComponent();

            mFisheyeUserControl = fishEyeControl;
            mRender = new Torvonix.Player.Render();
        }


        /// <summary>
        /// Shows or hides the fisheye overlay when the settings button message is meant for this
        /// view item in this window.
        /// </summary>
        private object ToolBarSettingButtonClicked(Message message, FQID sender, FQID related)
        {
            if (mViewItemManager == null)
            {
                return null;
            }
            //获取当前view选中的摄像机
            List<Item> items = WindowInformation.ViewAndLayoutItem.GetChildren();

            // The manager's ObjectIdString is parsed as this item's index among the window's view
            // children: "2" with three children selects the third, while "3" returns without
            // acting.
            int pos = int.Parse(mViewItemManager.FQID.ObjectIdString);

            if (pos >= items.Count)
            {
                return null;
            }

            Item buttonItem = items[pos];

            // Only this payload type carries a target; other payloads are ignored, and a null
            // target FQID matches every view item or window.
            if (message.Data is VideoRenderDefinition.SettingButtonMessageData msgData)
            {
                //处理按钮点击事件
                if (msgData.ViewItemInstanceFQID == null || msgData.ViewItemInstanceFQID.Equals(buttonItem.FQID))
                {
                    if (msgData.WindowFQID == null || msgData.WindowFQID.Equals(base.WindowInformation.Window.FQID))
                    {
                        if (mFisheyeUserControl != null)
                        {
                            mFisheyeUserControl.Visibility = msgData.show?Visibility.Visible:Visibility.Hidden;

                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Copies the renderer's current image to the clipboard, using the same index and target
        /// checks as the settings button handler.
        /// </summary>
        private object ToolBarCopyToClipboardButtonClicked(Message message, FQID sender, FQID related)
        {
            if (mViewItemManager == null)
            {
                return null;
            }
            //获取当前view选中的摄像机
            List<Item> items = WindowInformation.ViewAndLayoutItem.GetChildren();

            int pos = int.Parse(mViewItemManager.FQID.ObjectIdString);

            if (pos >= items.Count)
            {
                return null;
            }

            Item buttonItem = items[pos];

            if (message.Data is VideoRenderDefinition.SettingButtonMessageData msgData)
            {
                //处理按钮点击事件
                if (msgData.ViewItemInstanceFQID == null || msgData.ViewItemInstanceFQID.Equals(buttonItem.FQID))
                {
                    if (msgData.WindowFQID == null || msgData.WindowFQID.Equals(base.WindowInformation.Window.FQID))
                    {
                        if (mRender != null)
                        {
                            // A null result copies nothing; a bitmap that is returned is disposed
                            // here after SetImage.
                            System.Drawing.Bitmap bitmap = mRender.getCurrentImage();
                            if (bitmap != null)
                            {
                                System.Windows.Forms.Clipboard.SetImage(bitmap);
                                bitmap.Dispose();
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Prints a fixed title with the selected camera's name, and does nothing while no camera
        /// is selected.
        /// </summary>
        public override void Print()
        {
            if (mViewItemManager == null || mViewItemManager.SelectedCamera == null)
            {
                return;
            }
            Print(string.Format("{0} {1}", RalvaRio.Common.SharedNodeName, "Fisheye Dewarping view"), "", mViewItemManager.SelectedCamera.Name);
        }



        /// <summary>
        /// Message receivers are registered before ModeHandler opens the session for the current
        /// mode. If ModeHandler already bound the same camera, the property-changed call then
        /// returns at once. Last, the overlay's events are wired and it is added to the layout
        /// hidden.
        /// </summary>
        public override void Init()
        {
            SetUpApplicationEventListeners();

            ModeHandler(WindowInformation.Mode);
            if (mViewItemManager.SelectedCamera != null)
            {
                ViewItemManagerPropertyChangedEvent(null, null);
            }



            if (mFisheyeUserControl != null)
            {

                mFisheyeUserControl.checkbox_enable.Checked += Checkbox_enable_Checked;
                mFisheyeUserControl.checkbox_enable.Unchecked += Checkbox_enable_Unchecked;
                mFisheyeUserControl.DisplayChangedEvent += MFisheyeUserControl_DisplayChangedEvent;
                mFisheyeUserControl.Visibility = Visibility.Hidden;
                layout.Children.Add(mFisheyeUserControl);

            }
        }

        /// <summary>
        /// Stores the new display type on the manager, then applies the manager's
        /// FisheyeDisplayType to the renderer.
        /// </summary>
        private void MFisheyeUserControl_DisplayChangedEvent(object sender, EventArgs e)
        {
            if (mRender == null)
            {
                return;
            }
            var displayChangedArgs = e as DisplayChangedEventArgs;
            mViewItemManager.DisplayType = displayChangedArgs.DisplayType;
            mRender.fisheye_setDisplayMode(mViewItemManager.FisheyeDisplayType);

        }

        private void Checkbox_enable_Unchecked(object sender, RoutedEventArgs e)
        {
            CloseFishEye();
        }

        private void Checkbox_enable_Checked(object sender, RoutedEventArgs e)
        {
            OpenFishEye();
        }
        /// <summary>
        /// userOperator is false when InitRender restores the saved state, so the saved
        /// FishEyeEnable value is not written back. Digital zoom returns to 1 and is stopped, and
        /// the saved orientation, display mode and stretch type are applied before fisheye_create.
        /// </summary>
        private void OpenFishEye(bool userOperator = true)
        {
            if (mRender == null)
            {
                return;
            }
            if (userOperator == true)
            {
                mViewItemManager.FishEyeEnable = true;
            }


            ResetResolution();
            mZoom = 1;
            mRender.setDigitalPTZZoom(mZoom, 0, 0);
            mRender.stopDigital();

            mRender.fisheye_setPtz(mViewItemManager.FishEyePtz);
            mRender.fisheye_setDisplayMode(mViewItemManager.FisheyeDisplayType);
            mRender.fisheye_setStretchType(Torvonix.Player.Render.StretchType.TEXTURE_STRETCH);
            mRender.fisheye_create();

        }
        /// <summary>
        /// Like OpenFishEye, this records the choice only when the user made it, then resets the
        /// sources' resolution and destroys the fisheye view.
        /// </summary>
        private void CloseFishEye(bool userOperator = true)
        {
            if (mRender == null)
            {
                return;
            }
            if (userOperator == true)
            {
                mViewItemManager.FishEyeEnable = false;
            }
            ResetResolution();
            mRender.fisheye_destroy();
        }


        /// <summary>
        /// The stop flags are set first, so the fetch thread and the live handler stop using the
        /// sources. The Rendering handler and the InteropImage callback are removed before the
        /// renderer is disposed, so no DoRender call reaches it afterwards.
        /// </summary>
        public override void Close()
        {
            mStop = true; // Tell thread to wind down or exit
            mStopLive = true; // Tell thread to wind down or exit
            mStopPlayback = true; // Tell thread to wind down or exit


            //1.unsubscribes to system event for render

            System.Windows.Media.CompositionTarget.Rendering -= CompositionTarget_Rendering;

            // OnRender is cleared before Dispose, so no render callback runs during or after
            // disposal.
            if (InteropImage != null)
            {
                InteropImage.OnRender = null;
                InteropImage.Dispose();
                InteropImage = null;
            }

            //2.stop thread
            CloseLiveSession();
            // Closing the playback session leaves mStopPlayback set, so the fetch thread drops its
            // source and exits on its next pass.
            ClosePlaybackSession();

            // Properly wait for thread to terminate. The thread clears mFetchThread as it exits,
            // so it is read once.
            Thread fetchThread = mFetchThread;
            // The join is bounded at five seconds. ShowError does not wait on the UI thread, and
            // ShowBitmap aborts unbegun draws once mStop is set, so the thread can finish while
            // this thread blocks here.
            if (fetchThread != null && fetchThread.IsAlive)
            {
                EnvironmentManager.Instance.Log(false, "VideoRenderViewItemWpfUserControl", "Waiting for fetch thread...");

                // Use a timeout to ensure UI doesn't freeze forever
                if (!fetchThread.Join(TimeSpan.FromSeconds(5)))
                {
                    // Thread didn't terminate in time - log it
                    EnvironmentManager.Instance.Log(false, "VideoRenderViewItemWpfUserControl", "Warning: BitmapFetchThread did not terminate within timeout period");
                }
                // Cleared even when the join timed out.
                mFetchThread = null;
            }

            //3.animation
            if (mClock != null)
            {
                // Only an active clock is stopped; once mClock is null, any late tick or
                // completion of the old animation sees a different clock and returns.
                if (mClock.CurrentState == ClockState.Active)
                {
                    mClock.Controller.Stop();
                }
                if (mEventHandler != null)
                {
                    if (mDoubleAnimation != null)
                    {
                        mDoubleAnimation.CurrentTimeInvalidated -= mEventHandler;
                    }
                }
                mClock = null;
                mDoubleAnimation = null;
                mEventHandler = null;
            }

            //4.fisheye render
            if (mRender != null)
            {
                // The renderer is stopped before it is disposed.
                mRender.stop();
                mRender.Dispose();
                mRender = null;
            }
            // Unhooks the manager's property event and the four message receivers.
            RemoveApplicationEventListeners();


            foreach (object obj in mMessageRegistrationObjects)
            {
                EnvironmentManager.Instance.UnRegisterReceiver(obj);
            }
            mMessageRegistrationObjects.Clear();
            // The list is cleared after each registration has been removed, then set to null.
            mMessageRegistrationObjects = null;

            if (mFisheyeUserControl != null)
            {
                mFisheyeUserControl.checkbox_enable.Checked -= Checkbox_enable_Checked;
                mFisheyeUserControl.checkbox_enable.Unchecked -= Checkbox_enable_Unchecked;
                mFisheyeUserControl.DisplayChangedEvent -= MFisheyeUserControl_DisplayChangedEvent;


            }
            // The overlay is taken out of the layout before the field is cleared.
            layout.Children.Remove(mFisheyeUserControl);

            //5. clear memory
            mFisheyeUserControl = null;

            EnvironmentManager.Instance.Log(false, "VideoRenderViewItemWpfUserControl", "Close() completed");
        }



        private Bitmap getCurrentDisplayImage()
        {
            return null;
        }



        #region events
        /// <summary>
        /// Playback time and command messages are filtered to this window's playback controller,
        /// and mode changes to this window; theme changes are received from anywhere.
        /// </summary>
        private void SetUpApplicationEventListeners()
        {
            mViewItemManager.PropertyChangedEvent += ViewItemManagerPropertyChangedEvent;
            mPlaybackTimeReceiver = EnvironmentManager.Instance.RegisterReceiver(new MessageReceiver(PlaybackTimeChangedHandler), new PlaybackControllerFilter("SmartClient.PlaybackCurrentTimeIndication", WindowInformation));
            mPlaybackCommandReceiver = EnvironmentManager.Instance.RegisterReceiver(new MessageReceiver(PlaybackCommandHandler), new PlaybackControllerFilter("SmartClient.PlaybackIndication", WindowInformation));
            mModeChangedReceiver = EnvironmentManager.Instance.RegisterReceiver(new MessageReceiver(ApplicationModeChangedMessage), new WindowFilter(MessageId.System.ModeChangedIndication, WindowInformation));
            mThemeChangedReceiver = EnvironmentManager.Instance.RegisterReceiver(new MessageReceiver(ThemeChangedIndicationHandler), new MessageIdFilter(MessageId.SmartClient.ThemeChangedIndication));
        }
        private void RemoveApplicationEventListeners()
        {
            mViewItemManager.PropertyChangedEvent -= ViewItemManagerPropertyChangedEvent;
            EnvironmentManager.Instance.UnRegisterReceiver(mPlaybackTimeReceiver);
            EnvironmentManager.Instance.UnRegisterReceiver(mPlaybackCommandReceiver);
            EnvironmentManager.Instance.UnRegisterReceiver(mModeChangedReceiver);
            EnvironmentManager.Instance.UnRegisterReceiver(mThemeChangedReceiver);
            mPlaybackTimeReceiver = null;
            mPlaybackCommandReceiver = null;
            mModeChangedReceiver = null;
            mThemeChangedReceiver = null;
        }

        /// <summary>
        /// Stores the playback controller's time for the fetch thread, which reads it on its next
        /// pass.
        /// </summary>
        private object PlaybackTimeChangedHandler(Message message, FQID dest, FQID sender)
        {
            mUserPlaySelctedTime = (DateTime)message.Data;
            return null;
        }

        /// <summary>
        /// Maps each playback controller command either to one pending step or to a play mode.
        /// "Play" and "PlayForward" both mean Forward, mode commands leave mNextCommand alone, and
        /// unknown commands are ignored.
        /// </summary>
        private object PlaybackCommandHandler(Message message, FQID dest, FQID sender)
        {
            PlaybackCommandData playbackCommandData = message.Data as PlaybackCommandData;
            if (playbackCommandData != null)
            {
                switch (playbackCommandData.Command)
                {
                    case "Begin":
                        mNextCommand = MyPlayCommand.Start;
                        break;
                    case "End":
                        mNextCommand = MyPlayCommand.End;
                        break;
                    case "Previous":
                        mNextCommand = MyPlayCommand.PrevFrame;
                        break;
                    case "Next":
                        mNextCommand = MyPlayCommand.NextFrame;
                        break;
                    case "PreviousSequence":
                        mNextCommand = MyPlayCommand.PrevSequence;
                        break;
                    case "NextSequence":
                        mNextCommand = MyPlayCommand.NextSequence;
                        break;
                    case "PlayForward":
                    case "Play":
                        mMode = "Forward";
                        break;
                    case "PlayReverse":
                        mMode = "Reverse";
                        break;
                    case "PlayStop":
                        mMode = "Stop";
                        break;
                }
            }
            return null;
        }
        /// <summary>
        /// A mode change reopens the session that fits the window's new mode.
        /// </summary>
        private object ApplicationModeChangedMessage(Message message, FQID destination, FQID sender)
        {
            ModeHandler((Mode)message.Data);
            return null;
        }

        /// <summary>
        /// Assigns Selected its own value so the base class's setter runs again after a theme
        /// change.
        /// </summary>
        private object ThemeChangedIndicationHandler(Message message, FQID destination, FQID source)
        {
            Selected = Selected;
            return null;
        }
        /// <summary>
        /// When the manager reports a change, nothing happens if the camera already bound has the
        /// same guids; otherwise ModeHandler reopens the session for the current mode with the new
        /// camera.
        /// </summary>
        private void ViewItemManagerPropertyChangedEvent(object sender, EventArgs e)
        {
            if (mViewItemManager == null)
            {
                return;
            }
            if ((mSelectedCameraItem != null) && mSelectedCameraItem.FQID.EqualGuids(mViewItemManager.SelectedCamera.FQID))
                return;
            ModeHandler(WindowInformation.Mode);
        }

        /// <summary>
        /// In setup mode with no camera and no source the label shows a title at size 24; in setup
        /// mode otherwise the label is left as it is. Any other mode hides it and restores size 12.
        /// </summary>
        private void firstShowInformation(Mode mode)
        {
            if (mode == Mode.ClientSetup)
            {
                if (mBitmapLiveSource == null && mBitmapVideoSourceNext == null && mViewItemManager.SelectedCamera == null)
                {
                    lael_errorInfo.Text = string.Format("{0} {1}", RalvaRio.Common.SharedNodeName, "Fisheye Dewarping View");
                    lael_errorInfo.Visibility = Visibility.Visible;
                    lael_errorInfo.FontSize = 24;

                }
                else
                {
                    return;
                }
            }
            else
            {
                lael_errorInfo.Visibility = Visibility.Hidden;
                lael_errorInfo.FontSize = 12;
            }

        }
        /// <summary>
        /// Closes whichever sessions exist, resets the play mode, and opens a live or playback
        /// session for the new mode; setup mode opens none. Afterwards the manager's fisheye
        /// settings are reapplied to the overlay and the renderer.
        /// </summary>
        private void ModeHandler(Mode newMode)
        {
            // Both sessions are always closed before the session for the new mode is opened. After
            // a source error the playback source is the pending one.
            if (mBitmapVideoSource != null || mBitmapVideoSourceNext != null)
            {
                ClosePlaybackSession();
            }
            if (mBitmapLiveSource != null)
            {
                CloseLiveSession();
            }


            firstShowInformation(newMode);
            // Any leftover play direction is dropped; only playback mode starts again as Forward.
            mMode = "Stop";
            switch (newMode)
            {
                case Mode.ClientLive:
                    OpenLiveSession();

                    break;
                case Mode.ClientPlayback:
                    mMode = "Forward";
                    OpenPlaybackSession();
                    break;
                case Mode.ClientSetup:
                    // Entering setup mode unchecks the toolbar setting button when it exists.
                    if (mViewItemManager?.mSettingButton?.mSettingButtonInstance != null)
                    {
                        mViewItemManager.mSettingButton.mSettingButtonInstance.IsChecked = false;
                    }
                    break;
            }

            if (mRender != null && mFisheyeUserControl != null)
            {
                mFisheyeUserControl.InstallType = mViewItemManager.FisheyeMode;
                mRender.fisheye_setInstallMode(mViewItemManager.FisheyeMode);
                mRender.fisheye_setDisplayMode(mViewItemManager.FisheyeDisplayType);
                mRender.fisheye_setLensAngle(mViewItemManager.FishEyeFOVAngle);
                mFisheyeUserControl.updateCheckBox();

            }
        }
        #endregion
        #region playback
        /// <summary>
        /// Creates a new pending source for the selected camera and starts the fetch thread when
        /// none is running; the camera name label is updated first.
        /// </summary>
        private void OpenPlaybackSession()
        {
            if (mViewItemManager.SelectedCamera != null)
            {
                label_cameraName.Content = mViewItemManager.SelectedCamera.Name;
                mSelectedCameraItem = Configuration.Instance.GetItem(mViewItemManager.SelectedCamera.FQID);
                if (mSelectedCameraItem != null)
                {
                    // The fetch thread takes mBitmapVideoSourceNext under the same lock, and gives
                    // itself up under it while mStopPlayback is set. A thread is started only if
                    // none exists.
                    lock (mBitmapVideoSourceNextLock)
                    {
                        mBitmapVideoSourceNext = new BitmapVideoSource(mSelectedCameraItem);
                        mBitmapVideoSourceNext.SetKeepAspectRatio(true, true);
                        mStopPlayback = false;

                        if (mFetchThread == null)
                        {
                            mFetchThread = new Thread(BitmapFetchThread);
                            mFetchThread.Start();
                        }
                    }

                    // Only when no time is set, as on the first open or after an error reset it,
                    // playback starts one hour before the current UTC time. Later opens keep the
                    // last time, so switching cameras continues at the same point.
                    if (mNextToFetchTime == DateTime.MinValue)
                    {
                        mNextToFetchTime = DateTime.UtcNow.AddHours(-1);
                    }
                }
            }
        }
        /// <summary>
        /// Sets the stop flag first, then closes and nulls both the pending and the current source
        /// under the lock.
        /// </summary>
        private void ClosePlaybackSession()
        {
            mStopPlayback = true;
            lock (mBitmapVideoSourceNextLock)
            {
                if (mBitmapVideoSourceNext != null)
                {
                    mBitmapVideoSourceNext.Close();
                    mBitmapVideoSourceNext = null;
                }
                if (mBitmapVideoSource != null)
                {
                    mBitmapVideoSource.Close();
                    mBitmapVideoSource = null;
                }
            }
        }
        #endregion

        #region live
        /// <summary>
        /// Attaches the content and status handlers before Init, then starts live mode and clears
        /// mStopLive. With no camera selected, an error text is shown and the renderer is blanked
        /// instead.
        /// </summary>
        private void OpenLiveSession()
        {
            if (mViewItemManager.SelectedCamera != null)
            {
                lael_errorInfo.Visibility = Visibility.Hidden;
                label_cameraName.Content = mViewItemManager.SelectedCamera.Name;

                mSelectedCameraItem = Configuration.Instance.GetItem(mViewItemManager.SelectedCamera.FQID);

                if (mSelectedCameraItem != null)
                {
                    mBitmapLiveSource = new BitmapLiveSource(mSelectedCameraItem, (BitmapFormat)4);
                    mBitmapLiveSource.LiveContentEvent += BitmapLiveSourceLiveContentEvent;
                    mBitmapLiveSource.LiveStatusEvent += BitmapLiveSourceStatusEvent;
                    mBitmapLiveSource.Init();
                    mBitmapLiveSource.LiveModeStart = true;
                    mBitmapLiveSource.SingleFrameQueue = true;
                    mStopLive = false;
                }
            }
            else
            {
                // The label shows this text, and the renderer drops its last image.
                lael_errorInfo.Text = "No Selcted Camera";
                lael_errorInfo.Visibility = Visibility.Visible;
                if (mRender != null)
                {
                    mRender.clear();
                }
            }
        }
        /// <summary>
        /// mStopLive is set first, so a frame already being marshalled is dropped; the handlers are
        /// detached before the source is closed.
        /// </summary>
        private void CloseLiveSession()
        {
            mStopLive = true;

            if (mBitmapLiveSource != null)
            {
                mBitmapLiveSource.LiveContentEvent -= BitmapLiveSourceLiveContentEvent;
                mBitmapLiveSource.LiveStatusEvent -= BitmapLiveSourceStatusEvent;
                mBitmapLiveSource.LiveModeStart = false;
                mBitmapLiveSource.Close();
                mBitmapLiveSource = null;
            }
        }


        #endregion


        #region main
        /// <summary>
        /// The fetch thread serves playback only. It exits when mStop is set, and also when
        /// mStopPlayback is set and no session has been opened since. On exit it clears
        /// mFetchThread, so the next OpenPlaybackSession starts a fresh thread.
        /// </summary>
        private void BitmapFetchThread()
        {
            // True after a source error until a pending source initialises; while true each pass
            // only waits.
            var inError = false;
            try
            {
                while (!mStop)
                {
                    try
                    {
                        // Playback was closed: the current source is closed and any pending
                        // command is discarded before the exit check.
                        if (mStopPlayback)
                        {
                            if (mBitmapVideoSource != null)
                            {
                                mBitmapVideoSource.Close(); // Protected against multiple calls
                            }
                            mBitmapVideoSource = null;
                            mNextCommand = MyPlayCommand.None;
                            // A session reopened meanwhile keeps this thread. Otherwise mFetchThread
                            // is cleared under the lock OpenPlaybackSession checks it under.
                            lock (mBitmapVideoSourceNextLock)
                            {
                                if (!mStopPlayback)
                                {
                                    continue;
                                }
                                mFetchThread = null;
                            }
                            return;
                        }

                        // mBitmapVideoSourceNext is checked without the lock, and again under it,
                        // where the swap runs. The old source is closed before the new one takes
                        // its place.
                        if (mBitmapVideoSourceNext != null)
                        {
                            lock (mBitmapVideoSourceNextLock)
                            {
                                if (mBitmapVideoSourceNext == null)
                                {
                                    continue;
                                }
                                if (mBitmapVideoSource != null)
                                {
                                    mBitmapVideoSource.Close();
                                }
                                mBitmapVideoSource = mBitmapVideoSourceNext;
                                mBitmapVideoSourceNext = null;
                            }

                            // Initialisation runs here on the fetch thread. Clearing the error
                            // text hides the label.
                            mBitmapVideoSource.Init(0, 0, (BitmapFormat)4);
                            ShowError("");
                            inError = false;
                        }

                        // Only reached once a source exists, so the resolution reset applies to
                        // it.
                        if (mBitmapVideoSource != null && mSetResolution)
                        {
                            ResetResolution();
                            mSetResolution = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A lost server connection gets a fixed text; other errors show the
                        // exception message.
                        if (ex is CommunicationMIPException)
                        {
                            ShowError("Connection lost to server ...");
                        }
                        else
                        {
                            ShowError(ex.Message);
                        }

                        inError = true;
                        // On failure the current source becomes the pending one again, unless a
                        // new one is pending. The next loop pass initialises the pending one after
                        // a three-second pause.
                        RequeueFailedSource();
                        mNextCommand = MyPlayCommand.None;
                        mNextToFetchTime = DateTime.MinValue;
                    }

                    // While inError is true, every pass only sleeps three seconds. No commands or
                    // time fetches are processed until a source initialises.
                    if (inError)
                    {
                        // A three-second pause between retries.
                        Thread.Sleep(3000);
                    }
                    else
                    {
                        // Step commands run only while this view is Selected and no draw is
                        // pending; time-driven fetches below do not require Selected.
                        if (Selected && mNextCommand != MyPlayCommand.None && mBitmapVideoSource != null && !mRequestInProgress)
                        {
                            try
                            {
                                BitmapData bitmapData = null;

                                switch (mNextCommand) //查找下一帧数据
                                {
                                    case MyPlayCommand.Start:
                                        bitmapData = mBitmapVideoSource.GetBegin();
                                        break;
                                    case MyPlayCommand.End:
                                        bitmapData = mBitmapVideoSource.GetEnd();
                                        break;
                                    case MyPlayCommand.PrevSequence:
                                        bitmapData = mBitmapVideoSource.GetPreviousSequence();
                                        break;
                                    case MyPlayCommand.NextSequence:
                                        bitmapData = mBitmapVideoSource.GetNextSequence();
                                        break;
                                    case MyPlayCommand.PrevFrame:
                                        bitmapData = mBitmapVideoSource.GetPrevious();
                                        break;
                                    case MyPlayCommand.NextFrame:
                                        bitmapData = mBitmapVideoSource.GetNext() as BitmapData;
                                        break;
                                }

                                if (bitmapData != null)
                                {
                                    ShowBitmap(bitmapData);
                                    // Posts a Goto with the frame's time, so the playback
                                    // controller follows the step.
                                    EnvironmentManager.Instance.PostMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData() { Command = "Goto", DateTime = bitmapData.DateTime }));
                                    // ShowBitmap waits until the UI thread has drawn the frame, or
                                    // until the drawing is aborted unbegun. The frame is therefore
                                    // no longer in use when it is disposed here.
                                    bitmapData.Dispose();
                                }
                            }
                            catch (Exception ex)
                            {
                                if (ex is CommunicationMIPException)
                                {
                                    ShowError("Connection lost to server ...");
                                }
                                else
                                {
                                    ShowError(ex.Message);
                                }

                                inError = true;
                                RequeueFailedSource();
                                continue;
                            }

                            mNextCommand = MyPlayCommand.None;
                        }
                        if (mNextToFetchTime != DateTime.MinValue)
                        {
                            // Once mUserPlaySelctedTime has been used it is MinValue, which
                            // differs from any set mNextToFetchTime, so this test passes on every
                            // pass; the bracket check below is what prevents repeated fetches.
                            if (mNextToFetchTime != mCurrentShownTime || mRedisplay || mUserPlaySelctedTime != mNextToFetchTime)
                            {
                                if (mBitmapVideoSource != null && !mRequestInProgress)
                                {
                                    DateTime timeToFetch = mNextToFetchTime;
                                    // A time chosen in the playback controller takes precedence
                                    // and is used only once.
                                    if (mUserPlaySelctedTime != DateTime.MinValue)
                                    {
                                        timeToFetch = mUserPlaySelctedTime;
                                        mUserPlaySelctedTime = DateTime.MinValue;
                                    }

                                    // Local times are converted to UTC; Utc and Unspecified times
                                    // pass unchanged.
                                    DateTime timeToFetchUtc = timeToFetch.Kind == DateTimeKind.Local ? timeToFetch.ToUniversalTime() : timeToFetch;

                                    // Is mNextToFetchTime within mCurrentTimeInformation thus not requiring to fetch a new bitmap?
                                    if (!(mCurrentTimeInformation != null && mCurrentTimeInformation.NextTime > timeToFetchUtc && mCurrentTimeInformation.PreviousTime < timeToFetchUtc))
                                    {
                                        try
                                        {
                                            if (mMode == "Stop")
                                            {
                                                // In Stop mode the source is first positioned with
                                                // GoTo, direction "Reverse", before GetAtOrBefore.
                                                mBitmapVideoSource.GoTo(timeToFetchUtc, "Reverse");
                                            }
                                            BitmapData bitmapData = (BitmapData)mBitmapVideoSource.GetAtOrBefore(timeToFetchUtc);
                                            //patch for overlapping sequences + counter for when clicking back and forward between tiles

                                            if (bitmapData != null && !bitmapData.IsPreviousAvailable)
                                            {
                                                // When the frame has no previous frame, its
                                                // PreviousDateTime becomes 10 ms before the request
                                                // if that is later than the frame, else the frame
                                                // time. Request .500 with frame .495 gives .490;
                                                // with frame .400 it gives .400.
                                                if (timeToFetchUtc - TimeSpan.FromMilliseconds(10) < bitmapData.DateTime)
                                                {
                                                    bitmapData.PreviousDateTime = timeToFetchUtc - TimeSpan.FromMilliseconds(10);
                                                }
                                                else
                                                {
                                                    bitmapData.PreviousDateTime = bitmapData.DateTime;
                                                }
                                            }


                                            if (bitmapData != null)
                                            {
                                                ShowBitmap(bitmapData);
                                                bitmapData.Dispose();
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            if (ex is CommunicationMIPException)
                                            {
                                                ShowError("Connection to server lost ...");
                                            }
                                            else
                                            {
                                                ShowError(ex.Message);
                                            }

                                            inError = true;
                                            RequeueFailedSource();
                                        }
                                    }
                                }
                            }
                        }
                        // A one-millisecond pause per pass keeps the loop from spinning.
                        Thread.Sleep(1);
                    }
                }
            }
            catch (Exception ex)
            {
                // An error outside the inner handlers goes to the platform's exception handler,
                // and the thread then cleans up and exits.
                EnvironmentManager.Instance.ExceptionHandler("RGBVideoEnhancement.PlaybackThread", ex);
            }

            // The current source is closed and cleared on every exit path that reaches here.
            if (mBitmapVideoSource != null)
            {
                mBitmapVideoSource.Close(); // Protected against multiple calls
                mBitmapVideoSource = null;
            }

            // Clearing it lets a later OpenPlaybackSession start a new thread.
            mFetchThread = null; // used to determine if a thread exist
        }

        /// <summary>
        /// After a source error the current source becomes the pending one again, to be
        /// initialised anew. A source that a new session has left pending meanwhile is kept
        /// instead, and the swap closes the failed one.
        /// </summary>
        private void RequeueFailedSource()
        {
            lock (mBitmapVideoSourceNextLock)
            {
                if (mBitmapVideoSourceNext == null)
                {
                    mBitmapVideoSourceNext = mBitmapVideoSource;
                    mBitmapVideoSource = null;
                }
            }
        }




        /// <summary>
        /// Delegate used to queue ShowError onto the UI thread.
        /// </summary>
        private delegate void ShowErrorDelegate(string errorText);
        /// <summary>
        /// ShowError always runs on the UI thread; another thread queues it there without waiting,
        /// as Close may hold the UI thread while it waits for the fetch thread. Non-empty text gets
        /// the camera name appended and blanks the renderer. Empty text hides the label.
        /// </summary>
        private void ShowError(string errorText)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new ShowErrorDelegate(ShowError), errorText);
                return;
            }
            // The camera name is added only to non-empty text and only when a camera is selected.
            if (!string.IsNullOrEmpty(errorText) && mViewItemManager.SelectedCamera != null)
            {
                errorText = errorText + " " + mViewItemManager.SelectedCamera.Name;
            }
            lael_errorInfo.Text = errorText;
            if (!string.IsNullOrEmpty(errorText))
            {
                lael_errorInfo.Visibility = Visibility.Visible;
                if (mRender != null)
                {
                    mRender.clear();
                }
            }
            else
            {
                lael_errorInfo.Visibility = Visibility.Hidden;
            }
        }


        /// <summary>
        /// Delegate used to queue ShowBitmap2 onto the UI thread.
        /// </summary>
        private delegate void ShowBitmapDelegate(BitmapData bitmapData);
        private void ShowBitmap(BitmapData bitmapData)
        {
            // A frame whose time lies strictly inside the current bracket is not drawn; while
            // Selected, the existing time information is sent again.
            if (mCurrentTimeInformation != null && mCurrentTimeInformation.PreviousTime < bitmapData.DateTime && mCurrentTimeInformation.NextTime > bitmapData.DateTime)
            {
                // No new frame to show use the old one
                if (Selected)
                {
                    EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackDeviceInformation", mCurrentTimeInformation), null, mViewItemManager.FQID);
                }
                return;
            }

            // Setting the wanted time to the frame's time keeps the fetch thread from requesting
            // this frame again.
            mNextToFetchTime = bitmapData.DateTime;
            mCurrentTimeInformation = new PlaybackTimeInformationData() { Item = mSelectedCameraItem.FQID, CurrentTime = bitmapData.DateTime, NextTime = bitmapData.NextDateTime, PreviousTime = bitmapData.PreviousDateTime };
            if (Selected)
            {
                EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackDeviceInformation", mCurrentTimeInformation), null, mViewItemManager.FQID);
            }

            // Set before the draw is queued and cleared by ShowBitmap2.
            mRequestInProgress = true;
            if (!Dispatcher.CheckAccess())
            {
                // The wait is synchronous, so the frame's plane pointer stays valid until drawing
                // is done. Once Close has set mStop, a drawing not yet begun is aborted, as Close
                // then holds the UI thread while it waits for this thread.
                DispatcherOperation operation = Dispatcher.BeginInvoke(new ShowBitmapDelegate(ShowBitmap2), bitmapData);
                // Wait returns after at most 100 ms, so mStop is checked at that interval; the
                // loop ends when the draw completes or is aborted.
                while (operation.Wait(TimeSpan.FromMilliseconds(100)) != DispatcherOperationStatus.Completed && operation.Status != DispatcherOperationStatus.Aborted)
                {
                    if (mStop)
                    {
                        operation.Abort();
                    }
                }
                return;
            }
            // On the UI thread the frame is drawn directly.
            ShowBitmap2(bitmapData);
        }

        /// <summary>
        /// Draws plane 0 of the frame when its time differs from the one on screen or a redisplay
        /// is forced, then records the time and clears mRequestInProgress.
        /// </summary>
        private void ShowBitmap2(BitmapData bitmapData)
        {
            if (bitmapData.DateTime != mCurrentShownTime || mRedisplay)
            {
                mRedisplay = false;

                var width = bitmapData.GetPlaneWidth(0);
                var height = bitmapData.GetPlaneHeight(0);
                var stride = bitmapData.GetPlaneStride(0);
                var ptr = bitmapData.GetPlanePointer(0);

                if (mRender != null)
                {

                    mRender.displayRGB(ptr, stride, width, height);
                }
            }
            mCurrentShownTime = bitmapData.DateTime;
            mRequestInProgress = false;
        }

        /// <summary>
        /// Frames are marshalled to the UI thread with a synchronous Invoke, so each frame stays
        /// valid until it is drawn and disposed here. Any exception is shown in the platform's
        /// exception dialog.
        /// </summary>
        private void BitmapLiveSourceLiveContentEvent(object sender, EventArgs e)
        {
            try
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new EventHandler(BitmapLiveSourceLiveContentEvent), sender, e);
                    return;
                }

                LiveContentEventArgs camearaArgs = e as LiveContentEventArgs;
                if (camearaArgs != null)
                {
                    if (camearaArgs.LiveContent != null)
                    {
                        lael_errorInfo.Visibility = Visibility.Hidden;

                        LiveSourceBitmapContent bitmapLiveContent = camearaArgs.LiveContent as LiveSourceBitmapContent;
                        if (bitmapLiveContent != null)
                        {
                            // Frames that arrive after the live session closed are disposed
                            // without drawing.
                            if (mStopLive)
                            {
                                bitmapLiveContent.Dispose();
                                return;
                            }

                            var width = bitmapLiveContent.GetPlaneWidth(0);
                            var height = bitmapLiveContent.GetPlaneHeight(0);
                            var stride = bitmapLiveContent.GetPlaneStride(0);
                            var ptr = bitmapLiveContent.GetPlanePointer(0);

                            if (mRender != null)
                            {
                                mRender.displayRGB(ptr, stride, width, height);
                            }
                            bitmapLiveContent.Dispose();
                        }
                    }
                    else
                    {
                        // Content without a frame but with an exception shows that exception's
                        // message.
                        if (camearaArgs.Exception != null)
                        {
                            ShowError(camearaArgs.Exception.Message);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                EnvironmentManager.Instance.ExceptionDialog("BitmapLiveSourceLiveContentEvent", exc);
            }
        }


        #endregion
        /// <summary>
        /// Runs on the UI thread. A status whose flags include CameraConnectionLost shows a message
        /// and blanks the renderer; any other status hides the label.
        /// </summary>
        private void BitmapLiveSourceStatusEvent(object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new EventHandler(BitmapLiveSourceStatusEvent), sender, e);
                return;
            }

            LiveStatusEventArgs lsEventArgs = e as LiveStatusEventArgs;
            if (lsEventArgs != null)
            {
                // A bit test, so the flag is detected whatever other flags are set with it.
                if (((int)lsEventArgs.CurrentStatusFlags & (int)LiveStatusFlags.CameraConnectionLost) == (int)LiveStatusFlags.CameraConnectionLost)
                {
                    if (mViewItemManager != null)
                    {
                        lael_errorInfo.Text = "[ camera connection lost ] " + mViewItemManager.SelectedCamera.Name;
                        lael_errorInfo.Visibility = Visibility.Visible;
                    }
                    if (mRender != null)
                    {
                        mRender.clear();
                    }
                    //show cameral connection lost
                }
                else
                {
                    lael_errorInfo.Visibility = Visibility.Hidden;
                    //clear cameral connection lost
                }
            }
        }

        /// <summary>
        /// Starts the renderer and returns if that fails, leaving InteropImage unhooked. Otherwise
        /// it restores the saved fisheye state without writing it back and applies install mode and
        /// lens angle. Last, InteropImage gets the window handle and DoRender, and a first render
        /// is requested.
        /// </summary>
        private void InitRender()
        {
            if (mRender == null)
            {
                return;
            }
            if (mRender.start() == false)
            {
                return;
            }

            if (mViewItemManager.FishEyeEnable)
            {
                OpenFishEye(false);
            }
            else
            {
                CloseFishEye(false);
            }
            if (mFisheyeUserControl != null)
            {
                mFisheyeUserControl.InstallType = mViewItemManager.FisheyeMode;
            }


            mRender.fisheye_setInstallMode(mViewItemManager.FisheyeMode);
            mRender.fisheye_setLensAngle(mViewItemManager.FishEyeFOVAngle);


            // Create Render
            if (InteropImage != null)
            {
                // The owner handle comes from the window holding this control, which is why this
                // runs from Loaded.
                InteropImage.WindowOwner = new System.Windows.Interop.WindowInteropHelper(Window.GetWindow(this)).Handle;
                InteropImage.OnRender = new Action<IntPtr, bool>(DoRender);
                InteropImage.RequestRender();
            }
        }
        /// <summary>
        /// Lets the renderer draw onto the surface InteropImage supplies; on a new surface the
        /// sources' resolution is also reset.
        /// </summary>
        private void DoRender(IntPtr surface, bool isNewSurface)
        {
            if (mRender == null)
            {
                return;
            }
            mRender.refersh(surface, isNewSurface);
            if (isNewSurface)
            {
                // reset sence
                ResetResolution();
            }
        }

        /// <summary>
        /// Sets each existing source's Width and Height to 0 and applies them through
        /// SetWidthHeight.
        /// </summary>
        private void ResetResolution()
        {
            if (mBitmapLiveSource != null)
            {
                mBitmapLiveSource.Width = 0;
                mBitmapLiveSource.Height = 0;
                mBitmapLiveSource.SetWidthHeight();

            }
            if (mBitmapVideoSource != null)
            {
                mBitmapVideoSource.Width = 0;
                mBitmapVideoSource.Height = 0;
                mBitmapVideoSource.SetWidthHeight();
            }
        }


        /// <summary>
        /// The toolbar is always shown.
        /// </summary>
        public override bool ShowToolbar
        {
            get { return true; }
        }

        /// <summary>
        /// Hit-tests the point and walks up the visual tree to this control; true only when the
        /// fisheye overlay is on that path and visible.
        /// </summary>
        private bool IsClickInsideChildControl(System.Windows.Point position)
        {
            var hitTestResult = VisualTreeHelper.HitTest(this, position);
            if (hitTestResult == null)
                return false;

            var clickedElement = hitTestResult.VisualHit as DependencyObject;
            while (clickedElement != null && clickedElement != this)
            {
                if (clickedElement == mFisheyeUserControl)
                {
                    return mFisheyeUserControl.Visibility == Visibility.Visible;
                }
                clickedElement = VisualTreeHelper.GetParent(clickedElement);
            }

            return false;
        }

        /// <summary>
        /// Double clicks on the visible overlay are kept from raising the view item's double-click
        /// event.
        /// </summary>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var position = e.GetPosition(this);
            if (!IsClickInsideChildControl(position))
            {
                FireDoubleClickEvent();
            }
        }

        /// <summary>
        /// Focus is taken only outside the visible overlay, but the click event is raised in both
        /// cases.
        /// </summary>
        private void OnMouseLeftUp(object sender, MouseButtonEventArgs e)
        {
            var position = e.GetPosition(this);
            if (!IsClickInsideChildControl(position))
            {
                Focus();
            }
            FireClickEvent();
        }
        #region fisheye_control
        /// <summary>
        /// Without fisheye a press starts digital PTZ; with fisheye the press position, in the
        /// image host's coordinates, goes to the renderer.
        /// </summary>
        private void ImageHost_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (mRender == null)
            {
                return;
            }
            if (mViewItemManager.FishEyeEnable == false)
            {
                mRender.startDigital();
                return;
            }
            var pt = e.GetPosition(sender as IInputElement);
            mRender.fisheye_onLButtonDownload((int)pt.X, (int)pt.Y);
        }

        /// <summary>
        /// Release is passed to the renderer in every mode, then its orientation string is saved on
        /// the manager when it is not empty.
        /// </summary>
        private void ImageHost_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (mRender == null)
            {
                return;
            }
            var pt = e.GetPosition(sender as IInputElement);
            mRender.fisheye_onLButtonUp((int)pt.X, (int)pt.Y);
            //方位保存
            var ptz = mRender.fisheye_getPtz();
            if (!string.IsNullOrEmpty(ptz))
            {
                mViewItemManager.FishEyePtz = ptz;
            }
        }

        /// <summary>
        /// Without fisheye the wheel changes digital zoom: Delta 120 lowers mZoom by 0.06, from 1.0
        /// to 0.94. Results are clamped to 0.1 through 1.0, and reaching 1.0 stops digital PTZ.
        /// </summary>
        private void ImageHost_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (mRender == null)
            {
                return;
            }
            var pt = e.GetPosition(sender as IInputElement);
            if (mViewItemManager.FishEyeEnable == false)
            {
                mZoom -= (e.Delta) / 2000F;
                if (mZoom > 1.0)
                {
                    mZoom = 1.0f;
                }
                if (mZoom < 0.1)
                {
                    mZoom = 0.1f;
                }
                mRender.setDigitalPTZZoom(mZoom, (uint)pt.X, (uint)pt.Y);
                if (mZoom >= 1.0f)
                {
                    mRender.stopDigital();
                }
                return;
            }


            {
                // With fisheye an animation runs from mAnimationStep to 60 more, negated for a
                // backward wheel and divided by 8 unless the display type is TypeBall. Step 0,
                // Delta -120, not TypeBall gives 0 to -7.5.
                double startValue = mAnimationStep;
                double stopValue = 60 + mAnimationStep;
                if (e.Delta < 0)
                {
                    startValue *= -1;
                    stopValue *= -1;
                }
                int lenthMilliSec = 200;
                if (mViewItemManager.DisplayType != Torvonix.Player.Render.DisplayType.TypeBall)
                {
                    startValue /= 8;
                    stopValue /= 8;
                }

                // An animation still running is ended and unhooked before the next one starts, and
                // the step count grows by one.
                if (mClock != null)
                {
                    if (mClock.CurrentState == ClockState.Active)
                    {
                        mAnimationStep = mAnimationStep + 1;
                        ////防止滚动过程中被强行打断;针对这次动画的结束过程
                        mRender.fisheye_endAnimation();
                        mClock.Controller.Stop();
                        mDoubleAnimation.CurrentTimeInvalidated -= mEventHandler;
                    }
                }
                mRender.fisheye_beginAnimation();
                DoubleAnimation animation = new DoubleAnimation
                {
                    From = startValue,
                    To = stopValue,
                    Duration = TimeSpan.FromMilliseconds(lenthMilliSec),
                    FillBehavior = FillBehavior.HoldEnd
                };

                // Each tick passes the current value, rounded to five decimals, and the wheel
                // position to the renderer; zero values and ticks from a replaced clock are
                // ignored.
                mEventHandler = new EventHandler((s, args) =>
                {
                    var clock = s as AnimationClock;
                    if (clock == null) return;
                    if (clock != mClock) return;
                    //获得当前动画值
                    double animatedValue = animation.GetCurrentValue(startValue, stopValue, clock);
                    if (animatedValue == 0)
                    {
                        return;
                    }
                    animatedValue = Math.Round(animatedValue, 5, MidpointRounding.AwayFromZero);
                    mRender.fisheye_onMouseWheel((float)animatedValue, (int)pt.X, (int)pt.Y);

                });
                animation.CurrentTimeInvalidated += mEventHandler;
                ////动画过程结束
                animation.Completed += (s, args) =>
                {
                    var clock = s as AnimationClock;
                    if (clock == null) return;
                    if (clock != mClock) return;
                    // On completion the final value is passed once more, the step count is reset,
                    // the animation is ended and mClock is cleared.
                    double animatedValue = animation.GetCurrentValue(startValue, stopValue, clock);
                    animatedValue = Math.Round(animatedValue, 5, MidpointRounding.AwayFromZero);
                    mAnimationStep = 0;
                    mRender.fisheye_onMouseWheel((float)animatedValue, (int)pt.X, (int)pt.Y);
                    mRender.fisheye_endAnimation();
                    mClock = null;
                };
                // Applying the clock to AnimatedValueProperty makes WPF drive it; the handlers
                // read values from the animation, not from the property.
                mClock = animation.CreateClock();
                animation.ApplyAnimationClock(AnimatedValueProperty, mClock);

                mClock.Controller.Begin();

                mDoubleAnimation = animation;
            }


        }
        #endregion

        /// <summary>
        /// Acts only while the left button is held: it moves the digital PTZ origin without
        /// fisheye, or drags the fisheye view with it.
        /// </summary>
        private void ImageHost_MouseMove(object sender, MouseEventArgs e)
        {
            if (mRender == null)
            {
                return;
            }
            if ((System.Windows.Input.Mouse.LeftButton == MouseButtonState.Pressed) == false)
            {
                return;
            }
            var pt = e.GetPosition(sender as IInputElement);
            if (mViewItemManager.FishEyeEnable == false)
            {
                mRender.setDigitalPTZOrigin((uint)pt.X, (uint)pt.Y);
                return;
            }
            mRender.fisheye_onMouseMove((int)pt.X, (int)pt.Y);
        }

        //    //must make sure all is loaded
        private void Layout_Loaded(object sender, RoutedEventArgs e)
        {
            // InitRender needs the window to exist, so it runs once the layout has loaded.
            InitRender();
        }
        private void layout_Unloaded(object sender, RoutedEventArgs e)
        {
        }



        /// <summary>
        /// Target property for the wheel animation clock.
        /// </summary>
        public static readonly DependencyProperty AnimatedValueProperty = DependencyProperty.Register("AnimatedValue", typeof(double), typeof(VideoRenderViewItemWpfUserControl), new PropertyMetadata(0.0));


        /// <summary>
        /// Arrow keys are always marked handled. In TypeBall display each key is replayed to the
        /// renderer as a one-pixel drag from (10,10), so Up ends at (10,11) and Left at (9,10).
        /// </summary>
        private void ViewItemWpfUserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up || e.Key == Key.Left || e.Key == Key.Right)
                e.Handled = true;

            if (mRender == null)
            {
                return;
            }
            if (mViewItemManager.FisheyeDisplayType != Torvonix.Player.Render.DisplayType.TypeBall)
            {
                return;
            }


            mRender.fisheye_onLButtonDownload(10, 10);
            mRender.fisheye_onMouseMove(10, 10);
            if (e.Key == Key.Up)
            {
                mRender.fisheye_onMouseMove(10, 11);
                mRender.fisheye_onLButtonUp(10, 11);

            }
            else if (e.Key == Key.Down)
            {
                mRender.fisheye_onMouseMove(10, 9);
                mRender.fisheye_onLButtonUp(10, 9);

            }
            else if (e.Key == Key.Left)
            {
                mRender.fisheye_onMouseMove(9, 10);
                mRender.fisheye_onLButtonUp(9, 10);

            }
            else if (e.Key == Key.Right)
            {
                mRender.fisheye_onMouseMove(11, 10);
                mRender.fisheye_onLButtonUp(11, 10);

            }

        }

        /// <summary>
        /// Converts the layout size to device pixels with the horizontal DPI factor and rounds up.
        /// At factor 1.0, 100.4 wide gives 101 for InteropImage and 100 for mWidth; a zero size
        /// detaches the Rendering handler.
        /// </summary>
        private void Layout_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double pixelRatio = 1;
            HwndTarget ht = PresentationSource.FromVisual(this).CompositionTarget as HwndTarget;

            if (ht != null)
            {
                pixelRatio = ht.TransformToDevice.M11;
            }

            var width = (int)(layout.ActualWidth < 0 ? 0 : Math.Ceiling(layout.ActualWidth * pixelRatio));
            var height = (int)(layout.ActualHeight < 0 ? 0 : Math.Ceiling(layout.ActualHeight * pixelRatio));
            mWidth = width / 2 * 2;
            mHeight = height / 2 * 2;

            if (InteropImage != null)
            {
                InteropImage.SetPixelSize(width, height);
            }
            var visible = (width != 0 && height != 0);
            if (lastVisible != visible)
            {
                lastVisible = visible;
                if (lastVisible)
                {
                    CompositionTarget.Rendering += CompositionTarget_Rendering;
                }
                else
                {
                    CompositionTarget.Rendering -= CompositionTarget_Rendering;
                }
            }
        }


        /// <summary>
        /// Requests one render per composition frame while the Rendering handler is attached.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            RenderingEventArgs args = (RenderingEventArgs)e;

            // It's possible for Rendering to call back twice in the same frame 
            // so only render when we haven't already rendered in this frame.
            if (lastRender != args.RenderingTime)
            {
                if (InteropImage != null)
                {
                    InteropImage.RequestRender();
                }
                lastRender = args.RenderingTime;
            }
        }
    }
}
