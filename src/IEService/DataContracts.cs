/*
 * Data contracts for the import/export service, serialized with DataContractSerializer.
 * ExportInput, SelectiveExportInput and ImportInput each pair the database ConnectionInfo with
 * BlobCredentials that say where the bacpac lives. Selective export adds the tables to include,
 * and import adds the target edition and size. StatusInfo is one entry of the list that GetStatus
 * returns for a submitted request.
 */
using System;
using System.Runtime.Serialization;

namespace DacIEServiceCli.IEService
{
    [DataContract]
    public class ConnectionInfo
    {
        [DataMember]
        public string ServerName { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string DatabaseName { get; set; }
    }

    /// <summary>
    /// Either kind of key crosses the wire in place of this base type.
    /// </summary>
    [DataContract]
    [KnownType(typeof(BlobStorageAccessKeyCredentials))]
    [KnownType(typeof(BlobSharedAccessKeyCredentials))]
    public class BlobCredentials
    {
        /// <summary>
        /// Blob location shared by both key kinds; only the key field differs between the two
        /// subclasses.
        /// </summary>
        [DataMember]
        public string Uri { get; set; }
    }

    [DataContract]
    public class BlobStorageAccessKeyCredentials : BlobCredentials
    {
        [DataMember]
        public string StorageAccessKey { get; set; }
    }

    [DataContract]
    public class BlobSharedAccessKeyCredentials : BlobCredentials
    {
        [DataMember]
        public string SharedAccessKey { get; set; }
    }

    [DataContract]
    public class ExportInput
    {
        /// <summary>
        /// Declared as the base type; the object sent is one of the two known subclasses. The stub
        /// records a request with a null value here as Failed.
        /// </summary>
        [DataMember]
        public BlobCredentials BlobCredentials { get; set; }

        [DataMember]
        public ConnectionInfo ConnectionInfo { get; set; }
    }

    [DataContract]
    public class TableName
    {
        [DataMember]
        public string SchemaName { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    [DataContract]
    public class SelectiveExportInput
    {
        [DataMember]
        public BlobCredentials BlobCredentials { get; set; }

        [DataMember]
        public ConnectionInfo ConnectionInfo { get; set; }

        /// <summary>
        /// The stub renders each entry as "SchemaName.Name" and joins them with ", ", for example
        /// "dbo.Customers, Sales.Orders".
        /// </summary>
        [DataMember]
        public TableName[] Tables { get; set; }
    }

    [DataContract]
    public class ImportInput
    {
        [DataMember]
        public BlobCredentials BlobCredentials { get; set; }

        [DataMember]
        public ConnectionInfo ConnectionInfo { get; set; }

        [DataMember]
        public string AzureEdition { get; set; }

        /// <summary>
        /// Whole gigabytes only; the stub prints it as "size 5 GB" for a value of 5.
        /// </summary>
        [DataMember]
        public int DatabaseSizeInGB { get; set; }
    }

    [DataContract]
    public class StatusInfo
    {
        [DataMember]
        public string ServerName { get; set; }

        [DataMember]
        public string DatabaseName { get; set; }

        [DataMember]
        public string BlobUri { get; set; }

        /// <summary>
        /// The stub sets "Pending" when blob credentials are present and "Failed" when they are
        /// null.
        /// </summary>
        [DataMember]
        public string Status { get; set; }

        /// <summary>
        /// The stub fills this from DateTime.Now, so it is local time.
        /// </summary>
        [DataMember]
        public DateTime LastModifiedTime { get; set; }

        [DataMember]
        public string RequestType { get; set; }

        /// <summary>
        /// The stub leaves this null unless the request failed.
        /// </summary>
        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
