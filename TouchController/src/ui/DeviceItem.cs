/*
 * A device tile view that inflates its layout into itself and finds its three child buttons on
 * first use. It re-raises the clicks of two of them as its own events. The owner stores the device
 * data on it (Guid, Row, Mess, NetDevics), and the tile's own code never reads those values.
 * Handlers therefore cast the sender back to DeviceItem to reach them.
 */
using System;
using System.Data;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using DevOperate;

namespace TouchController.ui
{
    /// <summary>
    /// One device tile: its label (tap it to open the device), its online mark and its remove
    /// button. Both events are raised with the tile as sender.
    /// </summary>
    public class DeviceItem : LinearLayout
    {
        private Button _btnDevice;
        private ToggleButton _btnOnline;
        private Button _btnRemoveDevice;

        /// <summary>
        /// The lookup result is cached. A null result, for example one taken before inflation, is
        /// not cached, so the lookup runs again next time.
        /// </summary>
        public Button btnDevice
        {
            get
            {
                if (_btnDevice == null)
                {
                    _btnDevice = FindViewById<Button>(Resource.Id.btnDevice);
                }
                return _btnDevice;
            }
        }

        /// <summary>
        /// Shows Mess.Online; the owner sets it, a tap does not change it.
        /// </summary>
        public ToggleButton btnOnline
        {
            get
            {
                if (_btnOnline == null)
                {
                    _btnOnline = FindViewById<ToggleButton>(Resource.Id.btnOnline);
                }
                return _btnOnline;
            }
        }

        public Button btnRemoveDevice
        {
            get
            {
                if (_btnRemoveDevice == null)
                {
                    _btnRemoveDevice = FindViewById<Button>(Resource.Id.btnRemoveDevice);
                }
                return _btnRemoveDevice;
            }
        }

        public string Text
        {
            get { return btnDevice.Text; }
            set { btnDevice.Text = value; }
        }

        public string Guid { get; set; }

        public DataRow Row { get; set; }

        public DevMess Mess { get; set; }

        public NetDev NetDevics { get; set; }

        public event EventHandler DeviceClick;

        public event EventHandler RemoveClick;

        public DeviceItem(Context context) : base(context)
        {
            Init();
        }

        public DeviceItem(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public DeviceItem(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public DeviceItem(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        private void Init()
        {
            // attachToRoot true places the inflated views inside this tile, which is what lets the
            // button properties find them. Init therefore has to run before any of them is read.
            LayoutInflater.From(Context).Inflate(Resource.Layout.DeviceItem, this, true);
            // With taps disabled, the toggle's checked state changes only when code sets it.
            btnOnline.Clickable = false;
            // Every constructor goes through Init, so each tile subscribes exactly once.
            btnDevice.Click += BtnDevice_Click;
            btnRemoveDevice.Click += BtnRemoveDevice_Click;
        }

        private void BtnDevice_Click(object sender, EventArgs e)
        {
            // With no subscriber the tap is dropped. The sender passed on is the tile, not the
            // inner button.
            if (DeviceClick != null)
            {
                DeviceClick(this, e);
            }
        }

        private void BtnRemoveDevice_Click(object sender, EventArgs e)
        {
            if (RemoveClick != null)
            {
                RemoveClick(this, e);
            }
        }
    }
}
