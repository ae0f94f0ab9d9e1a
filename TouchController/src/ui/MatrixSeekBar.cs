/*
 * A vertical gain fader for one matrix crosspoint: the bound ProMixer supplies and receives the
 * gain, ChannelKey ("InX-OutY") selects the label, and changes are pushed to the device with
 * FrameBuild.UpdateAm. While dragging, a send happens only if 50 ms have passed since the last
 * one, and the thumb release always sends; the value box can also be typed into and is committed
 * when it loses focus. The reseting flag marks programmatic changes so they refresh the text
 * without writing the gain back. Mixer and ChannelKey must be set before ResetControl or any thumb
 * movement.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DevOperate;

namespace TouchController.ui
{
    public class MatrixSeekBar : FrameLayout
    {
        private TextView mChannelText;
        private VerticalSeekBar mSeekBar;
        private TickBar mTickBar;
        private TextView mValueText;
        private bool _showPercent;
        private float max = 20;
        private float min = -70;
        /// <summary>
        /// Time of the last send to the device, shared by the drag and release handlers for the 50
        /// ms throttle.
        /// </summary>
        private DateTime lastTime = DateTime.Now;
        public MatrixSeekBar(Context context) : base(context)
        {
            Init();
        }

        public MatrixSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public MatrixSeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public MatrixSeekBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        public virtual TextView ChannelText
        {
            get
            {
                if (mChannelText == null)
                {
                    mChannelText = FindViewById<TextView>(Resource.Id.ChannelText);
                }
                return mChannelText;
            }
        }

        public virtual VerticalSeekBar SeekBar
        {
            get
            {
                if (mSeekBar == null)
                {
                    mSeekBar = FindViewById<VerticalSeekBar>(Resource.Id.SeekBar);
                }
                return mSeekBar;
            }
        }

        public virtual TickBar TickBar
        {
            get
            {
                if (mTickBar == null)
                {
                    mTickBar = FindViewById<TickBar>(Resource.Id.TickBar);
                }
                return mTickBar;
            }
        }

        public virtual TextView ValueText
        {
            get
            {
                if (mValueText == null)
                {
                    mValueText = FindViewById<TextView>(Resource.Id.ValueText);
                }
                return mValueText;
            }
        }

        public ProMixer Mixer { set; get; }

        /// <summary>
        /// reseting is raised around the range change, so any progress event it raises only updates
        /// the text and sends nothing; MinValue works the same way.
        /// </summary>
        public float MaxValue
        {
            set
            {
                reseting = true;
                SeekBar.MaxValue = value;
                reseting = false;
            }
            get
            {
                return SeekBar.MaxValue;
            }
        }

        public float MinValue
        {
            set
            {
                reseting = true;
                SeekBar.MinValue = value;
                reseting = false;
            }
            get
            {
                return SeekBar.MinValue;
            }
        }

        /// <summary>
        /// Switches the text between Progress/100 with one decimal and the dB gain, and redraws the
        /// tick bar to match.
        /// </summary>
        public bool ShowPercent
        {
            set
            {
                _showPercent = value;
                SeekBar.ShowPercent = value;
                TickBar.Invalidate();
            }
            get
            {
                return _showPercent;
            }
        }

        public string ChannelKey { set; get; }

        /// <summary>
        /// Refreshes the label and fader from the bound crosspoint without sending anything.
        /// ChannelKey must have text on both sides of a '-', or reading keyParts[1] throws; a name
        /// missing from InputNames or OutputNames shows as empty, e.g. "Name - ".
        /// </summary>
        public void ResetControl()
        {
            reseting = true;

            var keyParts = ChannelKey.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            string inTag = keyParts[0];
            string outTag = keyParts[1];

            string inName = "";
            string outName = "";
            if (CSysMess.CurMess.InputNames.ContainsKey(inTag))
                inName = CSysMess.CurMess.InputNames[inTag];

            if (CSysMess.CurMess.OutputNames.ContainsKey(outTag))
                outName = CSysMess.CurMess.OutputNames[outTag];

            ChannelText.Text = string.Format("{0} - {1}", inName, outName);
            SeekBar.CurrentValue = Mixer.Mixer.Gain;
            reseting = false;
        }

        public event EventHandler ThumbUp;
        public event EventHandler ThumbDown;

        private void Init()
        {
            LayoutInflater.From(Context).Inflate(Resource.Layout.MatrixSeekBar, this, true);
            TickBar.DrawEvent += TickBar_DrawEvent;
            SeekBar.ProgressChanged += SeekBar_ProgressChanged;
            SeekBar.ThumbUp += SeekBar_ThumbUp;
            SeekBar.ThumbDown += SeekBar_ThumbDown;
            ValueText.FocusChange += ValueTextBox_FocusChange;
            ValueText.EditorAction += ValueText_EditorAction;
        }

        /// <summary>
        /// On every measure and layout the width is forced to a ninth of
        /// BeginningActivity.ScreenWidth; the parent must give LinearLayout.LayoutParams or the
        /// cast fails.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            LinearLayout.LayoutParams param = (LinearLayout.LayoutParams)LayoutParameters;
            param.Width = BeginningActivity.ScreenWidth / 9;
            LayoutParameters = param;
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            LinearLayout.LayoutParams param = (LinearLayout.LayoutParams)LayoutParameters;
            param.Width = BeginningActivity.ScreenWidth / 9;
            LayoutParameters = param;
            base.OnLayout(changed, left, top, right, bottom);
        }

        private void ValueText_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
            {

                LostTextFocus();
            }
        }

        /// <summary>
        /// Clearing focus raises FocusChange, whose handler commits the typed value and hides the
        /// keyboard.
        /// </summary>
        public void LostTextFocus()
        {
            ValueText.ClearFocus();
        }

        /// <summary>
        /// Returns true when the touch lies outside the value box; the comparisons are strict, so a
        /// touch exactly on an edge also counts as outside.
        /// </summary>
        public bool IsShouldHideInput(MotionEvent e)
        {
            //判断当前的焦点是不是点击到了输入框
            //获取当前获得焦点的View的在屏幕中位置的左上角的坐标
            int[] mLeftTop = { 0, 0 };
            ValueText.GetLocationInWindow(mLeftTop);

            //获取该View的左边 和 顶边
            int left = mLeftTop[0];
            int top = mLeftTop[1];

            //根据该View的长高获取底边和右边
            int bottom = top + ValueText.Height;
            int right = left + ValueText.Width;

            //判断当前点击的位置是不是在该 View 上面
            if (e.GetX() > left && e.GetX() < right && e.GetY() > top && e.GetY() < bottom)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Gaining focus strips the " dB" suffix so only the number is edited. Losing focus parses
        /// the text, clamps it to MinValue..MaxValue, stores it in the seek bar, rewrites the text
        /// in display format and hides the keyboard.
        /// </summary>
        private void ValueTextBox_FocusChange(object sender, FocusChangeEventArgs e)
        {
            if (ValueText.HasFocus)
            {
                //编辑模式
                ValueText.Text = ValueText.Text.Replace(" dB", "");
            }
            else
            {
                //显示模式
                float value = SeekBar.CurrentValue;
                if (ShowPercent)
                {
                    // This result is overwritten on the next line. When parsing fails, the shown
                    // percent is kept.
                    value = SeekBar.GetProgressFromValue(value);


                    // Typed text is in the display unit Progress/100, so 42.5 becomes progress
                    // 4250 before it is mapped to a gain and clamped; text that does not parse
                    // falls back to the current progress.
                    if (!float.TryParse(ValueText.Text, out value))
                        value = SeekBar.Progress / 100f;
                    value = SeekBar.GetValueFromProgress((int)(value * 100));
                    value = Math.Min(MaxValue, Math.Max(MinValue, value));
                    SeekBar.CurrentValue = value;
                    ValueText.Text = string.Format("{0:f1}", SeekBar.Progress / 100f);

                }
                else
                {
                    // Unparseable text keeps the current gain; a number is clamped into the range
                    // and committed.
                    if (!float.TryParse(ValueText.Text, out value))
                        value = SeekBar.CurrentValue;
                    value = Math.Min(MaxValue, Math.Max(MinValue, value));
                    SeekBar.CurrentValue = value;
                    ValueText.Text = string.Format("{0:f1} dB", SeekBar.CurrentValue);
                }

                InputMethodManager inputMethodManager = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
                // The keyboard of this window is hidden outright; toggling it would show it when
                // it is already hidden.
                if (inputMethodManager.IsActive)
                {
                    inputMethodManager.HideSoftInputFromWindow(ValueText.WindowToken, 0);
                }
            }
        }

        private void SeekBar_ThumbDown(object sender, EventArgs e)
        {
            if (ThumbDown != null)
            {
                ThumbDown(this, null);
            }
        }

        /// <summary>
        /// Unless reseting, the release always writes the final gain into the model and sends it,
        /// whatever the 50 ms window, then restarts that window before notifying ThumbUp listeners.
        /// </summary>
        private void SeekBar_ThumbUp(object sender, EventArgs e)
        {
            if (reseting)
                return;

            System.DateTime now = System.DateTime.Now;
            var devRow = CSysMess.CurDevRow;
            var devMess = CSysMess.CurMess;
            Mixer.Mixer.Gain = SeekBar.CurrentValue;
            Console.WriteLine("SeekBar.CurrentValue:{0}", SeekBar.CurrentValue);
            FrameBuild.UpdateAm(devRow, Mixer);
            lastTime = now;

            if (ThumbUp != null)
            {
                ThumbUp(this, null);
            }
        }

        private void TickBar_DrawEvent(Canvas canvas)
        {
            SeekBar.DrawTick(TickBar, canvas);
        }

        /// <summary>
        /// Raised during programmatic changes; while set, ProgressChanged and ThumbUp leave the
        /// model and the device untouched.
        /// </summary>
        private bool reseting = false;
        /// <summary>
        /// The text is refreshed even while reseting, so programmatic changes still show. Otherwise
        /// the model gain is written and sent only if 50 ms have passed since the last send: with a
        /// send at 0 ms, a change at 30 ms updates only the text and one at 55 ms sends.
        /// </summary>
        private void SeekBar_ProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            if (ShowPercent)
            {
                ValueText.Text = string.Format("{0:f1}", SeekBar.Progress / 100f);
            }
            else
            {
                ValueText.Text = string.Format("{0:f1} dB", SeekBar.CurrentValue);
            }

            if (reseting)
                return;

            var now = DateTime.Now;
            if ((now - lastTime).TotalMilliseconds >= 50)
            {
                var devRow = CSysMess.CurDevRow;
                var devMess = CSysMess.CurMess;
                Mixer.Mixer.Gain = SeekBar.CurrentValue;
                FrameBuild.UpdateAm(devRow, Mixer);
                lastTime = now;
            }
        }
    }
}
