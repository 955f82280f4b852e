// Stand-in for the import/export web service, which can't be had here. It serves the project's own
// IDACWebService contract with WCF's WebServiceHost at the endpoint that src/App.config names, until
// it is stopped. Each submission is recorded in memory and answered with a new request id; nothing
// is exported or imported. GetStatus returns the recorded requests of the server that it names, or
// only the one whose request id it is given.
using DacIEServiceCli.IEService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;

namespace DacIEServiceCli.Stub
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class DACWebServiceStub : IDACWebService
    {
        private const string Address = "http://localhost:8733/DACWebService";

        private readonly Dictionary<Guid, StatusInfo> requests = new Dictionary<Guid, StatusInfo>();

        public Guid Export(ExportInput input)
        {
            return Record("Export", input.ConnectionInfo, input.BlobCredentials, string.Empty);
        }

        public Guid SelectiveExport(SelectiveExportInput input)
        {
            var tables = input.Tables.Select(t => t.SchemaName + "." + t.Name);
            return Record("SelectiveExport", input.ConnectionInfo, input.BlobCredentials, ", tables " + string.Join(", ", tables));
        }

        public Guid ExportWithMaskedData(ExportInput input)
        {
            return Record("ExportWithMaskedData", input.ConnectionInfo, input.BlobCredentials, string.Empty);
        }

        public Guid Import(ImportInput input)
        {
            var details = string.Format(", edition {0}, size {1} GB", input.AzureEdition, input.DatabaseSizeInGB);
            return Record("Import", input.ConnectionInfo, input.BlobCredentials, details);
        }

        public List<StatusInfo> GetStatus(string serverName, string userName, string password, string reqId)
        {
            Console.WriteLine("GetStatus: server {0}, user {1}, request {2}", serverName, userName, reqId);
            return requests.Where(r => string.Equals(r.Value.ServerName, serverName, StringComparison.OrdinalIgnoreCase)
                && (reqId == null || r.Key.ToString() == reqId)).Select(r => r.Value).ToList();
        }

        /// <summary>
        /// A request without blob credentials has nowhere to read or write the bacpac, so it is
        /// recorded as failed.
        /// </summary>
        private Guid Record(string requestType, ConnectionInfo connectionInfo, BlobCredentials blobCredentials, string details)
        {
            var requestId = Guid.NewGuid();
            var status = new StatusInfo
            {
                ServerName = connectionInfo.ServerName,
                DatabaseName = connectionInfo.DatabaseName,
                BlobUri = blobCredentials == null ? null : blobCredentials.Uri,
                Status = blobCredentials == null ? "Failed" : "Pending",
                ErrorMessage = blobCredentials == null ? "No blob credentials were given." : null,
                LastModifiedTime = DateTime.Now,
                RequestType = requestType
            };
            requests.Add(requestId, status);

            Console.WriteLine("{0} {1}: server {2}, database {3}, blob {4}, credentials {5}{6}", requestType, requestId,
                status.ServerName, status.DatabaseName, status.BlobUri, blobCredentials == null ? "none" : blobCredentials.GetType().Name, details);
            return requestId;
        }

        static void Main(string[] args)
        {
            using (var host = new WebServiceHost(new DACWebServiceStub(), new Uri(Address)))
            {
                host.Open();
                Console.WriteLine("Import/export service stand-in listening on {0}", Address);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
