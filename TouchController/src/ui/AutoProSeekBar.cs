/*
 * A FrameLayout composite that inflates a layout holding a vertical seek bar, an editable value
 * box and name and unit labels, and keeps the box showing the bar's value to one decimal place.
 * Bar events are re-raised as this control's ThumbDown, ThumbUp and ProgressChanged.
 * ProgressChanged is throttled to at most one every 50 ms through the lastTime field, which
 * ThumbUp also refreshes. Typing a value and leaving the box, or pressing Done, parses it, clamps
 * it to MinValue..MaxValue and writes it back to the bar. The width is forced to screen width
 * divided by AutoMixer.widthWeight on every measure and layout pass.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Views;
using System.Data;
using TouchController.activity;

using DevOperate;
using TouchController.Helper;

namespace TouchController.ui
{
    public class AutoProSeekBar : FrameLayout
    {
        /// <summary>
        /// Each of these cached getters looks up its child by id on first use, which only finds the
        /// view once Init has inflated the layout into this control.
        /// </summary>
        private VerticalSeekBar _slValue;
        public virtual VerticalSeekBar slValue
        {
            get
            {
                if (_slValue == null)
                {
                    _slValue = FindViewById<VerticalSeekBar>(Resource.Id.slValue);
                }
                return _slValue;
            }
        }
        private EditText _txtValue;
        public virtual EditText txtValue
        {
            get
            {
                if (_txtValue == null)
                {
                    _txtValue = FindViewById<EditText>(Resource.Id.txtValue);
                }
                return _txtValue;
            }
        }
        private TextView _txtProName;
        public virtual TextView txtProName
        {
            get
            {
                if (_txtProName == null)
                {
                    _txtProName = FindViewById<TextView>(Resource.Id.txtProName);
                }
                return _txtProName;
            }
        }
        private TextView _txtProUnit;
        public virtual TextView txtProUnit
        {
            get
            {
                if (_txtProUnit == null)
                {
                    _txtProUnit = FindViewById<TextView>(Resource.Id.txtProUnit);
                }
                return _txtProUnit;
            }
        }
        /// <summary>
        /// Time of the last forwarded progress change or thumb release; it starts at construction,
        /// so progress changes within 50 ms of construction are dropped.
        /// </summary>
        private DateTime lastTime = DateTime.Now;
        public AutoProSeekBar(Context context) : base(context)
        {
            Init();
        }
        public AutoProSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }
        public AutoProSeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }
        public AutoProSeekBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        DataRow CurRow { get { return CSysMess.CurDevRow; } }
        DevMess CurMess { get { return CSysMess.CurMess; } }
        /// <summary>
        /// True only while MaxValue or MinValue is being assigned, so that bar callbacks caused by
        /// a range change are not forwarded as user input.
        /// </summary>
        bool reseting = false;
        public string ProName { get { return txtProName.Text; } set { txtProName.Text = value; } }
        public string Unit { get { return txtProUnit.Text; } set { txtProUnit.Text = value; } }
        /// <summary>
        /// The flag is cleared right after the assignment, so only callbacks the bar raises
        /// synchronously inside this setter are suppressed.
        /// </summary>
        public float MaxValue { get { return slValue.MaxValue; } set { reseting = true; slValue.MaxValue = value; reseting = false; } }
        public float MinValue { get { return slValue.MinValue; } set { reseting = true; slValue.MinValue = value; reseting = false; } }
        public event EventHandler ThumbUp;
        public event EventHandler ThumbDown;
        private void Init()
        {
            // Attaching to this view makes the inflated widgets its children; the handlers are
            // wired afterwards because the getters need the inflated views.
            LayoutInflater.From(Context).Inflate(Resource.Layout.view_ctl_auto_seek_bar, this, true);

            slValue.ProgressChanged += SeekBar_ProgressChanged;
            slValue.ThumbUp += SeekBar_ThumbUp;
            slValue.ThumbDown += SeekBar_ThumbDown;
            txtValue.FocusChange += ValueTextBox_FocusChange;
            txtValue.EditorAction += ValueText_EditorAction;
        }
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The cast assumes the parent is a LinearLayout; integer division gives, for example,
            // 1920 / 8 = 240 px if widthWeight were 8.
            Android.Widget.LinearLayout.LayoutParams layoutParams = (Android.Widget.LinearLayout.LayoutParams)LayoutParameters;
            layoutParams.Width = BeginningActivity.ScreenWidth / AutoMixer.widthWeight;
            LayoutParameters = layoutParams;
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            Android.Widget.LinearLayout.LayoutParams layoutParams = (Android.Widget.LinearLayout.LayoutParams)LayoutParameters;
            layoutParams.Width = BeginningActivity.ScreenWidth / AutoMixer.widthWeight;
            LayoutParameters = layoutParams;
            base.OnLayout(changed, left, top, right, bottom);
        }
        private void ValueText_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Clearing focus on Done triggers ValueTextBox_FocusChange, which commits the typed
            // value.
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
            {
                LostTextFocus();
            }
        }
        public void LostTextFocus()
        {
            txtValue.ClearFocus();
        }
        /// <summary>
        /// Returns false only when the touch lies strictly inside the value box's window rectangle;
        /// GetX and GetY are compared directly with window coordinates, so the event must be in
        /// that space.
        /// </summary>
        public bool IsShouldHideInput(MotionEvent e)
        {
            int[] leftTop = { 0, 0 };
            txtValue.GetLocationInWindow(leftTop);

            int left = leftTop[0], top = leftTop[1], bottom = top + txtValue.Height, right = left + txtValue.Width;
            // Example: a box at (100, 50) sized 80 x 40 gives false for (120, 60) but true for
            // (100, 60), since edges count as outside.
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
        /// On focus loss the typed text is parsed and clamped; unparsable text keeps the current
        /// value.
        /// </summary>
        private void ValueTextBox_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (!txtValue.HasFocus)
            {
                float value = slValue.CurrentValue;
                if (!float.TryParse(txtValue.Text, out value))
                    value = slValue.CurrentValue;
                // Example with range 0..10: typed "12.34" becomes 10 and is shown as "10.0"; typed
                // "abc" keeps the bar's current value.
                value = Math.Min(MaxValue, Math.Max(MinValue, value));
                slValue.CurrentValue = value;
                // The text is rebuilt from the bar rather than from the local value, so it shows
                // what the bar actually holds.
                txtValue.Text = string.Format("{0:f1}", slValue.CurrentValue);
                Android.Views.InputMethods.InputMethodManager inputMethodManager = (Android.Views.InputMethods.InputMethodManager)Context.GetSystemService(Context.InputMethodService);

                if (inputMethodManager.IsActive)
                {
                    inputMethodManager.HideSoftInputFromWindow(txtValue.WindowToken, 0);
                }
            }
        }
        /// <summary>
        /// Thumb presses are forwarded even while reseting is set, always with null event args.
        /// </summary>
        private void SeekBar_ThumbDown(object sender, EventArgs e)
        {
            if (ThumbDown != null)
            {
                ThumbDown(this, null);
            }
        }
        private void SeekBar_ThumbUp(object sender, EventArgs e)
        {
            // Setting lastTime here means progress changes within 50 ms after a release are
            // dropped.
            if (reseting) return;
            DateTime now = DateTime.Now;

            lastTime = now;
            if (ThumbUp != null)
            {
                ThumbUp(this, null);
            }
        }
        public event EventHandler<SeekBar.ProgressChangedEventArgs> ProgressChanged;
        private void SeekBar_ProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            // The text is updated before the reseting check so the box tracks the bar even during
            // range changes.
            txtValue.Text = string.Format("{0:f1}", slValue.CurrentValue);
            if (reseting) return;

            DateTime now = DateTime.Now;
            // Example: changes at 30 ms and 60 ms after lastTime: the first is dropped, the second
            // is forwarded and becomes the new lastTime; dropped values are not replayed later.
            if ((now - lastTime).TotalMilliseconds >= 50)
            {
                DataRow row = CSysMess.CurDevRow;
                DevMess mess = CSysMess.CurMess;
                if (ProgressChanged != null)
                {
                    ProgressChanged(this, e);
                }
                lastTime = now;
            }
        }
    }
}
