// Stand-in for Mono.Android's Android.Widget: the widgets and layouts the app uses, with plain working
// behaviour (text, checked state, progress, linear and frame layout, scrolling, popups, toasts).
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class TextView : View
    {
        private string text = "";

        public TextView(Context context)
            : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs)
            : this(context, attrs, 0)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            // As in View, a null attribute set throws here instead of being accepted as it is on
            // Android.
            LayoutAttributes a = attrs as LayoutAttributes;
            if (a.Get("text") != null)
            {
                text = a.Get("text");
            }
        }

        public string Text
        {
            get { return text; }
            set
            {
                string t = value ?? "";
                if (t != text)
                {
                    text = t;
                    RequestLayout();
                    Invalidate();
                }
            }
        }

        public GravityFlags Gravity { get; set; }

        internal bool SingleLine { get; private set; }

        public void SetSingleLine(bool singleLine)
        {
            SingleLine = singleLine;
            RequestLayout();
        }

        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>
        /// The keyboard's action key was pressed: the EditorAction handlers take it; with none,
        /// Done closes the keyboard.
        /// </summary>
        internal void OnEditorAction(ImeAction actionCode)
        {
            EventHandler<EditorActionEventArgs> h = EditorAction;
            if (h != null)
            {
                // Any handler keeps the keyboard up, because these args have no Handled flag; in
                // Xamarin, a handler that sets Handled to false lets the default Done action still
                // run.
                h(this, new EditorActionEventArgs(actionCode));
            }
            else
            {
                Phone.HideKeyboardCurrent();
            }
        }

        internal virtual int TextPaddingX
        {
            get { return 0; }
        }

        internal virtual int TextPaddingY
        {
            get { return 2; }
        }

        internal virtual int MinWidthPx
        {
            get { return 0; }
        }

        internal virtual int MinHeightPx
        {
            get { return 0; }
        }

        /// <summary>
        /// Text is taken as 8 px a character and 20 px a line.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            string[] lines = SingleLine ? new[] { text.Replace('\n', ' ') } : text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.Length);
            }
            int w = Math.Max(MinWidthPx, longest * 8 + 2 * TextPaddingX + PaddingLeft + PaddingRight);
            int h = Math.Max(MinHeightPx, lines.Length * 20 + 2 * TextPaddingY + PaddingTop + PaddingBottom);
            SetMeasuredDimension(ResolveSize(w, widthMeasureSpec), ResolveSize(h, heightMeasureSpec));
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(ImeAction actionId)
            {
                ActionId = actionId;
            }

            public ImeAction ActionId { get; private set; }
        }
    }

    /// <summary>
    /// A text box: a tap gives it the focus and shows the keyboard.
    /// </summary>
    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        internal override bool FocusableInTouchMode
        {
            get { return true; }
        }

        internal override int TextPaddingX
        {
            get { return 4; }
        }

        internal override int MinHeightPx
        {
            get { return 48; }
        }
    }

    public class Button : TextView
    {
        public Button(Context context)
            : base(context)
        {
            Clickable = true;
        }

        public Button(Context context, IAttributeSet attrs)
            : this(context, attrs, 0)
        {
        }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Clickable = true;
        }

        internal override int TextPaddingX
        {
            get { return 16; }
        }

        internal override int TextPaddingY
        {
            get { return 12; }
        }

        internal override int MinWidthPx
        {
            get { return 88; }
        }

        internal override int MinHeightPx
        {
            get { return 48; }
        }
    }

    /// <summary>
    /// A button with a checked state that a tap toggles before its click handlers run.
    /// </summary>
    public class CompoundButton : Button
    {
        private bool isChecked;
        private bool broadcasting;

        public CompoundButton(Context context)
            : base(context)
        {
        }

        public CompoundButton(Context context, IAttributeSet attrs)
            : this(context, attrs, 0)
        {
        }

        public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            LayoutAttributes a = attrs as LayoutAttributes;
            isChecked = a.Get("checked") == "true";
        }

        public bool Checked
        {
            get { return isChecked; }
            set { SetChecked(value); }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>
        /// A change made by a CheckedChange handler while the event is being raised is kept
        /// but not raised again.
        /// </summary>
        internal virtual void SetChecked(bool value)
        {
            if (isChecked == value)
            {
                return;
            }
            isChecked = value;
            Invalidate();
            if (broadcasting)
            {
                return;
            }
            broadcasting = true;
            try
            {
                EventHandler<CheckedChangeEventArgs> h = CheckedChange;
                if (h != null)
                {
                    h(this, new CheckedChangeEventArgs());
                }
            }
            finally
            {
                broadcasting = false;
            }
        }

        internal override bool PerformClick()
        {
            SetChecked(!isChecked);
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
        }
    }

    /// <summary>
    /// Shows TextOn or TextOff as its text whenever its checked state is set.
    /// </summary>
    public class ToggleButton : CompoundButton
    {
        /// <summary>
        /// This constructor never syncs the text, so Text stays "" until Checked changes, where
        /// Android's ToggleButton shows its off text from the start.
        /// </summary>
        public ToggleButton(Context context)
            : base(context)
        {
        }

        public ToggleButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            LayoutAttributes a = attrs as LayoutAttributes;
            // A missing textOn or textOff leaves the property null, which the Text setter turns
            // into "", while Android falls back to its default on and off strings.
            TextOn = a.Get("textOn");
            TextOff = a.Get("textOff");
            SyncTextState();
        }

        public string TextOn { get; set; }

        public string TextOff { get; set; }

        internal override void SetChecked(bool value)
        {
            base.SetChecked(value);
            SyncTextState();
        }

        private void SyncTextState()
        {
            if (Checked)
            {
                Text = TextOn;
            }
            else
            {
                Text = TextOff;
            }
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public void SetImageResource(int resId)
        {
            // The resource id is ignored and the view keeps its 48 px square whatever the image,
            // where Android measures the drawable that the id names.
            RequestLayout();
            Invalidate();
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int w = 48;
            int h = 48;
            SetMeasuredDimension(ResolveSize(w, widthMeasureSpec), ResolveSize(h, heightMeasureSpec));
        }
    }

    /// <summary>
    /// A horizontal track from 0 to Max with a 32 x 32 px thumb centred on the progress point.
    /// The draw pass records where the track lies in the view (after any canvas rotation), so
    /// the phone can drag the thumb along it.
    /// </summary>
    public class SeekBar : View
    {
        internal const int ThumbSize = 32;

        private int max = 100;
        private int progress;
        private Drawable thumb;
        private int trackLength;
        private int trackThickness;
        private PointF trackStart;
        private PointF trackEnd;

        public SeekBar(Context context)
            : base(context)
        {
            SetThumb(new Drawable(ThumbSize, ThumbSize));
        }

        public SeekBar(Context context, IAttributeSet attrs)
            : this(context, attrs, 0)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs, int defStyleAttr)
            : this(context, attrs, defStyleAttr, 0)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            SetThumb(new Drawable(ThumbSize, ThumbSize));
        }

        /// <summary>
        /// Both arguments are ignored: the view is built fresh on the application context with a
        /// new thumb and wraps no Java object, as Xamarin's handle constructor would.
        /// </summary>
        protected SeekBar(IntPtr javaReference, JniHandleOwnership transfer)
            : base(Application.Context)
        {
            SetThumb(new Drawable(ThumbSize, ThumbSize));
        }

        /// <summary>
        /// The args carry nothing, unlike Xamarin's, which give the SeekBar, its Progress and
        /// FromUser; handlers here can read Progress from the sender.
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        /// <summary>
        /// A new Max pulls Progress into range and reports the progress again.
        /// </summary>
        public int Max
        {
            get { return max; }
            set
            {
                int m = Math.Max(0, value);
                if (m == max)
                {
                    return;
                }
                max = m;
                if (progress > max)
                {
                    progress = max;
                }
                RefreshProgress();
            }
        }

        public int Progress
        {
            get { return progress; }
            set { SetProgress(value); }
        }

        private void SetProgress(int value)
        {
            int p = Math.Max(0, Math.Min(max, value));
            if (p == progress)
            {
                return;
            }
            progress = p;
            RefreshProgress();
        }

        private void RefreshProgress()
        {
            UpdateThumbPos();
            Invalidate();
            EventHandler<ProgressChangedEventArgs> h = ProgressChanged;
            if (h != null)
            {
                h(this, new ProgressChangedEventArgs());
            }
        }

        public virtual void SetThumb(Drawable thumb)
        {
            this.thumb = thumb;
            UpdateThumbPos();
            Invalidate();
        }

        private void UpdateThumbPos()
        {
            if (thumb == null)
            {
                return;
            }
            int w = Math.Max(0, thumb.IntrinsicWidth);
            int h = Math.Max(0, thumb.IntrinsicHeight);
            float scale = max > 0 ? (float)progress / max : 0f;
            // The thumb centre runs from 0 to the full width with no allowance for padding or
            // thumb size, so at 0 and at Max half the thumb lies outside the view; Android's
            // AbsSeekBar insets the track by the padding and thumb offset.
            int centre = (int)(scale * trackLength + 0.5f);
            int top = (trackThickness - h) / 2;
            thumb.Bounds = new Rect(centre - w / 2, top, centre - w / 2 + w, top + h);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int th = thumb == null ? 0 : thumb.IntrinsicHeight;
            int w = 48 + PaddingLeft + PaddingRight;
            int h = Math.Max(48, th) + PaddingTop + PaddingBottom;
            SetMeasuredDimension(ResolveSize(w, widthMeasureSpec), ResolveSize(h, heightMeasureSpec));
        }

        /// <summary>
        /// The track runs along the width given here and the thumb sits across the height.
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            trackLength = w;
            trackThickness = h;
            UpdateThumbPos();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            trackStart = canvas.Map(0, trackThickness / 2f);
            trackEnd = canvas.Map(trackLength, trackThickness / 2f);
        }

        internal int ThumbWidth
        {
            get { return thumb == null ? 0 : Math.Max(0, thumb.IntrinsicWidth); }
        }

        /// <summary>
        /// The point of the track, in this view's coordinates, at the given fraction of its
        /// length, as the last draw placed the track; a view not drawn yet has it along its width.
        /// </summary>
        internal PointF TrackPoint(double fraction)
        {
            PointF a = trackStart;
            PointF b = trackEnd;
            if (a == null || b == null)
            {
                a = new PointF(0, Height / 2f);
                b = new PointF(Width, Height / 2f);
            }
            return new PointF((float)(a.X + (b.X - a.X) * fraction), (float)(a.Y + (b.Y - a.Y) * fraction));
        }

        internal float TrackLengthPx
        {
            get
            {
                PointF a = TrackPoint(0);
                PointF b = TrackPoint(1);
                return (float)Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
            }
        }

        public class ProgressChangedEventArgs : EventArgs
        {
        }
    }

    /// <summary>
    /// Lays its children one after another, across or down, sharing any room left over by weight.
    /// </summary>
    public class LinearLayout : ViewGroup
    {
        private bool vertical;

        public LinearLayout(Context context)
            : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs)
            : this(context, attrs, 0)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr)
            : this(context, attrs, defStyleAttr, 0)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            LayoutAttributes a = attrs as LayoutAttributes;
            vertical = a.Get("orientation") == "vertical";
        }

        internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            // Width is MatchParent whatever the orientation; Android's LinearLayout gives
            // WrapContent for both sides when it is horizontal.
            return new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(LayoutAttributes attrs)
        {
            // Margin attributes are not read here either, so margins come only from SetMargins in
            // code.
            return new LayoutParams(attrs.GetSize("layout_width"), attrs.GetSize("layout_height"), attrs.GetFloat("layout_weight", 0f));
        }

        private static float WeightOf(View child)
        {
            LayoutParams lp = child.LayoutParameters as LayoutParams;
            return lp == null ? 0f : lp.Weight;
        }

        private int MainOf(View v)
        {
            return vertical ? v.MeasuredHeight : v.MeasuredWidth;
        }

        private int CrossOf(View v)
        {
            return vertical ? v.MeasuredWidth : v.MeasuredHeight;
        }

        private static void Margins(View child, bool vertical, out int main, out int cross)
        {
            MarginLayoutParams m = child.LayoutParameters as MarginLayoutParams;
            if (m == null)
            {
                main = 0;
                cross = 0;
                return;
            }
            main = vertical ? m.TopMargin + m.BottomMargin : m.LeftMargin + m.RightMargin;
            cross = vertical ? m.LeftMargin + m.RightMargin : m.TopMargin + m.BottomMargin;
        }

        private void MeasureChildAxes(View child, int mainSpec, int crossSpec)
        {
            if (vertical)
            {
                child.Measure(crossSpec, mainSpec);
            }
            else
            {
                child.Measure(mainSpec, crossSpec);
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int mainSpec = vertical ? heightMeasureSpec : widthMeasureSpec;
            int crossSpec = vertical ? widthMeasureSpec : heightMeasureSpec;
            int mainMode = SpecMode(mainSpec);
            int crossMode = SpecMode(crossSpec);
            int mainPad = vertical ? PaddingTop + PaddingBottom : PaddingLeft + PaddingRight;
            int crossPad = vertical ? PaddingLeft + PaddingRight : PaddingTop + PaddingBottom;

            float totalWeight = 0f;
            int totalLength = 0;
            int maxCross = 0;
            bool skipped = false;
            bool matchCross = false;
            foreach (View child in Children)
            {
                if (child.Visibility == ViewStates.Gone)
                {
                    continue;
                }
                ViewGroup.LayoutParams lp = child.LayoutParameters;
                float weight = WeightOf(child);
                int mainDim = vertical ? lp.Height : lp.Width;
                int crossDim = vertical ? lp.Width : lp.Height;
                int mMain, mCross;
                Margins(child, vertical, out mMain, out mCross);
                totalWeight += weight;
                if (crossMode != Exactly && crossDim == ViewGroup.LayoutParams.MatchParent)
                {
                    matchCross = true;
                }
                if (mainMode == Exactly && mainDim == 0 && weight > 0)
                {
                    totalLength += mMain;
                    skipped = true;
                    continue;
                }
                int used = totalWeight == 0 ? totalLength : 0;
                int childMain = ChildMeasureSpec(mainSpec, mainPad + mMain + used, mainDim == 0 && weight > 0 ? ViewGroup.LayoutParams.WrapContent : mainDim);
                int childCross = ChildMeasureSpec(crossSpec, crossPad + mCross, crossDim);
                MeasureChildAxes(child, childMain, childCross);
                totalLength += MainOf(child) + mMain;
                maxCross = Math.Max(maxCross, CrossOf(child) + mCross);
            }
            totalLength += mainPad;
            int mainResult = ResolveSize(totalLength, mainSpec);
            int delta = mainResult - totalLength;
            if (totalWeight > 0 && (skipped || delta != 0))
            {
                float weightLeft = totalWeight;
                totalLength = 0;
                maxCross = 0;
                foreach (View child in Children)
                {
                    if (child.Visibility == ViewStates.Gone)
                    {
                        continue;
                    }
                    ViewGroup.LayoutParams lp = child.LayoutParameters;
                    float weight = WeightOf(child);
                    int mainDim = vertical ? lp.Height : lp.Width;
                    int crossDim = vertical ? lp.Width : lp.Height;
                    int mMain, mCross;
                    Margins(child, vertical, out mMain, out mCross);
                    if (weight > 0)
                    {
                        int share = (int)(weight * delta / weightLeft);
                        delta -= share;
                        weightLeft -= weight;
                        int size = mainMode == Exactly && mainDim == 0 ? share : MainOf(child) + share;
                        MeasureChildAxes(child, MakeMeasureSpec(Math.Max(0, size), Exactly), ChildMeasureSpec(crossSpec, crossPad + mCross, crossDim));
                    }
                    totalLength += MainOf(child) + mMain;
                    maxCross = Math.Max(maxCross, CrossOf(child) + mCross);
                }
                totalLength += mainPad;
                if (mainMode != Exactly)
                {
                    mainResult = ResolveSize(totalLength, mainSpec);
                }
            }
            int crossResult = ResolveSize(maxCross + crossPad, crossSpec);
            if (vertical)
            {
                SetMeasuredDimension(crossResult, mainResult);
            }
            else
            {
                SetMeasuredDimension(mainResult, crossResult);
            }
            if (matchCross)
            {
                foreach (View child in Children)
                {
                    ViewGroup.LayoutParams lp = child.LayoutParameters;
                    int crossDim = vertical ? lp.Width : lp.Height;
                    if (child.Visibility == ViewStates.Gone || crossDim != ViewGroup.LayoutParams.MatchParent)
                    {
                        continue;
                    }
                    int mMain, mCross;
                    Margins(child, vertical, out mMain, out mCross);
                    MeasureChildAxes(child, MakeMeasureSpec(MainOf(child), Exactly), MakeMeasureSpec(crossResult - crossPad - mCross, Exactly));
                }
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // No gravity is read: children always start at the top left padding corner, while
            // Android's LinearLayout applies gravity and layout_gravity.
            int x = PaddingLeft;
            int y = PaddingTop;
            foreach (View child in Children)
            {
                if (child.Visibility == ViewStates.Gone)
                {
                    continue;
                }
                MarginLayoutParams m = child.LayoutParameters as MarginLayoutParams;
                int ml = m == null ? 0 : m.LeftMargin;
                int mt = m == null ? 0 : m.TopMargin;
                int mr = m == null ? 0 : m.RightMargin;
                int mb = m == null ? 0 : m.BottomMargin;
                if (vertical)
                {
                    y += mt;
                    child.Layout(PaddingLeft + ml, y, PaddingLeft + ml + child.MeasuredWidth, y + child.MeasuredHeight);
                    y += child.MeasuredHeight + mb;
                }
                else
                {
                    x += ml;
                    child.Layout(x, PaddingTop + mt, x + child.MeasuredWidth, PaddingTop + mt + child.MeasuredHeight);
                    x += child.MeasuredWidth + mr;
                }
            }
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            internal LayoutParams(int width, int height)
                : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight)
                : base(width, height)
            {
                Weight = weight;
            }

            internal float Weight { get; private set; }
        }
    }

    /// <summary>
    /// Stacks its children at its top left corner, each over the ones before it.
    /// </summary>
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context)
            : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs)
            : this(context, attrs, 0)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr)
            : this(context, attrs, defStyleAttr, 0)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            StackMeasure(this, widthMeasureSpec, heightMeasureSpec, ScrollsHorizontally, ScrollsVertically);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            StackLayout(this);
        }

        internal virtual bool ScrollsHorizontally
        {
            get { return false; }
        }

        internal virtual bool ScrollsVertically
        {
            get { return false; }
        }

        internal static void StackMeasure(ViewGroup group, int widthSpec, int heightSpec, bool freeWidth, bool freeHeight)
        {
            int padW = group.PaddingLeft + group.PaddingRight;
            int padH = group.PaddingTop + group.PaddingBottom;
            int maxW = 0;
            int maxH = 0;
            bool matchNeeded = false;
            foreach (View child in group.Children)
            {
                if (child.Visibility == ViewStates.Gone)
                {
                    continue;
                }
                ViewGroup.LayoutParams lp = child.LayoutParameters;
                int mw, mh;
                MarginsOf(child, out mw, out mh);
                int cw = freeWidth ? MakeMeasureSpec(0, Unspecified) : ChildMeasureSpec(widthSpec, padW + mw, lp.Width);
                int ch = freeHeight ? MakeMeasureSpec(0, Unspecified) : ChildMeasureSpec(heightSpec, padH + mh, lp.Height);
                child.Measure(cw, ch);
                maxW = Math.Max(maxW, child.MeasuredWidth + mw);
                maxH = Math.Max(maxH, child.MeasuredHeight + mh);
                if ((SpecMode(widthSpec) != Exactly && lp.Width == ViewGroup.LayoutParams.MatchParent && !freeWidth)
                    || (SpecMode(heightSpec) != Exactly && lp.Height == ViewGroup.LayoutParams.MatchParent && !freeHeight))
                {
                    matchNeeded = true;
                }
            }
            int w = ResolveSize(maxW + padW, widthSpec);
            int h = ResolveSize(maxH + padH, heightSpec);
            group.SetMeasured(w, h);
            if (!matchNeeded)
            {
                return;
            }
            foreach (View child in group.Children)
            {
                if (child.Visibility == ViewStates.Gone)
                {
                    continue;
                }
                ViewGroup.LayoutParams lp = child.LayoutParameters;
                if (lp.Width != ViewGroup.LayoutParams.MatchParent && lp.Height != ViewGroup.LayoutParams.MatchParent)
                {
                    continue;
                }
                int mw, mh;
                MarginsOf(child, out mw, out mh);
                int cw = lp.Width == ViewGroup.LayoutParams.MatchParent && !freeWidth
                    ? MakeMeasureSpec(w - padW - mw, Exactly)
                    : MakeMeasureSpec(child.MeasuredWidth, Exactly);
                int ch = lp.Height == ViewGroup.LayoutParams.MatchParent && !freeHeight
                    ? MakeMeasureSpec(h - padH - mh, Exactly)
                    : MakeMeasureSpec(child.MeasuredHeight, Exactly);
                child.Measure(cw, ch);
            }
        }

        internal static void StackLayout(ViewGroup group)
        {
            foreach (View child in group.Children)
            {
                if (child.Visibility == ViewStates.Gone)
                {
                    continue;
                }
                MarginLayoutParams m = child.LayoutParameters as MarginLayoutParams;
                int x = group.PaddingLeft + (m == null ? 0 : m.LeftMargin);
                int y = group.PaddingTop + (m == null ? 0 : m.TopMargin);
                child.Layout(x, y, x + child.MeasuredWidth, y + child.MeasuredHeight);
            }
        }

        private static void MarginsOf(View child, out int w, out int h)
        {
            MarginLayoutParams m = child.LayoutParameters as MarginLayoutParams;
            w = m == null ? 0 : m.LeftMargin + m.RightMargin;
            h = m == null ? 0 : m.TopMargin + m.BottomMargin;
        }
    }

    /// <summary>
    /// Places its children like a frame: each at its top left corner (no relative rules are read).
    /// </summary>
    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs)
            : base(context, attrs, 0, 0)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            FrameLayout.StackMeasure(this, widthMeasureSpec, heightMeasureSpec, false, false);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            FrameLayout.StackLayout(this);
        }
    }

    /// <summary>
    /// A frame whose child may be taller than it; ScrollY says how far it is scrolled down.
    /// </summary>
    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        internal override bool ScrollsVertically
        {
            get { return true; }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            // GetChildAt(0) throws when the scroll view has no child, where Android's ScrollView
            // skips this clamp when it has no children; the same holds for HorizontalScrollView
            // below.
            View child = GetChildAt(0);
            int range = Math.Max(0, child.Height - (Height - PaddingTop - PaddingBottom));
            scrollY = Math.Max(0, Math.Min(scrollY, range));
        }
    }

    /// <summary>
    /// A frame whose child may be wider than it; ScrollX says how far it is scrolled across.
    /// </summary>
    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        internal override bool ScrollsHorizontally
        {
            get { return true; }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            View child = GetChildAt(0);
            int range = Math.Max(0, child.Width - (Width - PaddingLeft - PaddingRight));
            scrollX = Math.Max(0, Math.Min(scrollX, range));
        }
    }

    /// <summary>
    /// A small window shown over the activity until dismissed.
    /// </summary>
    public class PopupWindow
    {
        internal View anchor;
        internal Window window;

        public PopupWindow(View contentView, int width, int height, bool focusable)
        {
            // The focusable argument is ignored, and OutsideTouchable and Touchable are only
            // stored; Android uses them to decide whether the popup takes keys and touches.
            ContentView = contentView;
            Width = width;
            Height = height;
        }

        internal View ContentView { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public bool OutsideTouchable { get; set; }

        public bool Touchable { get; set; }

        internal bool IsShowing
        {
            get { return window != null; }
        }

        /// <summary>
        /// The drawable is dropped; Android's PopupWindow uses it as the popup's background.
        /// </summary>
        public void SetBackgroundDrawable(Drawable background)
        {
        }

        public void ShowAsDropDown(View anchor, int xoff, int yoff)
        {
            if (IsShowing)
            {
                return;
            }
            // The offsets are dropped and only the anchor is kept; Android places the popup below
            // the anchor, shifted by xoff and yoff.
            this.anchor = anchor;
            window = new Window(ContentView.Context);
            window.Content.AddView(ContentView, new ViewGroup.LayoutParams(Width, Height));
            Phone.ShowPopupCurrent(this);
        }

        public void Dismiss()
        {
            if (!IsShowing)
            {
                return;
            }
            window.Content.RemoveView(ContentView);
            window = null;
            Phone.DismissPopupCurrent(this);
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    /// <summary>
    /// A short message: showing it prints "toast: text".
    /// </summary>
    public class Toast
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            // The context and duration are ignored, and Show only prints the text, while Android
            // shows the message on screen for a short or long time.
            return new Toast(text);
        }

        public void Show()
        {
            Phone.PrintCurrent("toast: " + text);
        }
    }
}
