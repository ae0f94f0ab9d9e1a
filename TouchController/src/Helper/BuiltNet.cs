/*
 * Runs a timed device discovery pass and turns each answering device into a row of
 * CSysMess.ProjectDt, which holds a DevMess for that device. Refresh removes unnamed rows, sends a
 * broadcast under this instance's key and starts a background worker. The worker rebroadcasts
 * every _scanInterval seconds until _scanTotalTime has passed; Finish then commits the table,
 * closes the loading dialog and raises Finished. While a scan runs, static DataReceive and
 * ScanNetWorkDev events attached in the constructor feed AddDeviceEvents, ReadNameEvent,
 * FoundNetDevice and AddNetDevice, which add or update rows, queue read frames and post AddDevice
 * calls to the main thread. InitiDevice skips the scan, builds one row from a product id and
 * finishes at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.ComponentModel;
using System.Threading;
using Android.Content;
using TouchController.ui;
using DevOperate;

namespace TouchController.Helper
{
    public class BuiltNet
    {
        /// <summary>
        /// Runs the scan loop off the calling thread and honours CancelAsync; its completion is
        /// what leads to Finish after Refresh.
        /// </summary>
        BackgroundWorker bRefreshWorker = new BackgroundWorker();
        /// <summary>
        /// Created once per instance. It is passed to Dormancy and Broadcast for every discovery
        /// broadcast and used as the row guid by InitiDevice.
        /// </summary>
        string _newKey = CCommon.BuiltNewKey();
        /// <summary>
        /// Start of the current scan, reset in DoWork right after ScanStart; both the rebroadcast
        /// rounds and the timeout are measured from it.
        /// </summary>
        DateTime _datetime;
        /// <summary>
        /// Created on the first DoWork with the activity's application context, then reused by
        /// later scans and by FoundNetDevice.
        /// </summary>
        public ScanNetWorkDev scan;
        MainActivity _win;
        /// <summary>
        /// Cleared by every broadcast and by AddNetDevice; while it is set, DoWork resets its pass
        /// counter to 1.
        /// </summary>
        bool _isFind;
		/// <summary>
		/// Seconds between rebroadcasts; the constructor replaces this initial 3 with 2.
		/// </summary>
		public int _scanInterval = 3;
		/// <summary>
		/// Length of a scan in seconds. The constructor sets it to 5 and Refresh sets 5 again
		/// before each run, so a value assigned from outside between runs does not survive Refresh.
		/// </summary>
		public int _scanTotalTime = 3;

        /// <summary>
        /// Raised at the end of Finish, after the handlers are detached and the table changes are
        /// accepted.
        /// </summary>
        public event Action<BuiltNet> Finished;

        public BuiltNet(MainActivity win)
        {
            this._win = win;
            _datetime = DateTime.Now;
            // Finish removes these handlers again, so events arriving after this instance first
            // finishes are no longer handled by it.
            DataReceive.ReadNameEvent += new DataReceive.ReadNameEvents(ReadNameEvent);
            DataReceive.AddDeviceEvents += new DataReceive.NewEvents(AddDeviceEvents);


            bRefreshWorker.WorkerReportsProgress = true;
            bRefreshWorker.WorkerSupportsCancellation = true;
            bRefreshWorker.DoWork += bRefreshWorker_DoWork;
            bRefreshWorker.ProgressChanged += bRefreshWorker_ProgressChanged;
            bRefreshWorker.RunWorkerCompleted += bRefreshWorker_RunWorkerCompleted;


            ScanNetWorkDev.FoundNetDeviceEvents += new ScanNetWorkDev.NetDeviceEvents(FoundNetDevice);
            ScanNetWorkDev.GetNetDeviceParaEvents += new ScanNetWorkDev.NetDeviceEvents(AddNetDevice);

            // Overrides the field initializers: rebroadcast every 2 seconds and stop after 5.
            _scanInterval = 2;
            _scanTotalTime = 5;

        }

        void bRefreshWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Any exception here ends DoWork quietly; the worker still completes, so Finish still
            // runs.
            try
            {
				if (scan == null) {
					scan = new ScanNetWorkDev (_win.ApplicationContext);
				}
				// Results from an earlier scan are dropped before ScanStart begins a new one.
				lock (ScanNetWorkDev.netDevList)
					ScanNetWorkDev.netDevList.Clear();
                scan.ScanStart();
                _datetime = DateTime.Now;
                DevExtHelper.Log("{0}:Dowork", _datetime.ToString("yyyy-MM-dd HH:mm:ss"));
                int percent = 0;
                while (true)
                {
                    // The cast applies to TotalSeconds before the integer division. With
                    // _scanInterval 2: at 2.3 s, 2/2=1 > 0, so round becomes 1 and a broadcast
                    // goes out; at 4.1 s, 4/2=2 > 1 gives a second one; at 5 s the loop ends.
                    // Together with Refresh's own broadcast, that makes three broadcasts per scan.
                    if (((int)(DateTime.Now - _datetime).TotalSeconds / _scanInterval) > round)
                    {
                        round++;
                        DevExtHelper.Log("{0}:SendRefreshBroadcast", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        SendRefreshBroadcast(false);
                    }
                    DateTime now = DateTime.Now;

                    // A normal timeout also sets e.Cancel, so the completed event reports
                    // Cancelled; the completion handler ignores that flag and calls Finish in
                    // every case.
                    if ((now - _datetime).TotalSeconds >= _scanTotalTime)
                    {
                        DevExtHelper.Log("now={0}    dt={1}", _datetime.ToString("yyyy-MM-dd HH:mm:ss"),now.ToString("yyyy-MM-dd HH:mm:ss"));
                        e.Cancel = true;
                        break;
                    }
                    // percent counts loop passes, restarts at 1 whenever _isFind is set, and is
                    // stored in e.Result only after the timeout break.
                    if(_isFind)
                    {
                        percent = 1;
                    }

                    // Set through CancelAsync in FrmProgress_Canceled; returning here skips
                    // e.Result, and RunWorkerCompleted still calls Finish.
                    if (bRefreshWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    percent++;
                    // The reported value is elapsed milliseconds, not a percentage, and the
                    // ProgressChanged handler does nothing with it. The 50 ms sleep sets how often
                    // the clock is polled.
                    bRefreshWorker.ReportProgress((int)(now - _datetime).TotalMilliseconds);
                    Thread.Sleep(50);
                }
                e.Result = percent;
            }
            catch (Exception ex)
            {
            }
        }
        void bRefreshWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        /// <summary>
        /// Reached after DoWork ends by timeout, by cancellation or by a swallowed exception, so
        /// every run started by Refresh ends in Finish.
        /// </summary>
        void bRefreshWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Finish();
        }
        /// <summary>
        /// Requests cancellation only while a scan is running; DoWork sees it on its next 50 ms
        /// pass.
        /// </summary>
        void FrmProgress_Canceled()
        {
            if (bRefreshWorker.IsBusy)
            {
                bRefreshWorker.CancelAsync();
            }
        }

		/// <summary>
		/// Rebroadcasts sent in the current scan; Refresh resets it before starting the worker, and
		/// DoWork compares it with the elapsed seconds divided by _scanInterval.
		/// </summary>
		int round = 0;
        public void Refresh()
        {
            try
            {
                // A call during a running scan is ignored, so RunWorkerAsync is never called on a
                // busy worker.
                if (bRefreshWorker.IsBusy)
                {
                    return;
                }
                if (CSysMess.ProjectDt != null)
                {
                    // Rows without a devname are collected first and removed afterwards, because
                    // removing while indexing Rows would shift later rows and skip some. Rows from
                    // AddNewDevice or AddNetDevice get a devname only through ReadNameEvent with a
                    // non-empty name, so rows not named by then are dropped here.
                    List<DataRow> lst = new List<DataRow>();
                    for (int i = 0; i < CSysMess.ProjectDt.Rows.Count; i++)
                    {
                        DataRow dr = CSysMess.ProjectDt.Rows[i];
                        if (dr["devname"] is DBNull) lst.Add(dr);
                    }

                    for (int i = 0; i < lst.Count; i++)
                    {
                        CSysMess.ProjectDt.Rows.Remove(lst[i]);
                    }

                }
                round = 0;
                // Both flags stay set for the whole scan and are cleared in Finish.
                CSysMess.IsAddNew = true;
                CSysMess.IsEditAddr = true;
				_scanTotalTime = 5;
                FrameBuild.Dormancy(_newKey);
                // The first discovery broadcast goes out at once; DoWork sends the later ones.
                SendRefreshBroadcast(false);
                bRefreshWorker.RunWorkerAsync();
				// Closed by Finish, which posts the close to the main thread once the scan ends.
				LoadingDialogUtils.CreateLoadingDialog("Loading");
            }
            catch (Exception ex)
            {
            }

        }
        void SendRefreshBroadcast(bool wait)
        {
            if (wait)
            {
                // Applies only when wait is true; every call in this class passes false, so the
                // broadcast goes out without delay.
                Thread.Sleep(_scanInterval * 1000);
            }
            _isFind = false;
            if (CSysMess.ProjectDt != null)
            {
                FrameBuild.Broadcast(_newKey, false);
            }
            else
            {
                FrameBuild.Broadcast(_newKey, false);
            }
        }
        #region 设备新增/读取PhyName

        /// <summary>
        /// Handles a device reported through DataReceive and hands it to AddNewDevice together with
        /// the catalogue name for its product id.
        /// </summary>
        void AddDeviceEvents(string key, BaseMode bm, ProDevInf inf)
        {
            Console.WriteLine("AddDeviceEvents:{0}        proID={1}", key,inf.ProId);
            byte[] mac = new byte[6];
            using (MemoryStream ms = new MemoryStream(mac))
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    bw.Write(inf.DevAddr1);
                    bw.Write(inf.DevAddr);
                }
            }
            string sMac = CCommon.ByteArrToStr(mac, 6);
            if (sMac.Replace(" ", "") == "000000000000")
            {
                sMac = Convert.ToString(inf.CpuId);
            }

            // The row guid is the event's key, which ReadNameEvent later uses to find the same
            // row.
            sMac = key;
            //新设备ID处理。
            if (!CSysMess.ModuleDt.ContainsKey(inf.ProId) || !CSysMess.DefValueDt.ContainsKey(inf.ProId))
            {
                Console.WriteLine("不存在当前设备ID：{0}", inf.ProId);
                return;
            }
            string devname = "";
            // The first catalogue row with this product id supplies the name, which becomes the
            // row's unit; with no match it stays empty.
            DataRow[] drs = CSysMess.DevListDt.Select("proid=" + inf.ProId);
            if (drs.Length > 0)
            {
                devname = drs[0]["devname"].ToString();
            }
            Console.WriteLine("设备名称：{0}", devname);

            AddNewDevice(sMac, inf.ProId, devname, inf, bm);
        }
        /// <summary>
        /// Returns null without changes when the device is already known; otherwise fills or adds a
        /// row, attaches a DevMess and a default archive, and queues read requests.
        /// </summary>
        DataRow AddNewDevice(string newKey, uint devId, string devUint, ProDevInf inf, BaseMode bm)
        {
            Console.WriteLine("AddNewDevice:{0}", newKey);
            DataRow[] fRows = null;
            if (CSysMess.ProjectDt != null)
            {
                // Single quotes are doubled so the key is read as a string literal inside the
                // DataTable filter expression.
                fRows = CSysMess.ProjectDt.Select("guid='" + ("" + newKey).Replace("'", "''") + "'");
                // A row with this guid and a non-empty proid is already registered; a DBNull proid
                // converts to an empty string and counts as not set.
                if (fRows.Length>0 && fRows[0]["proid"] != null && !string.IsNullOrEmpty(fRows[0]["proid"].ToString()))
                {
                    return null;
                }
                // For a non-zero product id, a row whose cpuid equals this device's CpuId is also
                // treated as a duplicate; non-zero ids store cpuid in that same string form
                // further down.
                if ((inf.ProId != 0) && (CSysMess.ProjectDt.Select("cpuid='" + Convert.ToString(inf.CpuId) + "'").Length != 0))
                {
                    return null;
                }
            }
            if (CSysMess.ProjectDt == null)
            {
                DevHelper.InlitTable();
            }
            CSysMess.IsAddNew = true;
            DataRow dr = null;
            // An existing row with this guid but no proid is filled in place; otherwise a new row
            // is created and added to the table only after its columns are set.
            if (fRows == null || fRows.Length == 0)
            {
                dr = CSysMess.ProjectDt.NewRow();
            }
            else
            {
                dr = fRows[0];
            }
            dr["guid"] = newKey;
            dr["proid"] = devId;
            dr["read"] = "F";
            dr["xh"] = CCommon.AutoId("", 0, "xh", CSysMess.ProjectDt);
            dr["addr1"] = inf.DevAddr1;
            dr["addr"] = inf.DevAddr;
            // cpuid starts at 0 and is replaced by the CpuId string only for a non-zero ProId,
            // which also marks the DevMess online and attaches the BaseMode and device info.
            dr["cpuid"] = 0;
            dr["unit"] = devUint;
            dr["dt"] = CSysMess.ModuleDt[devId];
            dr["defdt"] = CSysMess.DefValueDt[devId];
            dr["PortType"] = (int)TTrSendType.wtCUDP;
            if (fRows == null || fRows.Length == 0)
            {
                CSysMess.ProjectDt.Rows.Add(dr);
                fRows = new DataRow[] { dr };
            }
            DevMess mess = DevHelper.InlitDevMess(CSysMess.ModuleDt[devId], CSysMess.DefValueDt[devId], dr) as DevMess;
            if (inf.ProId != 0)
            {
                mess.Online = true;
                mess.BaseMode = bm;
                mess.DevInf = inf;
                dr["cpuid"] = Convert.ToString(inf.CpuId);
            }

            dr["mess"] = mess;
            //处理存储的模块
            DevArchive dv = DevDataOpr.BuildArchive(dr);
            // Archive slot 1 holds the default preset built from the row, and among the 32
            // PresetFlag entries only slot 1 is set.
            mess.Aarhive[1] = dv;
            mess.PresetFlag = new byte[32];
            mess.PresetFlag[1] = 1;
            mess.ArchiveNames[1] = "Default";
            Console.WriteLine("InitDev Key:"+ newKey + "   IP :  "+ dr["ip"].ToString());

            DataFrame df;
            // Three read requests are queued under the row's guid: hardware version, factory name
            // and device name.
            df = FrameBuild.BuildFrame(dr, mess.HardwareVer, CFunIndex.F_READ_HARDWARE_VERSION);
            FrameBuild.EnqueueDevFrame(newKey, df, false);
            df = FrameBuild.BuildFrame(dr, mess.FactoryName, CFunIndex.F_READ_FACTORY_NAME);
            FrameBuild.EnqueueDevFrame(newKey, df, false);
            df = FrameBuild.BuildFrame(dr, mess.DevName, CFunIndex.F_READ_DEVNAME);
            FrameBuild.EnqueueDevFrame(newKey, df, false);

            return dr;
        }

        /// <summary>
        /// Applies a name reply to the row whose guid equals the key and shows the device in the
        /// activity; unknown keys are ignored.
        /// </summary>
        void ReadNameEvent(string key, ProDevName devName)
        {
            if (_win != null)
            {
                Console.WriteLine("ReadNameEvent:{0}", key);
                DataRow[] drs = CSysMess.ProjectDt.Select(string.Format("guid='{0}'", ("" + key).Replace("'", "''")));
                if (drs.Length == 0) return;
                DataRow dr = drs[0];
                string name = "" + devName;
                // NUL padding is trimmed first, then whitespace; an empty result leaves devname
                // unset, and the next Refresh removes such a row.
                name = name.Trim('\0').Trim();
                if (name != "")
                {
                    dr["devname"] = name;
                }
                if (_win != null)
                {
                    // The row and the name are captured and handed to the activity on its main
                    // thread; AddDevice is called even when the name is empty.
                    _win.PostToMainThread(new Action(() =>
                    {
                        _win.AddDevice(dr["mess"] as DevOperate.DevMess, name,key,dr);
                    }));
                }
            }
        }
        #endregion


        /// <summary>
        /// Ends a scan or an InitiDevice call by detaching the four handlers the constructor
        /// attached, clearing the add/edit flags and raising Finished; exceptions are swallowed.
        /// </summary>
        void Finish()
        {
            try
            {
                ScanNetWorkDev.FoundNetDeviceEvents -= new ScanNetWorkDev.NetDeviceEvents(FoundNetDevice);
                ScanNetWorkDev.GetNetDeviceParaEvents -= new ScanNetWorkDev.NetDeviceEvents(AddNetDevice);

                if (CSysMess.ProjectDt != null)
                {
                    // Commits the rows added or edited during the scan, so their row state becomes
                    // Unchanged.
                    CSysMess.ProjectDt.AcceptChanges();

                }
                // The dialog opened by Refresh is closed through the main thread.
                _win.PostToMainThread(new Action(()=>{
                    LoadingDialogUtils.CloseDialog();
                }));
                CSysMess.IsAddNew = false;
                CSysMess.IsEditAddr = false;
                DataReceive.ReadNameEvent -= new DataReceive.ReadNameEvents(ReadNameEvent);
                DataReceive.AddDeviceEvents -= new DataReceive.NewEvents(AddDeviceEvents);


                FrameBuild.Dormancy(_newKey);
                if (Finished != null)
                {
                    Finished(this);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// For each device the scanner finds, its parameter package frame is passed back to
        /// ScanStart to request its parameters.
        /// </summary>
        void FoundNetDevice(NetDev netDev)
        {
            try
            {
                Console.WriteLine("FoundNetDevice:{0}", netDev.IP);
                byte[] buf = netDev.GetParaPackageFrame();
                //当前设备没有获得参数的机会
                scan.ScanStart(buf, -1);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Matches a scanned network device to a row, first by stored MAC and then by IP, and adds
        /// a new row when neither matches.
        /// </summary>
        void AddNetDevice(NetDev netDev)
        {
            try
            {
                Console.WriteLine("");
                Console.WriteLine("AddNetDevice:" + netDev.IP);
 
                if (CSysMess.ProjectDt == null)
                {
                    DevHelper.InlitTable();
                }
 
                DataRow[] drs = CSysMess.ProjectDt.Select("ip='" + ("" + netDev.IP).Replace("'", "''") + "'");
                DataRow dr = null;
                // A MAC match takes priority over an IP match. When a device has moved from IP A
                // to IP B, its row from A gets B and the new NetDev instead of a second row being
                // added; if several rows match, the last one is kept.
                foreach (DataRow item in CSysMess.ProjectDt.Select("ip is not null"))
                {
                    if (item["NetDev"] is NetDev && (item["NetDev"] as NetDev).MAC.Equals(netDev.MAC))
                    {
                        dr = item;
                        dr["NetDev"] = netDev;
                        dr["ip"] = netDev.IP;
                    }
                }
                // With no row at this IP and no MAC match, a new row with a fresh guid is added.
                // With an IP match but no MAC match, the first row at that IP takes the NetDev.
                if (CSysMess.ProjectDt.Rows.Count == 0 || drs.Length == 0)
                {
                    if (dr == null)
                    {
                        dr = CSysMess.ProjectDt.NewRow();

                        dr["guid"] = CCommon.BuiltNewKey();
                        dr["ip"] = netDev.IP;
                        dr["NetDev"] = netDev;
                        dr["PortType"] = (int)TTrSendType.wtCUDP ;
                        CSysMess.ProjectDt.Rows.Add(dr);
                    }
                }
                else
                {
                    if (dr == null)
                    {
                        dr = drs[0];
                        dr["NetDev"] = netDev;
                        dr["ip"] = netDev.IP;
                    }
                }
                _isFind = false;
                // Only TCP devices get further handling: after a successful connection a broadcast
                // is sent under the row's guid.
                switch (netDev.workType)
                {
                    case NetDev.NetWorkType.TCP:
                        if (TcpSend.ConnectTCP(netDev.IP, Convert.ToInt32(netDev.PortNo)))
                        {
                            FrameBuild.Broadcast((dr["guid"]).ToString(), false);
                        }
                        else
                        {
                            Console.WriteLine("Can't not connection IP {0} with TCP;", netDev.IP);
                        }
                        
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 初始化一个设备。
        /// </summary>
        /// <param Name="proid"></param>
        public void InitiDevice(uint proid)
        {
            // Builds one row under this instance's key for the given product id, without a scan.
            string newKey = _newKey;
            if (CSysMess.ProjectDt == null)
            {
                DevHelper.InlitTable();
            }
            DataRow dr = CSysMess.ProjectDt.NewRow();
            dr["guid"] = newKey;
            string devUint = "";

            dr["proid"] = proid;
            dr["xh"] = CCommon.AutoId("", 0, "xh", CSysMess.ProjectDt);
            dr["addr"] = 0;
            dr["addr1"] = 0;
            dr["cpuid"] = 0;
            dr["read"] = "F";
            dr["unit"] = devUint;
            dr["PortType"] = (int)TTrSendType.wtCUDP;
            string proidSearch = "proid=" + proid;
            string area = "";
            // When no catalogue row has this product id, the first catalogue row's product id is
            // used instead, both for the name and for the ModuleDt and DefValueDt lookups.
            DataRow[] drs = CSysMess.DevListDt.Select(proidSearch + area);
            if (drs.Length == 0)
            {
                drs = CSysMess.DevListDt.Select(proidSearch);
                if (drs.Length == 0)
                {
                    proid = Convert.ToUInt32(CSysMess.DevListDt.Rows[0]["proid"]);
                    drs = CSysMess.DevListDt.Select("proid=" + proid);
                }
            }
            devUint = "" + drs[0]["devname"];
            dr["unit"] = devUint;
            // devname is set here, so Refresh does not remove this row.
            dr["devname"] = devUint;
            dr["dt"] = CSysMess.ModuleDt[proid];
            dr["defdt"] = CSysMess.DefValueDt[proid];
            DevMess mess = DevHelper.InlitDevMess(CSysMess.ModuleDt[proid], CSysMess.DefValueDt[proid], dr) as DevMess;
            dr["mess"] = mess;
            dr["PortType"] = (int)TTrSendType.wtCUDP;
            CSysMess.ProjectDt.Rows.Add(dr);
            //处理存储的模块 
            DevArchive dv = DevDataOpr.BuildArchive(dr);
            mess.Aarhive[1] = dv;
            mess.PresetFlag = new byte[32];
            mess.PresetFlag[1] = 1;
            mess.ArchiveNames[1] = "Default";


            if (_win != null)
            {
                _win.PostToMainThread(new Action(() =>
                    {
                        _win.AddDevice(dr["mess"] as DevOperate.DevMess, devUint, newKey, dr);
                    }));
            }
            // Finish runs right away, detaching this instance's handlers and raising Finished.
            Finish();
        }
    }
}
