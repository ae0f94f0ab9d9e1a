/*
 * Reads parameters from the devices listed in CSysMess.ProjectDt, and scans the network for
 * offline devices. A read first sends a preset-info request. After that, each call to RecAckEvents
 * for a device in the table sends exactly one queued frame, so the replies set the pace. When the
 * queue is empty, the row is updated and ReadDevFinished is raised. ReadAllDevData works the same
 * way but drains one per-device queue after another. A one-second timer ends a read when no frame
 * has gone out for five seconds. Refresh broadcasts to offline devices on a background loop for up
 * to ten seconds, then raises Refrshed. Static helpers build the read-frame queue and copy device
 * parameters to and from a DevArchive.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Text;
using TouchController.Helper;
using DevOperate;
using DevOperate.DevOpr;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;
using TouchController.ui;
using Console = System.Console;
using System.Collections;
using System.ComponentModel;

namespace TouchController.Helper
{
    public class DevDataOpr
    {
        /// <summary>
        /// Gate for RecAckEvents: acknowledgments arriving while this is false are ignored.
        /// </summary>
        private bool _isRead;
        /// <summary>
        /// Set by BeginRead so that the first acknowledgment afterwards builds the frame queue and
        /// starts the timer and dialog.
        /// </summary>
        private bool _isAddFrame = false;
        private bool _isDisConect = false;
        /// <summary>
        /// Picks the branch in RecAckEvents. Only Read and ReadAll are handled there; other values
        /// fall to default and do nothing.
        /// </summary>
        private ReadMark _readMark = ReadMark.Read;
        /// <summary>
        /// Zero means no preset. A nonzero number adds a preset-load frame to the queue and stores
        /// the finished read as an archive under that number.
        /// </summary>
        private byte _presetNo = 0;
        /// <summary>
        /// Checked when the single-device queue empties. If true, the row is not updated and
        /// ReadDevFinished is not raised. It is reset to false whenever a read or scan starts.
        /// </summary>
        public bool IsCancel = false;
        public static DevDataOpr Inst
        {
            get
            {
                return _inst;
            }
        }
        /// <summary>
        /// Ticks every second on a thread-pool thread. It is started only when a read begins, and
        /// stopped when the read ends or times out.
        /// </summary>
        private System.Timers.Timer tmTimeOut = new System.Timers.Timer();
        /// <summary>
        /// Time the last frame was sent. The timer measures the five-second timeout from it.
        /// </summary>
        private DateTime lastTime = DateTime.Now;
        private Queue<DataFrame> _frameQueue = new Queue<DataFrame>();
        private string _savePath = "";
        /// <summary>
        /// Set true by the timer when a read times out; cleared again when a read or scan starts.
        /// </summary>
        bool IsTimeOut = false;
        /// <summary>
        /// Per-device frame queues for ReadAll, keyed by the device's guid column value.
        /// </summary>
        private Dictionary<string, Queue<DataFrame>> _frameQueues = new Dictionary<string, Queue<DataFrame>>();

        /// <summary>
        /// Subscribes to acknowledgments and prepares a stopped one-second timer.
        /// </summary>
        public DevDataOpr()
        {
            DataReceive.RecAckEvents += RecAckEvents;
            tmTimeOut.Elapsed += TmTimeOut_Elapsed;
            tmTimeOut.Interval = 1000;
            tmTimeOut.Stop();
        }

        /// <summary>
        /// Acts only while the loading dialog is showing. For example, if the last frame was sent
        /// at 10:00:00, the ticks at 10:00:01 through 10:00:04 do nothing, and the tick at 10:00:05
        /// or later clears IsRead, closes the dialog and stops the timer. After that, later
        /// acknowledgments are ignored.
        /// </summary>
        private void TmTimeOut_Elapsed(object sender, ElapsedEventArgs e)
        {
            DateTime now = DateTime.Now;
            if (LoadingDialogUtils.IsShowing)
            {
                if ((now - lastTime).TotalSeconds >= 5)
                {
                    IsTimeOut = true;
                    IsRead = false;
                    LoadingDialogUtils.CloseDialog();
                    tmTimeOut.Stop();
                }
            }
        }

        public bool IsRead
        {
            get
            {
                return _isRead;
            }

            set
            {
                _isRead = value;
            }
        }
        Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// key is the guid of the device that acknowledged; err is not read here.
        /// </summary>
        private void RecAckEvents(string key, uint err)
        {
            if(!IsRead)
            {
                return;
            }
            // Single quotes are doubled so a quote inside the key cannot break the filter
            // expression, and a null key becomes an empty match.
            var devArr = CSysMess.ProjectDt.Select("guid='" + (key ?? "").Replace("'", "''") + "'");
            if (devArr.Length == 0)
            {
                return;
            }
            DataRow dr = devArr[0];
            var dm = dr["mess"] as DevMess;
            switch (_readMark)
            {
                case ReadMark.Read:
                    bool isStart = false;
                    // The first acknowledgment after BeginRead is the reply to the preset-info
                    // request. For example, with three parameter frames, acknowledgment 1 builds
                    // the queue and sends frame 1, acknowledgments 2 and 3 send frames 2 and 3,
                    // and acknowledgment 4 finds the queue empty and finishes. So N frames take
                    // N+1 acknowledgments.
                    if (_isAddFrame)
                    {
                        stopwatch.Restart();
                        _frameQueue = GetDevParam(dr, CFunIndex.F_ReadData, _presetNo, true);
                        if (_presetNo != 0)
                        {
                            ProPresetLoad pro = new ProPresetLoad();
                            pro.LoadNo = _presetNo;
                            var frame = FrameBuild.BuildFrame(dr, pro, CFunIndex.F_ReadPreset);
                            _frameQueue.Enqueue(frame);
                        }
                        // Drops any null frame, including the appended preset frame, so every item
                        // later dequeued can be sent.
                        Queue<DataFrame> nq = new Queue<DataFrame>();
                        while (_frameQueue.Count > 0)
                        {
                            var frm = _frameQueue.Dequeue();
                            if (frm != null)
                            {
                                nq.Enqueue(frm);
                            }
                        }
                        _frameQueue.Clear();
                        _frameQueue = nq;
                        _isAddFrame = false;
                        LoadingDialogUtils.CreateLoadingDialog("Loading");
                        isStart = true;
                    }
                    // An empty queue means the reply to the last frame has arrived. Once IsRead is
                    // cleared here, further acknowledgments are ignored.
                    if (_frameQueue.Count == 0)
                    {
                        if (!IsCancel)
                        {
                            // Trailing NUL characters are trimmed from the device name. An empty
                            // result leaves the devname column as it was, and the factory name
                            // below is handled the same way.
                            string devName = string.Format("{0}", dm.DevName).Trim('\0').Trim();
                            if (devName != "")
                            {
                                dr["devname"] = devName;
                            }
                            string factoryName = String.Concat(dm.FactoryName.FactoryName.ToList<char>().ToArray()).Trim('\0').Trim();
                            if (factoryName != "")
                            {
                                dr["factoryname"] = factoryName;
                            }
                            if (_presetNo != 0)
                            {
                                // PresetIndex is set to zero before BuildArchive, so the stored
                                // archive records index 0. It is kept under the preset number that
                                // was read.
                                dm.PresetIndex = 0;
                                dm.CurrentPreset = _presetNo;
                                var arc = BuildArchive(dr);
                                dm.Aarhive[_presetNo] = arc;
                            }
                            IsRead = false;
                            stopwatch.Stop();
                            Console.WriteLine("读取总用时:{0}ms", stopwatch.ElapsedMilliseconds);
                            LoadingDialogUtils.CloseDialog();
                            tmTimeOut.Stop();
                            ReadFinished(dr);
                        }
                        else
                        {
                            IsRead = false;
                            stopwatch.Stop();
                            tmTimeOut.Stop();
                        }
                    }
                    else
                    {
                        // Refreshing lastTime on every send makes the timeout measure silence
                        // since the latest frame, not the length of the whole read.
                        lastTime = DateTime.Now;
                        FrameBuild.EnqueueDevFrame(key, _frameQueue.Dequeue());
                    }
                    // On the starting acknowledgment the first frame has already been sent above,
                    // so the timer starts right after it.
                    if (isStart)
                    {
                        lastTime = DateTime.Now;
                        tmTimeOut.Start();
                        IsCancel = false;
                        IsTimeOut = false;
                        LoadingDialogUtils.CreateLoadingDialog("Loading");
                    }
                    break;
                case ReadMark.ReadAll:
                    // Devices are served in the dictionary's key order, one frame per
                    // acknowledgment. For example, with device A holding two frames and B one: A
                    // frame 1, A frame 2, then A is marked read and B frame 1 is sent. On the next
                    // acknowledgment B is marked read and the run ends. Each pass also marks every
                    // device whose queue is already empty.
                    string[] strs = _frameQueues.Keys.ToArray();
                    Queue<DataFrame> q = new Queue<DataFrame>();
                    foreach (var item in strs)
                    {
                        if(_frameQueues[item].Count==0)
                        {
                            foreach (DataRow row in CSysMess.ProjectDt.Rows)
                            {
                                if(row["guid"].ToString()==item)
                                {
                                    row["read"] = "T";
                                    break;
                                }
                            }
                        }
                        if (_frameQueues[item].Count > 0)
                        {
                            // The device's own queue is used directly, so the frames it dequeues
                            // are removed from _frameQueues.
                            q = _frameQueues[item];
                            // The key is replaced by the chosen device's guid, so the frame goes
                            // to that device whichever device acknowledged.
                            key = item;
                            break;
                        }
                    }
                    // All queues are drained. This ends the run without raising ReadDevFinished.
                    if (q.Count == 0)
                    {
                        IsRead = false;
                        tmTimeOut.Stop();
                        LoadingDialogUtils.CloseDialog();

                    }
                    else
                    {
                        lastTime = DateTime.Now;
                        FrameBuild.EnqueueDevFrame(key, q.Dequeue());
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Used both after a completed read and when BeginRead skips reading. The read mark is set
        /// only for devices that are online.
        /// </summary>
        private void ReadFinished(DataRow dr)
        {
            CSysMess.CurDevRow = dr;
            var dm = dr["mess"] as DevMess;
            if(dm!=null)
            {
                if (dm.Online)
                {
                    dr["read"] = "T";
                }
            }
            ReadDevFinished?.Invoke(dr);
        }

        /// <summary>
        /// Reads only when the row is not already marked read, the device is online, and cpuid is
        /// non-blank and does not format to "0". Otherwise it finishes at once with the existing
        /// data. The frame queue, timer and dialog are set up later, in RecAckEvents, when the
        /// reply to the preset-info request arrives.
        /// </summary>
        public void BeginRead(DataRow dr, byte presetNum = 0)
        {
            DevMess dm = dr["mess"] as DevMess;
            if (dm==null)
            {
                return;
            }

            if (dr["read"].ToString()!="T" && dm != null && dm.Online && dr["cpuid"].ToString().Trim().Length > 0 && DataOpr.ToString(dr["cpuid"], "{0}") != "0")
            {
                _readMark = ReadMark.Read;
                _isAddFrame = true;
                _presetNo = presetNum;
                IsRead = true;
                ProPresetInfoGet presetInfo = new ProPresetInfoGet();
                FrameBuild.BuildFrame(dr, presetInfo, CFunIndex.F_ReadPreset2, false);

            }
            else
            {
                ReadFinished(dr);
            }
        }

        public event Action<DataRow> ReadDevFinished;
        /// <summary>
        /// With no rows given, every row in ProjectDt is considered. Only online devices with a
        /// DevMess that are not yet marked read get a queue. The first such device receives the
        /// preset-info request, whose acknowledgment starts draining the queues.
        /// </summary>
        public bool ReadAllDevData(DataRow[] drs = null)
        {
            bool ret = true;
            if (CSysMess.ProjectDt == null)
            {
                return false;
            }
            // Queues left from an earlier run are dropped before new ones are built.
            _frameQueues.Clear();
            DataRow fistdr = null;
            int frameCount = 0;
            if (drs == null)
            {
                drs = CSysMess.ProjectDt.Select();
            }
            for (int i = 0; i < drs.Length; i++)
            {
                DataRow dr = drs[i];
                var dm = dr["mess"] as DevMess;
                if (dm != null && dr["read"].ToString() != "T" && dm.Online)
                {
                    if (fistdr == null)
                    {
                        fistdr = dr;
                    }
                    string key = dr["guid"].ToString();
                    Queue<DataFrame> td = new Queue<DataFrame>();
                    td = GetDevParam(dr, CFunIndex.F_ReadData, 0, true);
                    frameCount += td.Count;
                    _frameQueues[key] = td;
                }
            }
            if (fistdr != null)
            {
                _readMark = ReadMark.ReadAll;
                IsTimeOut = false;
                IsRead = true;
                ProPresetInfoGet presetInfo = new ProPresetInfoGet();
                FrameBuild.BuildFrame(fistdr, presetInfo, CFunIndex.F_ReadPreset2, false);
                lastTime = DateTime.Now;
                tmTimeOut.Start();
                IsCancel = false;
                IsTimeOut = false;
                LoadingDialogUtils.CreateLoadingDialog("Loading");
                if (IsTimeOut || IsCancel)
                {
                    ret = false;
                }

            }
            else
            {
                ret = true;
            }
            return ret;
        }

        public event Action<DataRow> Refrshed;
        /// <summary>
        /// Reconnects over TCP when netDev is given and broadcasts to this offline device;
        /// IsConnecting is set only while it connects.
        /// </summary>
        public void RefreshSingle(DataRow row, NetDev netDev = null)
        {
            if (CSysMess.ProjectDt == null)
            {
                return;
            }
            DevMess dm = row["mess"] as DevMess;
            if(dm!=null)
            {
                if (!dm.Online)
                {
                    // Clears the offline flag and the pending TCP frame list before connecting, so
                    // stale frames are not sent on the new connection.
                    CSysMess.Offline = false;
                    TcpSend.DevFrameList.Clear();
                    CSysMess.IsConnecting = true;
                    System.Threading.Thread.Sleep(100);
                    if(row != null && netDev!=null )
                    {
                        if (!TcpSend.ConnectTCP(netDev.IP, Convert.ToInt32(netDev.PortNo)))
                        {
                            CSysMess.IsConnecting = false;
                            return;
                        }
                    }
                    FrameBuild.Dormancy(CCommon.BuiltNewKey());
                    CSysMess.IsConnecting = false;

                    BackgroundWorker bworker = new BackgroundWorker();
                    bworker.WorkerReportsProgress = true;
                    bworker.WorkerSupportsCancellation = true;

                    if (dm.Online == false)
                    {
                        // State is checked again before broadcasting, because the row can be
                        // deleted or the device can come online during the connection steps above.
                        if(row.RowState==DataRowState.Deleted)
                        {
                            return;
                        }
                        if(dm.Online)
                        {
                            return;
                        }
                        // addr1 must parse as a uint and addr as a ushort. Column text outside
                        // those ranges throws.
                        var addr1 = uint.Parse(row["addr1"].ToString());
                        var addr = ushort.Parse(row["addr"].ToString());
                        FrameBuild.Broadcast(row, addr1, addr);
                    }
                }
            }
        }

        /// <summary>
        /// Refresh passes null here after a scan ends. IsConnecting is cleared before the event, so
        /// handlers can start a new refresh.
        /// </summary>
        public void ForceRefresh(DataRow dr)
        {
            CSysMess.IsConnecting = false;
            if(Refrshed!=null)
            {
                Refrshed.Invoke(dr);
            }
        }

        public void Refresh(DataRow row, NetDev netDev = null)
        {
            if (CSysMess.ProjectDt == null)
            {
                return;
            }

            // While a scan or connection is in progress, IsConnecting is true and further calls
            // return without doing anything.
            if (CSysMess.IsConnecting == false)
            {
                CSysMess.Offline = false;
                TcpSend.DevFrameList.Clear();
                CSysMess.IsConnecting = true;
                System.Threading.Thread.Sleep(100);
                if (row != null && netDev != null)
                {
                    // A failed connection ends the refresh and clears IsConnecting, so a later call
                    // can try again.
                    if (!TcpSend.ConnectTCP(netDev.IP, Convert.ToInt32(netDev.PortNo)))
                    {
                        CSysMess.IsConnecting = false;
                        return;
                    }
                }
                // Scan budget in milliseconds. Each pass sleeps 100 ms and adds 100, so at most
                // 100 passes run: nms goes 0, 100, ... 9900, then 10000 stops the loop.
                int totalms = 10000;
                FrameBuild.Dormancy(CCommon.BuiltNewKey());

                BackgroundWorker bworker = new BackgroundWorker();
                bworker.WorkerReportsProgress = true;
                bworker.WorkerSupportsCancellation = true;
                bworker.DoWork += (sender, e) =>
                {
                    int nms = 0;
                    while (true)
                    {
                        bool targetOnline = false;
                        if (bworker.CancellationPending || nms >= totalms)
                        {
                            break;
                        }
                        foreach (DataRow dr in CSysMess.ProjectDt.Rows)
                        {
                            DevMess dm = dr["mess"] as DevMess;
                            // Rows without a DevMess are broadcast by guid on every pass, even
                            // when a target row is given, unless the row is deleted.
                            if(dm==null)
                            {
                                if(dr.RowState!=DataRowState.Deleted)
                                {
                                    FrameBuild.Broadcast(dr["guid"].ToString(), false);
                                }
                                continue;
                            }
                            // With a target row, all other devices are skipped. Without one, every
                            // offline device is broadcast to on each pass for the full budget,
                            // unless the worker is cancelled.
                            if (row != null)
                            {
                                if (dr["guid"].ToString() != row["guid"].ToString())
                                {
                                    continue;
                                }
                            }
                            // With a target row, the scan ends as soon as the target is online.
                            if (row != null)
                            {
                                if (dm.Online == true)
                                {
                                    targetOnline = true;
                                    break;
                                }
                            }
                            if (dm.Online == false)
                            {
                                if (dr.RowState == DataRowState.Deleted)
                                {
                                    continue;
                                }
                                if (dm.Online)
                                {
                                    continue;
                                }
                                var addr1 = uint.Parse(dr["addr1"].ToString());
                                var addr = ushort.Parse(dr["addr"].ToString());

                                FrameBuild.Broadcast(dr, addr1, addr);
                            }
                        }
                        if (targetOnline)
                        {
                            break;
                        }
                        bworker.ReportProgress(nms);
                        System.Threading.Thread.Sleep(100);
                        nms += 100;
                    }
                    // The elapsed milliseconds become the worker's result. They show whether the
                    // loop stopped early or used the full budget.
                    e.Result = nms;
                };

                // Runs after the loop ends for any reason. It stops the timer, closes the scanning
                // dialog and raises Refrshed with a null row.
                bworker.RunWorkerCompleted += (sender, e) =>
                {
                    tmTimeOut.Stop();
                    LoadingDialogUtils.CloseDialog();
                    ForceRefresh(null);
                    CSysMess.IsConnecting = false;
                };

                bworker.RunWorkerAsync();
                
                IsCancel = false;
                IsTimeOut = false;
                LoadingDialogUtils.CreateLoadingDialog("Scaning...");
            }
        }

        /// <summary>
        /// Frames are queued in this order: preset names, channel names, gains, mixers, auto-mix
        /// inputs, global gain, auto-mix output, hardware version, factory data, device name, the
        /// factory-password command, and then preset lock parameters. GainList and MixerList are
        /// used without null checks, so they must be set. Setting dm.PresetIndex is a side effect
        /// that the built frames can depend on.
        /// </summary>
        public static Queue<DataFrame> GetDevParam(DataRow dr, CFunIndex funIndex, byte presetIndex, bool getPresetNames)
        {
            DevMess dm = dr["mess"] as DevMess;
            Queue<DataFrame> qt = new Queue<DataFrame>();
            dm.PresetIndex = presetIndex;
            if(getPresetNames)
            {
                ProPresetSave pro = new ProPresetSave();
                // One name request per preset slot, numbered from zero. For example, a PresetFlag
                // array of length 4 queues presets 0, 1, 2 and 3, whatever their flags.
                for (int i = 0; i < dm.PresetFlag.Length; i++)
                {
                    pro.PresetNo = Convert.ToUInt32(i);
                    DataFrame frame = FrameBuild.BuildFrame(dr, pro, CFunIndex.F_PresetName);
                    qt.Enqueue(frame);
                }
            }
            if (dm.ChannelNames != null)
            {
                foreach (var key in dm.ChannelNames.Keys)
                {
                    DataFrame frame = FrameBuild.BuildFrame(dr, dm.ChannelNames[key], funIndex);
                    qt.Enqueue(frame);
                }
            }
            foreach (var key in dm.GainList.Keys)
            {
                DataFrame frame = FrameBuild.BuildFrame(dr, dm.GainList[key], funIndex);
                qt.Enqueue(frame);
            }
            foreach (var key in dm.MixerList.Keys)
            {
                DataFrame frame = FrameBuild.BuildFrame(dr, dm.MixerList[key], funIndex);
                qt.Enqueue(frame);
            }
            if (dm.AutoMixInList != null)
            {
                foreach (var key in dm.AutoMixInList.Keys)
                {
                    DataFrame frame = FrameBuild.BuildFrame(dr, dm.AutoMixInList[key], funIndex);
                    qt.Enqueue(frame);
                }
            }
            if (dm.G_Gain != null)
            {
                DataFrame frame = FrameBuild.BuildFrame(dr, dm.G_Gain, funIndex);
                qt.Enqueue(frame);
            }
            if (dm.AutoMixOut != null)
            {
                DataFrame frame = FrameBuild.BuildFrame(dr, dm.AutoMixOut, funIndex);
                qt.Enqueue(frame);
            }
            qt.Enqueue(FrameBuild.BuildFrame(dr, dm.HardwareVer, CFunIndex.F_ReadHwVer));
            qt.Enqueue(FrameBuild.BuildFrame(dr, dm.FactoryName, CFunIndex.F_ReadFacPara));
            qt.Enqueue(FrameBuild.BuildFrame(dr, dm.DevName, CFunIndex.F_ReadDevName));
            qt.Enqueue(FrameBuild.BuildFrame(dr, dm.DevName, CFunIndex.F_SetFactoryPasswd));
            if (dm.PresetLockParam != null)
            {
                {
                    DataFrame frame = FrameBuild.BuildFrame(dr, dm.PresetLockParam, funIndex);
                    qt.Enqueue(frame);
                }
                // Lock parameters for each preset whose flag is nonzero are added only on a data
                // read.
                if(funIndex== CFunIndex.F_ReadData)
                {
                    for (int i = 0; i < dm.PresetFlag.Length; i++)
                    {
                        if(dm.PresetFlag[i]!=0)
                        {
                            DataFrame frame = FrameBuild.BuildFrame(dr, dm.PresetLockParams[i], funIndex);
                            qt.Enqueue(frame);
                        }
                    }
                }

            }

            // Null frames are dropped, so callers can send each dequeued item as it is.
            Queue<DataFrame> nq = new Queue<DataFrame>();
            while (qt.Count > 0)
            {
                var frm = qt.Dequeue();
                if (frm != null)
                {
                    nq.Enqueue(frm);
                }
            }
            return nq;
        }

        /// <summary>
        /// Makes a cloned snapshot of the device's current parameters. Input arrays are filled by
        /// position in InputNames key order, and output arrays by position in OutputNames key
        /// order. Keys with no matching entry leave null. A name list longer than InputNum or
        /// OutputNum overruns its array.
        /// </summary>
        public static DevArchive BuildArchive(DataRow dr)
        {
            DevMess dm = dr["mess"] as DevMess;
            DevArchive arc = new DevArchive();
            arc.PresetIndex = dm.PresetIndex;
            arc.InChannelNameList = new ProChanel_Name_Set[dm.InputNum];
            arc.OutChannelNameList = new ProChanel_Name_Set[dm.OutputNum];
            arc.InGainList = new ProGain[dm.InputNum];
            arc.OutGainList = new ProGain[dm.OutputNum];

            arc.AutoMixInList = new ProAutoMix_In_Set[dm.InputNum];
            // The mixer key order is saved so MixerList below lines up with it by index.
            arc.MixerNameList = dm.MixerList.Keys.ToArray().Clone() as string[];
            if (dm.G_Gain != null)
            {
                arc.G_Gain = dm.G_Gain.Clone() as ProGain;
            }

            for (int i = 0; i < dm.InputNames.Keys.Count; i++)
            {
                string key = dm.InputNames.Keys.ToArray()[i];
                if (dm.GainList == null || !dm.GainList.ContainsKey(key) || dm.GainList[key] == null)
                {
                    arc.InGainList[i] = null;
                }
                else
                {
                    arc.InGainList[i] = dm.GainList[key].Clone() as ProGain;
                }
                if (dm.ChannelNames == null || !dm.ChannelNames.ContainsKey(key) || dm.ChannelNames[key] == null)
                {
                    arc.InChannelNameList[i] = null;
                }
                else
                {
                    arc.InChannelNameList[i] = dm.ChannelNames[key].Clone() as ProChanel_Name_Set;
                }
                if (dm.AutoMixInList == null || !dm.AutoMixInList.ContainsKey(key) || dm.AutoMixInList[key] == null)
                {
                    arc.AutoMixInList[i] = null;
                }
                else
                {
                    arc.AutoMixInList[i] = dm.AutoMixInList[key].Clone() as ProAutoMix_In_Set;
                }
            }
            for (int i = 0; i < dm.OutputNames.Keys.Count; i++)
            {
                string key = dm.OutputNames.Keys.ToArray()[i];
                if (dm.GainList != null && dm.GainList.ContainsKey(key))
                {
                    arc.OutGainList[i] = dm.GainList[key].Clone() as ProGain;
                }
                if (dm.ChannelNames == null || !dm.ChannelNames.ContainsKey(key) || dm.ChannelNames[key] == null)
                {
                    arc.OutChannelNameList[i] = null;
                }
                else
                {
                    arc.OutChannelNameList[i] = dm.ChannelNames[key].Clone() as ProChanel_Name_Set;
                }
                // This copy happens inside the output loop, so AutoMixOut is archived only when
                // OutputNames has at least one key.
                if (dm.AutoMixOut != null)
                {
                    arc.AutoMixOut = dm.AutoMixOut.Clone() as ProAutoMix_Out_Set;
                }
            }

            arc.MixerList = new ProMixer[arc.MixerNameList.Length];
            for (int i = 0; i < arc.MixerNameList.Length; i++)
            {
                arc.MixerList[i] = dm.MixerList[arc.MixerNameList[i]].Clone() as ProMixer;
            }
            if (dm.PresetLockParam != null)
            {
                arc.PresetLockParam = dm.PresetLockParam.Clone() as ProPresetLockParam;
            }
            return arc;
        }

        /// <summary>
        /// Reverses BuildArchive by copying archived values into the device's existing objects,
        /// matched by position. So InputNames, OutputNames and MixerList must keep the key order
        /// they had when the archive was built. A null archive leaves the device unchanged.
        /// </summary>
        public static void TbCurrPreset(DevMess dm, DevArchive arc)
        {
            if (arc == null)
            {
                return;
            }
            int goutCount = 0;
            foreach (var key in dm.OutputNames.Keys)
            {
                if (dm.ChannelNames != null && dm.ChannelNames.ContainsKey(key) && arc.OutChannelNameList[goutCount] != null)
                {
                    dm.ChannelNames[key].Chanel_Name_Set = (Chanel_Name_Set)arc.OutChannelNameList[goutCount].Chanel_Name_Set.Clone();
                }
                if (dm.GainList.ContainsKey(key) && arc.OutGainList[goutCount] != null)
                {
                    dm.GainList[key].Gain = (Gain)arc.OutGainList[goutCount].Gain.Clone();
                }
                goutCount++;
            }
            int ginCount = 0;
            foreach (var key in dm.InputNames.Keys)
            {
                if (dm.GainList.ContainsKey(key) && arc.InGainList[ginCount] != null)
                {
                    dm.GainList[key].Gain = (Gain)arc.InGainList[ginCount].Gain.Clone();
                }
                if (dm.ChannelNames != null && dm.ChannelNames.ContainsKey(key) && arc.InChannelNameList[ginCount] != null)
                {
                    dm.ChannelNames[key].Chanel_Name_Set = (Chanel_Name_Set)arc.InChannelNameList[ginCount].Chanel_Name_Set.Clone();
                }
                if (dm.AutoMixInList != null && dm.AutoMixInList.ContainsKey(key) && arc.AutoMixInList[ginCount] != null)
                {
                    dm.AutoMixInList[key].Mixer = (AutoMix_In_Set)arc.AutoMixInList[ginCount].Mixer.Clone();
                }
                ginCount++;
            }
            {
                if (arc.G_Gain != null)
                {
                    dm.G_Gain.Gain = (Gain)arc.G_Gain.Gain.Clone();
                }
            }
            //输出通道混音器信息

            int nCount = 0;
            // Mixers are restored purely by index, so arc.MixerList needs at least as many entries
            // as MixerList has keys.
            foreach (var key in dm.MixerList.Keys)
            {
                {
                    dm.MixerList[key].Mixer = (Mixer)arc.MixerList[nCount].Mixer.Clone();
                }
                nCount++;
            }
            //自动混音输出
            if (arc.AutoMixOut != null)
            {
                dm.AutoMixOut.Mixer = (AutoMix_Out_Set)arc.AutoMixOut.Mixer.Clone();
            }
            if (arc.PresetLockParam != null)
            {
                dm.PresetLockParam.PresetLockParam = (PresetLockParam)arc.PresetLockParam.PresetLockParam.Clone();
            }
        }
        #region 读取

        /// <summary>
        /// Single instance shared through Inst, created when the type is first used.
        /// </summary>
        static DevDataOpr _inst = new DevDataOpr();

        /// <summary>
        /// Selects how RecAckEvents treats an acknowledgment.
        /// </summary>
        enum ReadMark
        {
            Read, LoadFact, SaveFact, LoadFile, Copy, ReadAll, Refresh
        }

        #endregion
    }
}
