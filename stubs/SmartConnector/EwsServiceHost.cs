// Stand-in for SmartConnector's EWS hosting: the service host base class and the EWS data exchange that it serves, over real WCF.
using Ews.Client;
using Mongoose.Common;
using Mongoose.Common.Data.Licensing;
using Mongoose.Ews.Server.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Ews.Client
{
    [ServiceContract]
    public interface IDataExchange
    {
        /// <summary>
        /// The current values of the value items with those alternate ids.
        /// </summary>
        [OperationContract]
        string[] GetValues(string[] ids);
    }
}

namespace Mongoose.Ews.Server
{
    public abstract class EwsServiceHost : ServiceHost
    {
        protected EwsServiceHost(Type serviceType, EwsServer serverConfiguration) : base(serviceType)
        {
            ServerConfiguration = serverConfiguration;
            ServerAddress = new Uri(serverConfiguration.Address);
            IsHttps = ServerAddress.Scheme == Uri.UriSchemeHttps;
        }

        public EwsServer ServerConfiguration { get; }
        protected Uri ServerAddress { get; }
        protected bool IsHttps { get; }

        public abstract bool IsLicensed { get; }

        public abstract IEnumerable<Prompt> ValidateCustomLicenseFeatures(ExtensionLicense license);

        protected abstract void ProvisionEndpoint();

        public static Binding CreateBinding(bool isHttps)
        {
            return new BasicHttpBinding(isHttps ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
        }

        protected override void OnOpening()
        {
            // No licence can be had here, so a licensed host never opens.
            if (IsLicensed)
            {
                throw new InvalidOperationException("The service host needs a SmartConnector licence.");
            }
            ProvisionEndpoint();
            base.OnOpening();
        }
    }

    public class MongooseDataExchange : IDataExchange
    {
        public string[] GetValues(string[] ids)
        {
            var server = ((EwsServiceHost)OperationContext.Current.Host).ServerConfiguration;
            return ids.Select(id => server.ValueItems.FirstOrDefault(x => x.AlternateId == id)?.Value?.ToString()).ToArray();
        }
    }
}
