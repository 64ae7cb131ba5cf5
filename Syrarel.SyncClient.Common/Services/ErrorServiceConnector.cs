/*
 * Adapts the generated error-reporting SOAP proxy to IErrorService. It points the proxy at the
 * base URL joined to the service path and shares the process-wide session cookies. Each method is
 * a direct synchronous call that returns the server's boolean result.
 */
using Syrarel.SyncClient.Common.ErrorService;

namespace Syrarel.SyncClient.Common.Services
{
    public class ErrorServiceConnector : Service, IErrorService, IService
    {
        ErrorService_v1_0 _errorService;

        public ErrorServiceConnector(string webserviceUrl, string errorServicePath) : base(webserviceUrl, errorServicePath)
        {
            _errorService = new ErrorService_v1_0();
            // This is the same static CookieContainer the sync connector uses, so cookies set
            // through one service are sent by the other.
            _errorService.CookieContainer = SessionManager.CookieContainer;
            // This is plain string concatenation, so the separator between base URL and path must
            // already be present in one of them.
            _errorService.Url = _webserviceUrl + _servicePath;
        }

        #region IErrorService Members
        public bool SubmitLogFile(string userName, string filename, byte[] data, string clientVersion, bool isAutomatic)
        {
            return _errorService.SubmitLogFile(userName, filename, data, clientVersion, isAutomatic);
        }

        public bool SubmitException(string username, string filename, byte[] data, string version)
        {
            return _errorService.SubmitException(username, filename, data, version);
        }

        /// <summary>
        /// This overload maps to SubmitExceptionWithAttachment and sends no file name.
        /// </summary>
        public bool SubmitException(string userName, byte[] exceptionData, byte[] attachmentData, string clientVersion)
        {
            return _errorService.SubmitExceptionWithAttachment(userName, exceptionData, attachmentData, clientVersion);
        }
        #endregion
    }
}
