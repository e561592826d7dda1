// Stand-in for SmartConnector's EWS server data adapter and item manager: EWS servers kept in memory, by name, for the life of the host process.
using Ews.Common;
using Mongoose.Ews.Server.Data.Shared;
using SmartConnector.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace Mongoose.Ews.Server.Data
{
    public class EwsServerDataAdapter : IDisposable
    {
        private static readonly ConcurrentDictionary<string, EwsServer> Servers = new ConcurrentDictionary<string, EwsServer>();

        private EwsServerDataAdapter(EwsServer server)
        {
            Server = server;
        }

        /// <summary>
        /// The service host that StartServer opens for an EWS server, named by the host; it takes the EwsServer.
        /// </summary>
        public static Type ServiceHostType { get; set; }

        public EwsServer Server { get; }
        public IEnumerable<EwsContainerItem> ContainerItems => Server.ContainerItems;
        public IEnumerable<EwsValueItem> ValueItems => Server.ValueItems;
        public IEnumerable<EwsHistoryItem> HistoryItems => Server.HistoryItems;
        public IEnumerable<EwsAlarmItem> AlarmItems => Server.AlarmItems;

        public static EwsServerDataAdapter ConnectExisting(string name, string userName, string password)
        {
            if (!Servers.TryGetValue(name, out var server))
            {
                throw new ApplicationException($"There is no EWS server named '{name}'.");
            }
            return new EwsServerDataAdapter(server);
        }

        public static EwsServerDataAdapter ConnectNew(string name, string address, string realm, string userName, string password)
        {
            var server = new EwsServer { Name = name, Address = address };
            if (!Servers.TryAdd(name, server))
            {
                throw new ApplicationException($"An EWS server named '{name}' exists already.");
            }
            return new EwsServerDataAdapter(server);
        }

        public EwsContainerItem AddContainerItem(string altId, string name, string description, EwsContainerTypeEnum type, EwsContainerItem parent = null)
        {
            return Add(Server.ContainerItems, new EwsContainerItem { AlternateId = altId, Name = name, Parent = parent });
        }

        public EwsValueItem AddValueItem(string altId, string name, string description, EwsValueTypeEnum type, EwsValueWriteableEnum writeable,
            EwsValueForceableEnum forceable, EwsValueStateEnum state, string unit, EwsContainerItem parent)
        {
            return Add(Server.ValueItems, new EwsValueItem { AlternateId = altId, Name = name, Type = type, Parent = parent });
        }

        /// <summary>
        /// Sets the value and records it as a sample of each history item of that value item.
        /// </summary>
        public EwsValueItem ModifyValueItemValue(EwsValueItem item, object value)
        {
            item.Value = value;
            foreach (var historyItem in Server.HistoryItems.Where(x => x.ValueItem == item))
            {
                historyItem.Samples.Add(value);
            }
            return item;
        }

        public EwsHistoryItem AddHistoryItem(string altId, string name, string description, EwsValueItem valueItem, bool isActive, EwsContainerItem parent)
        {
            return Add(Server.HistoryItems, new EwsHistoryItem { AlternateId = altId, Name = name, ValueItem = valueItem, Parent = parent });
        }

        internal EwsAlarmItem AddAlarmItem(string altId, string name, EwsValueItem valueItem, EwsContainerItem parent)
        {
            return Add(Server.AlarmItems, new EwsAlarmItem { AlternateId = altId, Name = name, ValueItem = valueItem, Parent = parent, State = EwsAlarmStateEnum.Normal });
        }

        public void DeleteValueItem(EwsValueItem item)
        {
            Server.ValueItems.Remove(item);
        }

        public EwsAlarmItem ModifyAlarmItemState(EwsAlarmItem item, EwsAlarmStateEnum state, string message, EwsAlarmAcknowledgeableEnum acknowledgeable)
        {
            item.State = state;
            item.Message = message;
            return item;
        }

        public void ModifyServerSupportedMethods(EwsServerMethods methods)
        {
            Server.SupportedMethods = methods;
        }

        /// <summary>
        /// Opens the host's service host type for this server.
        /// </summary>
        public void StartServer()
        {
            Server.Host = (ServiceHost)Activator.CreateInstance(ServiceHostType, Server);
            Server.Host.Open();
            Server.IsRunning = true;
        }

        /// <summary>
        /// Lets go of the adapter; the server keeps running.
        /// </summary>
        public void Dispose()
        {
        }

        private static T Add<T>(List<T> items, T item)
        {
            items.Add(item);
            return item;
        }
    }
}

namespace SmartConnector.Utilities.EwsServer
{
    using Mongoose.Ews.Server.Data;

    public class EwsItemManager
    {
        public EwsServerDataAdapter DataAdapter { get; set; }

        /// <summary>
        /// Returns the alarm item with that alternate id, else adds one for the value item in state Normal.
        /// </summary>
        public EwsAlarmItem EnsureAlarmItem(string altId, string name, string description, EwsValueItem valueItem, EwsContainerItem parent,
            AlarmTransitionModel transitionModel)
        {
            return DataAdapter.AlarmItems.FirstOrDefault(x => x.AlternateId == altId) ?? DataAdapter.AddAlarmItem(altId, name, valueItem, parent);
        }
    }
}
