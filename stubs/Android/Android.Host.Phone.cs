// Part of the stand-in phone (no Android counterpart): the phone that runs the app. It installs the
// app, runs its main thread (posted work and the host's commands in order, each command followed by
// a layout pass), keeps the activity stack, dialogs and popups, and carries out the typed commands
// tap, drag, type, back, wait, screen and quit.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android.Host
{
    /// <summary>
    /// The phone: Start installs and launches the app, Run carries out one typed command and
    /// returns its reply, Stop ends the app. Toasts, activity starts and finishes, exit and a
    /// crash are printed to the output as they happen.
    /// </summary>
    public sealed class Phone
    {
        private const int Width = Display.ScreenWidth;
        private const int Height = Display.ScreenHeight;
        private static readonly TimeSpan CommandTimeout = TimeSpan.FromSeconds(60);
        private static volatile Phone current;

        private readonly TextWriter output;
        private readonly BlockingCollection<Work> queue = new BlockingCollection<Work>();
        private readonly List<Activity> activities = new List<Activity>();
        private readonly List<Dialog> dialogs = new List<Dialog>();
        private readonly List<PopupWindow> popups = new List<PopupWindow>();
        private readonly List<Receiver> receivers = new List<Receiver>();
        private Thread mainThread;
        private volatile bool running;
        private volatile bool keyboardShown;
        private bool layoutRequested;
        private bool drawRequested;
        private bool inTraversal;
        private bool layoutRequestedInPass;

        public Phone(TextWriter output)
        {
            this.output = TextWriter.Synchronized(output);
        }

        internal static Phone Current
        {
            get { return current; }
        }

        public bool IsRunning
        {
            get { return running; }
        }

        // ---- start, run, stop ----

        /// <summary>
        /// Installs the app from its assembly (its folder holds Assets, Resources and
        /// Properties/AndroidManifest.xml), puts its files and external storage in dataDir,
        /// starts the main thread and launches the activity marked MainLauncher = true.
        /// </summary>
        public void Start(string assemblyPath, string dataDir)
        {
            string path = System.IO.Path.GetFullPath(assemblyPath);
            string data = System.IO.Path.GetFullPath(dataDir);
            Directory.CreateDirectory(data);
            Assembly app = LoadApp(path);
            AppPackage.Install(app, System.IO.Path.GetDirectoryName(path), data);
            Type launcher = app.GetTypes().FirstOrDefault(t =>
                typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(a => a.MainLauncher));
            if (launcher == null)
            {
                throw new InvalidOperationException("No activity with [Activity(MainLauncher = true)] in " + path);
            }
            current = this;
            running = true;
            mainThread = new Thread(Loop) { IsBackground = true, Name = "main" };
            mainThread.Start();
            Invoke(() =>
            {
                Launch(new Intent(Application.Context, launcher));
                return "";
            });
        }

        /// <summary>
        /// Carries out one command line and returns its reply ("" when it has none):
        /// tap V, drag V VALUE, type V TEXT, back, wait MS, screen, quit.
        /// </summary>
        public string Run(string command)
        {
            string line = (command ?? "").Trim();
            if (line.Length == 0)
            {
                return "";
            }
            if (!running)
            {
                return "error: the phone is not running";
            }
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "wait":
                    int ms;
                    if (!int.TryParse(rest, NumberStyles.Integer, CultureInfo.InvariantCulture, out ms) || ms < 0)
                    {
                        return "error: wait needs a number of milliseconds";
                    }
                    Thread.Sleep(ms);
                    return Invoke(() => "");
                case "quit":
                    Stop();
                    return "";
                default:
                    return Invoke(() => Execute(verb, rest));
            }
        }

        /// <summary>
        /// Finishes the activities that are left (each is destroyed) and stops the main thread.
        /// </summary>
        public void Stop()
        {
            if (running)
            {
                Invoke(() =>
                {
                    DestroyAll();
                    running = false;
                    return "";
                });
            }
            running = false;
            queue.CompleteAdding();
            mainThread.Join(CommandTimeout);
            if (current == this)
            {
                current = null;
            }
        }

        private static Assembly LoadApp(string path)
        {
            string name = AssemblyName.GetAssemblyName(path).Name;
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            if (loaded != null)
            {
                return loaded;
            }
            AssemblyDependencyResolver resolver = new AssemblyDependencyResolver(path);
            AssemblyLoadContext.Default.Resolving += (context, an) =>
            {
                string p = resolver.ResolveAssemblyToPath(an);
                return p == null ? null : context.LoadFromAssemblyPath(p);
            };
            return AssemblyLoadContext.Default.LoadFromAssemblyPath(path);
        }

        // ---- the main thread ----

        private sealed class Work
        {
            internal Action Action;
            internal Func<string> Command;
            internal TaskCompletionSource<string> Done;
        }

        internal bool Post(Action action)
        {
            if (!running)
            {
                return false;
            }
            try
            {
                queue.Add(new Work { Action = action });
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        private string Invoke(Func<string> command)
        {
            Work w = new Work { Command = command, Done = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously) };
            try
            {
                queue.Add(w);
            }
            catch (InvalidOperationException)
            {
                return "error: the phone is not running";
            }
            if (!w.Done.Task.Wait(CommandTimeout))
            {
                return "error: the main thread did not finish the command in " + CommandTimeout.TotalSeconds + " s";
            }
            return w.Done.Task.Result;
        }

        /// <summary>
        /// Runs posted work and commands one at a time. A command is followed by a layout and
        /// draw pass; posted work by one when nothing else is waiting and something changed.
        /// </summary>
        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
            foreach (Work w in queue.GetConsumingEnumerable())
            {
                if (!running)
                {
                    if (w.Done != null)
                    {
                        w.Done.TrySetResult("error: the phone is not running");
                    }
                    continue;
                }
                string result = "";
                try
                {
                    if (w.Command != null)
                    {
                        result = w.Command();
                    }
                    else
                    {
                        w.Action();
                    }
                    if (running && (w.Command != null || queue.Count == 0))
                    {
                        Traverse(w.Command != null);
                    }
                }
                catch (Exception e)
                {
                    Crash(e);
                }
                if (w.Done != null)
                {
                    w.Done.TrySetResult(result ?? "");
                }
            }
        }

        /// <summary>
        /// The main thread's synchronization context: work sent to it (BackgroundWorker
        /// completions, await continuations) runs on the main thread, after what is queued.
        /// </summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly Phone phone;

            internal MainThreadContext(Phone phone)
            {
                this.phone = phone;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                phone.Post(() => d(state));
            }
        }

        /// <summary>
        /// An exception on the main thread ends the app after the UnhandledExceptionRaiser
        /// handlers have seen it.
        /// </summary>
        private void Crash(Exception e)
        {
            try
            {
                AndroidEnvironment.RaiseUnhandled(e);
            }
            catch (Exception inHandler)
            {
                Print("crash: " + inHandler);
            }
            Print("crash: " + e);
            running = false;
            queue.CompleteAdding();
        }

        private void Print(string line)
        {
            output.WriteLine(line);
            output.Flush();
        }

        // ---- activities ----

        private void Launch(Intent intent)
        {
            Type type = intent.ComponentType;
            Activity activity;
            try
            {
                activity = (Activity)Activator.CreateInstance(type);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            activity.Intent = intent;
            activities.Add(activity);
            Print("start: " + type.Name);
            activity.PerformCreate();
            activity.PerformResume();
        }

        private void Finish(Activity activity)
        {
            if (activity.finishing)
            {
                return;
            }
            activity.finishing = true;
            Post(() => Destroy(activity, true));
        }

        /// <summary>
        /// The activity below a finishing top activity resumes before the finishing one is
        /// destroyed.
        /// </summary>
        private void Destroy(Activity activity, bool resumeBelow)
        {
            if (activity.destroyed)
            {
                return;
            }
            activity.destroyed = true;
            activity.finishing = true;
            bool wasTop = activities.LastOrDefault() == activity;
            activities.Remove(activity);
            foreach (Dialog d in dialogs.Where(d => d.owner == activity).ToList())
            {
                dialogs.Remove(d);
            }
            foreach (PopupWindow p in popups.Where(p => p.anchor.Context == activity).ToList())
            {
                p.Dismiss();
            }
            RequestLayout();
            if (resumeBelow && wasTop && activities.Count > 0 && running)
            {
                activities[activities.Count - 1].PerformResume();
            }
            Print("finish: " + activity.GetType().Name);
            activity.PerformDestroy();
        }

        private void DestroyAll()
        {
            for (int i = activities.Count - 1; i >= 0; i--)
            {
                if (i < activities.Count)
                {
                    Destroy(activities[i], false);
                }
            }
        }

        private void Exit(int status)
        {
            if (!running)
            {
                return;
            }
            Print("exit: " + status);
            running = false;
            DestroyAll();
            queue.CompleteAdding();
        }

        private void Back()
        {
            PopupWindow popup = popups.LastOrDefault();
            if (popup != null)
            {
                popup.Dismiss();
                return;
            }
            Dialog dialog = TopDialog();
            // In this stub a back press is dropped while the top activity shows a dialog. On
            // Android it cancels a cancelable dialog, and a Dialog is cancelable by default.
            if (dialog != null)
            {
                return;
            }
            Activity top = activities.LastOrDefault();
            if (top != null)
            {
                top.OnBackPressed();
            }
        }

        // ---- windows ----

        private Dialog TopDialog()
        {
            Activity top = activities.LastOrDefault();
            return dialogs.LastOrDefault(d => d.owner == top);
        }

        private sealed class Shown
        {
            internal string Kind;
            internal Window Window;
            internal Activity Activity;
            internal Dialog Dialog;
            internal PopupWindow Popup;
        }

        /// <summary>
        /// The windows on screen, bottom first: the top activity, its dialogs, the popups.
        /// </summary>
        private List<Shown> Windows()
        {
            List<Shown> list = new List<Shown>();
            Activity top = activities.LastOrDefault();
            if (top != null)
            {
                list.Add(new Shown { Kind = "activity", Window = top.Window, Activity = top });
            }
            foreach (Dialog d in dialogs.Where(d => d.owner == top))
            {
                list.Add(new Shown { Kind = "dialog", Window = d.window, Dialog = d });
            }
            foreach (PopupWindow p in popups)
            {
                if (p.window != null)
                {
                    list.Add(new Shown { Kind = "popup", Window = p.window, Popup = p });
                }
            }
            return list;
        }

        private void RequestLayout()
        {
            if (inTraversal)
            {
                layoutRequestedInPass = true;
            }
            else
            {
                layoutRequested = true;
            }
        }

        /// <summary>
        /// Measure and layout of every window on screen (again, once, if a view asked for a new
        /// layout while being laid out), then a draw pass.
        /// </summary>
        private void Traverse(bool force)
        {
            if (!force && !layoutRequested && !drawRequested)
            {
                return;
            }
            bool layout = force || layoutRequested;
            layoutRequested = false;
            drawRequested = false;
            inTraversal = true;
            try
            {
                if (layout)
                {
                    for (int pass = 0; pass < 2; pass++)
                    {
                        layoutRequestedInPass = false;
                        LayoutWindows();
                        if (!layoutRequestedInPass)
                        {
                            break;
                        }
                    }
                }
                foreach (Shown s in Windows())
                {
                    s.Window.DecorView.Draw();
                }
            }
            finally
            {
                inTraversal = false;
            }
        }

        private void LayoutWindows()
        {
            foreach (Shown s in Windows())
            {
                View decor = s.Window.DecorView;
                if (s.Activity != null)
                {
                    decor.Measure(View.MakeMeasureSpec(Width, View.Exactly), View.MakeMeasureSpec(Height, View.Exactly));
                    decor.Layout(0, 0, Width, Height);
                }
                else if (s.Dialog != null)
                {
                    decor.Measure(View.MakeMeasureSpec(Width, View.AtMost), View.MakeMeasureSpec(Height, View.AtMost));
                    decor.Layout(0, 0, decor.MeasuredWidth, decor.MeasuredHeight);
                }
                else
                {
                    PopupWindow p = s.Popup;
                    decor.Measure(PopupSpec(p.Width, Width), PopupSpec(p.Height, Height));
                    decor.Layout(0, 0, decor.MeasuredWidth, decor.MeasuredHeight);
                }
            }
        }

        /// <summary>
        /// Every negative size, whether match parent or wrap content, is measured here as at most
        /// the screen. On Android a popup whose width or height is match parent takes that full
        /// size rather than only what its content needs.
        /// </summary>
        private static int PopupSpec(int size, int screen)
        {
            if (size >= 0)
            {
                return View.MakeMeasureSpec(size, View.Exactly);
            }
            return View.MakeMeasureSpec(screen, View.AtMost);
        }

        // ---- commands ----

        private sealed class CommandError : Exception
        {
            internal CommandError(string message)
                : base(message)
            {
            }
        }

        private string Execute(string verb, string rest)
        {
            try
            {
                switch (verb)
                {
                    case "screen":
                        return Screen();
                    case "back":
                        Back();
                        return "";
                    case "tap":
                        return Tap(rest);
                    case "drag":
                        return Drag(rest);
                    case "type":
                        return TypeText(rest);
                    default:
                        return "error: unknown command '" + verb + "' (tap, drag, type, back, wait, screen, quit)";
                }
            }
            catch (CommandError e)
            {
                return "error: " + e.Message;
            }
        }

        /// <summary>
        /// A tap is a touch down and up at the middle of the view's visible part, scrolled into
        /// view first, given to the window on top.
        /// </summary>
        private string Tap(string args)
        {
            int pos = 0;
            string selector = ReadSelector(args, ref pos);
            if (args.Substring(pos).Trim().Length > 0)
            {
                throw new CommandError("tap takes one view: tap V");
            }
            Found found = Find(selector);
            PointF p = VisiblePoint(found);
            string covered = CheckOnTop(found);
            if (covered != null)
            {
                return covered;
            }
            Deliver(found.Shown, new MotionEvent(MotionEventActions.Down, p.X, p.Y));
            Deliver(found.Shown, new MotionEvent(MotionEventActions.Up, p.X, p.Y));
            return "";
        }

        /// <summary>
        /// Presses on the seek bar's thumb, moves along its track in steps and lifts the finger at
        /// the point of the track that stands for VALUE (a progress from 0 to Max), one step past
        /// the last move, as a quick finger does.
        /// </summary>
        private string Drag(string args)
        {
            int pos = 0;
            string selector = ReadSelector(args, ref pos);
            string valueText = args.Substring(pos).Trim();
            int value;
            if (!int.TryParse(valueText, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                throw new CommandError("drag needs a view and a progress: drag V VALUE");
            }
            Found found = Find(selector);
            SeekBar bar = found.View as SeekBar;
            if (bar == null)
            {
                throw new CommandError(selector + " is a " + found.View.GetType().Name + ", not a seek bar");
            }
            VisiblePoint(found);
            string covered = CheckOnTop(found);
            if (covered != null)
            {
                return covered;
            }
            double length = Math.Max(1.0, bar.TrackLengthPx);
            double s = bar.Max > 0 ? (double)bar.Progress / bar.Max : 0.0;
            // On the thumb, between its centre (the progress point) and its edge towards Max.
            double downAt = (s * length + (1 - s) * bar.ThumbWidth / 2.0) / length;
            double target = bar.Max > 0 ? (double)value / bar.Max : 0.0;
            PointF down = bar.TrackPoint(downAt);
            down = new PointF(Math.Max(0f, Math.Min(bar.Width - 0.5f, down.X)), Math.Max(0f, Math.Min(bar.Height - 0.5f, down.Y)));
            // A view turns a touch into a progress step by truncating, so the finger lands a
            // quarter step past the exact point towards larger view coordinates.
            PointF exact = bar.TrackPoint(target);
            PointF next = bar.TrackPoint(target + (bar.Max > 0 ? 1.0 / bar.Max : 0.0));
            PointF end = new PointF(exact.X + Math.Abs(next.X - exact.X) / 4, exact.Y + Math.Abs(next.Y - exact.Y) / 4);
            int[] loc = new int[2];
            bar.GetLocationInWindow(loc);
            Deliver(found.Shown, new MotionEvent(MotionEventActions.Down, loc[0] + down.X, loc[1] + down.Y));
            const int steps = 4;
            for (int i = 1; i < steps; i++)
            {
                float x = down.X + (end.X - down.X) * i / steps;
                float y = down.Y + (end.Y - down.Y) * i / steps;
                Deliver(found.Shown, new MotionEvent(MotionEventActions.Move, loc[0] + x, loc[1] + y));
            }
            Deliver(found.Shown, new MotionEvent(MotionEventActions.Up, loc[0] + end.X, loc[1] + end.Y));
            return "";
        }

        /// <summary>
        /// Gives the text view the focus, puts TEXT in it and presses the keyboard's Done key.
        /// </summary>
        private string TypeText(string args)
        {
            int pos = 0;
            string selector = ReadSelector(args, ref pos);
            string text = pos < args.Length ? args.Substring(pos + 1) : "";
            Found found = Find(selector);
            TextView tv = found.View as TextView;
            if (tv == null)
            {
                throw new CommandError(selector + " is a " + found.View.GetType().Name + ", not a text view");
            }
            string covered = CheckOnTop(found);
            if (covered != null)
            {
                return covered;
            }
            tv.RequestFocus();
            if (tv is EditText)
            {
                keyboardShown = true;
            }
            tv.Text = text;
            tv.OnEditorAction(ImeAction.Done);
            return "";
        }

        private void Deliver(Shown s, MotionEvent e)
        {
            if (s.Activity != null)
            {
                s.Activity.DispatchTouchEvent(e);
            }
            else
            {
                s.Window.DecorView.DispatchTouchEvent(e);
            }
        }

        /// <summary>
        /// A touch meant for a window below a popup dismisses the popup; one meant for the
        /// activity below a dialog does not reach it.
        /// </summary>
        private string CheckOnTop(Found found)
        {
            List<Shown> windows = Windows();
            Shown top = windows.LastOrDefault();
            if (top == null || top.Window == found.Shown.Window)
            {
                return null;
            }
            if (top.Popup != null)
            {
                top.Popup.Dismiss();
                return "popup dismissed (the touch was outside it)";
            }
            throw new CommandError("the view is behind a dialog");
        }

        // ---- finding views ----

        private sealed class Found
        {
            internal View View;
            internal Shown Shown;
        }

        /// <summary>
        /// Reads one view selector: an id name, #tag or "text", or a path of them joined by '/'.
        /// </summary>
        private static string ReadSelector(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos]))
            {
                pos++;
            }
            int start = pos;
            bool quoted = false;
            while (pos < s.Length && (quoted || !char.IsWhiteSpace(s[pos])))
            {
                if (s[pos] == '"')
                {
                    quoted = !quoted;
                }
                pos++;
            }
            if (quoted)
            {
                throw new CommandError("unclosed quote in " + s.Substring(start));
            }
            if (pos == start)
            {
                throw new CommandError("a view is needed (an id name, #tag or \"text\")");
            }
            return s.Substring(start, pos - start);
        }

        private static List<string> SplitPath(string selector)
        {
            List<string> parts = new List<string>();
            StringBuilder sb = new StringBuilder();
            bool quoted = false;
            foreach (char ch in selector)
            {
                if (ch == '"')
                {
                    quoted = !quoted;
                }
                if (ch == '/' && !quoted)
                {
                    parts.Add(sb.ToString());
                    sb.Clear();
                }
                else
                {
                    sb.Append(ch);
                }
            }
            parts.Add(sb.ToString());
            return parts;
        }

        private static Func<View, bool> Matcher(string part)
        {
            if (part.Length >= 2 && part[0] == '"' && part[part.Length - 1] == '"')
            {
                string text = part.Substring(1, part.Length - 2);
                return v => v is TextView && ((TextView)v).Text == text;
            }
            if (part.StartsWith("#", StringComparison.Ordinal) && part.Length > 1)
            {
                string tag = part.Substring(1);
                return v => v.Tag != null && v.Tag.ToString() == tag;
            }
            if (part.Length == 0 || !AppPackage.HasId(part))
            {
                throw new CommandError("no id named '" + part + "' in Resource.Id");
            }
            int id = AppPackage.IdValue(part);
            return v => v.id == id;
        }

        /// <summary>
        /// The first visible view, top window first, depth first, that matches the selector.
        /// </summary>
        private Found Find(string selector)
        {
            List<Func<View, bool>> matchers = SplitPath(selector).Select(Matcher).ToList();
            List<Shown> windows = Windows();
            for (int i = windows.Count - 1; i >= 0; i--)
            {
                View v = FindIn(windows[i].Window.DecorView, matchers, 0);
                if (v != null)
                {
                    return new Found { View = v, Shown = windows[i] };
                }
            }
            throw new CommandError("no visible view " + selector);
        }

        private static View FindIn(View root, List<Func<View, bool>> matchers, int index)
        {
            foreach (View v in Descendants(root))
            {
                if (matchers[index](v))
                {
                    if (index == matchers.Count - 1)
                    {
                        return v;
                    }
                    View deeper = FindIn(v, matchers, index + 1);
                    if (deeper != null)
                    {
                        return deeper;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The visible views inside root (not root itself), depth first.
        /// </summary>
        private static IEnumerable<View> Descendants(View root)
        {
            ViewGroup g = root as ViewGroup;
            if (g == null)
            {
                yield break;
            }
            foreach (View child in g.Children.ToList())
            {
                if (child.Visibility != ViewStates.Visible)
                {
                    continue;
                }
                yield return child;
                foreach (View v in Descendants(child))
                {
                    yield return v;
                }
            }
        }

        /// <summary>
        /// Scrolls every scroll view around the view so the view shows, and returns the middle
        /// of its part inside its window and all its parents, in window coordinates.
        /// </summary>
        private static PointF VisiblePoint(Found found)
        {
            View view = found.View;
            int[] loc = new int[2];
            for (ViewGroup p = view.parent; p != null; p = p.parent)
            {
                bool across = p is HorizontalScrollView;
                bool down = p is ScrollView;
                if (!across && !down)
                {
                    continue;
                }
                view.GetLocationInWindow(loc);
                int[] ploc = new int[2];
                p.GetLocationInWindow(ploc);
                View content = p.GetChildAt(0);
                if (across)
                {
                    int start = loc[0] - ploc[0] + p.scrollX;
                    int viewport = p.Width;
                    int range = Math.Max(0, content.Width - viewport);
                    p.scrollX = Math.Max(0, Math.Min(range, ScrollToShow(p.scrollX, start, view.Width, viewport)));
                }
                else
                {
                    int start = loc[1] - ploc[1] + p.scrollY;
                    int viewport = p.Height;
                    int range = Math.Max(0, content.Height - viewport);
                    p.scrollY = Math.Max(0, Math.Min(range, ScrollToShow(p.scrollY, start, view.Height, viewport)));
                }
            }
            view.GetLocationInWindow(loc);
            float l = loc[0], t = loc[1], r = loc[0] + view.Width, b = loc[1] + view.Height;
            for (ViewGroup p = view.parent; p != null; p = p.parent)
            {
                int[] ploc = new int[2];
                p.GetLocationInWindow(ploc);
                l = Math.Max(l, ploc[0]);
                t = Math.Max(t, ploc[1]);
                r = Math.Min(r, ploc[0] + p.Width);
                b = Math.Min(b, ploc[1] + p.Height);
            }
            if (r <= l || b <= t)
            {
                throw new CommandError("the view is not on the screen (it has no room there)");
            }
            return new PointF((float)Math.Floor((l + r) / 2), (float)Math.Floor((t + b) / 2));
        }

        private static int ScrollToShow(int scroll, int start, int size, int viewport)
        {
            if (start < scroll || size > viewport)
            {
                return start;
            }
            if (start + size > scroll + viewport)
            {
                return start + size - viewport;
            }
            return scroll;
        }

        // ---- the screen as text ----

        /// <summary>
        /// The visible view tree of each window on screen: class, id name, #tag, "text",
        /// checked or unchecked, disabled, progress/max.
        /// </summary>
        private string Screen()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Shown s in Windows())
            {
                sb.Append(s.Kind);
                if (s.Activity != null)
                {
                    sb.Append(' ').Append(s.Activity.GetType().Name);
                }
                sb.Append('\n');
                ViewGroup decor = (ViewGroup)s.Window.DecorView;
                foreach (View child in decor.Children)
                {
                    Dump(sb, child, 1);
                }
            }
            return sb.ToString().TrimEnd('\n');
        }

        /// <summary>
        /// Text with backslash, quote, new line and other control characters escaped.
        /// </summary>
        private static string Quote(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char ch in text)
            {
                if (ch == '\\' || ch == '"')
                {
                    sb.Append('\\').Append(ch);
                }
                else if (ch == '\n')
                {
                    sb.Append("\\n");
                }
                else if (char.IsControl(ch))
                {
                    sb.Append("\\u").Append(((int)ch).ToString("x4", CultureInfo.InvariantCulture));
                }
                else
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }

        private static void Dump(StringBuilder sb, View v, int depth)
        {
            if (v.Visibility != ViewStates.Visible)
            {
                return;
            }
            sb.Append(' ', depth * 2).Append(v.GetType().Name);
            string name = v.id != 0 ? AppPackage.IdName(v.id) : null;
            if (name != null)
            {
                sb.Append(" id=").Append(name);
            }
            if (v.Tag != null)
            {
                sb.Append(" #").Append(v.Tag);
            }
            TextView tv = v as TextView;
            if (tv != null)
            {
                sb.Append(" \"").Append(Quote(tv.Text)).Append('"');
            }
            CompoundButton cb = v as CompoundButton;
            if (cb != null)
            {
                sb.Append(cb.Checked ? " checked" : " unchecked");
            }
            if (!v.Enabled)
            {
                sb.Append(" disabled");
            }
            SeekBar bar = v as SeekBar;
            if (bar != null)
            {
                sb.Append(" progress=").Append(bar.Progress).Append('/').Append(bar.Max);
            }
            sb.Append('\n');
            ViewGroup g = v as ViewGroup;
            if (g != null)
            {
                foreach (View child in g.Children)
                {
                    Dump(sb, child, depth + 1);
                }
            }
        }

        // ---- what the stand-in types ask of the running phone ----

        private sealed class Receiver
        {
            internal BroadcastReceiver Target;
        }

        internal static void PrintCurrent(string line)
        {
            Phone p = current;
            if (p != null)
            {
                p.Print(line);
            }
            else
            {
                Console.WriteLine(line);
            }
        }

        internal static void InvalidateCurrent()
        {
            Phone p = current;
            if (p != null && !p.inTraversal)
            {
                p.drawRequested = true;
            }
        }

        internal static void RequestLayoutCurrent()
        {
            Phone p = current;
            if (p != null)
            {
                p.RequestLayout();
            }
        }

        internal static bool KeyboardShownCurrent
        {
            get
            {
                Phone p = current;
                return p != null && p.keyboardShown;
            }
        }

        internal static void ShowKeyboardCurrent()
        {
            Phone p = current;
            if (p != null)
            {
                p.keyboardShown = true;
            }
        }

        internal static void HideKeyboardCurrent()
        {
            Phone p = current;
            if (p != null)
            {
                p.keyboardShown = false;
            }
        }

        internal static void StartActivityCurrent(Intent intent)
        {
            Phone p = current;
            if (p != null)
            {
                p.Post(() => p.Launch(intent));
            }
        }

        internal static void FinishCurrent(Activity activity)
        {
            Phone p = current;
            if (p != null)
            {
                p.Finish(activity);
            }
        }

        internal static void ExitCurrent(int status)
        {
            Phone p = current;
            if (p != null)
            {
                p.Exit(status);
            }
        }

        internal static void ShowDialogCurrent(Dialog dialog)
        {
            Phone p = current;
            if (p != null)
            {
                p.dialogs.Add(dialog);
                p.RequestLayout();
            }
        }

        internal static void DismissDialogCurrent(Dialog dialog)
        {
            Phone p = current;
            if (p != null && p.dialogs.Remove(dialog))
            {
                p.RequestLayout();
            }
        }

        internal static void ShowPopupCurrent(PopupWindow popup)
        {
            Phone p = current;
            if (p != null)
            {
                p.popups.Add(popup);
                p.RequestLayout();
            }
        }

        internal static void DismissPopupCurrent(PopupWindow popup)
        {
            Phone p = current;
            if (p != null && p.popups.Remove(popup))
            {
                p.RequestLayout();
            }
        }

        /// <summary>
        /// In this stub the filter is ignored: every registered receiver is posted one empty
        /// intent, and that same intent is returned. On Android onReceive runs only for broadcasts
        /// matching the filter, and the return value is the matching sticky broadcast, or null when
        /// there is none.
        /// </summary>
        internal static Intent RegisterReceiverCurrent(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            Phone p = current;
            if (p == null)
            {
                return null;
            }
            lock (p.receivers)
            {
                p.receivers.Add(new Receiver { Target = receiver });
            }
            Intent sticky = new Intent();
            p.Post(() =>
            {
                bool registered;
                lock (p.receivers)
                {
                    registered = p.receivers.Any(r => r.Target == receiver);
                }
                if (registered)
                {
                    receiver.OnReceive(context, sticky);
                }
            });
            return sticky;
        }

        internal static void UnregisterReceiverCurrent(BroadcastReceiver receiver)
        {
            Phone p = current;
            if (p == null)
            {
                return;
            }
            lock (p.receivers)
            {
                p.receivers.RemoveAll(r => r.Target == receiver);
            }
        }
    }
}
