/*
 * Wraps the signals endpoint: GetConsumptionData sends an authenticated GET with no body to
 * EcowattApiSignalUrl through the base helper and returns the parsed SignalsList.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace BRARETIA.SmartConnector.EcowattApiExtension
{
    public  class EcowattApiHelper: BaseApiHelper
    {
        public EcowattApiHelper(EcowattApiConfigOptions ecowattApiConfigOptions, HttpClient client) : base(ecowattApiConfigOptions, client) {
        }   
       
        public async Task<SignalsList> GetConsumptionData()
        {
            try
            {
                // A null URL is passed on as an empty string instead of stopping here.
                string? forecastDemandUrl = EcowattApiConfigOptions.EcowattApiSignalUrl ?? "";
                return await this.SendRequestAsync<SignalsList>(forecastDemandUrl, HttpMethod.Get, "");
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
       
    }
}
