/*
 * Turns per-ping bottom alarm status strings from a parameter server into operational alarm
 * messages, an overall alarm state parameter and a published list of profiles causing the alarm.
 * When services are acquired it registers its own parameters, subscribes to the profiles-available
 * and last-ping status paths under the current data source prefix, and joins the status message
 * logger as an event client; from start to stop it observes data source changes so it can
 * resubscribe under a new prefix. Value notifications are routed by subscription cookie: profile
 * lists rebuild the activation dictionary, activation strings update it, and status strings drive
 * SetAlarmCondition. That method tracks one alarm item per profile and acknowledges the related
 * logger messages when a profile drops out, moves or stops alarming. Logger messages that arrive
 * are collected and attached to matching items so they can be acknowledged later, and the alarm
 * state is persisted with an "on" value restored as "off".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.PersistState;
using Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using Lornevia.CommonAndInterfaces.Utility.Parameter.Provider;

namespace Lornevia.TargetsAndMarkers.BottomAlarmManager
{
    //-----------------------------------------------------------------------------
    /// <summary>
    /// Bottom alarm provider
    /// </summary>
    public class BottomAlarmClient : ParameterProviderComponent,
                                     IPersistStateDN,
                                     IParameterSubscriber2,
                                     IStatusMessageEventSink,
                                     IDataSourceObserver
    {
        #region Private
        /// <summary>
        /// Alarm state: 0 disabled, 1 off, 2 on. It is compared directly against integers below,
        /// and 0 makes NotifyValueChanged ignore status strings.
        /// </summary>
        private readonly IntParameter _bottomAlarmState = new IntParameter();
        private readonly BoolParameter _enableMessageSound = new BoolParameter();
        private readonly StringParameter _bottomProfileActivation = new StringParameter();
        private readonly StringParameter _bottomProfilesCausingAlarm = new StringParameter();
        private readonly IntParameter _debug = new IntParameter();
        
        /// <summary>
        /// Fixed cookies used when subscribing to this component's own parameters;
        /// NotifyValueChanged tells their notifications apart by these values, so the two must stay
        /// distinct.
        /// </summary>
        const int EnableSoundCookie = 2002;
        const int ProfileActivationCookie = 2001;

        /// <summary>
        /// Profile id to activation state, where 1 means the profile may raise an alarm. Ids
        /// missing from the map read as 0 through TryGetValue, so unknown profiles never alarm.
        /// UpdateProfileActivations replaces the whole instance.
        /// </summary>
        private Dictionary<string, int> _bottomProfileActivationDictionary = new Dictionary<string, int>();
        /// <summary>
        /// Every message the logger reports to NotifyNewMessage is appended here; AcknowledgeAlarms
        /// empties it, and LogMessages searches it to avoid duplicate messages.
        /// </summary>
        private readonly List<IStatusMessage> _alarmMsgList = new List<IStatusMessage>();

        //The remote connection (hereinafter referred to as the DataSource) where PRC runs is either set to "local" (running locally on the PC) or the remote host application
        private string _dataSource = "local";

        //-----------------------------------------------------------------------------
        protected override bool OnAcquireServices()
        {
            // The message log is initialized only once, and only when an integrator is available
            // to initialize it with.
            if (!MsgLog.IsOk && (Integrator != null))
            {
                MsgLog.Initialize(Integrator);
            }

            // Parameters are registered before subscribing, because a profiles notification reads
            // the activation parameter's value in UpdateProfileActivations.
            InitializeParameters();

            // Subscribing needs the parameter server; without it no status strings arrive and the
            // alarm state is never driven.
            _parameterServer = LocateService<IParameterServerDN>();
            if (_parameterServer != null)
            {
                Subscribe();
            }

            _statusMessageLogger = LocateService<IStatusMessageLogger>();
            if (_statusMessageLogger != null)
            {
                // Registering as an event client is what makes the logger call NotifyNewMessage,
                // which fills _alarmMsgList and links messages to alarm items.
                const uint facilityID = 8; // Control facility
                _statusMessageLogger.AddEventClient(this, facilityID, "BottomAlarmClient");
            }

            return base.OnAcquireServices();
        }

        //-----------------------------------------------------------------------------
        protected override bool OnStart()
        {
            // Observer registration here is undone in OnStop, so source changes are only followed
            // while the component runs.
            var dataSourceManager = LocateService<IDataSourceManager>();
			if(dataSourceManager != null)
			{
				dataSourceManager.AddDataSourceObserver(this);
			}

			return base.OnStart();
        }

        //-----------------------------------------------------------------------------
        protected override bool OnStop()
        {
            var dataSourceManager = LocateService<IDataSourceManager>();
            if (dataSourceManager != null)
            {
                dataSourceManager.RemoveDataSourceObserver(this);
            }
            return base.OnStop();
        }
        
        //-----------------------------------------------------------------------------
        private IParameterServerDN _parameterServer;
        private IStatusMessageLogger _statusMessageLogger;

        //-----------------------------------------------------------------------------
        private int _profilesAvailableCookie;
        private int _bottomProfilesAlarmStatusLastPingCookie;
        
        //-----------------------------------------------------------------------------
        private void Subscribe()
        {
            // A cookie field is overwritten only when hr reports 0, so a failed subscribe leaves
            // the earlier value in place.
            int hr = 0;

            int profilesAvailableCookie = 0;
            // The path is prefixed with the data source, e.g. "local/BottomAlarmManager/Profiles"
            // before any source change.
            _parameterServer.Subscribe_r(_dataSource + @"/BottomAlarmManager/Profiles", this, ref profilesAvailableCookie, ref hr);

            if (hr == 0)
            {
                _profilesAvailableCookie = profilesAvailableCookie;
            }

            int bottomProfilesAlarmStatusLastPingCookie = 0;
            _parameterServer.Subscribe_r(_dataSource + @"/BottomAlarmManager/BottomProfilesAlarmStatusLastPing", this, ref bottomProfilesAlarmStatusLastPingCookie, ref hr);

            if (hr == 0)
            {
                _bottomProfilesAlarmStatusLastPingCookie = bottomProfilesAlarmStatusLastPingCookie;
            }
        }

        private void UnSubscribe()
        {
            int hr = 0;
            // Closing uses the current _dataSource prefix and stored cookie, so this must run
            // before _dataSource is changed.
            _parameterServer.CloseSubscription_r(_dataSource + @"/BottomAlarmManager/Profiles", _profilesAvailableCookie, this, ref hr);

            if (hr == 0)
            {
                // Resetting to 0 on success means later notifications no longer match this
                // subscription.
                _profilesAvailableCookie = 0;
            }

            _parameterServer.CloseSubscription_r(_dataSource + @"/BottomAlarmManager/BottomProfilesAlarmStatusLastPing", _bottomProfilesAlarmStatusLastPingCookie, this, ref hr);
            
            if (hr == 0)
            {
                _bottomProfilesAlarmStatusLastPingCookie = 0;
            }
        }

        //-----------------------------------------------------------------------------
        private void InitializeParameters()
        {
            // Starts at 1, so the alarm is off but enabled until a status string or a loaded state
            // changes it.
            Add(_bottomAlarmState.Initialize("BottomAlarmState", "Bottom Alarm State (0=Disabled, 1=Off, 2=On", 1));
            Add(_enableMessageSound.Initialize("EnableMessageSound", "Set to 0 to suppress Bottom Audio Alarm.", true));
            // Kept as text in "id:state;id:state" form and mirrored into
            // _bottomProfileActivationDictionary.
            Add(_bottomProfileActivation.Initialize("BottomProfileAlarmActivation", "String with list of available profiles and their alarm-activation state, on the format ex: PV1-1:1;PV1-2:1;PV3-1:0;PV2:1", ""));            
            // Written by SetAlarmCondition as "id:point:ping" entries joined by ';', and cleared
            // when the alarm is turned off or disabled.
            Add(_bottomProfilesCausingAlarm.Initialize("BottomProfilesCausingAlarm", "String with list of profiles with alarm in the last ping, on the format ex: PH1-1-V:a;PV2-V:b, where a, b are the profile index causing the alarm", ""));              
            Add(_debug.Initialize("Debug", "Debug states. Set to 1 to triger alarm.", 0));
            
            // Changing runs before a value is stored and Changed after, which the two handlers
            // below rely on.
            ParameterChanged += BottomAlarmClientParameterChanged;
            ParameterChanging += BottomAlarmClientParameterChanging;

            int hr;
            string attDescr;
            // Subscribing to its own parameters with the fixed cookies routes their later value
            // changes into NotifyValueChanged; hr and attDescr are not checked.
            _bottomProfileActivation.Subscribe_r(ProfileActivationCookie, this, out hr, out attDescr);
            _enableMessageSound.Subscribe_r(EnableSoundCookie, this, out hr, out attDescr);
        }

        /// <summary>
        /// Profiles hit in the current ping, one item per ProfileId. At the start of the next ping
        /// it decides which active alarms still stand.
        /// </summary>
        private List<AlarmItem> _alarmItemListThisPing = new List<AlarmItem>();
        /// <summary>
        /// Alarms raised and not yet acknowledged, at most one per ProfileId, each possibly linked
        /// to its logger message.
        /// </summary>
        private List<AlarmItem> _activeAlarmItemList = new List<AlarmItem>();

        /// <summary>
        /// A status string whose first entry carries a different ping number starts a new ping.
        /// </summary>
        private ulong _lastPingNo;
        /// <summary>
        /// Set true when any activated profile hits; reset at each new ping and read at the end of
        /// SetAlarmCondition.
        /// </summary>
        private bool _localAlarmState = false;

        //-----------------------------------------------------------------------------
        private void SetAlarmCondition(string alarmStatus)
        {
            // An empty string changes nothing, not even the overall alarm state.
            if (alarmStatus.Length < 1)
            {
                return;
            }

            // Entries are separated by ';' and fields by ':'. The code reads field 0 as profile
            // id, 1 as ping number, 2 as range, 3 as depth and 4 as profile point, e.g.
            // "PV1-1:1042:35.2:12.8:7".
            List<String> profileHitList = new List<String>(alarmStatus.Split(';'));

            // Only the first entry is used to read the ping number.
            List<String> anyProfileHit = new List<String>(profileHitList[0].Split(':'));

            // PingNo for the first profile is always most current
            ulong newPingNo = 0;
            try
            {
                // Split always returns at least one element, so the count check always passes. If
                // the entry has no ':', indexing throws, newPingNo stays 0 and the catch below
                // logs it.
                if (anyProfileHit.Count > 0)
                    newPingNo = Convert.ToUInt64(anyProfileHit[1]);

                // Start of new ping - build new alarm list
                if (_lastPingNo != newPingNo)
                {
                    // A new ping starts with no alarm; only an activated hit further down sets it
                    // again.
                    _localAlarmState = false;
                    _lastPingNo = newPingNo;
                    // At this point _alarmItemListThisPing still holds the previous ping's hits,
                    // so an active alarm is dropped when its profile was not hit in that ping.
                    if (_activeAlarmItemList.Count > 0)
                    {
                        // Remove any existing alarm messages not matching any profiles in this ping
                        List<AlarmItem> currentActiveAlarmsToUseCopy = new List<AlarmItem>(_activeAlarmItemList);
                        // A copy is enumerated because items are removed from _activeAlarmItemList
                        // inside the loop, and changing a List<T> while enumerating it throws.
                        foreach (AlarmItem alarmItem in currentActiveAlarmsToUseCopy)
                        {
                            bool foundInThisPing = false;
                            foreach (AlarmItem newItemListItem in _alarmItemListThisPing)
                            {
                                if (newItemListItem.ProfileId == alarmItem.ProfileId)
                                {
                                    foundInThisPing = true;
                                }
                            }
                            // Without a logger, unmatched items stay active, because removal
                            // happens only inside this branch.
                            if (_statusMessageLogger != null && !foundInThisPing)
                            {
                                if (alarmItem.RelatedMessage != null)
                                {
                                    _statusMessageLogger.AcknowledgeMessage(alarmItem.RelatedMessage);
                                }
                                else
                                {
                                    MsgLog.LogDebugMessage("Not able to acknowledge Bottom alarm message - 1");
                                }
                                // The item is removed even when it had no linked message to
                                // acknowledge.
                                _activeAlarmItemList.Remove(alarmItem);
                            }
                        }
                        _alarmItemListThisPing.Clear();
                    }
                }
            }
            catch
            {
                MsgLog.LogDebugMessage("Failed to process start of new ping");
            }

            // More info is channel-specific, range/depth
            try
            {
                string profilesCausingAlarm = "";
                // A first profile id of a single space means no hits. Hit processing is skipped,
                // so an empty list is published.
                if (anyProfileHit.Count > 0 && anyProfileHit[0] != " ")
                {
                    foreach (string hitEntry in profileHitList) // Loop separate profile hit(s) in mixed string
                    {
                        List<string> profileHit = new List<string>(hitEntry.Split(':'));

                        int state;
                        // A profile missing from the dictionary leaves state at 0 and is skipped.
                        _bottomProfileActivationDictionary.TryGetValue(profileHit[0], out state);
                        if (state == 1)
                        {
                            _localAlarmState = true;
                            // With more fields the published entry becomes "id:point:ping", e.g.
                            // "PV1-1:7:1042"; otherwise it is just the id.
                            if (profileHit.Count > 3)
                            {
                                profilesCausingAlarm +=
                                    profileHit[0] + ":" +
                                    profileHit[4] + ":" +
                                    newPingNo + ";";
                            }
                            else
                            {
                                profilesCausingAlarm +=
                                    profileHit[0] + ";";
                            }

                            // Fields 2 to 4 are read here, so an entry with fewer than five fields
                            // throws. The catch then skips the remaining entries and the publish
                            // of profilesCausingAlarm.
                            AlarmItem alarmItem = new AlarmItem
                                                      {
                                                          ProfileId = profileHit[0],
                                                          PingNo = newPingNo,
                                                          Range = profileHit[2],
                                                          Depth = profileHit[3],
                                                          ProfilePointCausingAlarm = profileHit[4],
                                                          AlarmText = hitEntry
                                                      };

                            // Create list of all profiles in this ping

                            bool alreadyExists = false;
                            // If the same profile appears twice in one status string, only its
                            // first item is kept for this ping.
                            foreach (AlarmItem listItem in _alarmItemListThisPing)
                            {
                                if (alarmItem.ProfileId == listItem.ProfileId)
                                {
                                    alreadyExists = true;
                                }
                            }
                            if (alreadyExists == false)
                            {
                                _alarmItemListThisPing.Add(alarmItem);
                            }

                            // Handle alarm items
                            alreadyExists = false;
                            // Placeholder that is replaced by the matching active item; it is only
                            // read when alreadyExists is true.
                            AlarmItem alarmItemToChange = new AlarmItem();
                            foreach (AlarmItem listItem in _activeAlarmItemList)
                            {
                                if (alarmItem.ProfileId == listItem.ProfileId)
                                {
                                    alreadyExists = true;
                                    alarmItemToChange = listItem;
                                }
                            }
                            if (alreadyExists == true)
                            {
                                // Tolerance of 2.0 m on both values, parsed with the invariant
                                // culture so '.' is the decimal separator. Example: active depth
                                // 12.8 and new 15.1 differ by 2.3, so the old message is
                                // acknowledged and a new one is logged; new 14.5 differs by 1.7
                                // and the existing item stays.
                                const Double allowedError = 2.0; // m
                                // If depth or range changes, remove the old item and add a new one
                                if (Math.Abs(Convert.ToDouble(alarmItem.Depth, CultureInfo.InvariantCulture) - Convert.ToDouble(alarmItemToChange.Depth, CultureInfo.InvariantCulture)) > allowedError ||
                                    Math.Abs(Convert.ToDouble(alarmItem.Range, CultureInfo.InvariantCulture) - Convert.ToDouble(alarmItemToChange.Range, CultureInfo.InvariantCulture)) > allowedError)
                                {
                                    // Without a logger the old item is not replaced, so it keeps
                                    // its old range and depth.
                                    if (_statusMessageLogger != null)
                                    {
                                        if (alarmItemToChange.RelatedMessage != null)
                                        {
                                            _statusMessageLogger.AcknowledgeMessage(alarmItemToChange.RelatedMessage);
                                        }
                                        else
                                        {
                                            MsgLog.LogDebugMessage("Not able to acknowledge Bottom alarm message - 2");
                                        }
                                        _activeAlarmItemList.Remove(alarmItemToChange);
                                        _activeAlarmItemList.Add(alarmItem);
                                        LogMessages(alarmItem.AlarmText);
                                    }
                                    else
                                    {
                                        MsgLog.LogDebugMessage("Failed to replace message");
                                    }
                                }
                            }
                            else
                            {
                                // The first hit for a profile adds an active item and logs a
                                // message for it.
                                _activeAlarmItemList.Add(alarmItem);
                                LogMessages(alarmItem.AlarmText);
                            }
                        }
                    }
                }

                // Drops the trailing ';', e.g. "PV1-1:7:1042;" becomes "PV1-1:7:1042".
                if (profilesCausingAlarm.Length > 0)
                {
                    profilesCausingAlarm = profilesCausingAlarm.Remove(profilesCausingAlarm.Length - 1, 1);
                }

                // Published even when empty, which clears the previous ping's list.
                _bottomProfilesCausingAlarm.Update(profilesCausingAlarm);
            }
            // ReSharper disable EmptyGeneralCatchClause
            catch
            // ReSharper restore EmptyGeneralCatchClause
            {
                MsgLog.LogDebugMessage("Failed to process alarm status string");
            }
            // Update the overall bottom alarm state
            try
            {
                // No activated hit: the state goes to off, and every active item is acknowledged
                // and forgotten.
                if (_localAlarmState == false)
                {
                    _bottomAlarmState.Set(1);
                    if (_activeAlarmItemList.Count > 0)
                    {
                        foreach (AlarmItem item in _activeAlarmItemList)
                        {
                            if (_statusMessageLogger != null && item.RelatedMessage != null)
                            {
                                _statusMessageLogger.AcknowledgeMessage(item.RelatedMessage);
                            }
                            else
                            {
                                // Reached when there is no logger or the item has no linked
                                // message; the item is still cleared below.
                                MsgLog.LogDebugMessage("Not able to acknowledge Bottom alarm message - 3");
                            }
                        }
                        _activeAlarmItemList.Clear();
                    }
                }
                else
                {
                    _bottomAlarmState.Set(2);
                }
            }
            // ReSharper disable EmptyGeneralCatchClause
            catch
            // ReSharper restore EmptyGeneralCatchClause
            {
                MsgLog.LogDebugMessage("Failed to conclude alarm status");
            }
        }

        //-----------------------------------------------------------------------------
        private void AcknowledgeAlarms(List<IStatusMessage> messageList)
        {
            // An exception stops the loop early, yet the list is still cleared afterwards, so any
            // remaining messages are no longer tracked.
            try
            {
                foreach (IStatusMessage message in messageList)
                {
                    // Without a logger nothing is acknowledged, but the list is still emptied.
                    if (_statusMessageLogger != null)
                    {
                        _statusMessageLogger.AcknowledgeMessage(message);
                    }
                }
            }
            catch (Exception)
            {
                MsgLog.LogDebugMessage("Failed to acknowledge all messages in list");
            }
            messageList.Clear();
        }

        //-----------------------------------------------------------------------------
        private bool AlarmAlreadyIssued(List<IStatusMessage> messageList, string varText)
        {
            // Matches by substring of the message text and returns on the first hit.
            foreach (IStatusMessage message in messageList)
            {
                if (message.MessageText.Contains(varText))
                {
                    return true;
                }
            }
            return false;
        }

        //-----------------------------------------------------------------------------
        private void LogMessages(string msgInfo)
        {
            // msgInfo is a raw hit entry. With "PV1-1:1042:35.2:12.8:7" the text is "Range: 35.2m,
            // Depth: 12.8m, Source: PV1-1, PingNo: 1042", with the ping number taken from
            // _lastPingNo rather than from the entry.
            List<String> msgInfoBroken = new List<String>(msgInfo.Split(':'));

            string text = "Range: " + msgInfoBroken[2] + "m, Depth: " + msgInfoBroken[3] + "m, Source: " + msgInfoBroken[0] + ", PingNo: " + _lastPingNo.ToString(CultureInfo.InvariantCulture);
            // Because the ping number is part of the text, this only suppresses a repeat within
            // the same ping.
            if (!AlarmAlreadyIssued(_alarmMsgList, text))
            {
                // The logged message comes back through NotifyNewMessage, which links it to the
                // item whose ProfileId it contains.
                MsgLog.LogOperationalAlarmMessageByID("BCJ1", "Bottom Alarm: ", text, true, false);
            }
        }

        //-----------------------------------------------------------------------------
        private void UpdateProfileActivations(string profilesAvailable)
        {
            // Null is ignored; an empty string means no profiles are available, and every known
            // profile is removed.
            if (profilesAvailable == null)
            {
                return;
            }

            // States from the current parameter text are first copied into the dictionary,
            // overriding older entries. Pieces without ':' are skipped by the Count > 1 filter.
            List<string> knownAndMaybeActiveProfilesList = new List<String>(_bottomProfileActivation.Value.Split(';'));

            foreach (List<String> profileItem in knownAndMaybeActiveProfilesList.Select(item => new List<string>(item.Split(':'))).Where(profileItem => profileItem.Count > 1))
            {
                _bottomProfileActivationDictionary[profileItem[0]] = Convert.ToInt16(profileItem[1]);
            }

            //update the profile activation. remove profiles that are not available. If profile is not known yet, add it to list.
            List<String> profilesAvailableAsList;
            if (profilesAvailable != "")
            {
                profilesAvailableAsList = new List<String>(profilesAvailable.Split(';'));
            }
            else
            {
                profilesAvailableAsList = new List<string>(0);
            }
            
            // Changes go to a copy because removing keys from a Dictionary while enumerating its
            // Keys throws.
            Dictionary<string, int> profileList = new Dictionary<string, int>(_bottomProfileActivationDictionary);

            //remove profiles that are not available
            foreach (String key in _bottomProfileActivationDictionary.Keys)
            {
                // Membership in the list, so a key that is a prefix of an available profile (e.g.
                // "PV1" beside "PV1-1") is removed.
                if (!profilesAvailableAsList.Contains(key))
                {
                    profileList.Remove(key);
                }
            }
            
            //add new available profiles as activated.
            foreach (String key in profilesAvailableAsList)
            {
                if (!_bottomProfileActivationDictionary.ContainsKey(key))
                {
                    // Profiles seen for the first time start as activated (1).
                    profileList.Add(key, 1);
                }
            }
            
            // The copy now holds exactly the available profiles, with known states kept.
            _bottomProfileActivationDictionary = profileList;
            
            string profileActivations = "";

            int state;
            foreach (String key in _bottomProfileActivationDictionary.Keys)
            {
                state = 0;
                _bottomProfileActivationDictionary.TryGetValue(key, out state);
                // Rebuilds the parameter text, e.g. {PV1-1:1, PV3-1:0} becomes "PV1-1:1;PV3-1:0;",
                // in dictionary enumeration order.
                profileActivations += key + ":" + state.ToString(CultureInfo.InvariantCulture) + ";";
            }

            if (profileActivations.Length > 0)
            {
                profileActivations = profileActivations.Remove(profileActivations.Length - 1, 1);
            }
            
            // Publishes the merged list so the parameter and the dictionary agree.
            _bottomProfileActivation.Update(profileActivations);
        }

        //-----------------------------------------------------------------------------
        private void UpdateProfileActivationsState(string profileActivationString)
        {
            // Only the profiles named in the string are set; other dictionary entries keep their
            // state, and pieces without ':' are ignored.
            List<String> profileActivations = new List<String>(profileActivationString.Split(';'));

            foreach (List<String> profileItem in profileActivations.Select(item => new List<string>(item.Split(':'))).Where(profileItem => profileItem.Count > 1))
            {
                _bottomProfileActivationDictionary[profileItem[0]] = Convert.ToInt16(profileItem[1]);
            }
        }

        #endregion

        #region IPersistStateDN Members

        //-----------------------------------------------------------------------------
        public void LoadState_r(object pUnkStateContext, int persistStateFlag, object pIUnkClientsEnum, out int result)
        {
            try
            {
                IHierarchicalParameterStg2 parameterStg = pUnkStateContext as IHierarchicalParameterStg2;
                if (parameterStg != null)
                {
                    // Defaults to 1 when nothing is stored. A saved 2 (on) is restored as 1, so a
                    // reload never starts in the alarm state.
                    var value = parameterStg.GetValue("BottomAlarmState", 1);
                    if (value == 2)
                    {
                        value = 1;
                    }
                    _bottomAlarmState.Update(value);
                }
            }
            // ReSharper disable EmptyGeneralCatchClause
            catch
            // ReSharper restore EmptyGeneralCatchClause
            {
                MsgLog.LogDebugMessage("BottomAlarmManager exception in LoadState");
            }

            // Result is always reported as 0, even after an exception.
            result = 0;
        }

        //-----------------------------------------------------------------------------
        public void SaveState_r(object pUnkStateContext, int persistStateFlag, object pIUnkClientsEnum, out int result)
        {
            try
            {
                IHierarchicalParameterStg2 parameterStg = pUnkStateContext as IHierarchicalParameterStg2;
                if (parameterStg != null)
                {
                    // The current value is stored as is, including 2; LoadState maps it back to 1.
                    parameterStg.SetValue("BottomAlarmState", _bottomAlarmState.Value);
                }

            }
            // ReSharper disable EmptyGeneralCatchClause
            catch
            // ReSharper restore EmptyGeneralCatchClause
            {
                MsgLog.LogDebugMessage("BottomAlarmManager exception in LoadState");
            }

            result = 0;
        }

        #endregion

        #region Private eventhandlers

        //-----------------------------------------------------------------------------
        private void BottomAlarmClientParameterChanged(object sender, ParameterChangedEventArgs args)
        {
            // Debug set to 1 forces the alarm on with a single activated profile named as causing
            // it, then resets Debug to 0 so each 1 acts as a single trigger.
            if (args.Name == @"Debug")
            {
                if ((int)(args.Value) == 1)
                {
                    _bottomAlarmState.Set(2);
                    _bottomProfileActivation.Set(@"PH1-V:1");
                    _bottomProfilesCausingAlarm.Set(@"PH1-V");
                    _debug.Set(0);
                }
                return;
            }

            if (args.Name == "BottomAlarmState")
            {
                // Going to off or disabled clears the published profile list and acknowledges
                // every collected message.
                if ((int)(args.Value) == 1 || (int)(args.Value) == 0)
                {
                    _bottomProfilesCausingAlarm.Set(@"");
                    AcknowledgeAlarms(_alarmMsgList);
                }
            }
        }

        //-----------------------------------------------------------------------------
        private void BottomAlarmClientParameterChanging(object sender, ParameterChangingEventArgs args)
        {
            // This runs before the new value is stored, so _bottomAlarmState still holds the old
            // value. Moving from 2 to 0 logs "disabled", 0 to 1 logs "activated", and 1 to 1 logs
            // nothing.
            if (args.Name == "BottomAlarmState")
            {
                if ((int)(args.Value) == 1 || (int)(args.Value) == 0)
                {
                    //user has chosen to turn off the bottom alarm
                    if (_bottomAlarmState != 0 && (int)(args.Value) == 0)
                    {
                        MsgLog.LogMaintenanceMessage(@"Bottom Alarm system disabled");
                    }

                    //user has chosen to turn on the bottom alarm
                    if (_bottomAlarmState == 0 && (int)(args.Value) == 1)
                    {
                        MsgLog.LogMaintenanceMessage(@"Bottom Alarm system activated");
                    }
                }
            }

            //user has chosen to turn off audio alarm.
            if (args.Name == "EnableMessageSound" && _bottomAlarmState == 2)
            {
                MsgLog.LogMaintenanceMessage(@"Bottom Alarm system alarm acknowledged");
            }

        }
        
        #endregion
        
        #region IParameterSubscriber

        //-----------------------------------------------------------------------------
        public void NotifyAttributeChanged(int lCookie, string bstrAttribName, object vAttribValue, object pIUnkParam)
        {
            // Attribute changes are not used.
            return;
        }

        //-----------------------------------------------------------------------------
        public void NotifyValueChanged(int lCookie, object vPar, ulong dwlTime, object pIUnkParam)
        {
            // The subscription cookies are compared in this order. A cookie left at 0 after a
            // failed subscribe matches none of the fixed cookies.
            if (lCookie == _profilesAvailableCookie)
            {
                var profilesAvailable = (string)vPar;
                UpdateProfileActivations(profilesAvailable);
                return;
            }
           
            //check if bottom alarm status has been updated in last ping
            if (lCookie == _bottomProfilesAlarmStatusLastPingCookie && _bottomAlarmState != 0)
            {
                string alarmStatus = (string)vPar;
                SetAlarmCondition(alarmStatus);
                return;
            }

            if (lCookie == ProfileActivationCookie)
            {
                var profileActivationStatus = (string)vPar;
                UpdateProfileActivationsState(profileActivationStatus);
                return;
            }

            if (lCookie == EnableSoundCookie)
            {
                // A value of 0 for the sound parameter acknowledges all collected messages.
                var acknowledge = (int)(vPar);
                if(acknowledge == 0)
                {
                    AcknowledgeAlarms(_alarmMsgList);
                }
                return;
            }
        }

        #endregion

        #region IStatusMessageEventSink

        //-----------------------------------------------------------------------------
        public void NotifyNewMessage(IStatusMessage pIStatusMessage)
        {
            // Every message the logger reports is kept, whatever its content.
            _alarmMsgList.Add(pIStatusMessage);

            // A message is linked to every item whose ProfileId appears anywhere in its text, so a
            // later matching message replaces the earlier link.
            foreach (AlarmItem alarmItem in _alarmItemListThisPing)
            {
                if (pIStatusMessage.MessageText.Contains(alarmItem.ProfileId))
                {
                    alarmItem.RelatedMessage = pIStatusMessage;
                }
            }
            foreach (AlarmItem alarmItem in _activeAlarmItemList)
            {
                if (pIStatusMessage.MessageText.Contains(alarmItem.ProfileId))
                {
                    alarmItem.RelatedMessage = pIStatusMessage;
                }
            }

        }

        #endregion

        #region IDataSourceObserver

        //-----------------------------------------------------------------------------
        public void NotifyActiveSourceChanged(string bstrServerApplication)
        {
            // Unsubscribes from the old source's paths before switching to the new source.
            UnSubscribe();
            // The new source becomes the path prefix, and Subscribe then opens both subscriptions
            // under it with fresh cookies.
            _dataSource = bstrServerApplication;
            Subscribe();
        }
        #endregion

    }
}
