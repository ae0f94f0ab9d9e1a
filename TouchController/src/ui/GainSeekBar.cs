/*
 * A vertical gain fader for one channel. It inflates a layout holding a seek bar, tick bar, VU
 * panel, mute button and value text, then wires up their events. User drags and mute toggles are
 * written into the bound ProGain, or into the device's G_Gain, and sent with FrameBuild.UpdateAm.
 * While dragging, sends are throttled to one per 50 ms, and one more is sent on release. Level
 * messages from DataReceive.DspVuEvents are mapped from -70..20 dB onto a 0..1 VU value, which
 * sets the mask height drawn over the meter. The reseting flag marks changes made in code so these
 * handlers do not send them back to the device.
 */
using System;
using System.Linq;
using Android.Widget;
using System.Data;
using DevOperate;
using Android.Graphics.Drawables;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Graphics;
using TouchController.activity;
using System.Threading;

namespace TouchController.ui
{
    /// <summary>
    /// 增益控件，带左电平显示，右5手动计算的dB刻度
    /// </summary>
    public class GainSeekBar : FrameLayout
    {
        private MyView _VUPannel;
        /// <summary>
        /// Each child accessor looks its view up by id once and caches it. The lookups find the
        /// views only after Init has inflated the layout, so use them no earlier than that.
        /// </summary>
        public virtual MyView VUPannel
        {
            get
            {
                if (_VUPannel == null)
                {
                    _VUPannel = FindViewById<MyView>(Resource.Id.vuPannel);
                }
                return _VUPannel;
            }
        }
        private RelativeLayout _Mask;
        public virtual RelativeLayout Mask
        {
            get
            {
                if (_Mask == null)
                {
                    _Mask = FindViewById<RelativeLayout>(Resource.Id.Mask);
                }
                return _Mask;
            }
        }
        private VerticalSeekBar _SeekBar;
        public virtual VerticalSeekBar SeekBar
        {
            get
            {
                if (_SeekBar == null)
                {
                    _SeekBar = FindViewById<VerticalSeekBar>(Resource.Id.verticalSeekBar);
                }
                return _SeekBar;
            }
        }
        private TickBar _TickBar;
        public virtual TickBar TickBar
        {
            get
            {
                if (_TickBar == null)
                {
                    _TickBar = FindViewById<TickBar>(Resource.Id.tickBar);
                }
                return _TickBar;
            }
        }


        private ToggleButton _btnMute;
        public virtual ToggleButton btnMute
        {
            get
            {
                if (_btnMute == null)
                {
                    _btnMute = FindViewById<ToggleButton>(Resource.Id.btnMute);
                }
                return _btnMute;
            }
        }
        private TextView _ValueText;
        public virtual TextView ValueText
        {
            get
            {
                if (_ValueText == null)
                {
                    _ValueText = FindViewById<TextView>(Resource.Id.txtValue);
                }
                return _ValueText;
            }
        }
        private TextView _ChannelText;
        public virtual TextView ChannelText
        {
            get
            {
                if (_ChannelText == null)
                {
                    _ChannelText = FindViewById<TextView>(Resource.Id.txtChannel);
                }
                return _ChannelText;
            }
        }

