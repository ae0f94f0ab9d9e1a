/*
 * Edits the network settings of the current device. They are read from the NetDev stored in the
 * "NetDev" column of the global CSysMess.CurDevRow. Reset copies that object into the four edit
 * fields. OK copies the fields back, builds a save frame and sends it through a ScanNetWorkDev
 * that is created on the first save and then reused. The device's answer comes back through a
 * static event that Init subscribes to, so every live panel hears every save confirmation until
 * Destroy removes the subscription.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using DevOperate;
using TouchController.activity;
using TouchController.Helper;

namespace TouchController.ui
{
    /// <summary>
    /// The current device's network settings. OK writes the edited texts into its NetDev and
    /// sends the save packet; the device's confirmation shows a toast. A device added offline
    /// has no NetDev, so its fields stay empty and OK does nothing.
    /// </summary>
    public class SettingLayout : LinearLayout
    {
        private EditText _tbxDevice;
        private EditText _tbxIP;
        private EditText _tbxMask;
        private EditText _tbxGateway;
        private Button _btnOK;
        private ScanNetWorkDev _scan;

        public EditText tbxDevice
        {
            get
            {
                if (_tbxDevice == null)
                {
                    _tbxDevice = FindViewById<EditText>(Resource.Id.tbxDevice);
                }
                return _tbxDevice;
            }
        }

        public EditText tbxIP
        {
            get
            {
                if (_tbxIP == null)
                {
                    _tbxIP = FindViewById<EditText>(Resource.Id.tbxIP);
                }
                return _tbxIP;
            }
        }

        public EditText tbxMask
        {
            get
            {
                if (_tbxMask == null)
                {
                    _tbxMask = FindViewById<EditText>(Resource.Id.tbxMask);
                }
                return _tbxMask;
            }
        }

        public EditText tbxGateway
        {
            get
            {
                if (_tbxGateway == null)
                {
                    _tbxGateway = FindViewById<EditText>(Resource.Id.tbxGateway);
                }
                return _tbxGateway;
            }
        }

        public Button btnOK
        {
            get
            {
                if (_btnOK == null)
                {
                    _btnOK = FindViewById<Button>(Resource.Id.btnOK);
                }
                return _btnOK;
            }
        }

        public SettingLayout(Context context) : base(context)
        {
            Init();
        }

        public SettingLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public SettingLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public SettingLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        private void Init()
        {
            LayoutInflater.From(Context).Inflate(Resource.Layout.SettingLayout, this, true);
            btnOK.Click += BtnOK_Click;
            // A static event keeps a reference to this handler, so the panel stays reachable until
            // Destroy is called.
            ScanNetWorkDev.NetDeviceSaveParaCallBackEvents += ScanNetWorkDev_NetDeviceSaveParaCallBackEvents;
        }

        private NetDev CurNetDev
        {
            get
            {
                if (CSysMess.CurDevRow == null)
                {
                    return null;
                }
                // A row whose value is DBNull or not a NetDev gives null through as, the same
                // result as having no current row.
                return CSysMess.CurDevRow["NetDev"] as NetDev;
            }
        }

        /// <summary>
        /// Fills the fields from the current device's NetDev, or empties them when it has none.
        /// </summary>
        public void Reset()
        {
            NetDev dev = CurNetDev;
            // Writing empty strings when there is no NetDev clears values left over from a
            // previously shown device.
            tbxDevice.Text = dev == null ? "" : dev.DevName;
            tbxIP.Text = dev == null ? "" : dev.IP;
            tbxMask.Text = dev == null ? "" : dev.Mask;
            tbxGateway.Text = dev == null ? "" : dev.Gateway;
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            NetDev dev = CurNetDev;
            if (dev == null)
            {
                return;
            }
            // The NetDev is changed in place before sending and never restored. The row keeps the
            // edited values even if no confirmation arrives.
            dev.DevName = tbxDevice.Text;
            dev.IP = tbxIP.Text;
            dev.Mask = tbxMask.Text;
            dev.Gateway = tbxGateway.Text;
            // The frame is built only after the fields are copied, so it carries the edited
            // values.
            byte[] frame = dev.GetSaveParaPackageFrame();
            if (_scan == null)
            {
                _scan = new ScanNetWorkDev(Context);
            }
            // Nothing is returned here. The outcome arrives later through the static event.
            _scan.ScanStart(frame);
        }

        /// <summary>
        /// Raised on the receiving thread; the toast is shown on the main thread.
        /// </summary>
        private void ScanNetWorkDev_NetDeviceSaveParaCallBackEvents(byte[] buffer)
        {
            // Only a MyActivity can post work to its main thread. In any other context the
            // confirmation is dropped without a toast.
            MyActivity activity = Context as MyActivity;
            if (activity == null)
            {
                return;
            }
            activity.PostToMainThread(() =>
            {
                // The buffer is not inspected, so any confirmation frame gives the same toast.
                Toast.MakeText(activity, "Saved", ToastLength.Short).Show();
            });
        }

        /// <summary>
        /// Unsubscribes from the static confirmation event; called when the panel is destroyed.
        /// </summary>
        public void Destroy()
        {
            ScanNetWorkDev.NetDeviceSaveParaCallBackEvents -= ScanNetWorkDev_NetDeviceSaveParaCallBackEvents;
        }
    }
}
