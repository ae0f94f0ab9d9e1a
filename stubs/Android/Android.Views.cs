// Stand-in for Mono.Android's Android.Views (View, ViewGroup, MotionEvent, Window, ...): a plain view
// tree with measure, layout, draw (drawing draws nothing) and touch dispatch, run by the stand-in phone.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 1,
        CenterVertical = 16
    }

    [Flags]
    public enum SystemUiFlags
    {
        HideNavigation = 0x2,
        Fullscreen = 0x4,
        LayoutStable = 0x100,
        LayoutHideNavigation = 0x200,
        LayoutFullscreen = 0x400,
        ImmersiveSticky = 0x1000
    }

    [Flags]
    public enum StatusBarVisibility
    {
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2
    }

    /// <summary>
    /// One touch event; X and Y are relative to the view it is delivered to.
    /// </summary>
    public class MotionEvent
    {
        private float x;
        private float y;

        internal MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            this.x = x;
            this.y = y;
        }

        public MotionEventActions Action { get; private set; }

        public float GetX()
        {
            return x;
        }

        public float GetY()
        {
            return y;
        }

        internal MotionEvent Offset(float dx, float dy)
        {
            return new MotionEvent(Action, x + dx, y + dy);
        }
    }

    /// <summary>
    /// The parent of a view in the tree.
    /// </summary>
    public interface IViewParent
    {
    }

    public class View
    {
        internal const int ModeShift = 30;
        internal const int ModeMask = 3 << ModeShift;
        internal const int Unspecified = 0;
        internal const int Exactly = 1 << ModeShift;
        internal const int AtMost = 2 << ModeShift;

        internal int id;
        internal int scrollX;
        internal int scrollY;
        internal int left, top, right, bottom;
        internal ViewGroup parent;
        internal Window window;

        private ViewStates visibility = ViewStates.Visible;
        private bool enabled = true;
        private bool clickable;
        private bool pressed;
        private ViewGroup.LayoutParams layoutParams;
        private int measuredWidth, measuredHeight;
        private int paddingLeft, paddingTop, paddingRight, paddingBottom;
        private Drawable background;
        private EventHandler click;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs)
            : this(context, attrs, 0)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr)
            : this(context, attrs, defStyleAttr, 0)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
        {
            Context = context;
            LayoutAttributes a = attrs as LayoutAttributes;
            // The attributes are cast and read with no null check, so a null attribute set throws
            // NullReferenceException here, while Android's View accepts null attrs.
            id = a.GetId("id");
            string tag = a.Get("tag");
            if (tag != null)
            {
                Tag = tag;
            }
            string vis = a.Get("visibility");
            // Only "gone" is read; "invisible" or any other value leaves the view Visible, whereas
            // Android's inflater also applies android:visibility="invisible".
            if (vis == "gone")
            {
                visibility = ViewStates.Gone;
            }
        }

        public Context Context { get; private set; }

        public Resources Resources
        {
            get { return Context.Resources; }
        }

        public IViewParent Parent
        {
            get { return parent; }
        }

        public object Tag { get; set; }

        public ViewStates Visibility
        {
            get { return visibility; }
            set
            {
                if (visibility != value)
                {
                    visibility = value;
                    RequestLayout();
                }
            }
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                Invalidate();
            }
        }

        public bool Clickable
        {
            get { return clickable; }
            set { clickable = value; }
        }

        public Drawable Background
        {
            get { return background; }
            set
            {
                background = value;
                Invalidate();
            }
        }

        /// <summary>
        /// In this stub the value is only stored; on Android, setting these flags also shows or
        /// hides the status and navigation bars.
        /// </summary>
        public StatusBarVisibility SystemUiVisibility { get; set; }

        public ViewGroup.LayoutParams LayoutParameters
        {
            get { return layoutParams; }
            set
            {
                layoutParams = value;
                RequestLayout();
            }
        }

        public int Width
        {
            get { return right - left; }
        }

        public int Height
        {
            get { return bottom - top; }
        }

        public int MeasuredWidth
        {
            get { return measuredWidth; }
        }

        public int MeasuredHeight
        {
            get { return measuredHeight; }
        }

        public int PaddingLeft
        {
            get { return paddingLeft; }
        }

        public int PaddingRight
        {
            get { return paddingRight; }
        }

        internal int PaddingTop
        {
            get { return paddingTop; }
        }

        internal int PaddingBottom
        {
            get { return paddingBottom; }
        }

        /// <summary>
        /// Adding a handler makes the view clickable, as setting a click listener does.
        /// </summary>
        public event EventHandler Click
        {
            add
            {
                clickable = true;
                click += value;
            }
            remove
            {
                click -= value;
            }
        }

        /// <summary>
        /// The event args here carry nothing, while Xamarin's View.FocusChangeEventArgs reports
        /// HasFocus.
        /// </summary>
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            paddingLeft = left;
            paddingTop = top;
            paddingRight = right;
            paddingBottom = bottom;
            RequestLayout();
        }

        public View FindViewById(int id)
        {
            return FindViewTraversal(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewTraversal(id);
        }

        internal virtual View FindViewTraversal(int id)
        {
            return this.id == id ? this : null;
        }

        public void Invalidate()
        {
            Phone.InvalidateCurrent();
        }

        internal void RequestLayout()
        {
            Phone.RequestLayoutCurrent();
        }

        // ---- focus ----

        /// <summary>
        /// True when this view or one inside it holds the focus of its window.
        /// </summary>
        public bool HasFocus
        {
            get
            {
                Window w = RootWindow;
                if (w == null || w.focused == null)
                {
                    return false;
                }
                for (View v = w.focused; v != null; v = v.parent)
                {
                    if (v == this)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal bool IsFocused
        {
            get
            {
                Window w = RootWindow;
                return w != null && w.focused == this;
            }
        }

        internal virtual bool FocusableInTouchMode
        {
            get { return false; }
        }

        /// <summary>
        /// Any view in a window takes the focus here, with no check that it is focusable, visible
        /// or enabled; Android's requestFocus returns false for a view that is not focusable.
        /// </summary>
        internal bool RequestFocus()
        {
            Window w = RootWindow;
            if (w == null || w.focused == this)
            {
                return w != null;
            }
            View old = w.focused;
            w.focused = this;
            if (old != null)
            {
                old.OnFocusChanged();
            }
            OnFocusChanged();
            return true;
        }

        public void ClearFocus()
        {
            Window w = RootWindow;
            if (w != null && w.focused == this)
            {
                w.focused = null;
                OnFocusChanged();
            }
        }

        internal virtual void OnFocusChanged()
        {
            Invalidate();
            EventHandler<FocusChangeEventArgs> h = FocusChange;
            if (h != null)
            {
                h(this, new FocusChangeEventArgs());
            }
        }

        /// <summary>
        /// The token of the window the view is in, or null when it is in none.
        /// </summary>
        public Android.OS.IBinder WindowToken
        {
            get { return RootWindow; }
        }

        internal Window RootWindow
        {
            get
            {
                View v = this;
                while (v.parent != null)
                {
                    v = v.parent;
                }
                return v.window;
            }
        }

        // ---- geometry ----

        public void GetLocationInWindow(int[] location)
        {
            int x = left;
            int y = top;
            for (ViewGroup p = parent; p != null; p = p.parent)
            {
                x += p.left - p.scrollX;
                y += p.top - p.scrollY;
            }
            location[0] = x;
            location[1] = y;
        }

        // ---- measure and layout ----

        internal static int MakeMeasureSpec(int size, int mode)
        {
            return (Math.Max(0, size) & ~ModeMask) | mode;
        }

        internal static int SpecMode(int spec)
        {
            return spec & ModeMask;
        }

        internal static int SpecSize(int spec)
        {
            return spec & ~ModeMask;
        }

        internal static int ResolveSize(int size, int spec)
        {
            switch (SpecMode(spec))
            {
                case Exactly:
                    return SpecSize(spec);
                case AtMost:
                    return Math.Min(size, SpecSize(spec));
                default:
                    return size;
            }
        }

        internal void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        /// <summary>
        /// A plain view takes the room it is offered; with no limit it takes a 48 px square, the
        /// size of a touch target.
        /// </summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // With an Unspecified spec this gives 48, where Android's getDefaultSize gives the
            // suggested minimum size, which is 0 for a view with no background and no minimum set.
            SetMeasuredDimension(DefaultSize(48, widthMeasureSpec), DefaultSize(48, heightMeasureSpec));
        }

        internal void SetMeasured(int measuredWidth, int measuredHeight)
        {
            SetMeasuredDimension(measuredWidth, measuredHeight);
        }

        internal static int DefaultSize(int size, int spec)
        {
            return SpecMode(spec) == Unspecified ? size : SpecSize(spec);
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            this.measuredWidth = measuredWidth;
            this.measuredHeight = measuredHeight;
        }

        /// <summary>
        /// OnLayout runs on every call here, changed or not; Android calls onLayout only when the
        /// bounds changed or a layout was requested.
        /// </summary>
        internal void Layout(int l, int t, int r, int b)
        {
            int oldW = Width;
            int oldH = Height;
            bool changed = l != left || t != top || r != right || b != bottom;
            left = l;
            top = t;
            right = r;
            bottom = b;
            if (oldW != Width || oldH != Height)
            {
                OnSizeChanged(Width, Height, oldW, oldH);
            }
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        // ---- draw ----

        /// <summary>
        /// Each view draws on its own canvas in its own coordinates; nothing is painted.
        /// </summary>
        internal virtual void Draw()
        {
            if (visibility != ViewStates.Visible)
            {
                return;
            }
            OnDraw(new Canvas());
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        // ---- touch ----

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            return OnTouchEvent(e);
        }

        /// <summary>
        /// A clickable view takes the touch; lifting the finger inside it clicks it when enabled.
        /// A focusable-in-touch-mode view (an edit text) takes the focus on its first tap instead.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            bool takesTouch = clickable || FocusableInTouchMode;
            if (!takesTouch)
            {
                return false;
            }
            if (!enabled)
            {
                pressed = false;
                return true;
            }
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    pressed = true;
                    break;
                case MotionEventActions.Move:
                    if (!PointInView(e.GetX(), e.GetY()))
                    {
                        pressed = false;
                    }
                    break;
                case MotionEventActions.Up:
                    if (pressed)
                    {
                        pressed = false;
                        bool focusTaken = false;
                        if (FocusableInTouchMode && !IsFocused)
                        {
                            focusTaken = RequestFocus();
                            Phone.ShowKeyboardCurrent();
                        }
                        if (!focusTaken && clickable)
                        {
                            PerformClick();
                        }
                    }
                    break;
            }
            return true;
        }

        internal bool PointInView(float x, float y)
        {
            return x >= 0 && y >= 0 && x < Width && y < Height;
        }

        internal virtual bool PerformClick()
        {
            EventHandler h = click;
            if (h != null)
            {
                h(this, EventArgs.Empty);
                return true;
            }
            return false;
        }

        public class FocusChangeEventArgs : EventArgs
        {
        }
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();
        private View touchTarget;

        public ViewGroup(Context context)
            : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        public int ChildCount
        {
            get { return children.Count; }
        }

        public View GetChildAt(int index)
        {
            // An index out of range throws ArgumentOutOfRangeException from the list, while
            // Android's getChildAt returns null.
            return children[index];
        }

        public void AddView(View child)
        {
            AddView(child, child.LayoutParameters ?? GenerateDefaultLayoutParams());
        }

        internal void AddView(View child, LayoutParams lp)
        {
            if (child.parent != null)
            {
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            child.LayoutParameters = lp;
            child.parent = this;
            children.Add(child);
            RequestLayout();
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child))
            {
                DetachChild(child);
            }
        }

        public void RemoveAllViews()
        {
            View[] all = children.ToArray();
            children.Clear();
            foreach (View child in all)
            {
                DetachChild(child);
            }
        }

        private void DetachChild(View child)
        {
            Window w = RootWindow;
            if (w != null && w.focused != null && child.HasFocus)
            {
                w.focused.ClearFocus();
            }
            if (touchTarget == child)
            {
                touchTarget = null;
            }
            child.parent = null;
            RequestLayout();
        }

        internal IList<View> Children
        {
            get { return children; }
        }

        /// <summary>
        /// No stand-in group steals touches from its children.
        /// </summary>
        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
        }

        internal override View FindViewTraversal(int id)
        {
            if (this.id == id)
            {
                return this;
            }
            foreach (View child in children)
            {
                View found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        internal virtual LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        internal virtual LayoutParams GenerateLayoutParams(LayoutAttributes attrs)
        {
            // Only layout_width and layout_height are read, so margins from layout attributes stay
            // 0; Android's MarginLayoutParams also reads the layout_margin attributes.
            return new MarginLayoutParams(attrs.GetSize("layout_width"), attrs.GetSize("layout_height"));
        }

        /// <summary>
        /// The size spec of a child from this group's spec, the room already used and the size
        /// the child asks for (exact, match parent or wrap content).
        /// </summary>
        internal static int ChildMeasureSpec(int spec, int padding, int childDimension)
        {
            int specMode = SpecMode(spec);
            int size = Math.Max(0, SpecSize(spec) - padding);
            if (childDimension >= 0)
            {
                return MakeMeasureSpec(childDimension, Exactly);
            }
            switch (specMode)
            {
                case Exactly:
                    return MakeMeasureSpec(size, childDimension == LayoutParams.MatchParent ? Exactly : AtMost);
                case AtMost:
                    return MakeMeasureSpec(size, AtMost);
                default:
                    return MakeMeasureSpec(0, Unspecified);
            }
        }

        internal override void Draw()
        {
            if (Visibility != ViewStates.Visible)
            {
                return;
            }
            base.Draw();
            foreach (View child in children.ToArray())
            {
                child.Draw();
            }
        }

        /// <summary>
        /// A touch down goes to the topmost visible child under the finger that takes it; the
        /// rest of the gesture follows it there. Untaken touches come to the group itself.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                touchTarget = null;
                float x = e.GetX() + scrollX;
                float y = e.GetY() + scrollY;
                for (int i = children.Count - 1; i >= 0; i--)
                {
                    View child = children[i];
                    if (child.Visibility != ViewStates.Visible)
                    {
                        continue;
                    }
                    if (x < child.left || x >= child.right || y < child.top || y >= child.bottom)
                    {
                        continue;
                    }
                    if (child.DispatchTouchEvent(e.Offset(scrollX - child.left, scrollY - child.top)))
                    {
                        touchTarget = child;
                        return true;
                    }
                }
                return OnTouchEvent(e);
            }
            View target = touchTarget;
            if (e.Action == MotionEventActions.Up)
            {
                touchTarget = null;
            }
            if (target != null)
            {
                return target.DispatchTouchEvent(e.Offset(scrollX - target.left, scrollY - target.top));
            }
            return OnTouchEvent(e);
        }

        public class LayoutParams
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            internal MarginLayoutParams(int width, int height)
                : base(width, height)
            {
            }

            internal int LeftMargin { get; private set; }

            internal int TopMargin { get; private set; }

            internal int RightMargin { get; private set; }

            internal int BottomMargin { get; private set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    /// <summary>
    /// The window of an activity, dialog or popup: a frame holding the content, and the view of
    /// that window that has the focus.
    /// </summary>
    public class Window : Android.OS.IBinder
    {
        internal View focused;

        internal Window(Context context)
        {
            Widget.FrameLayout decor = new Widget.FrameLayout(context);
            decor.window = this;
            DecorView = decor;
        }

        public View DecorView { get; private set; }

        internal Widget.FrameLayout Content
        {
            // The decor view itself is the content frame here; in Android the content frame
            // (android.R.id.content) is a view inside the decor view.
            get { return (Widget.FrameLayout)DecorView; }
        }

        internal bool SuperDispatchTouchEvent(MotionEvent e)
        {
            return DecorView.DispatchTouchEvent(e);
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>
    /// The phone's screen: 1280 x 800 pixels, landscape, density 1.
    /// </summary>
    public class Display
    {
        internal const int ScreenWidth = 1280;
        internal const int ScreenHeight = 800;

        internal Display()
        {
        }

        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = ScreenWidth;
            outMetrics.HeightPixels = ScreenHeight;
            outMetrics.Density = 1f;
        }
    }

    internal sealed class WindowManager : IWindowManager
    {
        public Display DefaultDisplay
        {
            get { return new Display(); }
        }
    }

    public class GestureDetector
    {
        /// <summary>
        /// Both arguments are ignored and the class has no touch method, so the listener is never
        /// called, unlike Android's GestureDetector, which reports gestures from the touches passed
        /// to it.
        /// </summary>
        public GestureDetector(Context context, IOnGestureListener listener)
        {
        }

        public interface IOnGestureListener
        {
        }

        public class SimpleOnGestureListener : IOnGestureListener
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Done = 6
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0
    }

    /// <summary>
    /// The soft keyboard: shown when an edit text takes the focus from a tap or typing.
    /// </summary>
    public class InputMethodManager
    {
        internal InputMethodManager()
        {
        }

        public bool IsActive
        {
            get { return Phone.KeyboardShownCurrent; }
        }

        /// <summary>
        /// Hides the keyboard for a view's window; false when it was not shown.
        /// </summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            // Any non-null token hides the keyboard here and the flags are ignored; Android's
            // method acts only when the token belongs to the window of the view the input method
            // is serving.
            bool shown = windowToken != null && Phone.KeyboardShownCurrent;
            if (shown)
            {
                Phone.HideKeyboardCurrent();
            }
            return shown;
        }
    }
}
