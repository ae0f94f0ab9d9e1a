/*
 * Each view property finds its child by id on first use and caches it, so none work until Init has
 * inflated the layout. ResetControl copies Mixer's values into the controls while reseting is set,
 * so none of the change handlers send. After that, gain and priority drags write into Mixer.Mixer
 * and call FrameBuild.UpdateAm with the current device row. Both sliders share one 50 ms window,
 * and release always sends. The text boxes commit on focus loss by parsing, clamping and moving
 * the slider. The toggles flip Mute or Auto and send. Thumb presses and releases from both sliders
 * go out as GainThumbDown and GainThumbUp.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using System.Data;
using TouchController.activity;

using DevOperate;
using TouchController.Helper;

namespace TouchController.ui
{
    /// <summary>
    /// One automatic-mixer channel strip: gain slider with tick marks, priority slider, mute and
    /// auto toggles. User changes are written into Mixer and sent through FrameBuild.UpdateAm.
    /// </summary>
    public class AutoSeekBar : FrameLayout
    {
        private VerticalSeekBar _slGain;
        /// <summary>
        /// Lookups return null until the layout is inflated, and a null result is not cached, so a
        /// later access searches again.
        /// </summary>
        public virtual VerticalSeekBar slGain
        {
            get
            {
                if (_slGain == null)
                {
                    _slGain = FindViewById<VerticalSeekBar>(Resource.Id.slGain);
                }
                return _slGain;
            }
        }
        private TickBar _TickBar;
        /// <summary>
        /// Has no drawing of its own here; its DrawEvent is routed to slGain.DrawTick, so the ticks
        /// come from the gain slider.
        /// </summary>
        public virtual TickBar TickBar
        {
            get
            {
                if (_TickBar == null)
                {
                    _TickBar = FindViewById<TickBar>(Resource.Id.TickBar);
                }
                return _TickBar;
            }
        }
        private ToggleButton _btnBypass;
        /// <summary>
        /// Its checked state is the inverse of Mixer.Mixer.Auto.
        /// </summary>
        public virtual ToggleButton btnBypass
        {
            get
            {
                if (_btnBypass == null)
                {
                    _btnBypass = FindViewById<ToggleButton>(Resource.Id.btnBypass);
                }
                return _btnBypass;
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
        private EditText _ValueText;
        /// <summary>
        /// Shows the gain with one decimal and a " dB" suffix, except while it has focus, when only
        /// the number is left for editing.
        /// </summary>
        public virtual EditText ValueText
        {
            get
            {
                if (_ValueText == null)
                {
                    _ValueText = FindViewById<EditText>(Resource.Id.ValueText);
                }
                return _ValueText;
            }
        }
        private MySeekBar _slPR;
        /// <summary>
        /// Priority slider; PRText shows its value as a whole number.
        /// </summary>
        public virtual MySeekBar slPR
        {
            get
            {
                if (_slPR == null)
                {
                    _slPR = FindViewById<MySeekBar>(Resource.Id.slPR);
                }
                return _slPR;
            }
        }
        private EditText _PRText;
        public virtual EditText PRText
        {
            get
            {
                if (_PRText == null)
                {
                    _PRText = FindViewById<EditText>(Resource.Id.PRText);
                }
                return _PRText;
            }
        }
        private TextView _ChannelText;
        public virtual TextView ChannelText
        {
            get
            {
                if (_ChannelText == null)
                {
                    _ChannelText = FindViewById<TextView>(Resource.Id.ChannelText);
                }
                return _ChannelText;
            }
        }
        /// <summary>
        /// Single throttle timestamp shared by the gain and priority sliders, so a move on one can
        /// delay sending the other by up to 50 ms.
        /// </summary>
        private DateTime lastTime = DateTime.Now;
        public AutoSeekBar(Context context) : base(context)
        {
            Init();
        }
        public AutoSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }
        public AutoSeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }
        public AutoSeekBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        DataRow CurRow { get { return CSysMess.CurDevRow; } }
        DevMess CurMess { get { return CSysMess.CurMess; } }
        /// <summary>
        /// Set while controls are loaded from Mixer, so their change callbacks do not send the same
        /// values back to the device.
        /// </summary>
        bool reseting = false;
        public string ChannelName { get { return ChannelText.Text; } set { ChannelText.Text = value; } }
        public string ChannelKey { get; set; }
        /// <summary>
        /// Whole settings object sent on every change; the slider handlers skip the send when it is
        /// null, but ResetControl and the toggle handlers use it without checking.
        /// </summary>
        public ProAutoMix_In_Set Mixer { get; set; }

        /// <summary>
        /// Raising reseting around a range change means a value moved by the new range updates the
        /// label but is not sent to the device.
        /// </summary>
        public float MaxGain { get { return slGain.MaxValue; } set { reseting = true; slGain.MaxValue = value; reseting = false; } }
        public float MinGain { get { return slGain.MinValue; } set { reseting = true; slGain.MinValue = value; reseting = false; } }

        public float MaxPR { get { return slPR.MaxValue; } set { reseting = true; slPR.MaxValue = value; reseting = false; } }
        public float MinPR { get { return slPR.MinValue; } set { reseting = true; slPR.MinValue = value; reseting = false; } }

        /// <summary>
        /// Stored on slGain, with no reseting guard, because it only affects how ticks are drawn
        /// through slGain.DrawTick.
        /// </summary>
        public int TickStep { get { return slGain.TickStep; } set { slGain.TickStep = value; } }

        /// <summary>
        /// Mixer must be set before this is called. Auto is shown inverted: the bypass button is
        /// checked when Auto is 0.
        /// </summary>
        public void ResetControl()
        {
            // Raised before the first control changes, because each of the six assignments below
            // can fire its handler, and lowered only after the last.
            reseting = true;
            slGain.CurrentValue = Mixer.Mixer.Pre_Gain;
            // Label is set here as well, so it shows the loaded value even if the slider fires no
            // event, e.g. a Pre_Gain of 12 shows "12.0 dB".
            ValueText.Text = string.Format("{0:f1} dB", slGain.CurrentValue);
            slPR.CurrentValue = Mixer.Mixer.Priority;
            PRText.Text = string.Format("{0:f0}", slPR.CurrentValue);
            // Only a Mute of exactly 1 checks the button, and only an Auto of exactly 0 checks
            // bypass; any other value leaves each one unchecked.
            btnMute.Checked = Mixer.Mixer.Mute == 1;
            btnBypass.Checked = Mixer.Mixer.Auto == 0;
            reseting = false;
        }
        public event EventHandler GainThumbUp;
        public event EventHandler GainThumbDown;
        public event EventHandler PRThumbUp;
        public event EventHandler PRThumbDown;
        private void Init()
        {
            // Attaching to this frame puts the layout's children inside it, which every
            // FindViewById lookup above depends on.
            LayoutInflater.From(Context).Inflate(Resource.Layout.view_ctl_auto_mixer, this, true);

            // Every constructor calls Init, so each instance wires its handlers exactly once.
            this.TickBar.DrawEvent += TickBar_DrawEvent;
            slGain.ProgressChanged += SeekBar_ProgressChanged;
            slGain.ThumbUp += SeekBar_ThumbUp;
            slGain.ThumbDown += SeekBar_ThumbDown;
            btnMute.CheckedChange += BtnMute_CheckedChange;
            btnBypass.CheckedChange += BtnBypass_CheckedChange;
            ValueText.FocusChange += ValueTextBox_FocusChange;
            ValueText.EditorAction += ValueText_EditorAction; ;
            PRText.FocusChange += PRText_FocusChange;
            PRText.EditorAction += PRText_EditorAction;
            slPR.ProgressChanged += SlPR_ProgressChanged;
            slPR.ThumbDown += SlPR_ThumbDown;
            slPR.ThumbUp += SlPR_ThumbUp;
        }
        /// <summary>
        /// Priority drags raise the gain thumb events, so listeners see one pair of events for
        /// either slider. Release sends the final priority, as it does the final gain.
        /// </summary>
        private void SlPR_ThumbDown(object sender, EventArgs e)
        {
            if (GainThumbDown != null)
            {
                GainThumbDown(this, null);
            }
        }
        private void SlPR_ThumbUp(object sender, EventArgs e)
        {
            // Nothing is sent during a reset or when no Mixer is attached, but the release is
            // still passed on to listeners.
            if (!reseting && Mixer != null)
            {
                Mixer.Mixer.Priority = (UInt16)slPR.CurrentValue;
                FrameBuild.UpdateAm(CSysMess.CurDevRow, Mixer);
                // Restarting the shared window here keeps a progress callback that arrives just
                // after release from sending a second time.
                lastTime = DateTime.Now;
            }
            if (GainThumbUp != null)
            {
                GainThumbUp(this, null);
            }
        }
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            Android.Widget.LinearLayout.LayoutParams layoutParams = (Android.Widget.LinearLayout.LayoutParams)LayoutParameters;
            // Width is the screen width divided by AutoMixer.widthWeight with integer division,
            // e.g. 1920 / 8 gives 240 pixels and any remainder is dropped.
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
        private void PRText_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
            {
                LostTextFocus(PRText);
            }
        }
        private void ValueText_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
            {
                LostTextFocus(ValueText);
            }
        }
        /// <summary>
        /// Clearing focus fires that box's FocusChange handler, which does the parse, clamp and
        /// keyboard hiding.
        /// </summary>
        public void LostTextFocus(TextView txt)
        {
            txt.ClearFocus();
        }
        /// <summary>
        /// Clears both boxes, so an edit pending in either one is committed in a single call.
        /// </summary>
        public void LostTextFocus()
        {
            PRText.ClearFocus();
            ValueText.ClearFocus();
        }
        /// <summary>
        /// Only ValueText is hit-tested; a touch on PRText also counts as outside.
        /// </summary>
        public bool IsShouldHideInput(MotionEvent e)
        {
            // Bounds are in window coordinates, so the event's X and Y must be too; the strict
            // comparisons treat a touch on the exact edge as outside.
            int[] leftTop = { 0, 0 };

            ValueText.GetLocationInWindow(leftTop);

            int left = leftTop[0], top = leftTop[1], bottom = top + ValueText.Height, right = left + ValueText.Width;
            if (e.GetX() > left && e.GetX() < right && e.GetY() > top && e.GetY() < bottom)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        private void PRText_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // The handler runs on both focus gain and loss, and only loss commits; gaining focus
            // leaves PRText unchanged.
            if (!PRText.HasFocus)
            {
                // TryParse overwrites value with 0 on failure, so the fallback below is what
                // restores the current priority.
                float value = slPR.CurrentValue;
                if (!float.TryParse(PRText.Text, out value))
                    value = slPR.CurrentValue;
                // Priority is shown without decimals and later cast to UInt16, so the range is
                // expected to be non-negative.
                value = Math.Min(MaxPR, Math.Max(MinPR, value));
                slPR.CurrentValue = value;
                // Example: typing 250 with MaxPR 100 moves the slider to 100 and the box shows
                // "100".
                PRText.Text = string.Format("{0:f0}", slPR.CurrentValue);
                Android.Views.InputMethods.InputMethodManager inputMethodManager = (Android.Views.InputMethods.InputMethodManager)Context.GetSystemService(Context.InputMethodService);

                if (inputMethodManager.IsActive)
                {
                    inputMethodManager.HideSoftInputFromWindow(PRText.WindowToken, 0);
                }
            }
        }
        private void ValueTextBox_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (!ValueText.HasFocus)
            {
                float value = slGain.CurrentValue;
                // Unparsable text keeps the current gain.
                if (!float.TryParse(ValueText.Text, out value))
                    value = slGain.CurrentValue;
                // Example: typing -80 with MinGain -60 sets the slider to -60 and the box shows
                // "-60.0 dB".
                value = Math.Min(MaxGain, Math.Max(MinGain, value));
                slGain.CurrentValue = value;
                ValueText.Text = string.Format("{0:f1} dB", slGain.CurrentValue);
                Android.Views.InputMethods.InputMethodManager inputMethodManager = (Android.Views.InputMethods.InputMethodManager)Context.GetSystemService(Context.InputMethodService);

                if (inputMethodManager.IsActive)
                {
                    inputMethodManager.HideSoftInputFromWindow(ValueText.WindowToken, 0);
                }
            }
            else
            {
                // The " dB" suffix is removed while editing so TryParse can read the number once
                // focus leaves.
                ValueText.Text = ValueText.Text.Replace(" dB", "");
            }
        }

        private void SeekBar_ThumbDown(object sender, EventArgs e)
        {
            // Pressing the gain thumb is only forwarded; nothing reaches the device until the
            // slider moves or is released.
            if (GainThumbDown != null)
            {
                GainThumbDown(this, null);
            }
        }

        private void SeekBar_ThumbUp(object sender, EventArgs e)
        {
            // Release always sends the final gain, so a value dropped by the 50 ms throttle during
            // the drag still reaches the device.
            if (reseting) return;
            DateTime now = DateTime.Now;
            DataRow row = CSysMess.CurDevRow;
            DevMess mess = CSysMess.CurMess;
            if (Mixer != null)
            {
                // Gain is stored as the slider's float value, unlike priority, which is cast to an
                // integer.
                Mixer.Mixer.Pre_Gain = slGain.CurrentValue;
                FrameBuild.UpdateAm(row, Mixer);
            }
            lastTime = now;
            if (GainThumbUp != null)
            {
                GainThumbUp(this, null);
            }
        }

        private void TickBar_DrawEvent(Canvas canvas)
        {
            // The tick bar passes its canvas to the gain slider, which does the drawing.
            slGain.DrawTick(TickBar, canvas);
        }
        private void SlPR_ProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            // The label rounds while the sent value truncates, e.g. 7.6 shows "8" but is sent as
            // priority 7.
            PRText.Text = string.Format("{0:f0}", slPR.CurrentValue);
            if (reseting) return;

            DateTime now = DateTime.Now;
            // Example: a gain send at 0 ms blocks a priority move at 30 ms, and a move at 55 ms is
            // sent and restarts the window for both sliders.
            if ((now - lastTime).TotalMilliseconds >= 50)
            {
                DataRow row = CSysMess.CurDevRow;
                DevMess mess = CSysMess.CurMess;
                if (Mixer != null)
                {
                    // Cast truncates, e.g. 7.9 becomes priority 7.
                    Mixer.Mixer.Priority = (UInt16)slPR.CurrentValue;
                    FrameBuild.UpdateAm(row, Mixer);
                }
                lastTime = now;
            }
        }

        private void SeekBar_ProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            // The label updates before the reset check so it also follows values loaded in code.
            ValueText.Text = string.Format("{0:f1} dB", slGain.CurrentValue);
            if (reseting) return;

            DateTime now = DateTime.Now;
            // Example: moves 10, 20 and 60 ms after the last send; the first two are dropped, and
            // the third sends and restarts the window.
            if ((now - lastTime).TotalMilliseconds >= 50)
            {
                DataRow row = CSysMess.CurDevRow;
                DevMess mess = CSysMess.CurMess;
                if (Mixer != null)
                {
                    Mixer.Mixer.Pre_Gain = slGain.CurrentValue;
                    FrameBuild.UpdateAm(row, Mixer);
                }
                lastTime = now;
            }
        }
        private void BtnMute_CheckedChange(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
        {
            // Setting the button in ResetControl raises this handler, and this check keeps that
            // load from toggling Mute again.
            if (reseting) return;

            DataRow row = CSysMess.CurDevRow;
            DevMess mess = CSysMess.CurMess;
            // Mute is toggled from its stored value rather than read from e.IsChecked, so it
            // relies on the model and button staying in sync; Mixer must not be null here.
            Mixer.Mixer.Mute = (byte)(1 - Mixer.Mixer.Mute);
            // CurRow reads the same CSysMess.CurDevRow as the local row, so the frame goes to the
            // currently selected device.
            FrameBuild.UpdateAm(CurRow, Mixer);
        }
        private void BtnBypass_CheckedChange(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
        {
            if (reseting) return;

            DataRow row = CSysMess.CurDevRow;
            DevMess mess = CSysMess.CurMess;
            // Auto toggles the same way; the button is the bypass, which is the inverse of Auto.
            Mixer.Mixer.Auto = (byte)(1 - Mixer.Mixer.Auto);
            FrameBuild.UpdateAm(CurRow, Mixer);
        }
    }
}
