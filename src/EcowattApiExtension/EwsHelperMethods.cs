using System.Linq;
using Ews.Common;
using Mongoose.Ews.Server.Data;

namespace BRARETIA.SmartConnector.EcowattApiExtension
{
    public class EwsHelperMethods
    {
        /// <summary>
        /// Method to check if a folder is present. If not present then add it to the Data Adapter
        /// </summary>
        /// <param name="adapter"></param>
        /// <param name="parentFolder"></param>
        /// <param name="name"></param>
        /// <param name="altId"></param>
        public static EwsContainerItem CreateFolderIfNotExists(EwsServerDataAdapter adapter,
            EwsContainerItem parentFolder, string name, string altId = null)
        {
            // Default id is the parent's id plus "/" plus the name, e.g. "Root" and "Signals" give
            // "Root/Signals". Looking it up first makes repeated calls return one folder.
            if (altId == null) altId = parentFolder.AlternateId + "/" + name;
            var folder = adapter.ContainerItems.FirstOrDefault(x => x.AlternateId == altId);
            // An existing folder is returned as is; its name and type are not checked.
            return folder ?? adapter.AddContainerItem(altId, name, name, EwsContainerTypeEnum.Folder, parentFolder);
        }

        /// <summary>
        /// Method to add value item if not already present or update if the value item is already present 
        /// </summary>
        /// <param name="dataAdapter"></param>
        /// <param name="parentFolder"></param>
        /// <param name="valueType"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <param name="altId"></param>
        /// <param name="addHistoryItem"></param>
        public static EwsValueItem AddOrUpdateValueItem(EwsServerDataAdapter dataAdapter,
            EwsContainerItem parentFolder, EwsValueTypeEnum valueType, string name, dynamic value, string altId = null,
            bool addHistoryItem = false)
        {
            if (altId == null) altId = parentFolder.AlternateId + "/" + name;
            var valueItem = dataAdapter.ValueItems.FirstOrDefault(x => x.AlternateId == altId);

            // For an existing item only the value changes, so valueType and addHistoryItem are
            // ignored.
            if (valueItem != null)
            {
                return dataAdapter.ModifyValueItemValue(valueItem, value);
            }

            valueItem = dataAdapter.AddValueItem(altId, name, name, valueType,
                EwsValueWriteableEnum.ReadOnly, EwsValueForceableEnum.NotForceable, EwsValueStateEnum.Good, "",
                parentFolder);

            // The history item is created before the first value write, so it already exists when
            // that write happens.
            if (addHistoryItem)
            {
                // History id is the value id plus " histItem".
                EnsureHistoryItem(dataAdapter, altId + " histItem", name + " histItem", name + " History Item",
                    valueItem, parentFolder);
            }

            // The item was added with an empty value, so the real value is set here.
            dataAdapter.ModifyValueItemValue(valueItem, value);
            return valueItem;
        }

        public static EwsHistoryItem EnsureHistoryItem(
            EwsServerDataAdapter dataAdapter,
            string altId,
            string name,
            string description,
            EwsValueItem valueItem,
            EwsContainerItem parent = null)
        {
            var existingItem = dataAdapter.HistoryItems.FirstOrDefault(x => x.AlternateId == altId);
            // A null name falls back to the id.
            return existingItem ??
                   dataAdapter.AddHistoryItem(altId, name ?? altId, description, valueItem, true, parent);
        }

        /// <summary>
        /// Method to delete value item 
        /// </summary>
        /// <param name="adapter"></param>
        /// <param name="folder"></param>
        /// <param name="name"></param>
        /// <param name="altId"></param>
        public static void RemoveValueItem(EwsServerDataAdapter adapter, EwsContainerItem folder, string name,
            string altId = null)
        {
            if (altId == null) altId = folder.AlternateId + "/" + name;
            var valueItem = adapter.ValueItems.FirstOrDefault(x => x.AlternateId == altId);
            // A missing item is a no-op.
            if (valueItem != null)
            {
                adapter.DeleteValueItem(valueItem);
            }
        }
    }
}
