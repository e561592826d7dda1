/*
 * Checks EwsHelperMethods and EcowattEwsServiceHost directly on in-memory EWS servers, without the
 * processor. One test opens the service host and reads a written value back over WCF through
 * IDataExchange. The other shows that the helpers find and update existing folders, value items
 * and history items rather than adding copies, and that they remove value items.
 */
using BRARETIA.SmartConnector.EcowattApiExtension;
using Ews.Client;
using Ews.Common;
using Mongoose.Ews.Server;
using Mongoose.Ews.Server.Data;
using System.ServiceModel;
using Xunit;

namespace EcowattApiExtension.Tests
{
    public class EwsServerTests
    {
        [Fact]
        public void GetValuesAtTheServiceHostEndpointAnswersTheWrittenValues()
        {
            const string address = "http://localhost:18461/EcoStruxure/DataExchange";
            // Set here as well, since this class may run before the other test class's static
            // constructor has set it.
            EwsServerDataAdapter.ServiceHostType = typeof(EcowattEwsServiceHost);
            var adapter = EwsServerDataAdapter.ConnectNew("Endpoint", address, "Key", "admin", "admin");
            adapter.StartServer();
            var folder = adapter.AddContainerItem("Root", "Root", "Root", EwsContainerTypeEnum.Folder);
            // The value item's alternate id is the folder's alternate id followed by /Level, which
            // is what the GetValues call below asks for.
            EwsHelperMethods.AddOrUpdateValueItem(adapter, folder, EwsValueTypeEnum.Int32, "Level", 3);

            // A plain HTTP binding, to match the http address. GetValues answers each value's
            // ToString, so 3 comes back as "3".
            var client = new ChannelFactory<IDataExchange>(EwsServiceHost.CreateBinding(false), address).CreateChannel();
            Assert.Equal(new[] { "3" }, client.GetValues(new[] { "Root/Level" }));
        }

        [Fact]
        public void HelpersCreateUpdateAndRemoveItemsInPlace()
        {
            // The server is never started, so the helpers only act on the items held in memory.
            var adapter = EwsServerDataAdapter.ConnectNew("Helpers", "http://localhost:18462/", "Key", "admin", "admin");
            var root = adapter.AddContainerItem("Root", "Root", "Root", EwsContainerTypeEnum.Folder);
            var folder = EwsHelperMethods.CreateFolderIfNotExists(adapter, root, "Level");
            Assert.Same(folder, EwsHelperMethods.CreateFolderIfNotExists(adapter, root, "Level"));

            // The call with true leaves one history item. Both writes add a sample to it, 1 and
            // then 2.
            var item = EwsHelperMethods.AddOrUpdateValueItem(adapter, folder, EwsValueTypeEnum.Int32, "Value", 1, null, true);
            Assert.Same(item, EwsHelperMethods.AddOrUpdateValueItem(adapter, folder, EwsValueTypeEnum.Int32, "Value", 2, null, true));
            Assert.Equal(2, Assert.Single(adapter.ValueItems).Value);
            var historyItem = Assert.Single(adapter.HistoryItems);
            Assert.Equal(new object[] { 1, 2 }, historyItem.Samples);
            Assert.Same(historyItem, EwsHelperMethods.EnsureHistoryItem(adapter, "Root/Level/Value histItem", null, null, item));

            EwsHelperMethods.RemoveValueItem(adapter, folder, "Value");
            Assert.Empty(adapter.ValueItems);
        }
    }
}
