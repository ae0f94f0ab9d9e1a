/*
 * Runs the full-screen mixer panel for the current device: up to sixteen channel gain sliders plus
 * a main gain, and a banner of toggle buttons that switch between input gains, output gains,
 * matrix, auto mixer, settings and scene views. Reset looks up value ranges in CSysMess.DefValueDt
 * by the device's product id, binds each slider to a channel of CSysMess.CurMess, and restarts a
 * 100 ms timer that asks for VU frames. Each banner handler detaches all banner listeners with
 * RegEvent(false), sets the checked and enabled states, lets OpenSubWindow choose the one visible
 * view, then reattaches the listeners. Loading a scene reads a preset from the device, or applies
 * a stored one when offline, and then rebuilds the panel.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using DevOperate;
using System.Data;
using System.Timers;
using Android.OS;
using TouchController.ui;
using TouchController.Helper;
namespace TouchController.activity
{
    public class GainPannel : MyActivity
    {
        /// <summary>
        /// Channel sliders in display order; Reset binds entry i to the i-th name in the current
        /// input or output list, so this order is the channel order on screen.
        /// </summary>
        private List<GainSeekBar> GainList = new List<GainSeekBar>();
        /// <summary>
        /// Fires every 100 ms on a thread-pool thread (System.Timers.Timer), not on the UI thread;
        /// Reset stops it while rebinding and starts it again at the end.
        /// </summary>
        private Timer tmVU = new Timer(100);
        private SceneLayout _sceneLayout;
        private SettingLayout _settingLayout;
        private LinearLayout _gainLayout;
        private MatrixMixer _matrixMixer;
        private AutoMixer _autoMixer;
        private ToolsBanner _toolsBanner;
        private HorizontalScrollView _hsvGain;
        private GainSeekBar _gainMain;
        private GainSeekBar _gainCh0;
        private GainSeekBar _gainCh1;
        private GainSeekBar _gainCh2;
        private GainSeekBar _gainCh3;
        private GainSeekBar _gainCh4;
        private GainSeekBar _gainCh5;
        private GainSeekBar _gainCh6;
        private GainSeekBar _gainCh7;
        private GainSeekBar _gainCh8;
        private GainSeekBar _gainCh9;
        private GainSeekBar _gainCh10;
        private GainSeekBar _gainCh11;
        private GainSeekBar _gainCh12;
        private GainSeekBar _gainCh13;
        private GainSeekBar _gainCh14;
        private GainSeekBar _gainCh15;
        /// <summary>
        /// Each view property looks its view up once, on first use, and caches it; this works only
        /// after SetContentView in OnCreate, and a lookup made before that would return null.
        /// </summary>
        public HorizontalScrollView hsvGain
        {
            get
            {
                if (_hsvGain == null)
                {
                    _hsvGain = FindViewById<HorizontalScrollView>(Resource.Id.hsvGain);
                }
                return _hsvGain;
            }
        }

        public SceneLayout sceneLayout
        {
            get
            {
                if (_sceneLayout == null)
                {
                    _sceneLayout = FindViewById<SceneLayout>(Resource.Id.sceneLayout);
                }
                return _sceneLayout;
            }
        }
        public MatrixMixer matrixMixer
        {
            get
            {
                if (_matrixMixer == null)
                {
                    _matrixMixer = FindViewById<MatrixMixer>(Resource.Id.matrixLayout);
                }
                return _matrixMixer;
            }
        }

        public AutoMixer autoMixer
        {
            get
            {
                if (_autoMixer == null)
                {
                    _autoMixer = FindViewById<AutoMixer>(Resource.Id.autoLayout);
                }
                return _autoMixer;
            }
        }
        public SettingLayout settingLayout
        {
            get
            {
                if (_settingLayout == null)
                {
                    _settingLayout = FindViewById<SettingLayout>(Resource.Id.settingLayout);
                }
                return _settingLayout;
            }
        }
        public LinearLayout gainLayout
        {
            get
            {
                if (_gainLayout == null)
                {
                    _gainLayout = FindViewById<LinearLayout>(Resource.Id.gainLayout);
                }
                return _gainLayout;
            }
        }
        public ToolsBanner toolsBanner
        {
            get
            {
                if (_toolsBanner == null)
                {
                    _toolsBanner = FindViewById<ToolsBanner>(Resource.Id.toolsBanner);
                }
                return _toolsBanner;
            }
        }
        public GainSeekBar gainMain
        {
            get
            {
                if (_gainMain == null)
                {
                    _gainMain = FindViewById<GainSeekBar>(Resource.Id.gainMain);
                }
                return _gainMain;
            }
        }
        /// <summary>
        /// gainCh0 to gainCh15 follow the same lazy lookup; OnCreate gathers them into GainList so
        /// the rest of the class can handle them by index.
        /// </summary>
        public GainSeekBar gainCh0
        {
            get
            {
                if (_gainCh0 == null)
                {
                    _gainCh0 = FindViewById<GainSeekBar>(Resource.Id.gainCh0);
                }
                return _gainCh0;
            }
        }
        public GainSeekBar gainCh1
        {
            get
            {
                if (_gainCh1 == null)
                {
                    _gainCh1 = FindViewById<GainSeekBar>(Resource.Id.gainCh1);
                }
                return _gainCh1;
            }
        }

        public GainSeekBar gainCh2
        {
            get
            {
                if (_gainCh2 == null)
                {
                    _gainCh2 = FindViewById<GainSeekBar>(Resource.Id.gainCh2);
                }
                return _gainCh2;
            }
        }
        public GainSeekBar gainCh3
        {
            get
            {
                if (_gainCh3 == null)
                {
                    _gainCh3 = FindViewById<GainSeekBar>(Resource.Id.gainCh3);
                }
                return _gainCh3;
            }
        }
        public GainSeekBar gainCh4
        {
            get
            {
                if (_gainCh4 == null)
                {
                    _gainCh4 = FindViewById<GainSeekBar>(Resource.Id.gainCh4);
                }
                return _gainCh4;
            }
        }

        public GainSeekBar gainCh5
        {
            get
            {
                if (_gainCh5 == null)
                {
                    _gainCh5 = FindViewById<GainSeekBar>(Resource.Id.gainCh5);
                }
                return _gainCh5;
            }
        }

        public GainSeekBar gainCh6
        {
            get
            {
                if (_gainCh6 == null)
                {
                    _gainCh6 = FindViewById<GainSeekBar>(Resource.Id.gainCh6);
                }
                return _gainCh6;
            }
        }

        public GainSeekBar gainCh7
        {
            get
            {
                if (_gainCh7 == null)
                {
                    _gainCh7 = FindViewById<GainSeekBar>(Resource.Id.gainCh7);
                }
                return _gainCh7;
            }
        }

        public GainSeekBar gainCh8
        {
            get
            {
                if (_gainCh8 == null)
                {
                    _gainCh8 = FindViewById<GainSeekBar>(Resource.Id.gainCh8);
                }
                return _gainCh8;
            }
        }

        public GainSeekBar gainCh9
        {
            get
            {
                if (_gainCh9 == null)
                {
                    _gainCh9 = FindViewById<GainSeekBar>(Resource.Id.gainCh9);
                }
                return _gainCh9;
            }
        }

        public GainSeekBar gainCh10
        {
            get
            {
                if (_gainCh10 == null)
                {
                    _gainCh10 = FindViewById<GainSeekBar>(Resource.Id.gainCh10);
                }
                return _gainCh10;
            }
        }

        public GainSeekBar gainCh11
        {
            get
            {
                if (_gainCh11 == null)
                {
                    _gainCh11 = FindViewById<GainSeekBar>(Resource.Id.gainCh11);
                }
                return _gainCh11;
            }
        }

        public GainSeekBar gainCh12
        {
            get
            {
                if (_gainCh12 == null)
                {
                    _gainCh12 = FindViewById<GainSeekBar>(Resource.Id.gainCh12);
                }
                return _gainCh12;
            }
        }

        public GainSeekBar gainCh13
        {
            get
            {
                if (_gainCh13 == null)
                {
                    _gainCh13 = FindViewById<GainSeekBar>(Resource.Id.gainCh13);
                }
                return _gainCh13;
            }
        }

        public GainSeekBar gainCh14
        {
            get
            {
                if (_gainCh14 == null)
                {
                    _gainCh14 = FindViewById<GainSeekBar>(Resource.Id.gainCh14);
                }
                return _gainCh14;
            }
        }

        public GainSeekBar gainCh15
        {
            get
            {
                if (_gainCh15 == null)
                {
                    _gainCh15 = FindViewById<GainSeekBar>(Resource.Id.gainCh15);
                }
                return _gainCh15;
            }
        }
        /// <summary>
        /// In or Out
        /// </summary>
        public string ChannelType { get { return toolsBanner.ChannelType; } }
        /// <summary>
        /// display router
        /// </summary>
        public bool IsMatrix { get { return toolsBanner.IsMatrix; } }

        /// <summary>
        /// The immersive flags are applied again on every resume, since leaving and returning to
        /// the activity can bring the system bars back.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                // Applies full-screen and hides the navigation bar; see ResetStyle.
                ResetStyle();
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }
        /// <summary>
        /// Per-event flag; it is set when a slider gives up its text focus and cleared again before
        /// the event is passed on.
        /// </summary>
        private bool reset = false;
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // Channel sliders are checked only on a finger-down, so a touch outside a slider's
            // text entry drops its focus before the new gesture starts.
            if (e.Action == MotionEventActions.Down)
            {
                //检查每个gain，以便点击到其他控件时设置的才可以减焦
                foreach (GainSeekBar gsb in GainList)
                {
                    if (gsb.IsShouldHideInput(e))
                    {
                        gsb.LostTextFocus();
                        reset = true;
                    }
                }




            }
            // The main slider is not in GainList, so it gets its own check, and that check runs
            // for every action, not only for Down.
            if (gainMain.IsShouldHideInput(e))
            {
                gainMain.LostTextFocus();
                reset = true;
            }

            // Once a text field loses focus the full-screen style is applied again.
            if (reset)
            {
                ResetStyle();

            }
            reset = false;
            // The event is always handed on, so normal touch handling still runs after focus has
            // been cleared.
            return base.DispatchTouchEvent(e);
        }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                // Must come before any view property is read, since the lazy getters resolve their
                // views from this layout.
                SetContentView(Resource.Layout.gainpannel);
                // Sixteen sliders in channel order; a device with fewer channels hides the rest in
                // Reset.
                GainList.AddRange(new GainSeekBar[] {
                    gainCh0,gainCh1,gainCh2,gainCh3,
                    gainCh4,gainCh5,gainCh6,gainCh7,
                    gainCh8,gainCh9,gainCh10,gainCh11,
                    gainCh12,gainCh13,gainCh14,gainCh15});

                //监听增益seekbar触发slide。然后关闭父容器点击事件
                for (int j = 0; j < GainList.Count; j++)
                {
                    // While a thumb is held, the horizontal scroll view is told not to intercept
                    // touches, so a drag moves the slider instead of scrolling the strip; ThumbUp
                    // lifts that block.
                    GainList[j].ThumbDown += GainPannel_ThumbDown;
                    GainList[j].ThumbUp += GainPannel_ThumbUp;
                }

                sceneLayout.btnLoad.Click += BtnLoad_Click;
                toolsBanner.btnHome.Click += BtnHome_Click;


                toolsBanner.btnIn.CheckedChange += BtnIn_CheckedChange;
                toolsBanner.btnOut.CheckedChange += BtnOut_CheckedChange;
                toolsBanner.btnMatrix.CheckedChange += BtnMatrix_CheckedChange;
                toolsBanner.btnAuto.CheckedChange += BtnAuto_CheckedChange;
                toolsBanner.btnSetting.CheckedChange += BtnSetting_CheckedChange;
                toolsBanner.btnScene.CheckedChange += BtnScene_CheckedChange;

                // Losing a device and a change in online state share one handler, which updates
                // the connect button; both static events are unsubscribed in OnDestroy.
                TcpSend.DevOffLine += DataReceive_OnLineState;
                DataReceive.OnLineState += DataReceive_OnLineState;

                tmVU.Elapsed += TmVU_Elapsed;
                // Binds the sliders for the banner's current channel type and starts the VU timer;
                // an exception here, as from every step in OnCreate, is shown as a toast.
                Reset();
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }



        }

        private void GainPannel_ThumbUp(object sender, EventArgs e)
        {
            hsvGain.RequestDisallowInterceptTouchEvent(false);
        }

        private void GainPannel_ThumbDown(object sender, EventArgs e)
        {
            hsvGain.RequestDisallowInterceptTouchEvent(true);
        }

        /// <summary>
        /// Sends at most one VU request per tick, and only when a project with rows, a current
        /// device row and its state object all exist.
        /// </summary>
        private void TmVU_Elapsed(object sender, ElapsedEventArgs e)
        {

            if (CSysMess.ProjectDt == null
                || CSysMess.ProjectDt.Rows.Count == 0
                || CSysMess.CurDevRow == null
                || CSysMess.CurMess == null)
            {
                return;
            }
            string guid = CSysMess.CurDevRow["guid"].ToString();
            // If frames for this device are still queued, the tick sends nothing, so VU requests
            // never pile up behind other traffic to the device.
            if (TcpSend.DevFrameList[guid].Count > 0)
            {
                return;
            }
            DevOperate.FrameBuild.BuildVuFrame(CSysMess.CurDevRow);
        }

        /// <summary>
        /// The chosen scene slot is the list's selected index; a slot whose PresetFlag is 0 holds
        /// no preset and the click does nothing.
        /// </summary>
        private void BtnLoad_Click(object sender, EventArgs e)
        {
            DataRow devRow = CSysMess.CurDevRow;
            int pos = sceneLayout.lstFile.SelectedItem.Index;
            DevMess msg = CSysMess.CurMess;
            if (msg.PresetFlag[pos] == 0)
            {
                return;
            }
            // Offline, nothing is read from the device: the slot becomes the current preset, and
            // its stored data is applied to the state object only if an archive exists for that
            // slot.
            if (!msg.Online)
            {
                msg.CurrentPreset = (UInt32)pos;
                if (msg.Aarhive[pos] != null)
                {
                    TouchController.Helper.DevDataOpr.TbCurrPreset(msg, msg.Aarhive[pos]);
                }
                return;
            }
            // Online, the row's read flag is set to "F" and the preset is read from the device;
            // the slot index is passed as a byte.
            devRow["read"] = "F";

            // This subscription is removed again in DevDataHelper_ReadDevFinished, so each load
            // handles exactly one finished read.
            DevDataOpr.Inst.ReadDevFinished += DevDataHelper_ReadDevFinished;
            DevDataOpr.Inst.BeginRead(devRow, (byte)pos);
        }

        /// <summary>
        /// The read may finish off the UI thread, so all work is posted to the main thread:
        /// unsubscribe first, then rebind all sliders to the loaded data, then switch the banner
        /// back to input gains by calling the In handler directly.
        /// </summary>
        void DevDataHelper_ReadDevFinished(DataRow obj)
        {
            this.PostToMainThread(() =>
            {
                DevDataOpr.Inst.ReadDevFinished -= DevDataHelper_ReadDevFinished;
                Reset();
                BtnIn_CheckedChange(toolsBanner.btnIn, null);
            });
        }

        private void BtnHome_Click(object sender, EventArgs e)
        {
            Finish();
        }


        /// <summary>
        /// Formats the message with string.Format, shows it as a short toast on the application
        /// context and also writes it to the console.
        /// </summary>
        private void ShowMsg(string fmt, params object[] plist)
        {
            string str = string.Format(fmt, plist);
            Toast.MakeText(this.ApplicationContext, str, ToastLength.Short).Show();
            System.Console.WriteLine(str);
        }
        /// <summary>
        /// Shows exactly one content view, chosen by the first checked button in this order:
        /// Setting, Scene, Auto, Matrix; if none is checked the gain strip is shown. Each branch
        /// unchecks the other buttons and re-enables the ones not in use; callers detach the banner
        /// listeners first so that these changes do not start other handlers.
        /// </summary>
        private void OpenSubWindow()
        {
            if (toolsBanner.btnSetting.Checked)
            {
                toolsBanner.btnIn.Checked = false;
                toolsBanner.btnOut.Checked = false;
                toolsBanner.btnAuto.Checked = false;
                toolsBanner.btnScene.Checked = false;
                toolsBanner.btnMatrix.Checked = false;

                toolsBanner.btnAuto.Enabled = true;
                toolsBanner.btnMatrix.Enabled = true;
                toolsBanner.btnScene.Enabled = true;
                autoMixer.Visibility =
                     matrixMixer.Visibility = sceneLayout.Visibility =
                     gainLayout.Visibility = ViewStates.Gone;
                // The settings view is reset each time it is opened, before it becomes visible.
                settingLayout.Reset();
                settingLayout.Visibility = ViewStates.Visible;


            }
            else if (toolsBanner.btnScene.Checked)
            {
                toolsBanner.btnIn.Checked = false;
                toolsBanner.btnOut.Checked = false;
                toolsBanner.btnAuto.Checked = false;
                toolsBanner.btnSetting.Checked = false;
                toolsBanner.btnMatrix.Checked = false;

                toolsBanner.btnAuto.Enabled = true;
                toolsBanner.btnMatrix.Enabled = true;
                toolsBanner.btnSetting.Enabled = true;
                settingLayout.Visibility = autoMixer.Visibility =
                    matrixMixer.Visibility = gainLayout.Visibility = ViewStates.Gone;
                sceneLayout.Visibility = ViewStates.Visible;

            }
            else if (toolsBanner.btnAuto.Checked)
            {
                toolsBanner.btnIn.Checked = false;
                toolsBanner.btnOut.Checked = false;
                toolsBanner.btnMatrix.Checked = false;
                toolsBanner.btnScene.Checked = false;
                toolsBanner.btnSetting.Checked = false;

                toolsBanner.btnMatrix.Enabled = true;
                toolsBanner.btnSetting.Enabled = true;
                toolsBanner.btnScene.Enabled = true;
                settingLayout.Visibility = matrixMixer.Visibility =
                matrixMixer.Visibility = sceneLayout.Visibility =
                    gainLayout.Visibility = ViewStates.Gone;
                autoMixer.Visibility = ViewStates.Visible;


            }
            else if (toolsBanner.btnMatrix.Checked)
            {
                toolsBanner.btnIn.Checked = false;
                toolsBanner.btnOut.Checked = false;
                toolsBanner.btnAuto.Checked = false;
                toolsBanner.btnScene.Checked = false;
                toolsBanner.btnSetting.Checked = false;

                toolsBanner.btnAuto.Enabled = true;
                toolsBanner.btnSetting.Enabled = true;
                toolsBanner.btnScene.Enabled = true;

                settingLayout.Visibility = sceneLayout.Visibility = autoMixer.Visibility =
                    gainLayout.Visibility = ViewStates.Gone;

                matrixMixer.Visibility = ViewStates.Visible;
            }
            else
            {
                settingLayout.Visibility = matrixMixer.Visibility =
                autoMixer.Visibility = sceneLayout.Visibility = ViewStates.Gone;

                gainLayout.Visibility = ViewStates.Visible;

                toolsBanner.btnAuto.Enabled = true;
                toolsBanner.btnMatrix.Enabled = true;
                toolsBanner.btnSetting.Enabled = true;
                toolsBanner.btnScene.Enabled = true;
            }
        }


        /// <summary>
        /// Every banner handler does nothing while ResettingLanguage is true, so changes the base
        /// activity makes to the buttons while relabelling them do not switch views.
        /// </summary>
        private void BtnAuto_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (ResettingLanguage)
            {
                return;
            }
            RegEvent(false);


            if (toolsBanner.btnAuto.Checked)
            {
                toolsBanner.btnIn.Checked = toolsBanner.btnOut.Checked =
                    toolsBanner.btnMatrix.Checked = toolsBanner.btnScene.Checked =
                    toolsBanner.btnSetting.Checked = false;


                toolsBanner.btnOut.Enabled = toolsBanner.btnIn.Enabled = toolsBanner.btnMatrix.Enabled = true;
                // A selected mode button is disabled so it cannot be tapped off again; the user
                // leaves the mode only by choosing another button, which re-enables it.
                toolsBanner.btnAuto.Enabled = false;
                
            }

            OpenSubWindow();
            RegEvent(true);
        }
        /// <summary>
        /// Same pattern as the Auto handler: when Matrix is checked, uncheck every other mode,
        /// disable Matrix, and show the matrix view.
        /// </summary>
        private void BtnMatrix_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (ResettingLanguage)
            {
                return;
            }
            RegEvent(false);


            if (toolsBanner.btnMatrix.Checked)
            {
                toolsBanner.btnIn.Checked = toolsBanner.btnOut.Checked =
                    toolsBanner.btnAuto.Checked = toolsBanner.btnScene.Checked =
                    toolsBanner.btnSetting.Checked = false;


                toolsBanner.btnOut.Enabled = toolsBanner.btnIn.Enabled = toolsBanner.btnAuto.Enabled = true;
                toolsBanner.btnMatrix.Enabled = false;
            }

            OpenSubWindow();
            RegEvent(true);
        }

        /// <summary>
        /// Settings unchecks only Matrix, Scene, In and Out here; OpenSubWindow checks Setting
        /// before Auto and unchecks Auto itself.
        /// </summary>
        private void BtnSetting_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (ResettingLanguage)
            {
                return;
            }
            RegEvent(false);

            if (toolsBanner.btnSetting.Checked)
            {
                toolsBanner.btnMatrix.Checked = toolsBanner.btnScene.Checked = false;
                toolsBanner.btnOut.Checked = toolsBanner.btnIn.Checked = false;
                toolsBanner.btnOut.Enabled = toolsBanner.btnIn.Enabled = true;

                toolsBanner.btnSetting.Enabled = false;
            }
            OpenSubWindow();
            RegEvent(true);
        }

        private void BtnScene_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (ResettingLanguage)
            {
                return;
            }

            RegEvent(false);

            if (toolsBanner.btnScene.Checked)
            {
                toolsBanner.btnMatrix.Checked = toolsBanner.btnSetting.Checked = false;

                toolsBanner.btnOut.Checked = toolsBanner.btnIn.Checked = false;

                toolsBanner.btnOut.Enabled = toolsBanner.btnIn.Enabled = true;
                toolsBanner.btnScene.Enabled = false;

                // The scene list's index is reset each time the scene view is opened, before it is
                // shown.
                sceneLayout.ResetIndex();
            }
            OpenSubWindow();

            RegEvent(true);

        }

        /// <summary>
        /// Out can't be unchecked by the user: an uncheck sets it back to checked and runs this
        /// handler again, so the code below always runs with Out checked.
        /// </summary>
        private void BtnOut_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (ResettingLanguage)
            {
                return;
            }
            if (!toolsBanner.btnOut.Checked)
            {
                toolsBanner.btnOut.Checked = true;
                BtnOut_CheckedChange(sender, e);
                return;
            }
            RegEvent(false);
            //监听复位
            toolsBanner.btnScene.Checked = toolsBanner.btnAuto.Checked
            = toolsBanner.btnSetting.Checked = toolsBanner.btnMatrix.Checked = false;

            OpenSubWindow();
            // With Out checked this gives Out disabled, In unchecked and In enabled, so exactly
            // one of In and Out is selected and only the other can be tapped.
            toolsBanner.btnOut.Enabled = toolsBanner.btnIn.Checked = !toolsBanner.btnOut.Checked;
            toolsBanner.btnIn.Enabled = toolsBanner.btnOut.Checked;

            // Rebinds the sliders, because ChannelType follows the banner and is now "Out".
            Reset();
            RegEvent(true);
        }

        /// <summary>
        /// Mirror of the Out handler: In is forced to stay checked, Out is unchecked and enabled,
        /// the gain strip is shown, and the sliders are rebound to the input channels.
        /// </summary>
        private void BtnIn_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (ResettingLanguage)
            {
                return;
            }
            if (!toolsBanner.btnIn.Checked)
            {
                toolsBanner.btnIn.Checked = true;
                BtnIn_CheckedChange(sender, e);
                return;
            }
            RegEvent(false);
            toolsBanner.btnScene.Checked = toolsBanner.btnSetting.Checked
           = toolsBanner.btnMatrix.Checked = toolsBanner.btnAuto.Checked = false;

            OpenSubWindow();
            toolsBanner.btnIn.Enabled = toolsBanner.btnOut.Checked = !toolsBanner.btnIn.Checked;
            toolsBanner.btnOut.Enabled = toolsBanner.btnIn.Checked;


            Reset();
            RegEvent(true);
        }

        public void ResetStyle()
        {
            // 隐藏导航栏按键
            View decorView = this.Window.DecorView;
            // Fullscreen hides the status bar, HideNavigation hides the navigation buttons, and
            // ImmersiveSticky lets a swipe show the bars only for a short time.
            var uiOptions = (int)SystemUiFlags.Fullscreen | (int)SystemUiFlags.HideNavigation | (int)SystemUiFlags.ImmersiveSticky;
            decorView.SystemUiVisibility = (StatusBarVisibility)uiOptions;
        }

        /// <summary>
        /// Back first closes the settings or scene view and returns to the gain strip; it closes
        /// the activity only when neither of those views is showing.
        /// </summary>
        public override void OnBackPressed()
        {
            if (settingLayout.Visibility == ViewStates.Visible
                || sceneLayout.Visibility == ViewStates.Visible)
            {
                // Listeners are detached while the two buttons are unchecked, so their handlers do
                // not also call OpenSubWindow.
                RegEvent(false);

                toolsBanner.btnScene.Checked = toolsBanner.btnSetting.Checked = false;

                OpenSubWindow();

                RegEvent(true);

                return;
            }
            base.OnBackPressed();

        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The meters of a closed panel are polled no more; their replies would drive the
            // read of the next device opened.
            tmVU.Stop();
            // The settings view is given its own teardown call when the panel is destroyed.
            settingLayout.Destroy();
            // These events are static, so the handlers must be removed here or they would keep
            // this activity referenced and be called after it is gone.
            TcpSend.DevOffLine -= DataReceive_OnLineState;
            DataReceive.OnLineState -= DataReceive_OnLineState;
        }

        /// <summary>
        /// The key is a device guid; only a change for the device now on screen updates the connect
        /// button, and the update is posted to the main thread because it changes a view.
        /// </summary>
        private void DataReceive_OnLineState(string key)
        {
            this.PostToMainThread(() =>
            {
                if (CSysMess.CurDevRow != null && CSysMess.CurDevRow["guid"].ToString() == key)
                {
                    toolsBanner.btnConnect.Checked = CSysMess.CurMess.Online;
                }
            });


        }

        /// <summary>
        /// Adds or removes all six banner handlers at once; calls must come in pairs, since adding
        /// twice makes each handler run twice per change, and a removal without a later add leaves
        /// the banner dead.
        /// </summary>
        private void RegEvent(bool reg)
        {
            if (reg)
            {
                toolsBanner.btnMatrix.CheckedChange += BtnMatrix_CheckedChange;
                toolsBanner.btnSetting.CheckedChange += BtnSetting_CheckedChange;
                toolsBanner.btnScene.CheckedChange += BtnScene_CheckedChange;
                toolsBanner.btnAuto.CheckedChange += BtnAuto_CheckedChange;
                toolsBanner.btnIn.CheckedChange += BtnIn_CheckedChange;
                toolsBanner.btnOut.CheckedChange += BtnOut_CheckedChange;
            }
            else
            {
                toolsBanner.btnSetting.CheckedChange -= BtnSetting_CheckedChange;
                toolsBanner.btnMatrix.CheckedChange -= BtnMatrix_CheckedChange;
                toolsBanner.btnScene.CheckedChange -= BtnScene_CheckedChange;
                toolsBanner.btnAuto.CheckedChange -= BtnAuto_CheckedChange;
                toolsBanner.btnIn.CheckedChange -= BtnIn_CheckedChange;
                toolsBanner.btnOut.CheckedChange -= BtnOut_CheckedChange;
            }
        }

        /// <summary>
        /// Rebuilds the slider strip for the current device and channel type; it needs
        /// CSysMess.CurDevRow and CurMess to be set and DefValueDt to hold an entry for the
        /// device's product id.
        /// </summary>
        private void Reset()
        {


            // 数据处理，先清空
            tmVU.Stop();
            int i = 0;
            // The product id is stored as text in the row and parsed to pick that product's
            // default-value table.
            UInt32 proID = Convert.ToUInt32(CSysMess.CurDevRow["proId"].ToString());
            System.Data.DataTable dtDefValue = CSysMess.DefValueDt[proID];
            // Rows of the GAIN module for the current channel type ("In" or "Out") give the range
            // for the channel sliders.
            DataRow[] rList = dtDefValue.Select(
                string.Format("module='GAIN' and chntype='{0}'", ChannelType)
                );
            DataRow[] gainRows = dtDefValue.Select("module='G_GAIN'");

            // A fallback range of -60 to 15 is kept when no row named "Gain" matches; with several
            // such rows, the last one wins.
            float minValue = -60;
            float maxValue = 15;
            foreach (DataRow r in rList)
            {
                string name = DataOpr.ToString(r["parmname"], "{0}", "");
                if (name != "Gain")
                {
                    continue;
                }

                // A value that can't be read becomes 0, so a row with a bad maxvalue gives a range
                // such as -60 to 0.
                maxValue = DataOpr.ToFloat(r["maxvalue"], 0f);
                minValue = DataOpr.ToFloat(r["minvalue"], 0f);

            }
            Dictionary<string, string> nameList =
                ChannelType == "In" ? CSysMess.CurMess.InputNames : CSysMess.CurMess.OutputNames;

            // Binds sliders in the order of the name dictionary; with 8 inputs, sliders 0 to 7 are
            // shown and 8 to 15 are hidden, and names beyond the sixteenth get no slider.
            foreach (KeyValuePair<string, string> item in nameList)  //input1
            {
                if (i < GainList.Count)
                {
                    var gsb = GainList[i];
                    // Gain is cleared before the other properties are set and is assigned again
                    // only after ChannelType, key and name are in place.
                    gsb.Gain = null;
                    gsb.ChannelType = ChannelType;
                    gsb.ChannelKey = item.Key;
                    gsb.ChannelName = item.Value;
                    // The channel's gain object is looked up in CurMess.GainList by the same key
                    // as its name.
                    gsb.Gain = CSysMess.CurMess.GainList[item.Key];
                    gsb.MinValue = minValue;
                    gsb.MaxValue = maxValue;

                    gsb.IsMainGain = false;
                    gsb.ResetControl();
                    gsb.ShowMask = false;
                    gsb.Visibility = ViewStates.Visible;
                    i++;
                }
            }

            // Continues from the first unused slider, masking and hiding every remaining one.
            for (; i < GainList.Count; i++)
            {
                GainList[i].ShowMask = true;
                GainList[i].Visibility = ViewStates.Gone;
            }


            // The main slider starts with the channel range and takes its own only if a G_GAIN row
            // named "Gain" exists.
            float mainMinValue = minValue;
            float mainMaxValue = maxValue;



            // Without G_GAIN rows the product has no main gain, so the main slider is masked and
            // left unbound.
            if (gainRows.Length > 0)
            {
                foreach (DataRow r in gainRows)
                {
                    string name = DataOpr.ToString(r["parmname"], "{0}", "");
                    if (name != "Gain")
                    {
                        continue;
                    }

                    mainMaxValue = DataOpr.ToFloat(r["maxvalue"], 0f);
                    mainMinValue = DataOpr.ToFloat(r["minvalue"], 0f);

                }
                gainMain.ChannelName = "Main";
                // Unlike the channel sliders, the main slider is marked as the main gain and set
                // to show a percentage.
                gainMain.ShowPercent = true;
                gainMain.Gain = null;
                gainMain.Gain = CSysMess.CurMess.G_Gain;
                gainMain.MinValue = mainMinValue;
                gainMain.MaxValue = mainMaxValue;

                gainMain.IsMainGain = true;
                gainMain.ResetControl();
                gainMain.ShowMask = false;
            }
            else
            {
                gainMain.ShowMask = true;
            }


            // Matrix routes and auto-mixer buttons are refreshed as well, so every view matches
            // the newly bound device state.
            matrixMixer.ResetRoute(false);
            autoMixer.ResetButton();

            toolsBanner.btnConnect.Checked = CSysMess.CurMess.Online;
            // Polling starts again only after every slider is bound to the current state.
            tmVU.Start();
        }


    }
}
