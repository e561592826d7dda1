/*
 * Hosts the EWS data-exchange service: the base host is built on MongooseDataExchange and the
 * given server configuration, and ProvisionEndpoint exposes it as a single IDataExchange endpoint.
 */
using Ews.Client;
using Mongoose.Common.Data.Licensing;
using Mongoose.Ews.Server;
using Mongoose.Ews.Server.Data;
using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;

namespace BRARETIA.SmartConnector.EcowattApiExtension
{
    public class EcowattEwsServiceHost : EwsServiceHost
    {
        public EcowattEwsServiceHost(EwsServer serverConfiguration) : base(typeof(MongooseDataExchange), serverConfiguration) 
        {
        }

        /// <summary>
        /// Reports the host as unlicensed; ValidateCustomLicenseFeatures throws if it is called
        /// anyway.
        /// </summary>
        public override bool IsLicensed => false;

        public override IEnumerable<Mongoose.Common.Prompt> ValidateCustomLicenseFeatures(ExtensionLicense license)
        {
            throw new NotImplementedException("Implementing class does not support licensing");
        }

        protected override void ProvisionEndpoint()
        {
            // The binding is chosen by IsHttps and bound at ServerAddress.
            AddServiceEndpoint(typeof(IDataExchange), EwsServiceHost.CreateBinding(IsHttps), ServerAddress);
        }
    }
}
