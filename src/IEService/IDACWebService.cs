using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace DacIEServiceCli.IEService
{
    /// <summary>
    /// The import/export web service, reached as a REST channel (WebHttpBinding with
    /// WebHttpBehavior). Each submission returns the request id that the service gives.
    /// </summary>
    [ServiceContract]
    public interface IDACWebService
    {
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Export")]
        Guid Export(ExportInput input);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SelectiveExport")]
        Guid SelectiveExport(SelectiveExportInput input);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ExportWithMaskedData")]
        Guid ExportWithMaskedData(ExportInput input);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Import")]
        Guid Import(ImportInput input);

        /// <summary>
        /// The four values travel in the query string.
        /// </summary>
        [OperationContract]
        [WebGet]
        List<StatusInfo> GetStatus(string serverName, string userName, string password, string reqId);
    }
}
