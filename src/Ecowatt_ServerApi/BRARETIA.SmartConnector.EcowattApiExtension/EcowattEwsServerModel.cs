/*
 * Settings for the EWS server that the processor connects to or creates. ServerName, Username and
 * Password are used for connecting, and all five fields are used for creation.
 */
using Mongoose.Common.Attributes;
using SxL.Common;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace BRARETIA.SmartConnector.EcowattApiExtension
{
    public class EwsServerModel : ITraversable
    {
        [Required]
        [DefaultValue("http://localhost:51358/EcoStruxure/DataExchange")]
        public string EwsAddress { get; set; }

        [DefaultValue("Key")]
        public string Realm { get; set; }

        [Required]
        [DefaultValue("Ecowatt Ews Server")]
        public string ServerName { get; set; }

        [Required]
        [DefaultValue("")]
        [Tooltip("The username for the EWS Server.")]
        public string Username { get; set; }

        [Required]
        [DefaultValue("")]
        [EncryptedString]
        [Tooltip("The password for the EWS Server.")]
        public string Password { get; set; }

    }
}
