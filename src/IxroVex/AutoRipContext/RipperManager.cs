/*
 * Keeps two lists of ripping wrappers: streams now running, and streams already told to stop whose
 * stop callback has not yet arrived. It starts streams in several modes (manual, continuous
 * manual, wish hunting, recording timer, play only and automatic), killing lower-priority running
 * streams when server-count or bandwidth limits would be exceeded. A bandwidth DispatcherTimer
 * uses BandwidthThreshold to decide whether to stop the worst stream or to raise an adaptive
 * ceiling and add another automatic server. A soft-stop timer ends automatic ripping after a
 * configured timeout unless all automatic streams finish earlier. SetRipManagerWrapper must be
 * called before any start, because every wrapper is created through it, and SetLimits must raise
 * the zero default limits before anything counts as having room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using AutoRip;
using BelsaTra.Utils;
using ManagedInterfaces;

namespace IxroVex.AutoRipContext
{
  public class RipperManager : AutoRip.IRipperManagerLimits
  {
    /// <summary>
    /// Mode passed to StartItem and MakeRoom; automatic starts go through StartItemAutomatic, so
    /// neither switch handles automatic.
    /// </summary>
    enum eRipMode
    {
      manual,
      manual_countinous,
      wishunting,
      automatic,
      recording_job
    }



    /// <summary>
    /// Cap on concurrent wma and wmastandalone streams; FindNextServer skips WMA candidates once
    /// the cap is reached, and MustStopWMA reports true only when the count equals it.
    /// </summary>
    readonly int MAX_WMA_THREADS = 3;
    /// <summary>
    /// Automatic starts are refused only when the PPQ count is strictly greater than this value.
    /// </summary>
    readonly int DONT_ADD_NEW_SERVER_QUEUE_ITEMS_LIMIT = 40;


    private RTBusinessLogic _bussinesLogic;
    private BandwidthThreshold _bandwidthThreshold;
    private RTDataModel _radioDataModel;
    private RipServerPickupMechanism _pickUpMechanism;
    /// <summary>
    /// Every aggregate property (bandwidth, counts) is computed live from this list, so adding or
    /// removing a wrapper changes IsRoomFull and CheckUserLimits at once.
    /// </summary>
    private List<AutoRip.IRippingWrapper> _runningThreads; //List of IRippingWrapper
    /// <summary>
    /// Wrappers already stopped but not yet confirmed by OnRipperStopped; while a stream id is
    /// here, start requests for it are refused and stop requests are skipped or only logged.
    /// </summary>
    private List<AutoRip.IRippingWrapper> _dyingThreads;
    /// <summary>
    /// Factory for new wrappers; null until SetRipManagerWrapper is called, so a start made before
    /// that call fails on the null reference.
    /// </summary>
    private AutoRip.IRipManagerWrapper ripManagerWrapper;


    private Dispatcher _mainDispatcher;
    /// <summary>
    /// Its interval is recomputed from RunningServers each time StartBandwidthManagementTimer
    /// starts it.
    /// </summary>
    private DispatcherTimer _bandwidthSpanTimer;
    private DispatcherTimer _softStopTimer;
    private RipActionUpdater _tormeraAction;
    /// <summary>
    /// Adaptive ceiling for automatic ripping, in kbps. It starts at StartBandwidth, drops by a
    /// killed stream's bitrate, grows by BandwidthIncrementStep on shouldStart, is raised by
    /// StartItem to fit a new start, and is recomputed by SetLimits.
    /// </summary>
    private int _maxAlowedBandwidth;
    /// <summary>
    /// Both limits stay 0 until SetLimits, so IsRoomFull is true before then; int.MaxValue is
    /// treated as "unlimited" by SetLimits.
    /// </summary>
    private int _serverLimit;
    private int _bandwidthLimit;
    private bool _isAutomaticRunning;
    /// <summary>
    /// Cooldown after a shouldStop: set to 2, and each shouldStart tick decrements it instead of
    /// growing. Trace: stop sets 2; the next shouldStart is skipped (2→1), the one after is skipped
    /// (1→0), and the third may grow and add a server.
    /// </summary>
    private int _addCounterOnAutomatic;


    public bool IsAutomaticRunning
    {
      get { return _isAutomaticRunning; }
      set { _isAutomaticRunning = value; }
    }

    /// <summary>
    /// Soft stop is active exactly while its timer is enabled, so stopping the timer ends the
    /// soft-stop state.
    /// </summary>
    public bool IsSoftStopActive
    {
      get
      {
        return _softStopTimer.IsEnabled;
      }
    }

    /// <summary>
    /// Sum of kbps over every running wrapper, play-only streams included.
    /// </summary>
    public int RunningBandwidth
    {
      get
      {
        return _runningThreads.Select(itm => itm.ServerItem.getBitrateKbps()).Sum();
      }
    }

    /// <summary>
    /// Leaves out streams still flagged JustStarted; the bandwidth timer uses this figure together
    /// with NotJustStartedServersCount.
    /// </summary>
    public int RunningBandwidthNotJustStarted
    {
      get
      {
        return _runningThreads.Where(itm => !itm.JustStarted).Select(itm => itm.ServerItem.getBitrateKbps()).Sum();
      }
    }

    public long TotalDownladedLastRefresh
    {
      get
      {
        return _runningThreads.Select(itm => itm.DownloadedLastRefresh).Sum();
      }
    }

    public int RunningServers
    {
      get
      {
        return _runningThreads.Count;
      }
    }

    public int NotJustStartedServersCount
    {
      get
      {
        return _runningThreads.Count(itm => itm.JustStarted == false);
      }
    }

    public int AutomaticRunningServers
    {
      get
      {
        return _runningThreads.Count(itm => itm.IsAutomatic);
      }
    }

    public int WMARunnginServers
    {
      get
      {
        return _runningThreads.Count(itm => itm.ServerItem.StreamType == eStreamType.wma || itm.ServerItem.StreamType == eStreamType.wmastandalone);
      }
    }

    public int WishhuntingRunningServers
    {
      get
      {
        return _runningThreads.Count(itm => itm.IsWishHunting);
      }
    }

    /// <summary>
    /// Any one of three limits fills the room. Example: server limit 5, bandwidth limit 1000,
    /// ceiling 640, three streams totalling 640 kbps; the room is full because of the adaptive
    /// ceiling alone.
    /// </summary>
    public bool IsRoomFull
    {
      get
      {
        if (RunningServers >= _serverLimit || RunningBandwidth >= _bandwidthLimit || RunningBandwidth >= _maxAlowedBandwidth)
        {
          return true;
        }
        return false;
      }
    }



    public RipperManager(RTBusinessLogic bsLogic, RTDataModel dtModel, ITormeraInterfaces tormeraInterface)
    {
      _bussinesLogic = bsLogic;
      _radioDataModel = dtModel;
      // Threshold settings come from the auto-rip ripping-threshold configuration and are read
      // only here.
      _bandwidthThreshold = new BandwidthThreshold(tormeraInterface.getTormeraConfig().getAutoRipConfig().getRippingThresholdConfig());
      _tormeraAction = new RipActionUpdater(tormeraInterface.getTormeraActionsMaster());

      _dyingThreads = new List<IRippingWrapper>();
      _runningThreads = new List<IRippingWrapper>();

      _pickUpMechanism = new RipServerPickupMechanism(_bussinesLogic.QBuilder);

      // The DispatcherTimer constructor binds to the current thread's dispatcher, so both Tick
      // handlers run on the constructing thread.
      _mainDispatcher = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
      _bandwidthSpanTimer = new DispatcherTimer();
      _bandwidthSpanTimer.Tick += new EventHandler(bandwidthSpanTimer_Tick);
      // The ceiling starts at the threshold's start bandwidth until SetLimits or the timer changes
      // it.
      _maxAlowedBandwidth = _bandwidthThreshold.StartBandwidth;


      _softStopTimer = new DispatcherTimer();
      // TimeSpan(hours, minutes, seconds), so the configured soft-stop timeout is in minutes.
      _softStopTimer.Interval = new TimeSpan(0, tormeraInterface.getTormeraConfig().getAutoRipConfig().getSoftStopTimeOut(), 0);
      _softStopTimer.Tick += new EventHandler(softStopTimer_Tick);

    }

    /// <summary>
    /// The timeout expired before all automatic streams finished: kill them and report with true.
    /// OnRipperStopped reports the same message with false when soft stop completes on its own.
    /// </summary>
    void softStopTimer_Tick(object sender, EventArgs e)
    {
      StopAutomatic();
      _bussinesLogic.ShowSoftStopFinnishMessage(true);
    }

    /// <summary>
    /// LastTime is reset only when the timer was running, so each Stop/Start pair starts a fresh
    /// measurement window.
    /// </summary>
    void StopBandwidthManagementTimer()
    {
      if (_bandwidthSpanTimer.IsEnabled)
      {
        _bandwidthSpanTimer.Stop();
        _bandwidthThreshold.LastTime = 0;
      }
    }

    /// <summary>
    /// Does nothing if the timer is already enabled, so callers stop it first when the server count
    /// has changed and a new interval is needed.
    /// </summary>
    void StartBandwidthManagementTimer()
    {
      if (!_bandwidthSpanTimer.IsEnabled)
      {
        _bandwidthSpanTimer.Interval = _bandwidthThreshold.GetTimerTickcount(RunningServers);
        _bandwidthSpanTimer.Start();
      }
    }

    /// <summary>
    /// Periodic control step: either shed the worst stream and lower the ceiling, or raise the
    /// ceiling and try to add one automatic server.
    /// </summary>
    void bandwidthSpanTimer_Tick(object sender, EventArgs e)
    {
      BandwidthThreshold.eAction cur_action = _bandwidthThreshold.CheckAction(RunningBandwidthNotJustStarted, TotalDownladedLastRefresh, NotJustStartedServersCount);
      if (cur_action == BandwidthThreshold.eAction.shouldStop)
      {
        IRippingWrapper item = FindWorstRunningItem();
        if (item != null)
        {
          // A stream being listened to is never killed here, and then the ceiling is not lowered,
          // but the cooldown counter is still set.
          if (!item.ServerItem.IsListening)
          {
            KillItem(item.ServerItem.StreamId, (int)eRecorderStopCodes.bad_connection);
            // Example: ceiling 640, killed stream 128 kbps → ceiling 512, so FindBestServer
            // accepts less afterwards.
            _maxAlowedBandwidth -= item.ServerItem.getBitrateKbps();
          }
        }

        _addCounterOnAutomatic = 2;
      }
      else if (cur_action == BandwidthThreshold.eAction.shouldStart)
      {
        if (_addCounterOnAutomatic == 0)
        {
          // The ceiling grows only while it stays below current usage plus one max-bitrate stream.
          // Example: MaxBitrate 320, running 640, step 64, ceiling 900: 964 < 960 fails, so no
          // growth. It is then clamped to the user bandwidth limit.
          if (_maxAlowedBandwidth + _bandwidthThreshold.BandwidthIncrementStep < _bandwidthThreshold.MaxBitrate + RunningBandwidth)
          {
            _maxAlowedBandwidth += _bandwidthThreshold.BandwidthIncrementStep;
          }
          if (_maxAlowedBandwidth > _bandwidthLimit) { _maxAlowedBandwidth = _bandwidthLimit; }

          if (IsAutomaticRunning)
          {

            // While soft stop runs, the ceiling may still grow but no new automatic server is
            // added.
            if (IsSoftStopActive) { return; }

            RTListServerItem item = FindBestServer();
            if (item != null)
            {
              if (TooManyItemsInQueue())
              {
                return;
              }

              // Stop and restart around the start so the interval is recomputed for the new server
              // count.
              StopBandwidthManagementTimer();
              StartItemAutomatic(item);
              StartBandwidthManagementTimer();
            }

          }
        }
        if (_addCounterOnAutomatic > 0) { _addCounterOnAutomatic--; }
      }


    }

    public void SetRipManagerWrapper(IRipManagerWrapper rm)
    {
      ripManagerWrapper = rm;
    }

    /// <summary>
    /// Matches the server Id rather than the StreamId, so a second entry for an already running
    /// server is not picked.
    /// </summary>
    IRippingWrapper FindDuplicateItem(int serverid)
    {
      return _runningThreads.FirstOrDefault(itm => itm.ServerItem.Id == serverid);
    }

    IRippingWrapper FindRunningItem(int id)
    {
      return _runningThreads.FirstOrDefault(itm => itm.ServerItem.StreamId == id);
    }

    /// <summary>
    /// There is only one playing task at all
    /// </summary>
    private IRippingWrapper FindPlayingItem()
    {
      return _runningThreads.FirstOrDefault(itm => itm.ServerItem.IsListening == true);
    }

    /// <summary>
    /// Asks the priority manager at MAXPRIO_LEVEL without WMA preference; returns null when the
    /// returned id matches no running stream.
    /// </summary>
    IRippingWrapper FindWorstRunningItem()
    {
      RipPriorityManager pmgr = new RipPriorityManager();
      int id = pmgr.GetWorstRunningItem(_runningThreads, RipPriorityManager.MAXPRIO_LEVEL, false);
      return FindRunningItem(id);
    }

    /// <summary>
    /// The outer loop runs once. Each candidate pulled from the pickup mechanism is consumed even
    /// if rejected: already running by stream or server Id, dying, marked failed, or WMA while the
    /// WMA cap is reached. FindBestServer resets the index before searching.
    /// </summary>
    RTListServerItem FindNextServer()
    {
      while (true)
      {
        RTListServerItem itm;
        while ((itm = _pickUpMechanism.GetNext()) != null)
        {
          if (FindRunningItem(itm.StreamId) == null && FindDuplicateItem(itm.Id) == null && _dyingThreads.FirstOrDefault(witm => witm.ServerItem.StreamId == itm.StreamId) == null)
          {
            if (!_bussinesLogic.FailedSrvManager.IsServerFailed(itm.StreamId))
            {
              if (!(itm.StreamType == eStreamType.wmastandalone || itm.StreamType == eStreamType.wma) || WMARunnginServers < MAX_WMA_THREADS)
              {
                return itm;
              }

            }
          }
        }
        return null;
      }
    }

    /// <summary>
    /// Servers use a strict less-than and bandwidth uses less-or-equal. Example: limit 1000,
    /// running 872, item 128 → 1000 is accepted.
    /// </summary>
    bool CheckUserLimits(IRTListServerItem itm)
    {
      if (RunningServers < _serverLimit && RunningBandwidth + itm.getBitrateKbps() <= _bandwidthLimit)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Find lower priority jobs and kills them. It is a subrutine for StartItem
    /// </summary>
    bool MakeRoom(eRipMode ripMode, RTListServerItem item)
    {
      // A stream larger than the whole bandwidth limit can never fit, so nothing is killed for it.
      if (_bandwidthLimit < item.getBitrateKbps())
      {
        return false;
      }

      RipPriorityManager pmgr = new RipPriorityManager();
      RipPriorityManager.ePriorityType priorityType = RipPriorityManager.ePriorityType.none;
      bool manual = false;
      // Any mode not listed leaves priorityType at none and manual at false.
      switch (ripMode)
      {
        case eRipMode.manual:
        case eRipMode.manual_countinous:
          priorityType = RipPriorityManager.ePriorityType.manual;
          manual = true;
          break;
        case eRipMode.wishunting:
          priorityType = RipPriorityManager.ePriorityType.wishhunting;
          manual = false;
          break;
        case eRipMode.recording_job:
          priorityType = RipPriorityManager.ePriorityType.rectimer;
          manual = false;
          break;

      }
      // && binds tighter than ||, so the loop runs while (servers are running and the item does
      // not fit) or the WMA cap is reached. Each pass kills one stream, which leaves the running
      // list, so the counts shrink; the loop fails when no victim is found.
      while (RunningServers > 0 && !CheckUserLimits(item) || MustStopWMA(item))
      {
        bool mustStopWMA = false;
        // Only manual starts ask the priority manager to prefer a WMA victim.
        if (priorityType == RipPriorityManager.ePriorityType.manual)
        {
          mustStopWMA = MustStopWMA(item);
        }

        double prio = pmgr.GetStartLevelPriority(priorityType, item.IsFavorite, manual);
        int id = pmgr.GetWorstRunningItem(_runningThreads, prio, mustStopWMA);
        var itemToKill = FindRunningItem(id);
        if (itemToKill == null)
        {
          return false;
        }

        KillItem(itemToKill.ServerItem.StreamId, (int)eRecordingTimerStopCode.job_priority);

      }
      return true;
    }

    /// <summary>
    /// Three outcomes: refused while the stream is dying; an already running stream is turned into
    /// a recording timer in place; otherwise a fresh recording-job start.
    /// </summary>
    public bool StartRecTimerItem(RecordingTimerJob recJob)
    {
      IRippingWrapper ditem = _dyingThreads.FirstOrDefault(ditm => ditm.ServerItem.StreamId == recJob.StreamID);
      if (ditem != null)
      {
        Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("StartRecTimerItem falied becuase streamID={0} is dying", recJob.StreamID));
        return false;
      }


      IRippingWrapper item = FindRunningItem(recJob.StreamID);
      if (item != null)
      {

        // A stream already recording by timer cannot take a second job, so the job fails with
        // server_running.
        if (item.IsRecordingTimer)
        {
          recJob.RecordingStatus = eRecordingTimerStatus.failed;
          recJob.StopCode = eRecordingTimerStopCode.server_running;
          return false;
        }

        // Reuses the running wrapper: flags are set on its server item and the wrapper is
        // switched, with no new wrapper and no limit check.
        item.ServerItem.IsRecordingTimer = true;
        item.ServerItem.IsDownloading = true;
        recJob.StopCode = eRecordingTimerStopCode.none;
        recJob.RecordingStatus = eRecordingTimerStatus.running;
        item.SetRecordingTimer();
        return true;
      }

      // The dying case was rejected above, so a failure here comes from MakeRoom and is reported
      // as bandwidth_limit.
      bool started = StartItem(recJob.ServerItm, eRipMode.recording_job, "");
      if (!started)
      {
        recJob.RecordingStatus = eRecordingTimerStatus.failed;
        recJob.StopCode = eRecordingTimerStopCode.bandwidth_limit;
      }
      else
      {
        recJob.ServerItm.IsRecordingTimer = true;
        recJob.StopCode = eRecordingTimerStopCode.none;
        recJob.RecordingStatus = eRecordingTimerStatus.running;
      }

      return started;

    }

    /// <summary>
    /// Shared start path for every mode except automatic and play only: make room by priority,
    /// create and start the wrapper, then register it.
    /// </summary>
    bool StartItem(IRTListServerItem item, eRipMode ripMode, string wishedTrack)
    {
      IRippingWrapper ditem = _dyingThreads.FirstOrDefault(ditm => ditm.ServerItem.StreamId == item.StreamId);
      if (ditem != null)
      {
        Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("StartItem falied becuase streamID={0} is dying", item.StreamId));
        return false;
      }

      // The cast to RTListServerItem is unchecked, so the item must be that concrete type.
      if (!MakeRoom(ripMode, (RTListServerItem)item))
      {
        // the bandwidth is obviously not enough to reach this item
        return false;
      }

      StopBandwidthManagementTimer();
      // Raises the ceiling so it covers the new stream. Example: running 512, item 128, ceiling
      // 600 → 640.
      if (_maxAlowedBandwidth < RunningBandwidth + item.getBitrateKbps())
      {
        _maxAlowedBandwidth = RunningBandwidth + item.getBitrateKbps();
      }
      IRippingWrapper wrap = ripManagerWrapper.CreateRippingWrapper(item);
      item.IsDownloading = true;
      switch (ripMode)
      {
        case eRipMode.manual:
          wrap.StartManual(false);
          item.IsContinous = false;
          break;
        case eRipMode.manual_countinous:
          item.IsContinous = true;
          wrap.StartManual(true);
          break;
        case eRipMode.wishunting:
          item.IsWishHunting = true;
          wrap.StartWishHunting(wishedTrack);
          break;
        case eRipMode.recording_job:
          wrap.StartRecordingTimer();
          break;
        default:
          break;
      }

      // Registered only after the start call on the wrapper, so the running counts exclude it
      // until this line.
      _runningThreads.Add(wrap);
      _bussinesLogic.AddRunningItem(item);
      _bussinesLogic.UpdateStationCount(RunningServers, AutomaticRunningServers);
      // Always true right after the Add; it restarts the timer stopped above with the new
      // interval.
      if (RunningServers > 0)
      {
        StartBandwidthManagementTimer();
      }
      _tormeraAction.RipPassive = true;
      _tormeraAction.RipActive = true;


      return true;
    }

    /// <summary>
    /// Reports true only for a WMA candidate when the WMA count equals the cap exactly.
    /// </summary>
    bool MustStopWMA(IRTListServerItem srvToStart)
    {
      if (srvToStart.StreamType == eStreamType.wma || srvToStart.StreamType == eStreamType.wmastandalone)
      {
        if (MAX_WMA_THREADS == WMARunnginServers)
        {
          return true;
        }
      }
      return false;
    }


    /// <summary>
    /// Refuses dying or already running streams; then prefers the instance held by RipDataContext
    /// so flags set by StartItem land on the model's own item.
    /// </summary>
    public bool StartItemWishHunting(IRTListServerItem item, string wishedTrack)
    {
      Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("Try start wishhunting for streamID={0}", item.StreamId));

      IRippingWrapper ditem = _dyingThreads.FirstOrDefault(ditm => ditm.ServerItem.StreamId == item.StreamId);
      if (ditem != null)
      {
        Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("StartItemWishHunting falied becuase streamID={0} is dying", item.StreamId));
        return false;
      }

      IRippingWrapper running_item = FindRunningItem(item.StreamId);
      if (running_item != null)
      {
        Logger.Instance().WriteLog(LogLevels.logERROR, string.Format("start wishhunting for streamID={0} FAILED since the stream is already started", item.StreamId));
        return false;
      }

      IRTListServerItem our_Item = _radioDataModel.RipDataContext.FindItem(item.StreamId);
      if (our_Item != null)
      {
        item = our_Item;
      }

      bool started = StartItem(item, eRipMode.wishunting, wishedTrack);
      if (started)
      {
        _tormeraAction.WishActive = true;
      }
      return started;
    }

    public bool StartItemManual(IRTListServerItem item, bool continous)
    {
      Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("StartItemManual streamID={0}", item.StreamId));
      IRippingWrapper ditem = _dyingThreads.FirstOrDefault(ditm => ditm.ServerItem.StreamId == item.StreamId);
      if (ditem != null)
      {
        Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("StartItemManual falied becuase streamID={0} is dying", item.StreamId));
        return false;
      }

      eRipMode mode;
      if (continous)
      {
        mode = eRipMode.manual_countinous;
      }
      else
      {
        mode = eRipMode.manual;
      }

      IRippingWrapper myitem = FindRunningItem(item.StreamId);

      // The stream is only being played: upgrade its existing play wrapper to downloading instead
      // of creating one. True is returned even when no running wrapper is found.
      if (item.IsListening && !item.IsDownloading)
      {
        if (myitem != null)
        {
          item.IsDownloading = true;
          switch (mode)
          {
            case eRipMode.manual:
              myitem.SetManual(false);
              break;
            case eRipMode.manual_countinous:
              myitem.SetManual(true);
              break;
          }
          myitem.ServerItem.IsContinous = continous;
        }

        _bussinesLogic.UpdateSpecialNodes();
        return true;
      }

      return StartItem(item, mode, "");

    }

    /// <summary>
    /// Compares the active auto-rip count reported by the PPQ against
    /// DONT_ADD_NEW_SERVER_QUEUE_ITEMS_LIMIT.
    /// </summary>
    private bool TooManyItemsInQueue()
    {
      if (_bussinesLogic.ManagedRadioBussinessLogic.GetNumberOfActiveAutoRipsFromPPQ() > DONT_ADD_NEW_SERVER_QUEUE_ITEMS_LIMIT)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Checks no limits and no dying list; callers must have picked the item through
    /// FindNextServer, FindBestServer or SetLimits.
    /// </summary>
    void StartItemAutomatic(IRTListServerItem item)
    {
      Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("StartItemAutomatic streamID={0}", item.StreamId));
      StopBandwidthManagementTimer();
      IRippingWrapper wrap = null;

      IRTListServerItem our_Item = _radioDataModel.RipDataContext.FindItem(item.StreamId);
      if (our_Item != null)
      {
        item = our_Item;
      }


      wrap = ripManagerWrapper.CreateRippingWrapper(item);
      wrap.StartAutomatic();
      item.IsDownloading = true;
      _runningThreads.Add(wrap);
      _bussinesLogic.AddRunningItem(item);
      _bussinesLogic.UpdateStationCount(RunningServers, AutomaticRunningServers);
      _tormeraAction.RipActive = true;
      StartBandwidthManagementTimer();
    }

    /// <summary>
    /// Only one stream plays at a time: any current player is stopped first, then playback is added
    /// to a downloading stream or started as a play-only wrapper.
    /// </summary>
    public bool StartPlay(IRTListServerItem item)
    {
      Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("StartPlay streamid={0}", item.StreamId));


      IRippingWrapper ditem = _dyingThreads.FirstOrDefault(ditm => ditm.ServerItem.StreamId == item.StreamId);
      if (ditem != null)
      {
        Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("StartPlay falied becuase streamID={0} is dying", item.StreamId));
        return false;
      }

      IRippingWrapper priviousPlayingItem = FindPlayingItem();
      if (priviousPlayingItem != null)
      {
        // StopPlay moves a play-only previous player to the dying list; a downloading one stays
        // running and can still be killed below.
        StopPlay();
      }

      // Already downloading: switch playback on the existing wrapper. This relies on the flag
      // meaning a running wrapper exists, since the result of FindRunningItem is not checked for
      // null.
      if (item.IsDownloading && !item.IsListening)
      {
        IRippingWrapper runningItem = FindRunningItem(item.StreamId);
        runningItem.SetPlay(true);
        item.IsListening = true;
        _bussinesLogic.OnPlayStarted(item.StreamId);
      }
      else if (!item.IsActive)
      {
        StopBandwidthManagementTimer();

        if (IsRoomFull)
        {

          // After StopPlay a downloading previous player is still running, so it is the first
          // thing dropped when room is needed.
          if (priviousPlayingItem != null)
          {
            KillItem(priviousPlayingItem.ServerItem.StreamId, (int)eRecordingTimerStopCode.job_priority);
          }

          RipPriorityManager pmgr = new RipPriorityManager();
          var mustStopWMA = MustStopWMA(item);

          // Evicts the worst stream at MAXPRIO_LEVEL until the item fits or no victim is found;
          // the play-only start proceeds either way.
          while (_runningThreads.Count > 0 && !CheckUserLimits(item))
          {

            int id = pmgr.GetWorstRunningItem(_runningThreads, RipPriorityManager.MAXPRIO_LEVEL, mustStopWMA);
            IRippingWrapper itemToKill = FindRunningItem(id);
            if (itemToKill != null)
            {
              KillItem(itemToKill.ServerItem.StreamId, (int)eRecordingTimerStopCode.job_priority);
            }
            else break;
          }

        }


        IRippingWrapper wrap = ripManagerWrapper.CreateRippingWrapper(item);
        if (wrap != null)
        {
          wrap.StartPlayOnly();
          _bussinesLogic.OnPlayStarted(item.StreamId);

          _runningThreads.Add(wrap);
          _bussinesLogic.UpdateStationCount(RunningServers, AutomaticRunningServers);
          _bussinesLogic.AddRunningItem(item);
          _tormeraAction.RipActive = true;
          item.IsListening = true;
        }
      }

      if (RunningServers > 0)
      {
        StartBandwidthManagementTimer();
      }
      // Returns true in every case except the dying-stream refusal.
      return true;
    }

    /// <summary>
    /// Restarts the pickup index and accepts the first candidate that fits the user limits and
    /// stays strictly below the ceiling. Example: ceiling 640, running 512: a 128 kbps stream (640)
    /// is skipped, a 96 kbps one is taken.
    /// </summary>
    RTListServerItem FindBestServer()
    {
      RTListServerItem item = null;
      _pickUpMechanism.ResetIndex();
      while (!IsRoomFull)
      {
        item = FindNextServer();
        if (item == null)
        {
          break;
        }
        if (CheckUserLimits(item) && RunningBandwidth + item.getBitrateKbps() < _maxAlowedBandwidth)
        {
          return item;
        }
      }
      return null;
    }

    /// <summary>
    /// Each StartItemAutomatic changes the running totals, and FindBestServer rescans from the
    /// start each time, until no candidate fits, the room is full or the PPQ is too full.
    /// </summary>
    private void FillRoom()
    {
      RTListServerItem item = null;
      if (IsAutomaticRunning && !IsSoftStopActive)
      {
        while ((item = FindBestServer()) != null)
        {
          if (TooManyItemsInQueue())
          {
            break;
          }
          StartItemAutomatic(item);
        }

      }
    }

    /// <summary>
    /// Clears the failed-server list and loads the new candidate source before filling, then sets
    /// the button from whether anything is running.
    /// </summary>
    public void StartAutomatic(List<RTListServerItem> src)
    {
      IsAutomaticRunning = true;
      _tormeraAction.RipPassive = true;//otherwise queued servers do not show the blink button
      _bussinesLogic.FailedSrvManager.ClearFaliedServerList();
      _pickUpMechanism.InitSource(src);

      StopBandwidthManagementTimer();
      FillRoom();


      if (RunningServers > 0)
      {
        _radioDataModel.RippingButtonState = EnumRippingButtonState.oRipping;
      }
      else
      {
        _radioDataModel.RippingButtonState = EnumRippingButtonState.normal;
        _tormeraAction.RipPassive = false;
      }
      StartBandwidthManagementTimer();
    }

    /// <summary>
    /// A dying stream is only logged and the call continues, but only a running wrapper is acted
    /// on. It is stopped, its flags and playback are cleared, and it moves to the dying list until
    /// OnRipperStopped removes it.
    /// </summary>
    void KillItem(int streamID, int stopCode)
    {
      Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("KillItem id={0}, stopCode={1}", streamID, stopCode));
      IRippingWrapper ditem = _dyingThreads.FirstOrDefault(ditm => ditm.ServerItem.StreamId == streamID);
      if (ditem != null)
      {
        Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("KillItem falied becuase streamID={0} is dying", streamID));
      }
      IRippingWrapper item = FindRunningItem(streamID);
      if (item != null)
      {
        item.Stop(stopCode);

        if (item.ServerItem.IsListening)
        {
          item.ServerItem.IsListening = false;
          item.SetPlay(false);
          _bussinesLogic.OnPlayStopped(streamID);
        }

        item.ServerItem.IsDownloading = false;
        item.ServerItem.IsContinous = false;
        item.ServerItem.IsRecordingTimer = false;
        item.ServerItem.IsWishHunting = false;
        _runningThreads.Remove(item);
        _dyingThreads.Add(item);
      }
    }

    /// <summary>
    /// A stream being listened to keeps running as play-only; any other stream is stopped and moved
    /// to the dying list. The special nodes are updated even when the id is not running.
    /// </summary>
    public void StopDownloading(int streamID)
    {
      Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("StopDownloading id={0}", streamID));
      IRippingWrapper ditem = _dyingThreads.FirstOrDefault(ditm => ditm.ServerItem.StreamId == streamID);
      if (ditem != null)
      {
        Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("StopDownloading falied becuase streamID={0} is dying", streamID));
        return;
      }
      IRippingWrapper item = FindRunningItem(streamID);
      if (item != null)
      {
        item.ServerItem.IsDownloading = false;
        item.ServerItem.IsWishHunting = false;
        item.ServerItem.IsRecordingTimer = false;
        item.ServerItem.IsContinous = false;
        if (item.ServerItem.IsListening)
        {
          item.SwitchPlayOnly();
        }
        else
        {
          item.Stop((int)eRecorderStopCodes.stop_on_user_impulse);
          _runningThreads.Remove(item);
          _dyingThreads.Add(item);
        }
      }

      _bussinesLogic.UpdateSpecialNodes();
    }

    /// <summary>
    /// The dying-list match is only logged. The wrapper is stopped and moved to the dying list only
    /// when it is not also downloading.
    /// </summary>
    public void StopPlay()
    {
      IRippingWrapper playingItem = FindPlayingItem();
      if (playingItem != null)
      {
        IRippingWrapper dyingItem = _dyingThreads.FirstOrDefault(ditm => ditm.ServerItem.StreamId == playingItem.ServerItem.StreamId);
        if (dyingItem != null)
        {
          Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("StopPlay falied becuase streamID={0} is dying", playingItem.ServerItem.StreamId));
        }

        playingItem.ServerItem.IsListening = false;
        _bussinesLogic.OnPlayStopped(playingItem.ServerItem.StreamId);
        if (!playingItem.ServerItem.IsDownloading)
        {
          playingItem.Stop((int)eRecorderStopCodes.stop_on_user_impulse);
          _runningThreads.Remove(playingItem);
          _dyingThreads.Add(playingItem);
        }
        playingItem.SetPlay(false);
      }
    }

    /// <summary>
    /// Callers pass a snapshot list, because StopDownloading removes wrappers from _runningThreads
    /// during the loop.
    /// </summary>
    private void StopServerList(List<IRippingWrapper> lst)
    {
      Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("StopServerList count={0}", lst.Count));
      foreach (var item in lst)
      {
        StopDownloading(item.ServerItem.StreamId);
      }
    }

    /// <summary>
    /// Soft stop is cancelled first, so StopAutomatic does not re-enter soft-stop handling, and
    /// each mode's streams are then killed in turn.
    /// </summary>
    public void StopAll()
    {
      Logger.Instance().WriteLog(LogLevels.logINFO, "StopAll");
      Stop_SoftStop();
      StopRecoringTimers();
      StopAutomatic();
      StopManual();
      StopWishHunting();

    }

    public void StopRecoringTimers()
    {
      Logger.Instance().WriteLog(LogLevels.logINFO, "StopRecoringTimers");
      // ToList takes a snapshot; enumerating the live query while KillItem removes from
      // _runningThreads would throw InvalidOperationException.
      var lst = _runningThreads.Where(itm => itm.IsRecordingTimer).ToList();
      foreach (var item in lst)
      {
        KillItem(item.ServerItem.StreamId, (int)eRecorderStopCodes.stop_on_user_impulse);
      }
    }

    public void StopAutomatic()
    {
      Logger.Instance().WriteLog(LogLevels.logINFO, "StopAutomatic");
      if (IsSoftStopActive)
      {
        _softStopTimer.Stop();
      }
      // Cleared before the kills, so refills triggered by later stop callbacks do not add
      // automatic servers.
      IsAutomaticRunning = false;
      var lst = _runningThreads.Where(itm => itm.IsAutomatic).ToList();
      foreach (var item in lst)
      {
        KillItem(item.ServerItem.StreamId, (int)eRecorderStopCodes.stop_on_user_impulse);
      }
      _radioDataModel.UpdateUIHelperOnStopAutomatic();
    }

    public void StopManual()
    {
      Logger.Instance().WriteLog(LogLevels.logINFO, "StopManual");
      var lst = _runningThreads.Where(itm => itm.IsManual).ToList();
      foreach (var item in lst)
      {
        KillItem(item.ServerItem.StreamId, (int)eRecorderStopCodes.stop_on_user_impulse);
      }
    }

    public void StopWishHunting()
    {
      Logger.Instance().WriteLog(LogLevels.logINFO, "StopWishHunting");
      var lst = _runningThreads.Where(itm => itm.IsWishHunting).ToList();
      foreach (var item in lst)
      {
        KillItem(item.ServerItem.StreamId, (int)eRecorderStopCodes.stop_on_user_impulse);
      }
    }

    /// <summary>
    /// Streams without a valid track stop at once; the rest go on until OnTrackDone kills them or
    /// the soft-stop timer expires. While it is active, the timer tick, FillRoom and SetLimits add
    /// no automatic servers.
    /// </summary>
    public void Start_SoftStop()
    {
      Logger.Instance().WriteLog(LogLevels.logINFO, "Start_SoftStop, IsSoftStopActive="+IsSoftStopActive);
      if (!IsSoftStopActive)
      {
        _radioDataModel.RippingButtonState = EnumRippingButtonState.softStop;
        _softStopTimer.Start();
        var lst = _runningThreads.Where(itm => !itm.HasValidTrack).ToList();
        StopServerList(lst);
      }
    }

    /// <summary>
    /// Sets the button to oRipping whether or not anything is running.
    /// </summary>
    public void Stop_SoftStop()
    {
      _softStopTimer.Stop();
      _radioDataModel.RippingButtonState = EnumRippingButtonState.oRipping;
    }

    /// <summary>
    /// Stop callback from a ripper: the stream is removed from whichever list holds it, and only
    /// after this can the stream id be started again.
    /// </summary>
    public void OnRipperStopped(int streamID, int stopCode)
    {

      var item = FindRunningItem(streamID);
      Logger.Instance().WriteLog(LogLevels.logINFO, "OnRipperStopped id=" + streamID);
      if (item != null)
      {
        Logger.Instance().WriteLog(LogLevels.logINFO, "OnRipperStopped FOUND on running Items id=" + streamID);
        _runningThreads.Remove(item);
      }
      item = _dyingThreads.FirstOrDefault(itm => itm.ServerItem.StreamId == streamID);
      if (item != null)
      {
        Logger.Instance().WriteLog(LogLevels.logINFO, "OnRipperStopped FOUND on _dyingThreads Items id=" + streamID);
        _dyingThreads.Remove(item);
        item = null;
      }

      // Stops with bad_connection, such as the bandwidth timer's own kills, do not refill the
      // room.
      if (stopCode != (int)eRecorderStopCodes.bad_connection)
      {
        FillRoom();
      }



      _bussinesLogic.UpdateStationCount(RunningServers, AutomaticRunningServers);
      // Soft stop finished because no automatic stream remains; this ends automatic mode and
      // reports with false, unlike the timeout path.
      if (IsSoftStopActive && IsAutomaticRunning && AutomaticRunningServers == 0)
      {
        IsAutomaticRunning = false;
        _softStopTimer.Stop();
        _radioDataModel.UpdateUIHelperOnStopAutomatic();
        _bussinesLogic.ShowSoftStopFinnishMessage(false);
      }
      if (RunningServers == 0)
      {
        _tormeraAction.RipActive = false;
        _tormeraAction.RipPassive = false;
        _bussinesLogic.StopReporter();
      }
      // Restarted so the interval matches the reduced server count.
      if (RunningServers > 0)
      {
        StopBandwidthManagementTimer();
        StartBandwidthManagementTimer();
      }
      if (WishhuntingRunningServers == 0)
      {
        _tormeraAction.WishActive = false;
      }

      _bussinesLogic.ListSelectionChanged();
    }

    /// <summary>
    /// Marks a recording job still in starting as running; the reporter is started only when
    /// exactly one server is running.
    /// </summary>
    public void OnRipperStarted(int streamID)
    {
      var item = _bussinesLogic.RecordingTimerBusinessLogic.FindRecordingJob(streamID, eRecordingTimerStatus.starting);
      if (item != null)
      {
        item.RecordingStatus = eRecordingTimerStatus.running;
      }

      _bussinesLogic.ListSelectionChanged();
      if (RunningServers == 1)
      {
        _bussinesLogic.StartReporter();
      }
    }

    /// <summary>
    /// During soft stop, a finished track ends its stream with task_done.
    /// </summary>
    public void OnTrackDone(int streamID)
    {
      if (IsSoftStopActive)
      {
        KillItem(streamID, (int)eRecorderStopCodes.task_done);
      }
    }

    /// <summary>
    /// Does nothing when both limits are unchanged. Otherwise it recomputes the ceiling, then
    /// either kills streams to fit the new limits or, in automatic mode, adds servers up to them.
    /// </summary>
    public void SetLimits(int maxRippingThreads, int maxBandwidth)
    {
      Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("SetLimits NEW values: maxRippingThreads={0}, maxBandwidth={1} ; OLD values: serverLimit={2},bandwidthLimit={3}",
                                                                  maxRippingThreads, maxBandwidth, _serverLimit, _bandwidthLimit));
      if (maxRippingThreads == _serverLimit && maxBandwidth == _bandwidthLimit)
        return;
      StopBandwidthManagementTimer();
      _serverLimit = maxRippingThreads;
      _bandwidthLimit = maxBandwidth;
      // Only the server count is limited: the ceiling allows each server the max bitrate. Example:
      // 4 servers, MaxBitrate 320 → 1280.
      if (_serverLimit != int.MaxValue && _bandwidthLimit == int.MaxValue)
      {
        _maxAlowedBandwidth = _bandwidthThreshold.MaxBitrate * _serverLimit;
      }

      if (_serverLimit == int.MaxValue && _bandwidthLimit != int.MaxValue)
      {
        _maxAlowedBandwidth = _bandwidthLimit;
      }
      // Both unlimited: double current usage, or double StartBandwidth when nothing is running.
      if (_serverLimit == int.MaxValue && _bandwidthLimit == int.MaxValue)
      {
        if (RunningBandwidth != 0)
        {
          _maxAlowedBandwidth = RunningBandwidth * 2;
        }
        else
        {
          _maxAlowedBandwidth = _bandwidthThreshold.StartBandwidth * 2;
        }
      }


      // Over a new limit: kill the worst stream with rip_setting_changed until both limits hold or
      // no victim is found.
      if (_serverLimit < RunningServers || _bandwidthLimit < RunningBandwidth)
      {
        while (_serverLimit < RunningServers || _bandwidthLimit < RunningBandwidth)
        {
          IRippingWrapper bad_item = FindWorstRunningItem();
          if (bad_item != null)
          {
            KillItem(bad_item.ServerItem.StreamId, (int)eRecorderStopCodes.rip_setting_changed);
          }
          else break;
        }
      }
      else if (_serverLimit > RunningServers || _bandwidthLimit > RunningBandwidth)
      {
        // Growth happens only while automatic ripping runs and soft stop is off.
        if (IsAutomaticRunning && !IsSoftStopActive)
        {

          if (_serverLimit == int.MaxValue && _bandwidthLimit == int.MaxValue)
          {
            _maxAlowedBandwidth = Math.Max(_maxAlowedBandwidth, _bandwidthThreshold.StartBandwidth);

          }
          else
          {

            if (_bandwidthLimit != int.MaxValue)
            {
              _maxAlowedBandwidth = _bandwidthLimit;
            }
            if (_serverLimit != int.MaxValue)
            {
              // When both are limited, this overrides the line above. Example: 3 servers,
              // MaxBitrate 320, limit 800 → min(960, 800) = 800.
              _maxAlowedBandwidth = Math.Min(_bandwidthThreshold.MaxBitrate * _serverLimit, _bandwidthLimit);
            }
          }

          RTListServerItem item = null;
          _pickUpMechanism.ResetIndex();
          // Unlike FillRoom this loop checks only the strict ceiling, not CheckUserLimits;
          // candidates that do not fit are consumed and skipped.
          while (!IsRoomFull)
          {
            item = FindNextServer();
            if (item == null)
            {
              break;
            }
            if (TooManyItemsInQueue())
            {
              break;
            }
            if (RunningBandwidth + item.getBitrateKbps() < _maxAlowedBandwidth)
            {
              StartItemAutomatic(item);

            }
          }
        }
      }

      // Restarts the timer stopped near the top of SetLimits, so its interval matches the final
      // server count.
      if (RunningServers > 0)
      {
        StartBandwidthManagementTimer();
      }

    }

  }
}
