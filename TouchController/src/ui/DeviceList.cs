/*
 * A panel view that inflates its layout into itself and exposes the search button, the new-device
 * button and the inner list layout. Each of these is found on first access and then cached. The
 * panel wires no events itself; its owner attaches click handlers and adds and removes the child
 * views of devList.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace TouchController.ui
{
    /// <summary>
    /// The main screen's device panel: the search and new-device buttons and the list that
    /// holds one DeviceItem per device.
    /// </summary>
    public class DeviceList : LinearLayout
    {
        private Button _btnSearch;
        private Button _btnNewDevice;
        private LinearLayout _devList;

        public Button btnSearch
        {
            get
            {
                if (_btnSearch == null)
                {
                    _btnSearch = FindViewById<Button>(Resource.Id.btnSearch);
                }
                return _btnSearch;
            }
        }

        public Button btnNewDevice
        {
            get
            {
                if (_btnNewDevice == null)
                {
                    _btnNewDevice = FindViewById<Button>(Resource.Id.btnNewDevice);
                }
                return _btnNewDevice;
            }
        }

        /// <summary>
        /// Owners add to and remove from this layout directly. The panel keeps no record of its
        /// children apart from the layout itself.
        /// </summary>
        public LinearLayout devList
        {
            get
            {
                if (_devList == null)
                {
                    _devList = FindViewById<LinearLayout>(Resource.Id.devList);
                }
                return _devList;
            }
        }

        public DeviceList(Context context) : base(context)
        {
            Init();
        }

        public DeviceList(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public DeviceList(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public DeviceList(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        private void Init()
        {
            // Because the views are attached to this panel, FindViewById on the panel reaches
            // them. The properties return null until this has run.
            LayoutInflater.From(Context).Inflate(Resource.Layout.DeviceList, this, true);
        }
    }
}
