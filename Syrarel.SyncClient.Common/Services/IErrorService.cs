namespace Syrarel.SyncClient.Common.Services
{
    /// <summary>
    /// Service for submitting log files and exceptions
    /// </summary>
    public interface IErrorService : IService
    {
        /// <summary>
        /// isAutomatic marks a log file sent by the client itself rather than by the user.
        /// </summary>
        bool SubmitLogFile(string userName, string filename, byte[] data, string clientVersion, bool isAutomatic);
        /// <summary>
        /// Exception and attachment are passed as raw bytes.
        /// </summary>
        bool SubmitException(string userName, byte[] exceptionData, byte[] attachmentData,string version);
    }
}
