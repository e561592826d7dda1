/*
 * Base for processors that publish API data into an EWS server. The DataAdapter property connects
 * lazily to the configured server by name and falls back to creating it. It then caches the
 * adapter until disposal. IsConnected works by reading that property. DoInitialSetup builds the
 * EcowattApiHelper on whatever the client field holds at that moment, so a subclass must assign
 * client first.
 */
using Mongoose.Common;
using Mongoose.Ews.Server.Data;
using Mongoose.Process;
using Mongoose.Process.Data.Shared;
using SxL.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;


namespace BRARETIA.SmartConnector.EcowattApiExtension
{
    public abstract class BaseProcessor : Processor
    {

        /// <summary>
        /// Assigned by subclasses; DoInitialSetup passes it to the API helper, so it must be set
        /// before that call.
        /// </summary>
        protected HttpClient client;
        protected EcowattApiHelper ecowattApiHelper;
        private EwsServerDataAdapter _dataAdapter;
        private bool _disposed;
        

        [Required]
        [Tooltip("Name of the EWS Server to create or connect to.")]
        public EwsServerModel EcowattEwsServer { get; set; } = new EwsServerModel();
        [Tooltip("Ecowatt Api Configuration Options")]
        public EcowattApiConfigOptions EcowattApiConfigOptions { get; set; } = new EcowattApiConfigOptions();

        #region Constructor & Properties

        #region Properties

        /// <summary>
        /// The first read connects; every later read returns the cached adapter.
        /// </summary>
        protected EwsServerDataAdapter DataAdapter
        {
            get
            {
                // Return the data adapter if it exists.
                if (_dataAdapter is not null)
                {
                    return _dataAdapter;
                }

                // Try to connect to an existing server.
                try
                {
                    _dataAdapter = EwsServerDataAdapter.ConnectExisting(EcowattEwsServer.ServerName, EcowattEwsServer.Username, EcowattEwsServer.Password);
                }
                catch (ApplicationException ex) // Always thrown if a server does not exist.
                {
                    // A missing server is logged and not rethrown, so the getter goes on to create
                    // one.
                    Logger.LogError(LogCategory.Processor, ex);
                }

                // If the adapter still doesn't exist, then we will have to create a new one.
                return _dataAdapter ?? (_dataAdapter = CreateEwsServer());
            }
            set { _dataAdapter = value; }
        }
        /// <summary>
        /// Reading this runs the connect-or-create logic in DataAdapter, so it can create the
        /// server as a side effect.
        /// </summary>
        protected bool IsConnected
        {
            get { return DataAdapter is not null; }
        }

        #endregion
        #endregion
        #region Methods
        protected virtual EwsServerDataAdapter CreateEwsServer()
        {
            try
            {
                // If ConnectNew throws for any reason, the catch retries with ConnectExisting; an
                // exception from that retry propagates to the caller.
                return EwsServerDataAdapter.ConnectNew(EcowattEwsServer.ServerName, EcowattEwsServer.EwsAddress, EcowattEwsServer.Realm, EcowattEwsServer.Username, EcowattEwsServer.Password);
            }
            catch (Exception)
            {
                return EwsServerDataAdapter.ConnectExisting(EcowattEwsServer.ServerName, EcowattEwsServer.Username, EcowattEwsServer.Password);
            }
        }
        protected Prompt CreateCannotConnectPrompt()
        {
            return new Prompt()
            {
                Message = "Failed to connect to a valid EwsServerDataAdapter.",
                Severity = PromptSeverity.MayNotContinue
            };
        }
        protected void DoInitialSetup() 
        {
            ecowattApiHelper = new EcowattApiHelper(EcowattApiConfigOptions, client);   
        }
        protected override void Dispose(bool disposing)
        {
            // The base class is disposed on every call; only the adapter disposal is guarded by
            // _disposed.
            base.Dispose(disposing);

            // Don't need to do anything if we have already disposed.
            if (_disposed)
            {
                return;
            }

            // This stops the timer and then closes the connections.
            _dataAdapter?.Dispose();
           _disposed = true;
        }

        #endregion
    }
}
