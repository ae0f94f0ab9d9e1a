/*
 * Shows an input-by-output routing grid for the current device in CSysMess.CurMess and CurDevRow.
 * Each crosspoint present in MixerList gets a toggle button, and one crosspoint at a time is
 * selected for gain editing in the shared MatrixSeekBar. A first tap on a button only selects it;
 * a tap on the already selected button flips its mute and sends it with FrameBuild.UpdateAm. Reset
 * reloads the MIXER defaults from DefValueDt and pushes them to every crosspoint, Clear sets all
 * to Mute 1 and Gain 0. Keys of the form "In{i}-Out{j}" link buttons, MixerList entries and the
 * seek bar's ChannelKey.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

using DevOperate;
using Java.Lang;
using TouchController.Helper;

namespace TouchController.ui
{
    public class MatrixMixer : LinearLayout
    {
        /// <summary>
        /// Row 0 is the header row of input labels, rows 1 to 16 hold outputs Out0 to Out15;
        /// InitBtnList reaches each through reflection on the property name linearRowN, so those
        /// property names must keep that pattern.
        /// </summary>
        private LinearLayout _linearRow0;
        private LinearLayout _linearRow1;
        private LinearLayout _linearRow2;
        private LinearLayout _linearRow3;
        private LinearLayout _linearRow4;
        private LinearLayout _linearRow5;
        private LinearLayout _linearRow6;
        private LinearLayout _linearRow7;
        private LinearLayout _linearRow8;
        private LinearLayout _linearRow9;
        private LinearLayout _linearRow10;
        private LinearLayout _linearRow11;
        private LinearLayout _linearRow12;
        private LinearLayout _linearRow13;
        private LinearLayout _linearRow14;
        private LinearLayout _linearRow15;
        private LinearLayout _linearRow16;
        private MatrixSeekBar _gainMatrix;
        private Button _btnReset;
        private Button _btnClear;

        public LinearLayout linearRow0
        {
            get
            {
                if (_linearRow0 == null)
                {
                    _linearRow0 = FindViewById<LinearLayout>(Resource.Id.linearRow0);
                }
                return _linearRow0;
            }
        }

        public LinearLayout linearRow1
        {
            get
            {
                if (_linearRow1 == null)
                {
                    _linearRow1 = FindViewById<LinearLayout>(Resource.Id.linearRow1);
                }
                return _linearRow1;
            }
        }

        public LinearLayout linearRow2
        {
            get
            {
                if (_linearRow2 == null)
                {
                    _linearRow2 = FindViewById<LinearLayout>(Resource.Id.linearRow2);
                }
                return _linearRow2;
            }
        }

        public LinearLayout linearRow3
        {
            get
            {
                if (_linearRow3 == null)
                {
                    _linearRow3 = FindViewById<LinearLayout>(Resource.Id.linearRow3);
                }
                return _linearRow3;
            }
        }

        public LinearLayout linearRow4
        {
            get
            {
                if (_linearRow4 == null)
                {
                    _linearRow4 = FindViewById<LinearLayout>(Resource.Id.linearRow4);
                }
                return _linearRow4;
            }
        }

        public LinearLayout linearRow5
        {
            get
            {
                if (_linearRow5 == null)
                {
                    _linearRow5 = FindViewById<LinearLayout>(Resource.Id.linearRow5);
                }
                return _linearRow5;
            }
        }

        public LinearLayout linearRow6
        {
            get
            {
                if (_linearRow6 == null)
                {
                    _linearRow6 = FindViewById<LinearLayout>(Resource.Id.linearRow6);
                }
                return _linearRow6;
            }
        }

        public LinearLayout linearRow7
        {
            get
            {
                if (_linearRow7 == null)
                {
                    _linearRow7 = FindViewById<LinearLayout>(Resource.Id.linearRow7);
                }
                return _linearRow7;
            }
        }

        public LinearLayout linearRow8
        {
            get
            {
                if (_linearRow8 == null)
                {
                    _linearRow8 = FindViewById<LinearLayout>(Resource.Id.linearRow8);
                }
                return _linearRow8;
            }
        }

        public LinearLayout linearRow9
        {
            get
            {
                if (_linearRow9 == null)
                {
                    _linearRow9 = FindViewById<LinearLayout>(Resource.Id.linearRow9);
                }
                return _linearRow9;
            }
        }

        public LinearLayout linearRow10
        {
            get
            {
                if (_linearRow10 == null)
                {
                    _linearRow10 = FindViewById<LinearLayout>(Resource.Id.linearRow10);
                }
                return _linearRow10;
            }
        }

        public LinearLayout linearRow11
        {
            get
            {
                if (_linearRow11 == null)
                {
                    _linearRow11 = FindViewById<LinearLayout>(Resource.Id.linearRow11);
                }
                return _linearRow11;
            }
        }

        public LinearLayout linearRow12
        {
            get
            {
                if (_linearRow12 == null)
                {
                    _linearRow12 = FindViewById<LinearLayout>(Resource.Id.linearRow12);
                }
                return _linearRow12;
            }
        }

        public LinearLayout linearRow13
        {
            get
            {
                if (_linearRow13 == null)
                {
                    _linearRow13 = FindViewById<LinearLayout>(Resource.Id.linearRow13);
                }
                return _linearRow13;
            }
        }

        public LinearLayout linearRow14
        {
            get
            {
                if (_linearRow14 == null)
                {
                    _linearRow14 = FindViewById<LinearLayout>(Resource.Id.linearRow14);
                }
                return _linearRow14;
            }
        }

        public LinearLayout linearRow15
        {
            get
            {
                if (_linearRow15 == null)
                {
                    _linearRow15 = FindViewById<LinearLayout>(Resource.Id.linearRow15);
                }
                return _linearRow15;
            }
        }

        public LinearLayout linearRow16
        {
            get
            {
                if (_linearRow16 == null)
                {
                    _linearRow16 = FindViewById<LinearLayout>(Resource.Id.linearRow16);
                }
                return _linearRow16;
            }
        }

        public MatrixSeekBar gainMatrix
        {
            get
            {
                if (_gainMatrix == null)
                {
                    _gainMatrix = FindViewById<MatrixSeekBar>(Resource.Id.gainMatrix);
                }
                return _gainMatrix;
            }
        }

        public Button btnReset
        {
            get
            {
                if (_btnReset == null)
                {
                    _btnReset = FindViewById<Button>(Resource.Id.BtnMatrixRouteReset);
                }
                return _btnReset;
            }
        }

        public Button btnClear
        {
            get
            {
                if (_btnClear == null)
                {
                    _btnClear = FindViewById<Button>(Resource.Id.BtnMatrixRouteClear);
                }
                return _btnClear;
            }
        }


        /// <summary>
        /// Keyed "Out" for the header row and "Out0" to "Out15" for the output rows.
        /// </summary>
        Dictionary<string, LinearLayout> llMap = new Dictionary<string, LinearLayout>();
        /// <summary>
        /// Filled by InitBtnList with the generated label views, keyed by the same In/Out keys used
        /// in the device message.
        /// </summary>
        Dictionary<string, TextView> tvInMap = new Dictionary<string, TextView>();
        Dictionary<string, TextView> tvOutMap = new Dictionary<string, TextView>();
        /// <summary>
        /// One ToggleButton per crosspoint that exists in MixerList when the grid is built; reset,
        /// clear and refresh loops walk this map, so a crosspoint without a button is never touched
        /// by them.
        /// </summary>
        Dictionary<string, ToggleButton> btnMap = new Dictionary<string, ToggleButton>();

        public MatrixMixer(Context context) : base(context)
        {
            Init();
        }

        public MatrixMixer(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public MatrixMixer(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public MatrixMixer(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        /// <summary>
        /// Key of the selected crosspoint, changed only through NowSelectedMixerKey so the
        /// highlight and the seek bar stay in step.
        /// </summary>
        string _nowSelectedMixerKey = "";
        private void Init()
        {
            // Inflation must come first because the row, button and seek bar properties look their
            // views up inside this layout.
            LayoutInflater.From(Context).Inflate(Resource.Layout.MatrixMixer, this, true);

            InitBtnList();

            // Without a current device row no grid is built and nothing is loaded, though the
            // Reset and Clear handlers are still attached.
            if (CSysMess.CurDevRow != null)
                ResetRoute(false);

            btnReset.Click += BtnMatrixReset_Click;
            btnClear.Click += BtnMatrixClear_Click;
        }

        /// <summary>
        /// Reads the MIXER rows of the product's default table: a "Gain" row sets the seek bar
        /// range and the default gain, a "Mute" row lists the crosspoint keys that default to Mute
        /// 0. With resetMess true these defaults are written into every crosspoint that has a
        /// button and each is sent to the device; with false only the controls are refreshed from
        /// the model. The selection then falls back to the first MixerList key when needed, and the
        /// buttons are synced.
        /// </summary>
        public void ResetRoute(bool resetMess)
        {
            var guid = CSysMess.CurDevRow["guid"].ToString();
            DataRow dr = CSysMess.CurDevRow;
            var dm = CSysMess.CurMess;
            var proId = Convert.ToUInt32(dr["proId"].ToString());


            DataRow[] mixDr = CSysMess.DefValueDt[proId].Select("module='MIXER'");
            string[] muteAry = new string[0];
            // Fallbacks used only when no "Gain" row exists; in that case the seek bar range is
            // also left as it was.
            float minValue = -60;
            float maxValue = 15f;
            float defValue = 15f;
            foreach (DataRow dtr in mixDr)
            {
                switch (dtr["parmname"].ToString())
                {
                    case "Gain":
                        maxValue = dtr["maxvalue"].ToFloat(0);
                        minValue = dtr["minvalue"].ToFloat(0);
                        defValue = dtr["defvalue"].ToFloat(0);

                        gainMatrix.MaxValue = maxValue;
                        gainMatrix.MinValue = minValue;
                        break;
                    case "Mute":
                        // Keys are compared exactly, so a defvalue of "In0-Out0,In1-Out1" leaves
                        // those two crosspoints at Mute 0 on reset and every other one at Mute 1;
                        // spaces after the commas would stop a match.
                        muteAry = dtr["defvalue"].ToString().Split(',');
                        break;
                }
            }


            if (resetMess)
            {
                foreach (KeyValuePair<string, ToggleButton> kv in btnMap)
                {
                    if (dm.MixerList.ContainsKey(kv.Key))
                    {
                        if (Array.IndexOf(muteAry, kv.Key) >= 0)
                        {
                            dm.MixerList[kv.Key].Mixer.Mute = 0;
                        }
                        else
                        {
                            dm.MixerList[kv.Key].Mixer.Mute = 1;
                        }
                        // Every crosspoint gets the same default gain, whatever its mute default.
                        dm.MixerList[kv.Key].Mixer.Gain = defValue;
                        FrameBuild.UpdateAm(dr, dm.MixerList[kv.Key]);
                    }
                }
            }

            // When the remembered key is not in MixerList, the first entry becomes the selection;
            // First() throws if MixerList is empty.
            if (!dm.MixerList.ContainsKey(NowSelectedMixerKey))
                NowSelectedMixerKey = dm.MixerList.First().Key;

            ResetButton(dm);
        }

        /// <summary>
        /// Sets each button's checked state from its crosspoint, checked meaning Mute is 0, and
        /// reloads the seek bar when the selected crosspoint is reached so it shows the model's
        /// current gain.
        /// </summary>
        public void ResetButton(DevMess dm)
        {
            foreach (var kv in btnMap)
            {
                var Mkey = kv.Key;
                var keyParts = Mkey.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                var inTag = keyParts[0];
                var outTag = keyParts[1];

                if (dm.MixerList.ContainsKey(Mkey))
                {
                    kv.Value.Checked = dm.MixerList[Mkey].Mixer.Mute == 0;

                    if (kv.Key == NowSelectedMixerKey)
                    {
                        gainMatrix.ResetControl();
                    }
                }
            }
        }

        /// <summary>
        /// Runs before any child sees the touch, so a press outside the seek bar's value box takes
        /// focus away from it, which commits the typed value through the seek bar's focus handler;
        /// the event is then dispatched as usual.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            //如果点击位置本身不在输入框上，就应该让输入框失去焦点
            if (e.Action == MotionEventActions.Down && gainMatrix.IsShouldHideInput(e))
            {
                gainMatrix.LostTextFocus();
            }

            return base.DispatchTouchEvent(e);
        }


        /// <summary>
        /// Setting moves the highlight: the old button returns to MatrixBtnSelector and the new one
        /// gets CurMatrixBtnSelector. If the key exists in MixerList the seek bar is bound to that
        /// crosspoint and refreshed; a key missing from MixerList still becomes the selection but
        /// leaves the seek bar on its previous crosspoint.
        /// </summary>
        public string NowSelectedMixerKey
        {
            set
            {
                if (!string.IsNullOrEmpty(_nowSelectedMixerKey) && btnMap.ContainsKey(_nowSelectedMixerKey))
                {
                    btnMap[_nowSelectedMixerKey].Background = Resources.GetDrawable(Resource.Drawable.MatrixBtnSelector);
                }

                _nowSelectedMixerKey = value;
                if (CSysMess.CurMess.MixerList.ContainsKey(_nowSelectedMixerKey))
                {
                    gainMatrix.Mixer = CSysMess.CurMess.MixerList[_nowSelectedMixerKey];
                    gainMatrix.ChannelKey = _nowSelectedMixerKey;
                    gainMatrix.ResetControl();
                }

                if (!string.IsNullOrEmpty(_nowSelectedMixerKey) && btnMap.ContainsKey(_nowSelectedMixerKey))
                {
                    btnMap[_nowSelectedMixerKey].Background = Resources.GetDrawable(Resource.Drawable.CurMatrixBtnSelector);
                }
            }
            get
            {
                return _nowSelectedMixerKey;
            }
        }

        /// <summary>
        /// Builds the grid once. j is the row (0 is the input header row, 1 to 16 are Out0 to
        /// Out15) and i is the column (0 is the output label, 1 to 16 are In0 to In15); the corner
        /// cell at i=0, j=0 gets nothing. Labels and buttons are added only for names and
        /// crosspoints present in the device message.
        /// </summary>
        private void InitBtnList()
        {
            if (CSysMess.CurDevRow == null)
                return;

            var dm = CSysMess.CurMess;

            var type = GetType();
            for (int i = 0; i <= 16; i++)
            {
                // GetProperty needs the public instance properties linearRow0 to linearRow16; a
                // renamed one makes it return null and this line throw.
                var ll = (LinearLayout)(type.GetProperty("linearRow" + i, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).GetValue(this, null));
                if (i == 0)
                {
                    llMap["Out"] = ll;
                }
                else
                {
                    llMap["Out" + (i - 1)] = ll;
                }
            }

            // Spreads 16 weight units over the inputs, e.g. 8 inputs give each column 2.0, so
            // input columns share the row alike whatever their count, while the output label
            // column always takes 1.5.
            float columnWeight = 16.0f / dm.InputNames.Count;
            for (int j = 0; j <= 16; j++)
            {
                // Row 0 uses the header key "Out", row j uses "Out{j-1}".
                string OutKey = "Out" + (j == 0 ? "" : (j - 1).ToString());
                LinearLayout cur_ll = llMap[OutKey];
                for (int i = 0; i <= 16; i++)
                {
                    if (j == 0 && i > 0)
                    {
                        var InKey = "In" + (i - 1);
                        if (dm.InputNames.ContainsKey(InKey))
                        {
                            var tv = new TextView(Context);
                            // Column 1 shows "In A", column 2 "In B" and so on, while the tag
                            // keeps the zero-based key "In0", "In1".
                            tv.Text = "In " + ((char)('A' + (i - 1)));
                            tv.Gravity = GravityFlags.CenterHorizontal | GravityFlags.CenterVertical;
                            var lp = new LayoutParams(0, ViewGroup.LayoutParams.MatchParent, columnWeight);
                            tv.LayoutParameters = lp;
                            tv.Tag = InKey;
                            tv.SetSingleLine(true);
                            cur_ll.AddView(tv);

                            tvInMap[InKey] = tv;
                        }
                    }
                    else if (i == 0 && j > 0)
                    {
                        var OutKeyT = "Out" + (j - 1);
                        if (dm.OutputNames.ContainsKey(OutKeyT))
                        {
                            // Output rows are shown only when the device has a name for that
                            // output; the others are collapsed to Gone.
                            cur_ll.Visibility = ViewStates.Visible;
                            var tv = new TextView(Context);
                            // Output labels are one-based, so key Out0 shows "Out 1".
                            tv.Text = "Out " + j;
                            tv.Gravity = GravityFlags.CenterHorizontal | GravityFlags.CenterVertical;
                            var lp = new LayoutParams(0, ViewGroup.LayoutParams.MatchParent, 1.5f);
                            tv.LayoutParameters = lp;
                            tv.Tag = OutKeyT;
                            tv.SetSingleLine(true);
                            cur_ll.AddView(tv);

                            tvOutMap[OutKeyT] = tv;
                        }
                        else
                        {
                            cur_ll.Visibility = ViewStates.Gone;
                        }
                    }
                    else if (i > 0 && j > 0)
                    {
                        // e.g. i=3, j=1 gives "In2-Out0"; ResetButton and the seek bar split this
                        // same format on '-'.
                        var key = "In" + (i - 1) + "-Out" + (j - 1);
                        if (dm.MixerList.ContainsKey(key))
                        {
                            var btnLp = new LayoutParams(0, ViewGroup.LayoutParams.MatchParent, columnWeight);
                            var btn = new ToggleButton(Context);
                            btn.Gravity = GravityFlags.CenterHorizontal | GravityFlags.CenterVertical;
                            // One dip of margin on every side keeps a visible gap between
                            // neighbouring buttons.
                            btnLp.SetMargins(DensityUtil.DipToPixel(Context, 1), DensityUtil.DipToPixel(Context, 1), DensityUtil.DipToPixel(Context, 1), DensityUtil.DipToPixel(Context, 1));
                            btn.TextOff = "";
                            btn.TextOn = "";
                            btn.Text = "";
                            btn.Background = this.Resources.GetDrawable(Resource.Drawable.MatrixBtnSelector);
                            btn.LayoutParameters = btnLp;
                            cur_ll.AddView(btn);
                            btn.Tag = key;

                            btnMap[key] = btn;
                            btn.Click += Btn_Click;
                        }
                    }
                }
            }
        }

        //清零
        private void BtnMatrixClear_Click(object sender, EventArgs e)
        {
            // Only crosspoints with a button are changed; each is sent to the device, then the
            // buttons and the seek bar are refreshed from the model so the selected crosspoint
            // shows gain 0.
            var dm = CSysMess.CurMess;
            var dr = CSysMess.CurDevRow;
            foreach (KeyValuePair<string, ToggleButton> kv in btnMap)
            {
                if (dm.MixerList.ContainsKey(kv.Key))
                {
                    dm.MixerList[kv.Key].Mixer.Mute = 1;
                    dm.MixerList[kv.Key].Mixer.Gain = 0;
                    FrameBuild.UpdateAm(dr, dm.MixerList[kv.Key]);
                }
            }

            ResetButton(dm);
        }

        //复位
        private void BtnMatrixReset_Click(object sender, EventArgs e)
        {
            // Unlike the call from Init, this writes the defaults into the device model and sends
            // them before refreshing.
            ResetRoute(true);
        }


        /// <summary>
        /// A ToggleButton has already flipped its own checked state when Click fires. On a tap that
        /// only changes the selection the flip is undone, so mute stays as it was; on the selected
        /// button the new state becomes the mute value, checked giving Mute 0, and is sent.
        /// </summary>
        private void Btn_Click(object sender, EventArgs e)
        {
            ToggleButton tb = sender as ToggleButton;
            var key = tb.Tag.ToString();

            var dm = CSysMess.CurMess;
            var dr = CSysMess.CurDevRow;
            if (key != NowSelectedMixerKey)
            {
                tb.Checked = !tb.Checked;
                NowSelectedMixerKey = key;
            }
            else
            {
                if (dm.MixerList.ContainsKey(key))
                {
                    dm.MixerList[key].Mixer.Mute = (byte)(tb.Checked ? 0 : 1);
                    FrameBuild.UpdateAm(dr, dm.MixerList[key]);
                }
            }
        }
    }
}
