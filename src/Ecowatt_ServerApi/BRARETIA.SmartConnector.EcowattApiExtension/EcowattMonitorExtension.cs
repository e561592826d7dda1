/*
 * Runs one poll of the signals API and mirrors the result into EWS items. Execute_Subclass builds
 * the HttpClient, makes sure the EWS server is connected, running and advertising its methods, and
 * then creates the API helper. Inside a ConsumptionData folder, CalculateDayLevel writes the
 * current hour's level, and a loop then writes one folder per day. Wherever a level is 2 or 3,
 * RaiseAlarm creates or reactivates an alarm tied to that level's value item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Mongoose.Common;
using Mongoose.Process;
using Mongoose.Process.Data.Shared;
using Mongoose.Common.Attributes;
using Ews.Client;
using Newtonsoft.Json;
using Mongoose.Ews.Server.Data.Shared;
using Mongoose.Ews.Server;
using SmartConnector.Utilities.EwsServer;
using SmartConnector.Utilities;
using System.Collections;
using Mongoose.Ews.Server.Data;
using SxL.Common;
using Ews.Common;
using System.ServiceModel;
using System.Net;
using System.Threading;

namespace BRARETIA.SmartConnector.EcowattApiExtension;

[ConfigurationDefaults("Ecowatt signals endpoint Monitor Processor", "Pulls data from Ecowatt API server and saves forecast data for Current Day, Day+1, Day+2, Day+3 and for current hour as well into Ews")]
public class EcowattMonitorExtension : BaseProcessor
{
    /// <summary>
    /// A fresh list is made on each run, and nothing in this class adds to it, so a successful run
    /// returns no prompts.
    /// </summary>
    private List<Prompt> _prompts;
    /// <summary>
    /// Folder names by position in date order: index 0 is the earliest day, and the map runs up to
    /// index 3.
    /// </summary>
    private Dictionary<int, string> dailyLevelNames;
    EwsItemManager ewsItemManager;
    public EcowattMonitorExtension()
    {
        
    }

    protected override IEnumerable<Prompt> Execute_Subclass()
    {
        try
        {
            _prompts = new List<Prompt>();
            // With UseProxy, requests go through the configured proxy without bypassing local
            // addresses and use default credentials; otherwise a plain HttpClient is used.
            if (EcowattApiConfigOptions.UseProxy)
            {
                HttpClientHandler httpClientHandler = new HttpClientHandler()
                {
                    Proxy = new WebProxy(string.Format("{0}:{1}", EcowattApiConfigOptions.ProxyAddress.Trim(), EcowattApiConfigOptions.Port.Trim()), false),
                    UseDefaultCredentials = true,
                };
                client = new HttpClient(httpClientHandler);
            }
            else
            {
                client = new HttpClient();
            }
            // TLS versions are added with OR, so protocols already enabled process-wide stay
            // enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls |
                       SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            dailyLevelNames = new Dictionary<int, string>
            {
                { 0, "Ecowatt Daily Level D" },
                { 1, "Ecowatt Daily Level D1" },
                { 2, "Ecowatt Daily Level D2" },
                { 3, "Ecowatt Daily Level D3" }
            };
            // Reading IsConnected connects to or creates the server; a null adapter ends the run
            // with a cannot-continue prompt.
            if (!IsConnected)
            {
                return new List<Prompt>
                {
                    CreateCannotConnectPrompt()
                };
            }

            if (!DataAdapter.Server.IsRunning)
            {
                DataAdapter.StartServer();
            }

            EnsureSupportedMethods(DataAdapter);
            ewsItemManager = new EwsItemManager() { DataAdapter = DataAdapter };
            // This must follow client creation, because the API helper captures the current
            // client.
            DoInitialSetup();
            // Errors while writing items are logged inside this call and do not reach the catch
            // below.
            CreateOrUpdateEwsObjects();
           
        }catch (Exception ex)
        {
            Logger.LogError(LogCategory.Processor, "Error with end point: {0}", ex);
            throw;
        }

        return _prompts;


    }
    private void CreateOrUpdateEwsObjects()
    {
        try
        {
            // The root folder is found by AlternateId, so repeated runs reuse it instead of adding
            // another.
            EwsContainerItem folderRoot = DataAdapter.ContainerItems.FirstOrDefault(x=>x.AlternateId== "ConsumptionData");
            if (folderRoot==null) 
            { 
               folderRoot = DataAdapter.AddContainerItem("ConsumptionData", "ConsumptionData", "ConsumptionData",
                    EwsContainerTypeEnum.Folder);
            }
            PopulateSignalsData(folderRoot);
          
        }
        catch (Exception ex)
        {
            Logger.LogError(LogCategory.Processor, "Error with saving details to EBO endpoints: {0}", ex.ToString());
        }
    }
    private void PopulateSignalsData(EwsContainerItem folderRoot)
    {
        // Blocks on the async call and sorts by the Jour strings. The ordered sequence is lazy, so
        // each First, Count and ElementAt below sorts the same list again.
        var sortedConsumptionData = ecowattApiHelper.GetConsumptionData().Result.Signals.OrderBy(x => x.Jour);
        string recordedDateTime;
        // Runs first to fill recordedDateTime, which every day folder below reuses; if it fails,
        // the value is an empty string.
        CalculateDayLevel(folderRoot, sortedConsumptionData, out recordedDateTime);
        // Do mapping for rest 4 days
        for (int i = 0; i < sortedConsumptionData.Count(); i++)
        {
            var daySignal = sortedConsumptionData.ElementAt(i);
            
            // The position picks the folder name; for example, the second signal in date order
            // writes to "Ecowatt Daily Level D1".
            string name = dailyLevelNames[i] ?? "";

            EwsContainerItem ewsContainerItem = EwsHelperMethods.CreateFolderIfNotExists(DataAdapter, folderRoot, name, name ?? "");
            if (ewsContainerItem != null)
            {
                EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, ewsContainerItem, EwsValueTypeEnum.String,
                    "Jour", daySignal.Jour, null);

               // The value item is kept so RaiseAlarm can attach a new alarm to it; the trailing
               // true argument is passed only for the level items.
               var valueItem= EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, ewsContainerItem, EwsValueTypeEnum.Int32,
                    "DValue", daySignal.Dvalue,null, true);

                EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, ewsContainerItem, EwsValueTypeEnum.String,
                  "LastRecordedDateTime", recordedDateTime, null);

                // Levels 2 and 3 trigger an alarm; any other level only writes items and leaves an
                // existing alarm untouched.
                if (daySignal.Dvalue == 2 || daySignal.Dvalue == 3)
                {
                    RaiseAlarm(ewsContainerItem.AlternateId, ewsContainerItem, valueItem, name, daySignal.Jour, recordedDateTime, daySignal.Dvalue);
                }

               
            }

        }
    }

    private void CalculateDayLevel(EwsContainerItem folderRoot, IOrderedEnumerable<Signal> sortedConsumptionData, out string recordedDateTime)
    {
        try
        {
            // Only the first day's Jour supplies the time-zone offset and the hourly values; its
            // text must match the pattern exactly, including an offset such as +01:00, or
            // ParseExact throws into the catch below.
            var firstElement = DateTimeOffset.ParseExact(sortedConsumptionData.First().Jour, "yyyy-MM-ddTHH:mm:sszzz",
                System.Globalization.CultureInfo.InvariantCulture);
            //timeZone offset
            DateTime currentTimeUTC = DateTime.UtcNow;
            TimeSpan timeZoneOffset = firstElement.Offset;
            // Shifts UTC now by that offset to get wall-clock time in the API's zone; for example,
            // 10:30 UTC with +01:00 gives 11:30.
            DateTime currentTimeZoneTime = currentTimeUTC + timeZoneOffset;

            // Round-trips through text to drop sub-second parts; only the Hour and the formatted
            // text of the result are used.
            var hourToCompare = DateTimeOffset.ParseExact(currentTimeZoneTime.ToString("yyyy-MM-dd'T'HH:mm:ss",
                System.Globalization.CultureInfo.InvariantCulture),
                "yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

            recordedDateTime = hourToCompare.ToString("yyyy-MM-ddTHH:mm:ss");

            var hourKey = hourToCompare.Hour;
            // In the 11:30 example, hourKey is 11, so the Value whose Pas is 11 supplies the
            // level; if none matches, Pas and HValue are written as 0.
            var currentHourValue = sortedConsumptionData.First().Values.FirstOrDefault(d => d.Pas == hourKey);
            string name = "EcowattHourlyLevel";
            EwsContainerItem ewsContainerItem = EwsHelperMethods.CreateFolderIfNotExists(DataAdapter, folderRoot, "Ecowatt Hourly Level", name);
            EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, ewsContainerItem, EwsValueTypeEnum.Int32,
                "Pas", currentHourValue != null ? currentHourValue.Pas : 0, null);

            var valueItem= EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, ewsContainerItem, EwsValueTypeEnum.Int32,
                "HValue", currentHourValue != null ? currentHourValue.Hvalue : 0, null, true);

            EwsHelperMethods.AddOrUpdateValueItem(DataAdapter, ewsContainerItem, EwsValueTypeEnum.String,
              "LastRecordedDateTime", recordedDateTime, null);

            // raise an alarm value is live and value is 2 or 3
            if (currentHourValue.Hvalue == 2 || currentHourValue.Hvalue == 3)
            {
                RaiseAlarm(ewsContainerItem.AlternateId, ewsContainerItem, valueItem, "Ecowatt Hourly Level", sortedConsumptionData.First().Jour, recordedDateTime, currentHourValue.Hvalue);
            }


        }
        catch (Exception ex)
        {
            // Any failure, including a parse error, leaves recordedDateTime empty and is logged,
            // so PopulateSignalsData still writes the daily folders.
            recordedDateTime = "";
            Logger.LogError(LogCategory.Processor, "Error with saving current day details to EBO endpoint: {0}", ex.Message);
        }
    }

    private void RaiseAlarm(string identity, EwsContainerItem ewsContainerItem, EwsValueItem valueItem, string entityName, string eventDateTime, string recordedDateTime, int forecastValue)
    {
        try
        {
            // Alarms are keyed by the folder's AlternateId plus " - Alarm", so later runs find the
            // alarm made for that folder.
            var alarmId = identity + " - Alarm";
            //include name  for alarm title
            var alarmName= entityName+" Alarm";
            EwsAlarmItem ewsAlarmItem = DataAdapter.AlarmItems.FirstOrDefault(x => x.AlternateId == alarmId);
            // A new alarm is created only when none exists and there is a value item to bind it
            // to.
            if (ewsAlarmItem == null && valueItem!=null)
            {
                ewsItemManager.EnsureAlarmItem(alarmId, alarmName, null, valueItem, ewsContainerItem, AlarmTransitionModel.None);

                Logger.LogInfo("Alarm Items created for "+entityName);
            }
            else if (ewsAlarmItem != null && ewsAlarmItem.State != EwsAlarmStateEnum.Normal)
            {
                //Reset the alarm state to Reset,if cuurent state is not in reset state
                Logger.LogInfo("Alarm Item Current State"+ ewsAlarmItem.State.ToString());
                // A non-Normal alarm that is not already Reset is moved to Reset first; whether
                // the Active step below then runs depends on the State the item reports after that
                // call.
                if (ewsAlarmItem.State != EwsAlarmStateEnum.Reset)
                {
                    ewsItemManager.DataAdapter.ModifyAlarmItemState(ewsAlarmItem, EwsAlarmStateEnum.Reset, entityName+" Alarm Reset", EwsAlarmAcknowledgeableEnum.Acknowledgeable);
                }
                //Activate the alarm only if state is not Active
                if (ewsAlarmItem.State!=EwsAlarmStateEnum.Active)
                {
                    ewsItemManager.DataAdapter.ModifyAlarmItemState(ewsAlarmItem, EwsAlarmStateEnum.Active, $"{entityName} Alarm Activated for day {eventDateTime}, forecast value is {forecastValue}, recorded at {recordedDateTime}", EwsAlarmAcknowledgeableEnum.Acknowledgeable);
                }
            }
            else if (ewsAlarmItem != null && ewsAlarmItem.State == EwsAlarmStateEnum.Normal)
            {
                // A Normal alarm goes straight to Active, with a message giving the day, the
                // forecast level and the recorded time.
                ewsItemManager.DataAdapter.ModifyAlarmItemState(ewsAlarmItem, EwsAlarmStateEnum.Active, $"{entityName} Alarm Activated for day {eventDateTime}, forecast value is {forecastValue}, recorded at {recordedDateTime}", EwsAlarmAcknowledgeableEnum.Acknowledgeable);
            }
            else
            {
                // Reached only when no alarm exists and valueItem is null, so there is nothing to
                // bind a new alarm to.
                Logger.LogInfo("Alarm Item received no action was done");
            }


        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed, so a failed alarm does not stop the remaining days
            // from being written.
            Logger.LogError(LogCategory.Processor, "Error on Raising "+entityName+" alarm for "+ eventDateTime+","+ ex.Message);
        }
    }
    private EwsServerDataAdapter EnsureSupportedMethods(EwsServerDataAdapter dataAdapter)
    {
        // Honours cancellation of the processor run before changing the server.
        this.CheckCancellationToken();
        // Advertises every listed operation except GetHierarchicalInformation, and the same set is
        // written on each run.
        dataAdapter.ModifyServerSupportedMethods(new EwsServerMethods()
        {
            AcknowledgeAlarmEvents = true,
            ForceValues = true,
            GetAlarmEventTypes = true,
            GetAlarmEvents = true,
            GetAlarmHistory = true,
            GetEnums = true,
            GetHierarchicalInformation = false,
            GetUpdatedAlarmEvents = true,
            UnforceValues = true,
            GetContainerItems = true,
            GetHistory = true,
            GetItems = true,
            GetNotification = true,
            GetValues = true,
            GetWebServiceInformation = true,
            Renew = true,
            SetValues = true,
            Subscribe = true,
            Unsubscribe = true
        });
        return dataAdapter;
    }
}
