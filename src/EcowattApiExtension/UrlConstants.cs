namespace BRARETIA.SmartConnector.EcowattApiExtension
{
    /// <summary>
    /// Fixed endpoints: the token request and the Ecowatt signal query, both on the same host.
    /// </summary>
    public static class UrlConstants
    {
        /// <summary>
        ///     URl to authenticate scada with rte france ecowatt api
        /// </summary>
        public const string AuthEndpoint = "https://digital.iservices.rte-france.com/token/oauth";

        /// <summary>
        ///     url to get the signals and value updates
        /// </summary>
        public const string SignalEndPoint = "https://digital.iservices.rte-france.com/open_api/ecowatt/v4/signals";
    }
}