        /// <summary>
        /// The getter reports true only while the mask is Visible. Showing the mask makes the
        /// fader's controls Invisible rather than Gone, so they keep their space and the layout
        /// does not shift. Hiding it sets the mask Gone and makes them Visible again.
        /// </summary>
        public bool ShowMask
        {
            get
            {
                return Mask.Visibility == ViewStates.Visible;
            }
            set
            {
                if (value)
                {
                    Mask.Visibility = ViewStates.Visible;
                    btnMute.Visibility = TickBar.Visibility = ChannelText.Visibility = ValueText.Visibility = SeekBar.Visibility = ViewStates.Invisible;
                }
                else
                {
                    Mask.Visibility = ViewStates.Gone;
                    btnMute.Visibility = TickBar.Visibility = ChannelText.Visibility = ValueText.Visibility = SeekBar.Visibility = ViewStates.Visible;
                }
                this.Invalidate();
            }
        }
        private bool _isMainGain = false;
        /// <summary>
        /// The width is 0 in both cases, so the VU panel's share of space comes only from its
        /// weight. Weight 0 gives it no width for the main gain, and weight 1 lets it take part of
        /// the leftover space. The LinearLayout params assume the panel sits in a LinearLayout.
        /// </summary>
        public bool IsMainGain
        {
            get { return _isMainGain; }
            set
            {
                _isMainGain = value;
                if (_isMainGain)
                {
                    VUPannel.LayoutParameters = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.MatchParent, 0);
                }
                else
                {
                    VUPannel.LayoutParameters = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.MatchParent, 1);
                }
            }
        }

        /// <summary>
        /// Holds "In" until ChannelType is assigned.
        /// </summary>
        private string _channelType = "In";
        public GainSeekBar(Context context)
            : base(context)
        {
            Init();
        }

        public GainSeekBar(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Init();
        }

        public GainSeekBar(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public GainSeekBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        /// <summary>
        /// 该控件绑定的通道名称
        /// </summary>
        public string ChannelName
        {
            get
            {
                return ChannelText.Text;
            }
            set
            {
                ChannelText.Text = value;
            }
        }
        /// <summary>
        /// 该控件绑定的通道key
        /// </summary>
        public string ChannelKey { get; set; }

        /// <summary>
        /// 该控件绑定的通道类型
        /// </summary>
        public string ChannelType { get { return _channelType; } set { _channelType = value; } }
        /// <summary>
        /// Gain FR 数据对象
        /// </summary>
        public ProGain Gain { get; set; }
        /// <summary>
        /// Both range setters raise reseting around the change, so any ProgressChanged raised while
        /// the range is being replaced returns before sending a value to the device.
        /// </summary>
        public float MaxValue
        {
            get { return SeekBar.MaxValue; }
            set
            {
                reseting = true;
                SeekBar.MaxValue = value;
                reseting = false;
            }
        }
        public float MinValue
        {
            get { return SeekBar.MinValue; }
            set
            {
                reseting = true;
                SeekBar.MinValue = value;
                reseting = false;
            }
        }
        /// <summary>
        /// This dB range is used only to scale VU levels in DataReceive_DspVuEvents. It is separate
        /// from the seek bar's MinValue and MaxValue.
        /// </summary>
        float max = 20, min = -70;
        /// <summary>
        /// 是否已经重置滑块控件数据，用于事件控制
        /// </summary>
        bool reseting;
        private float _vu;
        /// <summary>
        /// 设置VU值，会自动计算遮罩高度
        /// </summary>
        public float VU
        {
            get { return _vu; }
            // The mask height is the unfilled part of the meter. VU 0.25 gives 0.75, and results
            // outside 0..1 are clamped, so VU 1.5 gives 0 and a negative VU gives 1.
            set
            {
                _vu = value;
                MaskHeight = Math.Min(1, Math.Max(0, 1 - VU));
            }
        }
        /// <summary>
        /// 最近一次滑动消息
        /// </summary>
        DateTime lastTime = DateTime.Now;
        /// <summary>
        /// 显示遮罩高度
        /// </summary>
        private float _maskHeight;
        /// <summary>
        /// 显示遮罩高度
        /// </summary>
        public float MaskHeight
        {
            get { return _maskHeight; }
            set
            {
                // The height is handed to the seek bar, which draws the meter in
                // VUPannel_DrawEvent. The panel is then invalidated so the new height shows.
                _maskHeight = value;
                SeekBar.MaskHeight = value;
                VUPannel.Invalidate();
            }
        }


        private bool _showPercent;
        /// <summary>
        /// 是否使用百分比控制
        /// </summary>
        public bool ShowPercent
        {
            get { return _showPercent; }
            set
            {
                // Only the seek bar and tick bar are updated here. The value text keeps its old
                // format until the next progress change or the next focus loss.
                _showPercent = value;
                SeekBar.ShowPercent = value;
                TickBar.Invalidate();
            }
        }

        /// <summary>
        ///command for refresh current message from CurMess * CurDevRow
        /// </summary>
        public void ResetControl()
        {
            // Gain must be set before this is called. The flag keeps the progress and mute
            // handlers from sending these stored values back to the device.
            reseting = true;
            SeekBar.CurrentValue = Gain.Gain.Value;
            btnMute.Checked = (Gain.Gain.Mute == 1);
            reseting = false;
        }

        /// <summary>
        /// 当用户抬起滑块时发生
        /// </summary>
        public event EventHandler ThumbUp;
        /// <summary>
        /// 当用户按下滑块时发生
        /// </summary>
        public event EventHandler ThumbDown;

        private void Init()
        {

            // Inflating with attachToRoot true places the layout's views under this frame. The
            // lazy FindViewById accessors and the event wiring below depend on this having run
            // first.
            LayoutInflater.From(this.Context).Inflate(Resource.Layout.ViewGainSeekBar, this, true);

            #region Events
            TickBar.DrawEvent += TickBar_DrawEvent; ;
            VUPannel.DrawEvent += VUPannel_DrawEvent; ;
            SeekBar.ProgressChanged += SeekBar_ProgressChanged;
            SeekBar.ThumbUp += SeekBar_ThumbUp;
            SeekBar.ThumbDown += SeekBar_ThumbDown;
            btnMute.CheckedChange += BtnMute_CheckedChange;
            ValueText.FocusChange += ValueTextBox_FocusChange;
            ValueText.EditorAction += ValueText_EditorAction;
            // Level messages arrive through a static event, so every fader instance receives every
            // message and filters by device key and ChannelKey in the handler.
            DataReceive.DspVuEvents += DataReceive_DspVuEvents;

            #endregion
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Sets every fader to one ninth of the screen width before measuring. The cast throws
            // InvalidCastException unless the parent supplies LinearLayout params.
            LinearLayout.LayoutParams layoutParams = (LinearLayout.LayoutParams)LayoutParameters;
            layoutParams.Width = BeginningActivity.ScreenWidth / 9;
            LayoutParameters = layoutParams;
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            // Applies the same one-ninth width again at layout time.
            LinearLayout.LayoutParams layoutParams = (LinearLayout.LayoutParams)LayoutParameters;
            layoutParams.Width = BeginningActivity.ScreenWidth / 9;
            LayoutParameters = layoutParams;
            base.OnLayout(changed, left, top, right, bottom);
        }

        public void DataReceive_DspVuEvents(string key)
        {
            // The work is queued to the thread pool and then passed to ExtHelper.PostToMainThread
            // with the current activity. All reads of device state and all view updates below run
            // inside that posted callback.
            ThreadPool.QueueUserWorkItem((o) =>
            {
                TouchController.Helper.ExtHelper.PostToMainThread(TouchController.activity.MyActivity.CurrentActivity, () =>
                {
                    DataRow Drow = CSysMess.CurDevRow;
                    DevMess curmess = CSysMess.CurMess;

                    float mDb = 0;

                    // A fader not yet bound to a channel ignores every message.
                    if (ChannelKey == null)
                        return;

                    // The meter is left unchanged in several cases: there is no live device row,
                    // the key differs from the row's guid, this channel has no level entry, or the
                    // device is offline.
                    if (Drow == null || Drow.RowState == DataRowState.Deleted ||
                            Drow.RowState == DataRowState.Detached || key != Drow["guid"].ToString()
                            || curmess.DspVuList.ContainsKey(ChannelKey) == false || !curmess.Online)
                    {
                        mDb = -100;
                        return;
                    }

                    mDb = curmess.DspVuList[ChannelKey].DspVu.Level;
                    // An infinite level, or one below -70 dB, shows an empty meter, because VU 0
                    // gives mask height 1.
                    if (float.IsInfinity(mDb) || (mDb < min))
                    {
                        mDb = min;
                        VU = 0;
                        return;
                    }

                    float newVu;

                    // A linear map of -70..20 dB onto 0..1. For example, -25 dB gives 45 / 90 =
                    // 0.5, so the mask height is 0.5. Levels above 20 dB give more than 1, and the
                    // mask clamps to 0.
                    newVu = (mDb - min) / (max - min);

                    // When the level is unchanged, the VU setter is skipped but MaskHeight is
                    // still reassigned. That pushes the height to the seek bar and invalidates the
                    // panel again.
                    if (VU == newVu)
                        MaskHeight = Math.Min(1, Math.Max(0, 1 - VU));
                    else
                        VU = newVu;
                });
            });
        }

        private void ValueText_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // The Done key only clears focus. Parsing and applying the typed text happen in
            // ValueTextBox_FocusChange.
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)//点击软键盘上的完成
            {
                LostTextFocus();
            }
        }
        public void LostTextFocus()
        {
            ValueText.ClearFocus();
        }

        /// <summary>
        /// Returns false when the touch falls strictly inside the value text's rectangle from
        /// GetLocationInWindow, and true otherwise. The event's X and Y are compared directly with
        /// those window coordinates, and a touch exactly on an edge counts as outside.
        /// </summary>
        public bool IsShouldHideInput(MotionEvent e)
        {
            int[] leftTop = { 0, 0 };
            //获取输入框当前的location位置
            ValueText.GetLocationInWindow(leftTop);
            int left = leftTop[0];
            int top = leftTop[1];
            int bottom = top + ValueText.Height;
            int right = left + ValueText.Width;
            if (e.GetX() > left && e.GetX() < right
                    && e.GetY() > top && e.GetY() < bottom)
            {
                // 点击的是输入框区域，保留点击EditText的事件
                return false;
            }
            return true;
        }

        private void ValueTextBox_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // On focus loss, the typed text is parsed, clamped to MinValue..MaxValue, applied to
            // the seek bar and written back in display format. On focus gain, only the unit suffix
            // is removed.
            if (!ValueText.HasFocus)
            {
                float val = SeekBar.CurrentValue;

                if (ShowPercent)
                {
                    val = SeekBar.GetProgressFromValue(val);

                    // If parsing fails, the shown percent is kept. In percent mode the text is a
                    // percent of the range, e.g. 50 maps to the middle of MinValue..MaxValue.
                    if (!float.TryParse(ValueText.Text, out val))
                        val = SeekBar.Progress / 100f;
                    // The number is read as progress divided by 100. With MinValue -70 and
                    // MaxValue 20 the bar has 9000 steps, so 45.0 becomes progress 4500 and value
                    // 4500 * 90 / 9000 - 70 = -25.
                    val = SeekBar.GetValueFromProgress((int)(val * 100));
                    val = Math.Min(MaxValue, Math.Max(MinValue, val));
                    SeekBar.CurrentValue = val;
                    ValueText.Text = string.Format("{0:f1}", SeekBar.Progress / 100f);
                }
                else
                {
                    // Unparseable text falls back to the current value, so the field is simply
                    // reformatted. Typing 25 with MaxValue 20 clamps to 20, which is shown as 20.0
                    // dB.
                    if (!float.TryParse(ValueText.Text, out val))
                        val = SeekBar.CurrentValue;
                    val = Math.Min(MaxValue, Math.Max(MinValue, val));
                    SeekBar.CurrentValue = val;
                    ValueText.Text = string.Format("{0:f1} dB", SeekBar.CurrentValue);
                }

                ////////收起键盘
                Android.Views.InputMethods.InputMethodManager imm = (Android.Views.InputMethods.InputMethodManager)this.Context.GetSystemService(Context.InputMethodService);
                // The keyboard is hidden only when the input method reports itself active.
                if (imm.IsActive) //isOpen若返回true，则表示输入法打开
                {
                    imm.HideSoftInputFromWindow(ValueText.WindowToken, 0);
                }
            }
            else
            {
                // Strips the unit so the user edits a bare number. In percent mode the text has no
                // suffix and is left unchanged.
                ValueText.Text = ValueText.Text.Replace(" dB", "");
            }
        }

        private void SeekBar_ThumbDown(object sender, EventArgs e)
        {
            if (ThumbDown != null)
            {
                // Raised again with this fader as the sender and null event args.
                ThumbDown(this, null);
            }
        }

        private void SeekBar_ThumbUp(object sender, EventArgs e)
        {
            // A release that happens while values are being set in code sends nothing.
            if (reseting)
            {
                return;
            }

            DateTime now = DateTime.Now;

            DataRow row = CSysMess.CurDevRow;
            DevMess mess = CSysMess.CurMess;

            // On release, the thumb's final position is always stored and sent, even within 50 ms
            // of the last send. This way the value where the thumb stops reaches the device even
            // if the last drag update was skipped. lastTime is then reset, restarting the throttle
            // window.
            Gain.Gain.Value = SeekBar.CurrentValue;

            Console.WriteLine("SeekBar.CurrentValue:{0}", SeekBar.CurrentValue);
            FrameBuild.UpdateAm(row, Gain);

            lastTime = now;

            if (ThumbUp != null)
            {
                ThumbUp(this, null);
            }
        }

        private void VUPannel_DrawEvent(Canvas canvas)
        {
            // The seek bar draws both the VU panel and the tick bar, so their look follows the
            // seek bar's range, mask height and percent setting.
            SeekBar.DrawVU(VUPannel, canvas);
        }

        private void TickBar_DrawEvent(Canvas canvas)
        {
            SeekBar.DrawTick(TickBar, canvas);
        }

        private void SeekBar_ProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            // The label is refreshed before the reseting check, so changes made in code, such as
            // ResetControl, still update the text.
            if (ShowPercent)
                ValueText.Text = string.Format("{0:f1}", SeekBar.Progress / 100f);
            else
                ValueText.Text = string.Format("{0:f1} dB", SeekBar.CurrentValue);
            if (reseting)
            {
                return;
            }
            DateTime now = DateTime.Now;
            // While dragging, values are sent at most once per 50 ms. An update 30 ms after the
            // last send only moves the bar, while one 60 ms after is written to Gain and sent.
            if ((now - lastTime).TotalMilliseconds >= 50)
            {

                DataRow row = CSysMess.CurDevRow;
                DevMess mess = CSysMess.CurMess;

                Gain.Gain.Value = SeekBar.CurrentValue;

                FrameBuild.UpdateAm(row, Gain);

                lastTime = now;
            }
            // The VU panel is redrawn on every change, whether or not a value was sent.
            VUPannel.Invalidate();
        }

        private void BtnMute_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (reseting)
            {
                return;
            }
            DataRow row = CSysMess.CurDevRow;
            DevMess mess = CSysMess.CurMess;

            // For the main gain, the mute goes to the device's G_Gain object rather than to Gain.
            // It is sent only when the device row's defdt table holds a row with module G_GAIN;
            // otherwise the toggle sends nothing.
            if (this.IsMainGain)
            {
                bool isGain = false;
                if ((CSysMess.CurDevRow["defdt"] is DataTable) && (CSysMess.CurDevRow["defdt"] as DataTable).Select("module = 'G_GAIN'").Length != 0)
                {
                    isGain = true;
                }
                else
                {
                    isGain = false;
                }
                if (isGain)
                {
                    mess.G_Gain.Gain.Mute = (byte)((btnMute.Checked) ? 1 : 0);
                    FrameBuild.UpdateAm(row, mess.G_Gain);
                    return;
                }
            }
            else
            {
                // Mute is stored as a byte, 1 for checked and 0 for unchecked, which is what
                // ResetControl reads back.
                Gain.Gain.Mute = (byte)((btnMute.Checked) ? 1 : 0);
                FrameBuild.UpdateAm(row, Gain);
            }
        }
    }
}
