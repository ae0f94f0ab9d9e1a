using Android.App;
using Android.Views;
using Android.Widget;
using TouchController.activity;
using TouchController.Helper;

namespace TouchController.ui
{
    /// <summary>
    /// One loading dialog over the current activity. Callable from any thread: the wanted state
    /// is recorded at once (IsShowing) and the dialog itself is shown, relabelled or dismissed on
    /// the main thread, so a create followed quickly by a close ends with no dialog.
    /// </summary>
    public static class LoadingDialogUtils
    {
        private static readonly object _lock = new object();
        private static Dialog _dialog;
        private static TextView _tipText;
        private static bool _showing;
        private static string _text;

        public static bool IsShowing
        {
            get { return _showing; }
        }

        /// <summary>
        /// Shows the dialog with the text, or only changes the text when it is already shown.
        /// </summary>
        public static void CreateLoadingDialog(string text)
        {
            lock (_lock)
            {
                _showing = true;
                _text = text;
            }
            Post();
        }

        public static void CloseDialog()
        {
            lock (_lock)
            {
                _showing = false;
            }
            Post();
        }

        private static void Post()
        {
            MyActivity activity = MyActivity.CurrentActivity;
            if (activity == null)
            {
                return;
            }
            activity.PostToMainThread(() => Apply(activity));
        }

        /// <summary>
        /// Runs on the main thread and brings the dialog in line with the wanted state.
        /// </summary>
        private static void Apply(MyActivity activity)
        {
            bool showing;
            string text;
            lock (_lock)
            {
                showing = _showing;
                text = _text;
            }
            if (!showing)
            {
                if (_dialog != null)
                {
                    _dialog.Dismiss();
                    _dialog = null;
                    _tipText = null;
                }
                return;
            }
            if (_dialog == null)
            {
                View view = LayoutInflater.From(activity).Inflate(Resource.Layout.dialog_loading, null);
                _tipText = view.FindViewById<TextView>(Resource.Id.tipTextView);
                _dialog = new Dialog(activity);
                _dialog.SetCancelable(false);
                _dialog.SetContentView(view);
                _dialog.Show();
            }
            _tipText.Text = text;
        }
    }
}
