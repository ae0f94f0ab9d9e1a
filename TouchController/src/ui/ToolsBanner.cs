/*
 * A toolbar that inflates its layout and exposes its buttons as properties, each looked up by id
 * on first access and then cached. On creation it shows the current device's name. It shows the
 * auto-mix button only when that device has auto-mix inputs. ChannelType and IsMatrix read the
 * toggle buttons' state on every call, so callers get the current selection without tracking it
 * themselves.
 */
using global::Android.App;
using global::Android.Content;
using global::Android.Content.PM;
using global::Android.Runtime;
using global::Android.Views;
using global::Android.Widget;
using global::Android.OS;
using global::Android.Util;
using DevOperate;
using System.Timers;
using TouchController.activity;


namespace TouchController.ui
{
    /// <summary>
    /// 工具栏
    /// </summary>
    public class ToolsBanner : LinearLayout
    {
        /// <summary>
        /// 场景存取按钮
        /// </summary>
        ToggleButton _btnScene;
        /// <summary>
        /// Like the other accessors, this works only after Init has inflated the layout, and it
        /// returns null if the layout has no view with this id.
        /// </summary>
        public ToggleButton btnScene
        {
            get
            {
                if (_btnScene == null)
                {
                    _btnScene = FindViewById<ToggleButton>(Resource.Id.btnScene);
                }
                return _btnScene;
            }
        }
        /// <summary>
        /// 连接按钮
        /// </summary>
        ToggleButton _btnConnect;
        public ToggleButton btnConnect
        {
            get
            {
                if (_btnConnect == null)
                {
                    _btnConnect = FindViewById<ToggleButton>(Resource.Id.btnConnect);
                }
                return _btnConnect;
            }
        }

        /// <summary>
        /// 输出按钮
        /// </summary>
        ToggleButton _btnOut;
        public ToggleButton btnOut
        {
            get
            {
                if (_btnOut == null)
                {
                    _btnOut = FindViewById<ToggleButton>(Resource.Id.btnOut);
                }
                return _btnOut;
            }
        }

        /// <summary>
        /// 输入按钮
        /// </summary>
        ToggleButton _btnIn;
        public ToggleButton btnIn
        {
            get
            {
                if (_btnIn == null)
                {
                    _btnIn = FindViewById<ToggleButton>(Resource.Id.btnIn);
                }
                return _btnIn;
            }
        }

        /// <summary>
        /// 矩阵混音按钮
        /// </summary>
        ToggleButton _btnMatrix;
        public ToggleButton btnMatrix
        {
            get
            {
                if (_btnMatrix == null)
                {
                    _btnMatrix = FindViewById<ToggleButton>(Resource.Id.btnMatrix);
                }
                return _btnMatrix;
            }
        }
        /// <summary>
        /// 智能混音按钮
        /// </summary>
        ToggleButton _btnAuto;
        public ToggleButton btnAuto
        {
            get
            {
                if (_btnAuto == null)
                {
                    _btnAuto = FindViewById<ToggleButton>(Resource.Id.btnAuto);
                }
                return _btnAuto;
            }
        }
        /// <summary>
        /// 设置按钮
        /// </summary>
        ToggleButton _btnSetting;
        public ToggleButton btnSetting
        {
            get
            {
                if (_btnSetting == null)
                {
                    _btnSetting = FindViewById<ToggleButton>(Resource.Id.btnSetting);
                }
                return _btnSetting;
            }
        }

        /// <summary>
        /// 返回(设备列表)按钮
        /// </summary>
        Button _btnHome;
        public Button btnHome
        {
            get
            {
                if (_btnHome == null)
                {
                    _btnHome = FindViewById<Button>(Resource.Id.btnHome);
                }
                return _btnHome;
            }
        }


        /// <summary>
        /// 设备名称
        /// </summary>
        Button _txtDevName;
        /// <summary>
        /// The device name is shown on a Button rather than a plain TextView.
        /// </summary>
        public Button txtDevName
        {
            get
            {
                if (_txtDevName == null)
                {
                    _txtDevName = FindViewById<Button>(Resource.Id.txtDevName);
                }
                return _txtDevName;
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public ToolsBanner(Context context)
            : base(context)
        {
            Init();
        }

        public ToolsBanner(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Init();
        }

        public ToolsBanner(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public ToolsBanner(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }


        /// <summary>
        /// If both toggles are checked, "In" wins. An empty string means neither is checked.
        /// </summary>
        public string ChannelType
        {
            get
            {
                if (btnIn.Checked)
                    return "In";
                if (btnOut.Checked)
                    return "Out";
                return "";
            }
        }

        /// <summary>
        /// Reads the toggle each time instead of storing the state.
        /// </summary>
        public bool IsMatrix
        {
            get
            {
                return btnMatrix.Checked;
            }
        }

        private void Init()
        {
            // Must run before any button property is read, because those properties search the
            // inflated children.
            LayoutInflater.From(this.Context).Inflate(Resource.Layout.ToolsBanner, this, true);


            // Reads the static current device message, so the banner must be created only once a
            // device is selected. A null CurMess or DevName throws NullReferenceException here.
            txtDevName.Text = CSysMess.CurMess.DevName.ToString();  //设置设备名称

            // A null or empty auto-mix input list removes the button with Gone, so the remaining
            // buttons close up. Otherwise the button is made visible.
            if (CSysMess.CurMess.AutoMixInList == null || CSysMess.CurMess.AutoMixInList.Count == 0)
            {
                btnAuto.Visibility = ViewStates.Gone;
            }
            else
            {
                btnAuto.Visibility = ViewStates.Visible;
            }
        }
    }
}
