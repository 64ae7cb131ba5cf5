/*
 * Base for service connectors. It holds the base URL and service path that subclasses concatenate
 * to form each proxy's address.
 */
namespace Syrarel.SyncClient.Common.Services
{
    public abstract class Service
    {
        protected string _webserviceUrl;
        protected string _servicePath;

        public Service(string webserviceUrl, string servicePath)
        {
            _webserviceUrl = webserviceUrl;
            _servicePath = servicePath;
        }
    }
}
