/*
 * Drives the main landscape screen, which lists devices as tiles and keeps them in step with
 * CSysMess.ProjectDt. OnCreate starts the TCP send thread, registers a connectivity receiver,
 * subscribes to online and offline events, wires the search and new-device buttons, and starts a
 * one-second online-test timer. _deviceMap links each guid to its DeviceItem tile, and AddDevice
 * and RemoveDevice keep that map, the view list and the table together. A search stops the timer
 * until the BuiltNet refresh finishes, then drops project rows that have no tile and restarts it.
 * Tapping a tile reads the device and opens GainPannel when the read completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TouchController.ui;
using Android.Text;
using TouchController.Helper;
using DevOperate;
using System.Data;

namespace TouchController
{
    [Activity(Label = "Touch Controller",
           ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape,
           Theme = "@style/Theme.Splash",
           AlwaysRetainTaskState = true,
           LaunchMode = Android.Content.PM.LaunchMode.SingleInstance,
           ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class MainActivity : activity.MyActivity
    {
        private DeviceList _deviceList;
        /// <summary>
        /// Looked up with FindViewById on first access and then cached. Before SetContentView it
        /// yields null, and a null result is not cached, so a later read tries again; this pattern
        /// repeats for languageList and txtVersion.
        /// </summary>
        public DeviceList deviceList
        {
            get
            {
                if (_deviceList == null)
                {
                    _deviceList = this.FindViewById<DeviceList>(Resource.Id.deviceList);
                }
                return _deviceList;
            }
        }
        private LanguageList _languageList;
        public LanguageList languageList
        {
            get
            {
                if (_languageList == null)
                {
                    _languageList = this.FindViewById<LanguageList>(Resource.Id.languageList);
                }
                return _languageList;
            }
        }
        private Button _txtVersion;
        public Button txtVersion
        {
            get
            {
                if (_txtVersion == null)
                {
                    _txtVersion = this.FindViewById<Button>(Resource.Id.txtVersion);
                }
                return _txtVersion;
            }
        }
        /// <summary>
        /// Assigned near the end of OnCreate, so it is null until then.
        /// </summary>
        public static MainActivity Inst { get; private set; }
        
        Android.Content.IntentFilter intentFilter;
        TouchController.Helper.NetworkChangeReceiver networkChangeReceiver;
        /// <summary>
        /// Computed once, when the popup is built, and reused for every later drop-down; yoff stays
        /// 0.
        /// </summary>
        int xoff = 0;
        int yoff = 0;
        /// <summary>
        /// Both are created on the first New Device tap and reused after that, so device types
        /// added to DevListDt later do not appear in the list.
        /// </summary>
        PopupWindow PopupWin = null;
        SelectBox DeviceBox = null;
       
        public override void SetLanguage()
        {
            base.SetLanguage();
            // The version label is the language text for "Global"/"T000" followed by the package
            // VersionName.
            txtVersion.Text = String.Format("{0}{1}", AppConfig.GetLanguageText("Global", "T000"), GetVersion());

        }
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The layout must be set before anything touches deviceList, because that property
            // resolves its view through FindViewById.
            this.SetContentView(Resource.Layout.activity_main);
            StartThread();
            intentFilter = new Android.Content.IntentFilter();
            intentFilter.AddAction("android.net.conn.CONNECTIVITY_CHANGE");
            networkChangeReceiver = new TouchController.Helper.NetworkChangeReceiver();
            this.RegisterReceiver(networkChangeReceiver, intentFilter);
            // Online and offline events both go to one handler, which reads the current Online
            // flag from the tile's Mess instead of trusting the event.
            DevOperate.DataReceive.OnLineState += DataReceive_OnLineState;
            DevOperate.TcpSend.DevOffLine += DataReceive_OnLineState;
            deviceList.btnSearch.Click += BtnSearch_Click;
            deviceList.btnNewDevice.Click += BtnNewDevice_Click;
            // System.Timers.Timer raises Elapsed on a thread-pool thread every 1000 ms, which is
            // why the handler posts its work to the main thread.
            onlineTest.Elapsed += OnlineTest_Elapsed;
            onlineTest.Start();
            MainActivity.Inst = this;
            AppConfig.LanguageChanged +=  Config_LanguageChanged;
        }
         

        void Config_LanguageChanged()
        {
            SetLanguage();
        }

        /// <summary>
        /// Raised from network code off the UI thread, so the checkbox update is posted to the main
        /// thread, where the tiles are added and removed. Unknown guids are ignored.
        /// </summary>
        void DataReceive_OnLineState(string guid)
        {
            this.PostToMainThread(() =>
            {
                if (this._deviceMap.ContainsKey(guid))
                {
                    this._deviceMap[guid].btnOnline.Checked = this._deviceMap[guid].Mess.Online;
                    if (!this._deviceMap[guid].Mess.Online)
                    {
                        // Going offline sets the row's read column to "F"; going online leaves
                        // that column unchanged.
                        this._deviceMap[guid].Row["read"] = "F";
                    }
                }
            });
        }
        System.Timers.Timer onlineTest = new System.Timers.Timer(1000);
        /// <summary>
        /// Runs on the timer thread and returns early when there are no project rows. On the main
        /// thread it skips the tick while a device read is in progress, then enqueues an
        /// online-test frame for each online tile except the current device. For example, with
        /// online tiles A, B and C and CurDevRow matching B, frames are sent to A and C only. If
        /// CurDevRow is detached or deleted, the condition is false for every tile and nothing is
        /// sent.
        /// </summary>
        void OnlineTest_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (DevOperate.CSysMess.ProjectDt == null || DevOperate.CSysMess.ProjectDt.Rows.Count == 0) return;
            this.PostToMainThread(() =>
            {
                if (DevDataHelper.IsRead) return;
                foreach (var item in this._deviceMap)
                {
                    if (item.Value.Mess != null && item.Value.Mess.Online)
                    {
                        if (DevOperate.CSysMess.CurDevRow == null || (DevOperate.CSysMess.CurDevRow.RowState != DataRowState.Detached && DevOperate.CSysMess.CurDevRow.RowState != DataRowState.Deleted && DevOperate.CSysMess.CurDevRow["guid"].ToString() != item.Key))
                        {
                            DevOperate.DataFrame df = DevOperate.FrameBuild.OnlineTest(item.Value.Row);
                            DevOperate.FrameBuild.EnqueueDevFrame(item.Key, df, false);
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Unsubscribes itself, so one BeginRead opens GainPannel only once.
        /// </summary>
        void DevDataHelper_ReadDevFinished(DataRow obj)
        {
            TouchController.Helper.DevDataOpr.Inst.ReadDevFinished -= DevDataHelper_ReadDevFinished;
            Intent i = new Intent(this, typeof(activity.GainPannel));
            StartActivity(i);
        }
    

        private void BtnNewDevice_Click(object sender, EventArgs e)
        {
            // Keeps the highest proId for each devname. For example, rows (A,1), (A,3) and (B,2)
            // give A→3 and B→2. int.Parse throws if proId is not numeric.
            Dictionary<string, int> newDevice = new Dictionary<string, int>();
           

            for (int i = 0; i < DevOperate.CSysMess.DevListDt.Rows.Count; i++)
            {
                DataRow row = DevOperate.CSysMess.DevListDt.Rows[i];
                int proType = int.Parse(row["proId"].ToString());
                string devname = row["devname"].ToString();
                if (!newDevice.ContainsKey(devname) || newDevice[devname] < proType)
                {
                    newDevice[devname] = proType;
                }
            }

            if (this.PopupWin == null)
            {
                this.DeviceBox = new SelectBox(this);

                DeviceBox.SetPadding(DensityUtil.DipToPixel(this, 1), DensityUtil.DipToPixel(this, 1), DensityUtil.DipToPixel(this, 1), DensityUtil.DipToPixel(this, 1));
                foreach (var item in newDevice)
                {
                    FileItem subDevice = new FileItem(this);

                    subDevice.Text = item.Key;
                    subDevice.Index = item.Value;
                    subDevice.SetPadding(DensityUtil.DipToPixel(this, 2), DensityUtil.DipToPixel(this, 3), DensityUtil.DipToPixel(this, 2), DensityUtil.DipToPixel(this, 3));
                    DeviceBox.AddItem(subDevice);
                }
                DeviceBox.SelectedItemChanged += DeviceBox_SelectedItemChanged;
                this.PopupWin = new PopupWindow(DeviceBox, DensityUtil.DipToPixel(this, 200), ViewGroup.LayoutParams.WrapContent, true);
                PopupWin.SetBackgroundDrawable(new ColorDrawable(Color.Argb(255, 32, 32, 32)));
                PopupWin.OutsideTouchable = true;
                PopupWin.Touchable = true;
                // The popup width is the 200 dp given to the constructor, so xoff = button width −
                // popup width. For example, a 120 px button and a 400 px popup give −280, which
                // lines up the right edges of the popup and the button.
                int xsp = deviceList.btnNewDevice.Width;
                int ysp = deviceList.btnNewDevice.Height;

                int wsp = PopupWin.Width;
                int hsp = PopupWin.Height;
                xoff = xsp - wsp;
            }
            this.PopupWin.ShowAsDropDown(deviceList.btnNewDevice, xoff, yoff);
        }

        void DeviceBox_SelectedItemChanged(object sender, EventArgs e)
        {
            // Index holds the highest proId chosen for that name when the list was built.
            uint proType = (uint)((sender as FileItem).Index);

            this.PopupWin.Dismiss();
            DeviceBox.SelectedItem = null;
            Helper.BuiltNet bn = new TouchController.Helper.BuiltNet(this);
            bn.InitiDevice(proType);
        }

        private void BtnSearch_Click(object sender, EventArgs e)
        {
            // Stays stopped until Bn_Finished runs; if the BuiltNet refresh never raises Finished,
            // online tests do not resume.
            this.onlineTest.Stop();
            Helper.BuiltNet bn = new TouchController.Helper.BuiltNet(this);
            bn.Finished += Bn_Finished;
            bn.Refresh();
        }

         void Bn_Finished(TouchController.Helper.BuiltNet builtNet)
        {
            // Rows whose guid has no tile are collected first and removed in a second loop,
            // because removing rows while indexing through the same collection would skip the row
            // that slides into the removed slot.
            List<DataRow> list = new List<DataRow>();
            if (DevOperate.CSysMess.ProjectDt != null)
            {
                for (int i = 0; i < DevOperate.CSysMess.ProjectDt.Rows.Count; i++)
                {
                    string guid = DevOperate.CSysMess.ProjectDt.Rows[i]["guid"].ToString();
                    if (!this._deviceMap.ContainsKey(guid))
                    {
                        list.Add(DevOperate.CSysMess.ProjectDt.Rows[i]);
                    }
                }
                for (int i = 0; i < list.Count; i++)
                {
                    DevOperate.CSysMess.ProjectDt.Rows.Remove(list[i]);
                }
                list.Clear();
            }

          
            onlineTest.Start();
            // Detaches from this BuiltNet instance so it can call back only once.
            builtNet.Finished -= Bn_Finished;
        }

        private TouchController.Helper.DevDataOpr DevDataHelper
        {
            get
            {
                return TouchController.Helper.DevDataOpr.Inst;
            }
        }
        long exitTime = 0;
      

        public override void OnBackPressed()
        {
            // exitTime starts at 0, so the first press always shows the toast. A second press
            // within 2000 ms finishes the activity, and a slower one restarts the window.
            if ((Java.Lang.JavaSystem.CurrentTimeMillis() - exitTime) > 2000)
            {
                Toast.MakeText(this.ApplicationContext, "再按一次退出程序", ToastLength.Short).Show();
                exitTime = Java.Lang.JavaSystem.CurrentTimeMillis();
            }
            else
            {
                this.Finish();
            }
        }
        public void ResetStyle()
        {
            Android.Views.View decorView = this.Window.DecorView;
            // Hides the status and navigation bars in sticky immersive mode; OnResume calls this
            // so the mode is applied again each time the activity comes back.
            var uiOptions = (int)(Android.Views.SystemUiFlags.LayoutStable | Android.Views.SystemUiFlags.LayoutHideNavigation | Android.Views.SystemUiFlags.LayoutFullscreen | Android.Views.SystemUiFlags.HideNavigation | Android.Views.SystemUiFlags.Fullscreen | Android.Views.SystemUiFlags.ImmersiveSticky);
            decorView.SystemUiVisibility = (StatusBarVisibility)uiOptions;
        }
        bool load = false;
        override protected void OnResume()
        {
            base.OnResume();
            this.ResetStyle();
            // Runs a search on the first resume as if the button had been tapped; load stops later
            // resumes from repeating it.
            if (!load)
            {
                this.BtnSearch_Click(this.deviceList.btnSearch, null);
                load = true;
            }
        }

        override protected void OnDestroy()
        {
            base.OnDestroy();
            this.UnregisterReceiver(networkChangeReceiver);
            // Ends the whole process after unregistering the receiver, so static state such as
            // CSysMess and the send thread does not outlive the activity.
            Java.Lang.JavaSystem.Exit(0);
        }

       
        /// <summary>
        /// Turns the send thread back into a foreground thread and closes it. It then clears the
        /// queued frames of each project device and closes TCP for rows with PortType "5" and a
        /// non-empty ip.
        /// </summary>
        private void StopThread()
        {
            TcpSend.SendThd.IsBackground = false;
            TcpSend.SendThreadClose();
            
            if (DevOperate.CSysMess.ProjectDt != null)
            {
                foreach (DataRow row in DevOperate.CSysMess.ProjectDt.Rows)
                {
                    if (TcpSend.DevFrameList.ContainsKey(row["guid"].ToString()))
                    {
                        TcpSend.DevFrameList[row["guid"].ToString()].Clear();
                    }

                    if (row["PortType"].ToString().Equals("5") && row["ip"].ToString().Length > 0)
                    {
                        TcpSend.CloseTCP(row["ip"].ToString());
                    }
                }
            }
        }
        private void StartThread()
        {
             
            DevOperate.TcpSend.SendThreadStart();


            // Marked as a background thread after it starts, so it does not keep the process alive
            // on its own.
            DevOperate.TcpSend.SendThd.IsBackground = true;
        }

        public void UpdateDeviceInfo(string guid)
        {
            // May be called from any thread; the tile text is rebuilt from its row on the main
            // thread, and unknown guids are ignored.
            this.PostToMainThread(() =>
           {
               if (this._deviceMap.ContainsKey(guid))
               {
                   var item = this._deviceMap[guid];
                   item.Text = DevOperate.DevHelper.GetDeviceShowName(item.Row);
               }
           });
        }

        /// <summary>
        /// For a new guid, builds a tile from the row. The row's "mess" column must hold a DevMess,
        /// because Online is read without a null check. For a known guid, only the text is
        /// refreshed, and only when PortType is "3" or "5".
        /// </summary>
        public void AddDevice(DevOperate.DevMess devMess, string name, string guid, DataRow dr)
        {
            if (!this._deviceMap.ContainsKey(guid))
            {
                DeviceItem item = new DeviceItem(this);
                item.Text = DevOperate.DevHelper.GetDeviceShowName(dr);
                item.Guid = guid;
                item.Row = dr;
                item.Mess = item.Row["mess"] as DevOperate.DevMess;
                item.btnOnline.Checked = item.Mess.Online;
                object netdev = dr["NetDev"];
                if (netdev != null)
                {
                    NetDev dev = (dr["NetDev"] as NetDev);
                    if (dev != null)
                    {
                        // A NetDev is attached only when its IP contains non-whitespace
                        // characters.
                        if (!string.IsNullOrEmpty(dev.IP) && dev.IP.Trim().Length > 0)
                        {
                            item.NetDevics = dev;
                        }
                    }
                }

                
                item.RemoveClick += Item_RemoveClick;
                item.DeviceClick += Item_DeviceClick;
                this._deviceMap[guid] = item;
                deviceList.devList.AddView(item);
            }
            else
            {
                if (dr["PortType"].ToString().Equals("3") || dr["PortType"].ToString().Equals("5"))
                    this._deviceMap[guid].Text = DevOperate.DevHelper.GetDeviceShowName(dr);
            }
        }

        public void AddDevice(string name, string guid, DataRow dr, DevOperate.NetDev netDev)
        {
            if (!this._deviceMap.ContainsKey(guid))
            {
                DeviceItem item = new DeviceItem(this);
                // The number is one more than the current tile count. For example, with two tiles
                // it shows "<3>" before the unit. The number is fixed when the tile is made, so
                // removing tiles does not renumber the others.
                item.Text = string.Format("<{0}>{1} - {2}", deviceList.devList.ChildCount + 1, dr["unit"], netDev.IP);
                item.Guid = guid;
                item.Row = dr;
                item.Mess = item.Row["mess"] as DevOperate.DevMess;
                item.RemoveClick += Item_RemoveClick;
                item.DeviceClick += Item_DeviceClick;
                item.btnOnline.Checked = item.Mess.Online;
                this._deviceMap[guid] = item;
                deviceList.devList.AddView(item);
            }
        }

        void Item_DeviceClick(object sender, EventArgs e)
        {
            DeviceItem item = sender as DeviceItem;
            // A tile without a DevMess clears the current device and skips the read.
            if (item.Mess == null)
            {
                CSysMess.CurDevRow =null;
                return;
            }
            // The handler removes itself when the read finishes; a second tap before then does not
            // add it twice.
            DevDataHelper.ReadDevFinished -= DevDataHelper_ReadDevFinished;
            DevDataHelper.ReadDevFinished += DevDataHelper_ReadDevFinished;
            DevDataHelper.BeginRead(item.Row, 0);
        }
        public string GetVersion()
        {
            PackageManager manager = this.PackageManager;
            PackageInfo info = manager.GetPackageInfo(this.PackageName, 0);
            return info.VersionName;
        }

        void Item_RemoveClick(object sender, EventArgs e)
        {
            DeviceItem item = sender as DeviceItem;
            RemoveDevice(item);
        }
        public void RemoveDevice(DeviceItem item)
        {
            string guid = item.Guid;
            if (CSysMess.ProjectDt == null)
            {
                return ;
            }
            // Single quotes are doubled to escape them in the DataTable filter expression; for
            // example, guid a'b becomes guid='a''b'. Only the first matching row is removed.
            DataRow[] result = CSysMess.ProjectDt.Select(string.Format("guid='{0}'", (guid ?? string.Empty).Replace("'", "''")));
            if (result.Length > 0)
            {
                CSysMess.ProjectDt.Rows.Remove(result[0]);
            }
            // When ProjectDt is null the method has already returned, so the tile stays in both
            // the map and the view.
            this._deviceMap.Remove(guid);
            this.deviceList.devList.RemoveView(item);

        }
        /// <summary>
        /// Maps each guid to its tile. AddDevice, RemoveDevice and the online handlers read it, and
        /// Bn_Finished uses it to decide which project rows survive a search.
        /// </summary>
        private Dictionary<string, DeviceItem> _deviceMap = new Dictionary<string, DeviceItem>();
       
    }
}
