/*
 * Raises bottom alarms by checking incoming bottom data against two configurable limits and
 * publishing the outcome as a status string parameter. The product group read while services are
 * acquired, "Sonar" by default, selects every branch: Sonar checks the points of each fan's bottom
 * profile for clearance, while Echosounder checks each channel's bottom depth against a shallow
 * and a deep limit. A list of profiles or channels arriving through NotifyValueChanged drives
 * UpdateProfileSubscriptions, which opens and closes data subscriptions by cookie, and the data
 * itself then arrives through NotifyDataChanged. Per-ping state (last ping, repeat count, status
 * list) is shared by these callbacks and reset whenever a new ping is seen. Only the two limits
 * are persisted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Interop.PersistState;
using Lornevia.CommonAndInterfaces.Interop.ProcessingManagement;
using Lornevia.CommonAndInterfaces.Interop.SounderOperationManagement;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using Lornevia.CommonAndInterfaces.Utility.Parameter.Provider;

namespace Lornevia.TargetsAndMarkers.BottomAlarmManager
{
    using Lornevia.CommonAndInterfaces.Interop.Parameter2;

    /// <summary>
    /// Binary layout of one bottom-depth record read from the buffer in NotifyDataChanged. The
    /// layout attributes fix the field order and sizes (four 8-byte fields, 32 bytes), so
    /// reordering or retyping fields changes how the buffer is read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StructBottomDepth
    {
        /// <summary>
        /// Serves as the ping identity: Check4DepthAlarmCondition treats any change of Time as a
        /// new ping, and the value is written into the alarm detail.
        /// </summary>
        public UInt64 Time;
        public double BottomDepth;
        public double Reflectivity;
        public double VesselLogDistance;
    }

    public class BottomAlarmManager : ParameterProviderComponent, IPersistStateDN, IProcessedDataSubscriber, IParameterSubscriber2, IOperationControlObserver
    {
        #region user code
        /// <summary>
        /// Number of pings that must be counted by _startPingNo, from construction or from a
        /// TerminateOperation reset, before a depth alarm condition is allowed to count.
        /// </summary>
        private const int StartPingNoLimit = 5;
        /// <summary>
        /// Consecutive alarming depth checks needed before a detail is reported; with 3, the first
        /// two checks only raise _pingWithAlarm and the third publishes.
        /// </summary>
        private const int AlarmDelay = 3;
        private readonly DoubleParameter _horizontalAlarmLimit = new DoubleParameter();
        private readonly DoubleParameter _verticalAlarmLimit = new DoubleParameter();
        private readonly StringParameter _profiles = new StringParameter();
        private readonly StringParameter _bottomProfileAlarmStatusLastPing = new StringParameter();
        private readonly IntParameter _debug = new IntParameter();
        
        /// <summary>
        /// Echosounder gate: while true, new channel lists are only stored. StartOperation clears
        /// it and TerminateOperation sets it again.
        /// </summary>
        private bool _inactive = true;
        private IProcessedDataPublisher _bottomProfileManager;
        private IProcessedDataPublisher _processingMgr;
        private IParameterServerDN _parameterServer;
        private IOptionsManager _optionsManager;
        private IOperationControlPublisher _operationControl;
        private string _productGroupId = "Sonar";
        private string _lastProfileId = "";
        private string[] _newProfileList;
        /// <summary>
        /// Parameter-server cookies that NotifyValueChanged compares against to tell the Sonar
        /// profile list from the Echosounder channel list.
        /// </summary>
        private int _profilesAvailableCookie;
        private int _channelsAvailableCookie;
        /// <summary>
        /// Maps each profile or channel name to its data-subscription cookie.
        /// UpdateProfileSubscriptions replaces it as a whole, and NotifyDataChanged inverts it to
        /// find the channel for an incoming cookie.
        /// </summary>
        private Dictionary<string, int> _currentProfilesCookies = new Dictionary<string, int>();
        private StructBottomProfile _profile;
        private StructBottomDepth _sbd;
        private int _startPingNo;
        private int _pingWithAlarm;
        /// <summary>
        /// Its keys mirror the successful subscriptions and are joined to form the Profiles
        /// parameter.
        /// </summary>
        private readonly Dictionary<string, int> _bottomProfileActivation = new Dictionary<string, int>();
        /// <summary>
        /// Ping identity for Sonar profiles, where _lastPingTime plays the same role for
        /// Echosounder records.
        /// </summary>
        private UInt32 _lastPingNo;
        private UInt64 _lastPingTime;
        private int _repeatedProfiles;
        /// <summary>
        /// Alarm details for the current ping. Slot 0 holds "" as a placeholder, " :N" as the
        /// no-alarm marker, or the first alarm, and later alarms are appended.
        /// </summary>
        private readonly List<string> _bottomProfileAlarmStatusList = new List<string>();

        protected override bool OnAcquireServices()
        {
            if (!MsgLog.IsOk && Integrator != null)
            {
                // Initialise message logging if not already initialised
                MsgLog.Initialize(Integrator);
            }
            // The as-cast leaves a null field if the service lacks the publisher interface;
            // AddProfile and RemoveProfile check for null before use.
            _bottomProfileManager = LocateService<IBottomProfileManager>() as IProcessedDataPublisher;
            _optionsManager = LocateService<IOptionsManager>();
            if (_optionsManager != null)
            {
                // Must be read before InitializeParameters, which registers different parameters
                // and defaults per product group.
                _productGroupId = _optionsManager.ProductGroupId;
            }

            // Read input configuration
            InitializeParameters();
            // Subscriptions depend on the parameter server; without it no profile list ever
            // arrives and nothing is subscribed.
            _parameterServer = LocateService<IParameterServerDN>();
            if (_parameterServer != null)
            {
                if (_productGroupId == "Sonar")
                {
                    Int32 cookie = 0, readOnlyReg = 0;
                    // A cookie still 0 after the call means no subscription, so the field keeps
                    // its previous value.
                    _parameterServer.Subscribe_r(@"local/SaBottomProfileManager/Profiles", this, ref cookie, ref readOnlyReg);
                    if (cookie != 0)
                        _profilesAvailableCookie = cookie;
                }
                else if (_productGroupId == "Echosounder")
                {
                    // Echosounder data comes from the processing manager rather than the bottom
                    // profile manager.
                    _processingMgr = LocateService<IProcessingManager>() as IProcessedDataPublisher;
                    _operationControl = LocateService<ISounderOperationControl>() as IOperationControlPublisher;
                    if (_operationControl != null)
                        _operationControl.SubscribeMode(this, (int) SounderMode.SounderMode_Active, 1);
                    
                    Int32 cookie = 0, readOnlyReg = 0;
                    _parameterServer.Subscribe_r(@"local/TransceiverMgr/Channels", this, ref cookie, ref readOnlyReg);
                    if (cookie != 0)
                        _channelsAvailableCookie = cookie;
                }

            }
            return base.OnAcquireServices();
        }
    
        private void InitializeParameters()
        {
            if (_productGroupId == "Sonar")
            {
                // In Sonar, a profile point alarms when it is both closer horizontally than this
                // range and less deep relative to the vessel than the vertical clearance.
                Add(_horizontalAlarmLimit.Initialize("HorizontalAlarmLimit", "Horizontal range to be examined for vertical clearance", 100.0));
                Add(_verticalAlarmLimit.Initialize("VerticalAlarmLimit", "Vertical clearance required for the given horizontal range", 10.0));
                Add(_profiles.Initialize("Profiles", "List of available profiles", ""));
                Add(_bottomProfileAlarmStatusLastPing.Initialize("BottomProfilesAlarmStatusLastPing",
                "String of profiles having alarm and alarm details, in last ping. Format ex: PV1-1:123:75:12.7:a;PH1:... , where a is the profile index causing the alarm"
                , ""));
            }
            else if (_productGroupId == "Echosounder")
            {
                // In Echosounder, the horizontal limit acts as the deep limit and the vertical
                // limit as the shallow limit; see Check4DepthAlarmCondition.
                Add(_horizontalAlarmLimit.Initialize("HorizontalAlarmLimit", "Deep depth/anchor alarm limit", 1000.0, 0.0, 10000.0, 1000.0));
                Add(_verticalAlarmLimit.Initialize("VerticalAlarmLimit", "Shallow depth alarm limit", 10.0, 0.0, 1000.0, 10.0));
                Add(_profiles.Initialize("Profiles", "List of available channels", ""));
                Add(_bottomProfileAlarmStatusLastPing.Initialize("BottomProfilesAlarmStatusLastPing",
    "String of channels having alarm and alarm details, in last ping. Format FirstchannelId:pingTime:0:depth:0;nextChannelId..., ex: ES38:123:0:12.7:0;ES70:..."
    , ""));
            }
            Add(_debug.Initialize("Debug", "Debug states. Set to 1 to triger alarm.", 0));
            // Attached after the parameters are added, so any later change, including Debug,
            // triggers the handler.
            ParameterChanged += BottomAlarmManagerParameterChanged;
        }

        private void Check4ProfileAlarmCondition()
        {
            // A new ping number starts a fresh status list holding one "" placeholder, so earlier
            // pings' alarms are dropped.
            if (_lastPingNo != _profile.PingNumber)
            {
                _lastPingNo = _profile.PingNumber;
                _lastProfileId = new string(_profile.FanID);
                _repeatedProfiles = 0;
                _bottomProfileAlarmStatusList.Clear();
                _bottomProfileAlarmStatusList.Add("");
            }
            // If the same fan arrives twice within one ping, it is checked only once.
            // _repeatedProfiles counts arrivals from the current fan.
            if (_lastProfileId == new string(_profile.FanID))
            {
                _repeatedProfiles++;
                if (_repeatedProfiles > 1)
                {
                    MsgLog.LogDebugMessage("BottomAlarmManager received multiple profiles. PingNo.: " + _lastPingNo + " ProfileID: " + _lastProfileId);
                    return;
                }
            }
            else
            {
                _lastProfileId = new string(_profile.FanID);
                _repeatedProfiles = 1;
            }

            // Only ValidPoints entries are examined. The first point inside both limits decides,
            // and the loop breaks so each fan contributes at most one detail.
            for (Int32 i = 0; i < _profile.ValidPoints; i++)
            {
                // Horizontal distance from the X and Y offsets; for example X 30 and Y 40 give
                // 50.0.
                double relativeHorDist = Math.Sqrt(_profile.ProfilePoints[i].RelDistanceX*_profile.ProfilePoints[i].RelDistanceX + _profile.ProfilePoints[i].RelDistanceY*_profile.ProfilePoints[i].RelDistanceY);
                // With limits 100 and 10, the point (30, 40, Z 8) alarms because 50 < 100 and 8 <
                // 10, whereas Z 10 would not because the test is strict.
                if (_horizontalAlarmLimit.Value > relativeHorDist && _verticalAlarmLimit.Value > _profile.ProfilePoints[i].RelDistanceZ)
                {
                    // Detail format fan:ping:horizontal:vertical:pointIndex, with invariant
                    // culture so the decimal separator is always '.'; for example
                    // "PV1:123:50.0:8.0:4".
                    string alarmDetail = new string(_profile.FanID).TrimEnd('\0') + ":" + _profile.PingNumber + ":" + relativeHorDist.ToString("F1", System.Globalization.CultureInfo.InvariantCulture) +
                        ":" + _profile.ProfilePoints[i].RelDistanceZ.ToString("F1", System.Globalization.CultureInfo.InvariantCulture) + ":" + i;
                    // An alarm overwrites the placeholder or an earlier fan's no-alarm marker
                    // instead of sitting beside it.
                    if (_bottomProfileAlarmStatusList[0] == "" || _bottomProfileAlarmStatusList[0].StartsWith(" :"))
                        _bottomProfileAlarmStatusList[0] = alarmDetail;
                    else
                        _bottomProfileAlarmStatusList.Add(alarmDetail);
                    UpdateStringFromList(_bottomProfileAlarmStatusLastPing, _bottomProfileAlarmStatusList);
                    break;
                }
            }
            // If no fan so far in this ping has alarmed, slot 0 becomes " :ping", for example "
            // :123", so readers still see that the ping was processed.
            if (_bottomProfileAlarmStatusList.Count > 0 && _bottomProfileAlarmStatusList[0] == "")
            {
                _bottomProfileAlarmStatusList[0] = " :" + _profile.PingNumber;
                UpdateStringFromList(_bottomProfileAlarmStatusLastPing, _bottomProfileAlarmStatusList);
            }
        }

        private void Check4DepthAlarmCondition(string channelName)
        {
            // Echosounder pings are identified by record time rather than ping number, and the
            // warm-up counter advances once per new time until it reaches StartPingNoLimit.
            if (_lastPingTime != _sbd.Time)
            {
                _lastPingTime = _sbd.Time;
                _lastProfileId = channelName;
                _repeatedProfiles = 0;
                _bottomProfileAlarmStatusList.Clear();
                _bottomProfileAlarmStatusList.Add("");
                if (_startPingNo < StartPingNoLimit)
                    _startPingNo++;
            }
            if (_lastProfileId == channelName)
            {
                _repeatedProfiles++;
                if (_repeatedProfiles > 1)
                {
                    MsgLog.LogDebugMessage("BottomAlarmManager received multiple profiles. PingNo.: " + _lastPingNo + " ProfileID: " + _lastProfileId);
                    return;
                }
            }
            else
            {
                _lastProfileId = channelName;
                _repeatedProfiles = 1;
            }
            // Alarms when the depth is at or above the shallow limit or strictly beyond the deep
            // limit; with 10 and 1000, depths 8.0 and 1200.0 alarm but 500.0 does not.
            if (_verticalAlarmLimit.Value >= _sbd.BottomDepth || _horizontalAlarmLimit.Value < _sbd.BottomDepth)
            {
                // During warm-up the condition is ignored and the streak is reset.
                if (_startPingNo >= StartPingNoLimit)
                {
                    // The streak counter is shared by all channels and reset by any non-alarming
                    // check, so it counts consecutive checks, not consecutive pings of one
                    // channel.
                    _pingWithAlarm++;
                    if (_pingWithAlarm >= AlarmDelay)
                    {
                        // Detail format channel:time:0:depth:0, for example "ES38:123:0:8.0:0".
                        string alarmDetail = channelName.TrimEnd('\0') + ":" + _sbd.Time + ":0" +
                            ":" + _sbd.BottomDepth.ToString("F1", System.Globalization.CultureInfo.InvariantCulture) + ":0";
                        if (_bottomProfileAlarmStatusList[0] == "" || _bottomProfileAlarmStatusList[0].StartsWith(" :"))
                            _bottomProfileAlarmStatusList[0] = alarmDetail;
                        else
                            _bottomProfileAlarmStatusList.Add(alarmDetail);
                        UpdateStringFromList(_bottomProfileAlarmStatusLastPing, _bottomProfileAlarmStatusList);
                    }
                }
                else
                    _pingWithAlarm = 0;
            }
            else
                _pingWithAlarm = 0;

            // With no alarm in this ping, slot 0 becomes " :0", since Echosounder has no ping
            // number.
            if (_bottomProfileAlarmStatusList.Count > 0 && _bottomProfileAlarmStatusList[0] == "")
            {
                _bottomProfileAlarmStatusList[0] = " :0";
                UpdateStringFromList(_bottomProfileAlarmStatusLastPing, _bottomProfileAlarmStatusList);
            }
        }

        private void UpdateProfileSubscriptions(string[] profilesAvailable)
        {
            // A null list closes every open subscription, which is how TerminateOperation clears
            // them.
            if (profilesAvailable == null)                                          // Invalid list, create empty to remove all
                profilesAvailable = new string[0];

            // Update subscriptions to profile data
            Dictionary<string, int> newProfilesCookies = new Dictionary<string, int>(_currentProfilesCookies);
            foreach (string profile in _currentProfilesCookies.Keys)                // Remove
            {
                if (!profilesAvailable.Contains(profile))                           // Channel not available
                    RemoveProfile(profile, newProfilesCookies);
            }

            // For example, with A and B open and [B, C] offered, A is closed, C is opened and B is
            // left untouched.
            foreach (string profile in profilesAvailable)                           // Add
            {
                if (!_currentProfilesCookies.ContainsKey(profile))               // Channel not currently open for subscription
                    AddProfile(profile, newProfilesCookies);
            }
            // Entries whose subscription failed were never added, so the next list update retries
            // them.
            _currentProfilesCookies = newProfilesCookies;
            {
                string profilesString = "";
                // Built from the activation keys, so only successfully subscribed names are
                // published, joined by ';' without a trailing separator.
                foreach (string profile in _bottomProfileActivation.Keys)
                {
                    profilesString += profile + ";";
                }
                if (profilesString.Length > 0)
                    profilesString = profilesString.Remove(profilesString.Length - 1, 1);
                _profiles.Update(profilesString);
            }
        }

        private void AddProfile(string profileName, Dictionary<string, int> dictionary)
        {
            try
            {
                // Stays 0 when neither branch applies or the call throws, which the check below
                // treats as failure.
                int lCookie = 0;                                                        // Invalid value
                if (_productGroupId == "Sonar" && _bottomProfileManager != null)
                    _bottomProfileManager.OpenSubscription(@"BottomProfile,FanID=" + profileName, this, out lCookie);
                else if (_productGroupId == "Echosounder" && _processingMgr != null)
                {
                    string dataFormat = @"Bottomdetection,";
                    dataFormat += @"ChannelID=" + profileName;
                    // An exception here is swallowed, leaving lCookie at 0, so it is logged as a
                    // failed subscription rather than an exception.
                    try
                    {
                        _processingMgr.OpenSubscription(dataFormat, this, out lCookie);
                    }
                    catch
                    {}
                }              
                if (lCookie == 0)
                    MsgLog.LogDebugMessage("BottomAlarmManager failed to subscribe on profile data");
                else
                {
                    // Both dictionaries are updated only for a nonzero cookie, which keeps them in
                    // step.
                    dictionary.Add(profileName, lCookie);
                    _bottomProfileActivation.Add(profileName, 1);
                }
            }
            catch
            {
                MsgLog.LogDebugMessage("BottomAlarmManager exception in open subscription for profile data.");
            }          
        }

        private void RemoveProfile(string profileName, Dictionary<string, int> dictionary)
        {
            try
            {
                int lCookie = 0;
                // A missing name leaves lCookie at 0, so the entry is logged and left alone.
                dictionary.TryGetValue(profileName, out lCookie);
                if (lCookie == 0)                                                         // Invalid value
                    MsgLog.LogDebugMessage("BottomAlarmManager failed to close subscription on profile data. No cookie found.");
                else
                {
                    if(_productGroupId == "Sonar" && _bottomProfileManager != null)
                        _bottomProfileManager.CloseDataSubscription(lCookie);
                    else if(_productGroupId == "Echosounder" && _processingMgr != null)
                        _processingMgr.CloseDataSubscription(lCookie);
                    // The entry is removed even when no publisher matches the product group, so
                    // the local state always drops it.
                    dictionary.Remove(profileName);
                    _bottomProfileActivation.Remove(profileName);
                }
            }
            catch
            {
                MsgLog.LogDebugMessage("BottomAlarmManager exception in close subscription on profile data.");
            }
        }

        private static void UpdateStringFromList(StringParameter stringParameter, List<string> list)
        {
            string str = "";
            // The lock only guards this read, and the callers modify the list without taking it.
            lock (list)
            {
                for (int i = 0; i < list.Count; i++)
                    str = str + list[i] + ";";
            }
            // Strips the last ';'; ["a", "b"] gives "a;b", and an empty list gives "".
            if (str.Length > 0)
                str = str.Remove(str.Length - 1, 1);
            stringParameter.Update(str);
        }

        #endregion user code

        #region IPersistStateDN Members


        public void LoadState_r(object pUnkStateContext, int persistStateFlag, object pIUnkClientsEnum, out int result)
        {
            #region user code #1
            try
            {
                // Only the two limits are restored; a missing or foreign storage object leaves
                // them unchanged.
                IHierarchicalParameterStg2 parameterStg = pUnkStateContext as IHierarchicalParameterStg2;
                if (parameterStg != null)
                {
                    _horizontalAlarmLimit.Update(parameterStg.GetValue("HorizontalAlarmLimit", _horizontalAlarmLimit));
                    _verticalAlarmLimit.Update(parameterStg.GetValue("VerticalAlarmLimit", _verticalAlarmLimit));
                }
            }
            catch
            {
                MsgLog.LogDebugMessage("BottomAlarmManager exception in LoadState");
            }
            #endregion user code #1
            // Reports 0 even after an exception, which is only logged.
            result = 0;
        }

        public void SaveState_r(object pUnkStateContext, int persistStateFlag, object pIUnkClientsEnum, out int result)
        {
            #region user code #2
            try
            {
                // Stores the same two limits that LoadState_r reads back.
                IHierarchicalParameterStg2 parameterStg = pUnkStateContext as IHierarchicalParameterStg2;
                if (parameterStg != null)
                {
                    parameterStg.SetValue("HorizontalAlarmLimit", _horizontalAlarmLimit);
                    parameterStg.SetValue("VerticalAlarmLimit", _verticalAlarmLimit);
                }
            }
            catch
            {
                MsgLog.LogDebugMessage("BottomAlarmManager exception in LoadState");
            }
            #endregion user code #2
            result = 0;
        }


        #endregion

        void BottomAlarmManagerParameterChanged(object sender, ParameterChangedEventArgs args)
        {
            // Setting Debug to 1 resets it to 0 and returns without running a check.
            if (args.Name == "Debug")
            {
                if((int) args.Value == 1)
                {
                    _debug.Set(0);
                    return;
                }
            }
            // In Sonar, any other parameter change re-runs the check against the last stored
            // profile.
            if (_productGroupId == "Sonar")
                Check4ProfileAlarmCondition();
        }

        #region IProcessedDataSubscriber Members

        public void NotifyDataChanged(int lCookie, int nBufLength, byte[] pBuf)
        {
            if (_productGroupId == "Sonar")
            {
                // The buffer is read into the shared _profile, which the check then reads;
                // nBufLength is not consulted.
                _profile = (StructBottomProfile)RawSerializing.Deserialize(pBuf, typeof(StructBottomProfile));
                Check4ProfileAlarmCondition();
            }
            else if(_productGroupId == "Echosounder")
            {
                _sbd = (StructBottomDepth)RawSerializing.Deserialize(pBuf, typeof(StructBottomDepth));
                // The cookie map is inverted on each call to find the channel; this requires
                // distinct cookies, since ToDictionary throws on a duplicate key.
                var cookieDictionary = _currentProfilesCookies.ToDictionary(x => x.Value, x => x.Key);
                string chName;
                // Data for a cookie no longer subscribed is dropped.
                if (cookieDictionary.TryGetValue(lCookie, out chName))
                    Check4DepthAlarmCondition(chName);
            }
        }

        #endregion

        #region IParameterSubscriber2 Members

        public void NotifyAttributeChanged(int lCookie, string bstrAttribName, object vAttribValue, object pIUnkParam)
        {
        }

        public void NotifyValueChanged(int lCookie, object vPar, ulong dwlTime, object pIUnkParam)
        {
            // A Sonar profile list is applied as soon as it arrives.
            if (lCookie == _profilesAvailableCookie)
            {
                _newProfileList = (string[])vPar;
                UpdateProfileSubscriptions(_newProfileList);
            }
            else if (lCookie == _channelsAvailableCookie)
            {
                // The Echosounder channel list is always kept, but applied only while operation is
                // active; otherwise StartOperation applies it later.
                _newProfileList = (string[])vPar;
                if (!_inactive)
                    UpdateProfileSubscriptions(_newProfileList);
            }
        }
        #endregion
        #region IOperationControlObserver Members

        public void StartOperation(bool bReplay, string bstrFiles)
        {
            // Applies the latest stored channel list, which may be null if none has arrived and
            // then subscribes to nothing.
            if (_inactive) // Group is yet not activated. Could be first time or Idle tracker active
            {
                UpdateProfileSubscriptions(_newProfileList);
            }
            _inactive = false;
        }

        public void TerminateOperation()
        {
            _inactive = true;

            // Restarts the warm-up, so the next StartPingNoLimit pings cannot alarm.
            _startPingNo = 0;
            // Closes all data subscriptions through the null-list path before clearing the map.
            if (_currentProfilesCookies.Count > 0)
                UpdateProfileSubscriptions(null);
            _currentProfilesCookies.Clear();
        }

        #endregion
    }
}
