/*
 * Builds the automatic-mixer panel. It inflates its layout, binds per-channel AutoSeekBar strips
 * and output MyToggleButtons to the settings objects in CSysMess.CurMess, and passes each user
 * change to FrameBuild.UpdateAm with CSysMess.CurDevRow. Construction first runs
 * GetDefValue(false) to load ranges from the defaults table, then InitBtnList copies those ranges
 * into the strips, and only after that are the three output sliders hooked, so their initial
 * values are not written back. ResetButton redraws every control from the data layer, and the
 * reseting flag stops slider events from writing those values back. OutSwitch gates the output
 * buttons and mutes every AutoMix-Out mixer when turned off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using DevOperate;
using Android;
using System.Data;

namespace TouchController.ui
{
    /// <summary>
    /// 自动混音控制界面
    /// </summary>
    public class AutoMixer : Android.Widget.LinearLayout
    {
        /// <summary>
        /// 输入通道容器 
        /// </summary>
        public global::Android.Widget.LinearLayout linearAuto { get { return _linearAuto == null ? _linearAuto = FindViewById<Android.Widget.LinearLayout>(Resource.Id.AM_linear_auto) : _linearAuto; } }
        /// <summary>
        /// Each view property here looks up its view with FindViewById on first read and caches it
        /// in the backing field. Reading one before Init inflates the layout gives null, and a
        /// cached null is looked up again on the next read.
        /// </summary>
        private global::Android.Widget.LinearLayout _linearAuto;
        /// <summary>
        /// 输出通道容器
        /// </summary>
        public global::Android.Widget.LinearLayout linearAutoOut { get { return _linearAutoOut == null ? _linearAutoOut = FindViewById<Android.Widget.LinearLayout>(Resource.Id.AM_linear_auto_out) : _linearAutoOut; } }
        private global::Android.Widget.LinearLayout _linearAutoOut;
        public global::Android.Widget.HorizontalScrollView hsvAuto { get { return _hsvAuto == null ? _hsvAuto = FindViewById<Android.Widget.HorizontalScrollView>(Resource.Id.AM_hsv_auto) : _hsvAuto; } }
        private global::Android.Widget.HorizontalScrollView _hsvAuto;
        public global::TouchController.ui.MyToggleButton btnExcu { get { return _btnExcu == null ? _btnExcu = FindViewById<TouchController.ui.MyToggleButton>(Resource.Id.AM_btn_auto_excu) : _btnExcu; } }
        private global::TouchController.ui.MyToggleButton _btnExcu;
        public global::TouchController.ui.AutoProSeekBar sliderTime { get { return _sliderAutoTime == null ? _sliderAutoTime = FindViewById<TouchController.ui.AutoProSeekBar>(Resource.Id.AM_slider_auto_time) : _sliderAutoTime; } }
        private global::TouchController.ui.AutoProSeekBar _sliderAutoTime;
        public global::TouchController.ui.AutoProSeekBar sliderGain { get { return _sliderAutoGain == null ? _sliderAutoGain = FindViewById<TouchController.ui.AutoProSeekBar>(Resource.Id.AM_slider_auto_gain) : _sliderAutoGain; } }
        private global::TouchController.ui.AutoProSeekBar _sliderAutoGain;
        public global::TouchController.ui.AutoProSeekBar sliderRatio { get { return _sliderAutoRatio == null ? _sliderAutoRatio = FindViewById<TouchController.ui.AutoProSeekBar>(Resource.Id.AM_slider_auto_ratio) : _sliderAutoRatio; } }
        private global::TouchController.ui.AutoProSeekBar _sliderAutoRatio;
        public global::Android.Widget.Button btnReset { get { return _btnAutoReset == null ? _btnAutoReset = FindViewById<Android.Widget.Button>(Resource.Id.AM_btn_reset_auto) : _btnAutoReset; } }
        private global::Android.Widget.Button _btnAutoReset;

        /// <summary>
        /// True only while ResetButton assigns slider values from the data layer, so
        /// SlValue_ProgressChanged ignores those programmatic changes instead of writing them back.
        /// </summary>
        private bool reseting;

        /// <summary>
        /// key 通道名称 value AutoSeekBar
        /// </summary>

        Dictionary<string, AutoSeekBar> sbMap = new Dictionary<string, AutoSeekBar>();
        
        /// <summary>
        /// Fallback gain and priority ranges handed to each AutoSeekBar. GetDefValue overwrites
        /// them from the Pre_Gain and Priority rows, so it must run before InitBtnList reads them.
        /// </summary>
        private float mingain = -60;
        private float maxgain = 15;
        private float minpr = -60;
        private float maxpr = 15;
        /// <summary>
        /// Every constructor overload ends in Init, so the panel is set up the same way whether it
        /// is created from code or inflated from XML.
        /// </summary>
        public AutoMixer(Context context) : base(context)
        {
            Init();
        }

        public AutoMixer(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public AutoMixer(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public AutoMixer(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        private void Init()
        {
            // Inflating with attachToRoot true adds the layout's views under this panel, where the
            // lazy view properties then find them.
            LayoutInflater.From(this.Context).Inflate(Resource.Layout.auto_mixer, this, true);
            DevMess devMess = CSysMess.CurMess;
            // With no auto-mix input settings the panel stays inflated but unbound: no click or
            // slider handlers are attached and no strips are filled.
            if (devMess.AutoMixInList == null || devMess.AutoMixInList.Count == 0)
                return;
            // The Out switch uses the same image for both states, so only its background shows
            // whether it is checked.
            btnExcu.UncheckedBG = Resource.Drawable.my_auto_out_bg;
            btnExcu.CheckedBG = Resource.Drawable.my_auto_out_bg_on;
            btnExcu.UncheckedImg = Resource.Drawable.gm_switch_off_selected;
            btnExcu.CheckedImg = Resource.Drawable.gm_switch_off_selected;
            btnExcu.Text = "Out";
            btnExcu.Click += BtnExcu_Click;
            btnReset.Click += BtnReset_Click;

            if (CSysMess.CurDevRow != null)
            {
                // Defaults are read first because InitBtnList copies the gain and priority ranges
                // into each strip. Passing false loads only ranges and units and overwrites no
                // settings.
                GetDefValue(false);
                InitBtnList();
            }
            
            // Slider listeners are attached after InitBtnList has set the initial slider values,
            // so that setup does not trigger UpdateAm.
            sliderGain.slValue.ProgressChanged += SlValue_ProgressChanged;
            sliderTime.slValue.ProgressChanged += SlValue_ProgressChanged;
            sliderRatio.slValue.ProgressChanged += SlValue_ProgressChanged;

        }

        /// <summary>
        /// All three output sliders share this handler. It copies all three current values, so any
        /// single change sends the complete output settings object. The float response time is
        /// truncated by the uint cast: 12.7 becomes 12.
        /// </summary>
        private void SlValue_ProgressChanged(object sender, Android.Widget.SeekBar.ProgressChangedEventArgs e)
        {
            if (reseting)
                return;
            DataRow row = CSysMess.CurDevRow;
            DevMess mess = CSysMess.CurMess;
            mess.AutoMixOut.Mixer.Out_Gain = sliderGain.slValue.CurrentValue;
            mess.AutoMixOut.Mixer.ResponseTime = (uint)sliderTime.slValue.CurrentValue;
            mess.AutoMixOut.Mixer.Slope = sliderRatio.slValue.CurrentValue;
            FrameBuild.UpdateAm(row, mess.AutoMixOut, false);
        }

        /// <summary>
        /// 点击重置按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnReset_Click(object sender, EventArgs e)
        {
            // Writing the defaults into the data layer first lets ResetButton then redraw the
            // controls from those new values.
            GetDefValue(true);
            ResetButton();
        }

        /// <summary>
        /// 点击输出开关
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnExcu_Click(object sender, EventArgs e)
        {
            DataRow row = CSysMess.CurDevRow;
            DevMess mess = CSysMess.CurMess;
            // Toggling OutSwitch to false mutes every AutoMix-Out mixer in memory, while toggling
            // it to true leaves their Mute values as they are. ResetButton then redraws the panel,
            // and the loop below sends each AutoMix-Out mixer through UpdateAm.
            OutSwitch = !OutSwitch;
            ResetButton();

            //关掉所有输入
            foreach (var map in mess.MixerList.Where(d => d.Key.Contains("AutoMix-Out")).ToList())
            {
                FrameBuild.UpdateAm(row, map.Value, false);
            }
        }

        /// <summary>
        /// 根据数据层中的数据情况 重置界面 根据输出开关情况 重置 各个用户控件
        /// </summary>
        /// <returns></returns>
        public void ResetButton()
        {
            DataRow row = CSysMess.CurDevRow;
            DevMess mess = CSysMess.CurMess;

            // An output button shows as checked when its mixer's Mute is 0. It is hidden when its
            // key has no entry in MixerList.
            foreach (KeyValuePair<string, MyToggleButton> m in AutoButtonMap)
            {
                if (mess.MixerList.ContainsKey(m.Key))
                {
                    m.Value.Checked = (mess.MixerList[m.Key].Mixer.Mute == 0);
                    m.Value.Visibility = ViewStates.Visible;
                }
                else
                    m.Value.Visibility = ViewStates.Gone;
            }
            // Each strip is re-bound to the current input settings object before ResetControl, so
            // it also reflects a replaced object. Strips without a matching key are left
            // untouched, including their visibility.
            foreach (KeyValuePair<string, AutoSeekBar> m in AutoSeekBarMap)
            {
                if (mess.AutoMixInList.ContainsKey(m.Key))
                {
                    m.Value.Mixer = mess.AutoMixInList[m.Key];
                    m.Value.ResetControl();
                }
            }

            // Set around the programmatic slider writes so the ProgressChanged handlers do not
            // call UpdateAm for values that came from the data layer.
            reseting = true;
            if (mess.AutoMixOut != null)
            {
                sliderGain.slValue.CurrentValue = mess.AutoMixOut.Mixer.Out_Gain;
                sliderTime.slValue.CurrentValue = mess.AutoMixOut.Mixer.ResponseTime;
                sliderRatio.slValue.CurrentValue = mess.AutoMixOut.Mixer.Slope;
            }
            reseting = false;
            // The Out button is drawn checked when OutSwitch is false.
            btnExcu.Checked = !OutSwitch;
        }


        /// <summary>
        /// 获取默认值
        /// </summary>
        /// <param name="reset">是否是点击了reset按钮</param>
        private void GetDefValue(bool reset)
        {
            string guid = CSysMess.CurDevRow["guid"].ToString();
            DataRow row = CSysMess.CurDevRow;
            DevMess mess = CSysMess.CurMess;
            // proId selects the defaults table in CSysMess.DefValueDt. Convert.ToUInt32 throws if
            // the proId text is not a non-negative integer.
            uint proId = Convert.ToUInt32(row["proId"].ToString());

            if (mess.AutoMixInList == null || mess.AutoMixInList.Count == 0)
                return;
            DataTable defTable = CSysMess.DefValueDt[proId];
            // Rows of the AutoMix_In_Set module give the per-channel ranges and defaults. A
            // parameter with no row keeps the field's previous range and a default of 0.
            DataRow[] rows = defTable.Select("module='AutoMix_In_Set'");
            byte defMute = 0;
            byte defAuto = 0;
            float defGain = 0;
            ushort defPriority = 0;
            float defOutGain = 0;
            uint defreTime = 0;
            float defSlope = 0;
            foreach (DataRow autoRow in rows)
            {
                switch (DataOpr.ToString(autoRow["parmname"], "{0}", ""))
                {
                    case "Pre_Gain":
                        maxgain = DataOpr.ToFloat(autoRow["maxvalue"], 0);
                        mingain = DataOpr.ToFloat(autoRow["minvalue"], 0);
                        defGain = DataOpr.ToFloat(autoRow["defvalue"], 0);
                        break;
                    case "Priority":
                        maxpr = DataOpr.ToFloat(autoRow["maxvalue"], 0);
                        minpr = DataOpr.ToFloat(autoRow["minvalue"], 0);
                        defPriority = DataOpr.ToUint16(autoRow["defvalue"], 0);
                        break;
                    case "Mute":
                        defMute = DataOpr.ToByte(autoRow["defvalue"], 0);
                        break;
                    case "Auto":
                        defAuto = DataOpr.ToByte(autoRow["defvalue"], 0);
                        break;

                }
            }
            // Output slider ranges and units come from separate AutoMix_Out_Set rows. When a row
            // is missing, that slider keeps its current range and its default stays 0.
            DataRow[] outGainRows = defTable.Select("module='AutoMix_Out_Set' and parmname='Out_Gain'");
            DataRow[] responseTimeRows = defTable.Select("module='AutoMix_Out_Set' and parmname='Response_Time'");
            DataRow[] slopeRows = defTable.Select("module='AutoMix_Out_Set' and parmname='Slope'");
            if (outGainRows.Length != 0)
            {
                defOutGain = DataOpr.ToFloat(outGainRows[0]["defvalue"], 0);
                sliderGain.MaxValue= DataOpr.ToFloat(outGainRows[0]["maxvalue"], 0);
                sliderGain.MinValue= DataOpr.ToFloat(outGainRows[0]["minvalue"], 0);
                sliderGain.Unit = "dB";
            }
            if (responseTimeRows.Length != 0)
            {
                defreTime = DataOpr.ToUint32(responseTimeRows[0]["defvalue"], 0);
                sliderTime.MaxValue =DataOpr.ToUint32(responseTimeRows[0]["maxvalue"], 0);
                sliderTime.MinValue= DataOpr.ToUint32(responseTimeRows[0]["minvalue"], 0);
                sliderTime.Unit = "ms";
            }
            if (slopeRows.Length != 0)
            {
                defSlope = DataOpr.ToFloat(slopeRows[0]["defvalue"], 0);
                sliderRatio.MaxValue = DataOpr.ToFloat(slopeRows[0]["maxvalue"], 0);
                sliderRatio.MinValue = DataOpr.ToFloat(slopeRows[0]["minvalue"], 0);
                sliderRatio.Unit = "";
            }

            // The MIXER Mute default is a comma-separated list of mixer keys. At least one such
            // row must exist, because indexing [0] on an empty result throws.
            string[] defMuteIn = defTable.Select("module='MIXER' and parmname='Mute'")[0]["defvalue"].ToString()
                .Split(',');
            // Only a Reset click writes the defaults into the settings objects and sends each one
            // through UpdateAm. At construction only ranges and units are loaded.
            if (reset)
            {
                mess.AutoMixOut.Mixer.Out_Gain = defOutGain;
                mess.AutoMixOut.Mixer.ResponseTime = defreTime;
                mess.AutoMixOut.Mixer.Slope = defSlope;
                FrameBuild.UpdateAm(row, mess.AutoMixOut, false);
                // Every input channel receives the same four defaults, whatever its key.
                foreach (KeyValuePair<string, ProAutoMix_In_Set> map in mess.AutoMixInList)
                {
                    map.Value.Mixer.Pre_Gain = defGain;
                    map.Value.Mixer.Priority = defPriority;
                    map.Value.Mixer.Mute = defMute;
                    map.Value.Mixer.Auto = defAuto;
                    FrameBuild.UpdateAm(row, map.Value, false);
                }
                foreach (KeyValuePair<string, ProMixer> map in mess.MixerList)
                {
                    if (map.Key.Contains("AutoMix-Out"))
                    {
                        // A key listed in the MIXER Mute default is unmuted (0), and every other
                        // AutoMix-Out mixer is muted (1). For a list holding only key K, K gets 0
                        // and the rest get 1. Split does not trim, so a space after a comma stops
                        // that entry from matching.
                        if (Array.IndexOf(defMuteIn, map.Key) >= 0)
                            map.Value.Mixer.Mute = 0;
                        else
                            map.Value.Mixer.Mute = 1;
                        FrameBuild.UpdateAm(row, map.Value, false);
                    }
                }
            }


        }

        /// <summary>
        /// 事件分发，在AutoSeekbar编辑框可获取状态时，点击其他区域隐藏编辑框
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // On each finger-down anywhere in the panel, every input strip and output slider whose
            // edit box should hide loses text focus. The event is then passed on unchanged, so the
            // touched child still receives it.
            if (e.Action == MotionEventActions.Down)
            {
                foreach (var sb in AutoSeekBarMap)
                {
                    if (sb.Value.IsShouldHideInput(e))
                    {
                        sb.Value.LostTextFocus();
                    }
                }

                if (sliderRatio.IsShouldHideInput(e))
                {
                    sliderRatio.LostTextFocus();
                    
                }
                if (sliderTime.IsShouldHideInput(e))
                {
                    sliderTime.LostTextFocus();
                }
                if (sliderGain.IsShouldHideInput(e))
                {
                    sliderGain.LostTextFocus();
                }
            }
            return base.DispatchTouchEvent(e);
        }


        /// <summary>
        /// InitBtnList fills both maps, keyed by each child's Tag. ResetButton and
        /// DispatchTouchEvent walk them, so both maps stay empty when Init returned early or
        /// CurDevRow was null.
        /// </summary>
        private Dictionary<string, AutoSeekBar> AutoSeekBarMap = new Dictionary<string, AutoSeekBar>();
        private Dictionary<string, MyToggleButton> AutoButtonMap = new Dictionary<string, MyToggleButton>();
        private void InitBtnList()
        {
            if (CSysMess.CurDevRow == null)
                return;
            DevMess mess = CSysMess.CurMess;
            for (int i = 0; i < linearAuto.ChildCount; i++)
            {
                // Children that are not AutoSeekBar are skipped. Each strip needs a non-null Tag,
                // whose ToString gives the channel key.
                AutoSeekBar sb = linearAuto.GetChildAt(i) as AutoSeekBar;
                if (sb != null)
                {
                    string key = sb.Tag.ToString();
                    // Strips whose key has no input settings are hidden but still registered and
                    // still get thumb handlers. ChannelName needs an InputNames entry for every
                    // key present in AutoMixInList.
                    if(mess.AutoMixInList.ContainsKey(key))
                    {
                        sb.MaxGain = maxgain;
                        sb.MinGain = mingain;
                        sb.MaxPR = maxpr;
                        sb.MinPR = minpr;
                        sb.Mixer = mess.AutoMixInList[key];
                        sb.ChannelKey = key;
                        sb.ChannelName = mess.InputNames[key];
                        sb.ResetControl();
                        sb.Visibility = ViewStates.Visible;
                    }
                    else
                        sb.Visibility = ViewStates.Gone; 
                    // Holding a gain thumb stops the enclosing HorizontalScrollView from
                    // intercepting the drag. Releasing it hands scrolling back.
                    sb.GainThumbDown += Auto_GainThumbDown;
                    sb.GainThumbUp += Auto_GainThumbUp;
                    AutoSeekBarMap[key] = sb;
                }
                    
            }
            for (int i = 0; i < linearAutoOut.ChildCount; i++)
            {
                MyToggleButton btn = linearAutoOut.GetChildAt(i) as MyToggleButton;
                if (btn != null)
                {
                    string key = btn.Tag.ToString();
                    if (mess.MixerList.ContainsKey(key))
                    {
                        // Labels come from the child index plus one: the third child shows 3. The
                        // count includes every child of the container, hidden ones too.
                        btn.Text = (i + 1).ToString();
                        btn.Visibility = ViewStates.Visible;
                        btn.Checked = (mess.MixerList[key].Mixer.Mute == 0);
                        // Only buttons with a mixer entry get the click handler, so hidden buttons
                        // never respond.
                        btn.Click += Auto_Click;
                    }
                    else
                        btn.Visibility = ViewStates.Gone;
                    AutoButtonMap[key] = btn;
                }
            }
            sliderGain.slValue.CurrentValue = mess.AutoMixOut.Mixer.Out_Gain;
            sliderTime.slValue.CurrentValue = mess.AutoMixOut.Mixer.ResponseTime;
            sliderRatio.slValue.CurrentValue = mess.AutoMixOut.Mixer.Slope;
        }

        private void Auto_Click(object sender, EventArgs e)
        {
            //输出没有开的情况不响应
            if (OutSwitch)
            {
                // Clicks act only while OutSwitch is on; with it off, the button keeps its drawn
                // state.
                MyToggleButton btn = sender as MyToggleButton;
                DevMess mess = CSysMess.CurMess;
                //key 名字
                string key = btn.Tag.ToString();
                // 1 - Mute flips 0 to 1 and 1 to 0. The button is then drawn checked when the
                // channel is unmuted.
                mess.MixerList[key].Mixer.Mute = (byte)(1 - mess.MixerList[key].Mixer.Mute);
                FrameBuild.UpdateAm(CSysMess.CurDevRow, mess.MixerList[key], false);
                btn.Checked = mess.MixerList[key].Mixer.Mute == 0;
            }
            
        }
        /// <summary>
        /// Starts on, so output buttons respond until the Out button is first clicked.
        /// </summary>
        private bool mOutSwitch = true;
        public bool OutSwitch {
            get { return mOutSwitch; }
            set
            {
                // Turning the switch off sets Mute to 1 on every MixerList entry whose key
                // contains AutoMix-Out, in the DevMess held in CurDevRow's mess column. This only
                // changes memory; BtnExcu_Click sends the updates afterwards.
                mOutSwitch = value;
                //关掉所有输入
                if (!value)
                    (CSysMess.CurDevRow["mess"] as DevMess).MixerList.Where(d => d.Key.Contains("AutoMix-Out")).ToList().ForEach(d =>
                {
                    d.Value.Mixer.Mute = 1;
                });
            }
        }
        
        /// <summary>
        /// Paired with Auto_GainThumbDown to restore normal horizontal scrolling once a gain thumb
        /// is released.
        /// </summary>
        private void Auto_GainThumbUp(object sender, EventArgs e)
        {
            hsvAuto.RequestDisallowInterceptTouchEvent(false);
        }

        private void Auto_GainThumbDown(object sender, EventArgs e)
        {
            hsvAuto.RequestDisallowInterceptTouchEvent(true);
        }
        /// <summary>
        /// Divisor for the MyToggleButton width. A ScreenWidth of 1080 gives 1080 / 10 = 108 per
        /// button, and integer division drops any remainder.
        /// </summary>
        public static int widthWeight=10;
    }

    /// <summary>
    /// Two-state tile built from an inflated layout. Checked chooses between a pair of background
    /// and image resources, and an image resource of -1 means no image.
    /// </summary>
    public class MyToggleButton : Android.Widget.LinearLayout
    {
        public global::Android.Widget.LinearLayout linearAutoOut { get { return _linearAutoOut == null ? _linearAutoOut = FindViewById<Android.Widget.LinearLayout>(Resource.Id.myTb_linear_auto_out) : _linearAutoOut; } }
        private global::Android.Widget.LinearLayout _linearAutoOut;
        public global::Android.Widget.TextView txtText { get { return _txtText == null ? _txtText = FindViewById<Android.Widget.TextView>(Resource.Id.myTb_txt_text) : _txtText; } }
        private global::Android.Widget.TextView _txtText;
        public global::Android.Widget.ImageView imgPic { get { return _imgPic == null ? _imgPic = FindViewById<Android.Widget.ImageView>(Resource.Id.myTb_img_pic) : _imgPic; } }
        private global::Android.Widget.ImageView _imgPic;

        /// <summary>
        /// Empty or null text hides the label, so the tile shows only its image.
        /// </summary>
        public string Text
        {
            get { return txtText.Text; }
            set { txtText.Text = value;
                if (string.IsNullOrEmpty(value))
                    txtText.Visibility = Android.Views.ViewStates.Gone;
                else
                    txtText.Visibility = Android.Views.ViewStates.Visible;
            }
        }
        private bool _checked;
        /// <summary>
        /// Setting Checked applies the matching background and image. An image of -1 leaves the
        /// current image and its visibility unchanged rather than hiding it.
        /// </summary>
        public bool Checked {
            get { return _checked; }
            set {
                _checked = value;
                if(_checked)
                {
                    linearAutoOut.Background = this.Resources.GetDrawable(_checkedBG);
                    if (_checkedImg != -1)
                        imgPic.SetImageResource(_checkedImg);
                }
                else
                {
                    linearAutoOut.Background = this.Resources.GetDrawable(_uncheckedBG);
                    if (_uncheckedImg != -1)
                        imgPic.SetImageResource(_uncheckedImg);
                }
            }
        }
        private int _uncheckedImg = Resource.Drawable.gm_switch_off;
        /// <summary>
        /// Changing an image redraws only when it belongs to the current state. -1 hides the
        /// ImageView, and any other value shows it again.
        /// </summary>
        public int UncheckedImg
        {
            get { return _uncheckedImg; }
            set { _uncheckedImg = value;
                if (!Checked)
                {
                    if (_uncheckedImg == -1)
                        imgPic.Visibility = Android.Views.ViewStates.Gone;
                    else
                    {
                        imgPic.Visibility = Android.Views.ViewStates.Visible;
                        imgPic.SetImageResource(_uncheckedImg);
                    }
                }
            }
        }
        private int _checkedImg = Resource.Drawable.gm_switch_on;
        public int CheckedImg
        {
            get { return _checkedImg; }
            set
            {
                _checkedImg = value;
                if (Checked)
                {
                    if (_checkedImg == -1)
                        imgPic.Visibility = Android.Views.ViewStates.Gone;
                    else
                    {
                        imgPic.Visibility = Android.Views.ViewStates.Visible;
                        imgPic.SetImageResource(_checkedImg);
                    }
                }
            }
        }
        private int _uncheckedBG = Resource.Drawable.my_auto_bg_unchecked_z;
        /// <summary>
        /// Background setters likewise repaint only when the tile is in the matching state. The
        /// other background is applied on the next Checked change.
        /// </summary>
        public int UncheckedBG {
            get { return _uncheckedBG; }
            set
            {
                _uncheckedBG = value;
                if (!Checked)
                {
                    linearAutoOut.Background = this.Resources.GetDrawable(_uncheckedBG);
                }
            }
        }
        private int _checkedBG = Resource.Drawable.my_auto_bg_checked_z;
        public int CheckedBG
        {
            get { return _checkedBG; }
            set
            {
                _checkedBG = value;
                if (Checked)
                {
                    linearAutoOut.Background = this.Resources.GetDrawable(_checkedBG);
                }
            }
        }
        public MyToggleButton(Context context) : base(context)
        {
            Init();
        }

        public MyToggleButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public MyToggleButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public MyToggleButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }
        private void Init()
        {
            // Inflating with a non-null root attaches the layout to this tile, so the lazy
            // properties above can find its views.
            LayoutInflater.From(this.Context).Inflate(Resource.Layout.auto_mixer_out, this);
        }
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The cast needs the parent's LinearLayout LayoutParams. Width is forced to
            // ScreenWidth / AutoMixer.widthWeight on every measure pass, before the base measure
            // uses it.
            Android.Widget.LinearLayout.LayoutParams param = (Android.Widget.LinearLayout.LayoutParams)this.LayoutParameters;
            param.Width = BeginningActivity.ScreenWidth / AutoMixer.widthWeight;
            this.LayoutParameters = param;
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            Android.Widget.LinearLayout.LayoutParams param = (Android.Widget.LinearLayout.LayoutParams)this.LayoutParameters;
            // The same width is applied again before layout, so the tile keeps that width even if
            // the layout params were replaced after measuring.
            param.Width = BeginningActivity.ScreenWidth / AutoMixer.widthWeight;
            this.LayoutParameters = param;
            base.OnLayout(changed, left, top, right, bottom);
        }
    }
}
