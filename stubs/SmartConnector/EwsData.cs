// Stand-in for SmartConnector's EWS server data: the enums, the items and the server that holds them in memory.
using Ews.Common;
using Mongoose.Ews.Server.Data.Shared;
using System.Collections.Generic;
using System.ServiceModel;

namespace Ews.Common
{
    public enum EwsContainerTypeEnum
    {
        Folder
    }

    public enum EwsValueTypeEnum
    {
        String,
        Int32
    }

    /// <summary>
    /// Only ReadOnly is defined in this stub, while SmartConnector's enum also has a writeable
    /// member.
    /// </summary>
    public enum EwsValueWriteableEnum
    {
        ReadOnly
    }

    public enum EwsValueForceableEnum
    {
        NotForceable
    }

    public enum EwsValueStateEnum
    {
        Good
    }

    public enum EwsAlarmStateEnum
    {
        Normal,
        Active,
        Reset
    }

    public enum EwsAlarmAcknowledgeableEnum
    {
        Acknowledgeable
    }
}

namespace Mongoose.Ews.Server.Data
{
    public abstract class EwsItem
    {
        public string AlternateId { get; internal set; }
        public string Name { get; internal set; }
        public EwsContainerItem Parent { get; internal set; }
    }

    public class EwsContainerItem : EwsItem
    {
    }

    public class EwsValueItem : EwsItem
    {
        public EwsValueTypeEnum Type { get; internal set; }
        public object Value { get; internal set; }
    }

    public class EwsHistoryItem : EwsItem
    {
        public EwsValueItem ValueItem { get; internal set; }
        public List<object> Samples { get; } = new List<object>();
    }

    public class EwsAlarmItem : EwsItem
    {
        public EwsValueItem ValueItem { get; internal set; }
        public EwsAlarmStateEnum State { get; internal set; }
        public string Message { get; internal set; }
    }

    /// <summary>
    /// An EWS server as the host keeps it: its address, its items and, once started, the service host that serves them.
    /// </summary>
    public class EwsServer
    {
        public string Name { get; internal set; }
        public string Address { get; internal set; }
        public bool IsRunning { get; internal set; }
        internal ServiceHost Host { get; set; }
        internal EwsServerMethods SupportedMethods { get; set; }
        internal List<EwsContainerItem> ContainerItems { get; } = new List<EwsContainerItem>();
        internal List<EwsValueItem> ValueItems { get; } = new List<EwsValueItem>();
        internal List<EwsHistoryItem> HistoryItems { get; } = new List<EwsHistoryItem>();
        internal List<EwsAlarmItem> AlarmItems { get; } = new List<EwsAlarmItem>();
    }
}

namespace Mongoose.Ews.Server.Data.Shared
{
    public class EwsServerMethods
    {
        public bool AcknowledgeAlarmEvents { get; set; }
        public bool ForceValues { get; set; }
        public bool GetAlarmEventTypes { get; set; }
        public bool GetAlarmEvents { get; set; }
        public bool GetAlarmHistory { get; set; }
        public bool GetEnums { get; set; }
        public bool GetHierarchicalInformation { get; set; }
        public bool GetUpdatedAlarmEvents { get; set; }
        public bool UnforceValues { get; set; }
        public bool GetContainerItems { get; set; }
        public bool GetHistory { get; set; }
        public bool GetItems { get; set; }
        public bool GetNotification { get; set; }
        public bool GetValues { get; set; }
        public bool GetWebServiceInformation { get; set; }
        public bool Renew { get; set; }
        public bool SetValues { get; set; }
        public bool Subscribe { get; set; }
        public bool Unsubscribe { get; set; }
    }
}
