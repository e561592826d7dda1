/*
 * Holds the user-editable API settings: the token and signal endpoint URLs, the secret sent with
 * token requests, and the proxy settings used when the HttpClient is built.
 */
using Mongoose.Common.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace BRARETIA.SmartConnector.EcowattApiExtension
{
    public class EcowattApiConfigOptions
    {
        [Required]
        [DefaultValue("")]
        [Description("https://digital.iservices.rte-france.com/token/oauth")]
        public string EcowattApiAuthUrl { get; set; }

        [Required]
        [DefaultValue("")]
        [Description("https://digital.iservices.rte-france.com/open_api/ecowatt/v4/signals")]
        public string EcowattApiSignalUrl { get; set; }

        [Required]
        [DefaultValue("")]
        public string SecretKey { get; set; }

        [Required]
        [DefaultValue(false)]
        public bool UseProxy { get; set; }
        /// <summary>
        /// When UseProxy is set, ProxyAddress and Port are trimmed and joined as "address:port";
        /// with both left at the single-space default, the result is ":".
        /// </summary>
        [DefaultValue(" ")]
        public string ProxyAddress { get; set; }
        [DefaultValue(" ")]
        public string Port { get; set; }

    }
}
