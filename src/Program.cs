/*
 * Console front end that submits import, export, selective export and masked export jobs to a DAC
 * web service, or lists job status. Main hands control to RunProgram, which parses the arguments
 * into instance fields through ProcessCommandLine. ArgumentsValidater then checks the fields
 * needed by the chosen action and resolves the target DataCenter. Each action method opens a
 * REST-style WCF channel to that data center's endpoint, builds its request from the same fields
 * and prints the service's reply. The order matters: the channel depends on dataCenter, which is
 * set only during validation.
 */
using DacIEServiceCli.IEService;
using DacIEServiceCli.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Threading;
using System.Xml;

namespace DacIEServiceCli
{
    public class Program
    {
        #region Member variables
        /// <summary>
        /// Stays empty unless EDITION supplies one of the two accepted values, which is then stored
        /// in the casing the user typed.
        /// </summary>
        private string azureEdition = string.Empty;
        /// <summary>
        /// -1 marks "not given"; SIZE only overwrites it with a positive number, and the value is
        /// sent unchanged as DatabaseSizeInGB.
        /// </summary>
        private int azureSize = -1;
        /// <summary>
        /// One instance is filled in by parsing and assigned into every import and export input;
        /// StatusAction reads its fields.
        /// </summary>
        private readonly ConnectionInfo connectionInfo = new ConnectionInfo();
        /// <summary>
        /// Invalid is the result when no switch picks an action. Both Invalid and Help skip the
        /// data-center lookup and end in Usage.
        /// </summary>
        internal enum Action
        {
            Invalid,
            Help,
            Export,
            Import,
            Status,
            SelectiveExport,
            MaskedExport
        };

        private string requestId;
        /// <summary>
        /// After parsing, blobAccessKeyType holds exactly one of these two strings.
        /// GetBlobCredentials compares against them with exact Equals, so the two must stay
        /// identical.
        /// </summary>
        public static readonly string StorageAccessKey = "Storage Access Key";
        public static readonly string SharedAccessKey = "Shared Access Key";
        private DataCenter dataCenter;
        private string endpoint;
        private string selectiveExportFileName;
        private string blobUrl;
        private string blobAccessKey;
        private string blobAccessKeyType;
        static ManualResetEvent maskedExportDone = new ManualResetEvent(false);
        #endregion

        #region Import
        /// <summary>
        /// Submits an import job and prints the request id the service returns. Only WebException
        /// is handled here. Any other exception still runs the finally block, which prints the
        /// elapsed time, and then reaches RunProgram's catch.
        /// </summary>
        public void ImportAction()
        {
            Stopwatch stopwatch = new Stopwatch();

            try
            {
                Console.WriteLine("Import started: {0}", DateTime.Now);
                stopwatch.Start();

                var client = CreateWebServiceChannel();

                // The channel proxy is disposed by the using block. If the cast ever produced
                // null, using would simply skip disposal.
                using (client as IDisposable)
                {
                    var input = GetImportInput();
                    var requestId = client.Import(input);

                    Console.WriteLine("Operation Response: {0}", requestId); 
                }
            }
            catch (WebException ex)
            {
                // An HTTP error response yields the status code and description; other web
                // failures, such as connection errors, only show their message.
                if (ex.Response != null && ex.Response is HttpWebResponse)
                {
                    var response = ex.Response as HttpWebResponse;
                    Console.WriteLine("Service Error: {0} {1} ", response.StatusCode, response.StatusDescription);
                }
                else
                {
                    Console.WriteLine("Error: {0}", ex.Message);
                }
            }
            finally
            {
                stopwatch.Stop();
                Console.WriteLine("Import Submit Complete.  Total time: {0}", stopwatch.Elapsed.ToString());
            }
        }

        /// <summary>
        /// Copies the parsed fields into the request. Edition and size go through even when unset,
        /// as an empty string and -1.
        /// </summary>
        private ImportInput GetImportInput()
        {
            var importInput = new ImportInput();
            importInput.BlobCredentials = GetBlobCredentials(blobUrl, blobAccessKey, blobAccessKeyType);
            importInput.AzureEdition = azureEdition;
            importInput.DatabaseSizeInGB = azureSize;
            importInput.ConnectionInfo = connectionInfo;

            return importInput;
        }
        #endregion

        #region Processing command line
        /// <summary>
        /// Switches start with '/' or '-' and are matched case-insensitively after that first
        /// character. Switches that take a value read the next argument and advance i past it.
        /// Action switches simply overwrite action, so the last one wins. Example: "-S srv -X -I"
        /// sets ServerName to "srv", then Export, then Import.
        /// </summary>
        internal Action ProcessCommandLine(string[] args)
        {
            Action action = Action.Invalid;

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i][0] == '/' || args[i][0] == '-')
                {
                    var arg = args[i].Substring(1);
                    // This local shadows the field; it is only assigned in the SIZE case.
                    int azureSize;

                    switch (arg.ToUpper())
                    {
                        case "SERVER":
                        case "S":
                            // When a value switch is the last argument, args[i + 1] throws
                            // IndexOutOfRangeException, which RunProgram catches and prints.
                            connectionInfo.ServerName = args[i + 1];
                            i++;
                            break;
                        case "USER":
                        case "U":
                            connectionInfo.UserName = args[i + 1];
                            i++;
                            break;
                        case "PASSWORD":
                        case "P":
                            connectionInfo.Password = args[i + 1];
                            i++;
                            break;
                        case "BLOBURL":
                        case "URL":
                            blobUrl = args[i + 1];
                            i++;
                            break;
                        case "BLOBACCESSKEY":
                        case "K":
                            blobAccessKey = args[i + 1];
                            i++;
                            break;
                        case "BLOBACCESSKEYTYPE":
                        case "ACCESSKEYTYPE":
                        case "T":
                            // Shared or Storage.
                            blobAccessKeyType = args[i + 1];
                            i++;
                            // Normalizes the user's word to one of the two constants, so later
                            // code never sees the raw text.
                            switch (blobAccessKeyType.ToUpper())
                            {
                                case "STORAGE":
                                    blobAccessKeyType = Program.StorageAccessKey;
                                    break;
                                case "SHARED":
                                    blobAccessKeyType = Program.SharedAccessKey;
                                    break;
                                default:
                                    throw new ArgumentException("Invalid argument for Azure Storage Key.  (STORAGE or SHARED)");
                            }
                            break;
                        case "EXPORT":
                        case "X":
                            action = Action.Export;
                            break;
                        case "SELECTIVEEXPORT":
                        case "SX":
                            action = Action.SelectiveExport;
                            break;
                        case "MASKEDEXPORT":
                        case "MX":
                            action = Action.MaskedExport;
                            break;
                        case "DATABASE":
                        case "D":
                            connectionInfo.DatabaseName = args[i + 1];
                            i++;
                            break;
                        case "STATUS":
                            action = Action.Status;
                            break;
                        case "REQUESTID":
                        case "R":
                            requestId = args[i + 1];
                            i++;
                            break;
                        case "IMPORT":
                        case "I":
                            action = Action.Import;
                            break;
                        case "SELECTIVEEXPORTFILENAME":
                        case "SXF":
                            selectiveExportFileName = args[i+1];
                            i++;
                            break;
                        case "EDITION":
                            // This local shadows the field. The value is matched in upper case but
                            // stored as typed, so "web" stays "web".
                            var azureEdition = args[i + 1];
                            i++;
                            switch (azureEdition.ToUpper())
                            {
                                case "BUSINESS":
                                    this.azureEdition = azureEdition;
                                    break;
                                case "WEB":
                                    this.azureEdition = azureEdition;
                                    break;
                                default:
                                    throw new ArgumentException("Invalid argument for SQL Azure Edition.  (BUSINESS or WEB)");
                            }
                            break;
                        case "SIZE":
                            // int.Parse throws FormatException for non-numeric text. "-SIZE 5"
                            // stores 5, while "-SIZE 0" or a negative value leaves the field at
                            // -1.
                            azureSize = int.Parse(args[i + 1]);
                            if (azureSize > 0)
                            {
                                this.azureSize = azureSize;
                            }
                            i++;
                            break;
                        case "HELP":
                        case "H":
                        case "?":
                            action = Action.Help;
                            break;
                        // Parsing continues after an unknown switch, so a later action switch
                        // replaces this Help. For example, "-Q -X" prints the error and still
                        // exports.
                        default:
                            // Instead of quitting, an unknown command is treated as a Help command.
                            Console.WriteLine("[ERROR] UNKNOWN COMMAND: {0}", arg);
                            action = Action.Help;
                            break;
                    }
                }
                else
                {
                    // A bare argument that is not consumed as a switch value stops parsing and
                    // forces Help. For example, in "-S srv extra", "srv" is consumed by -S, but
                    // "extra" ends the loop.
                    action = Action.Help;
                    break;
                }
            }
            // Validation runs for every result, including Help and Invalid, which pass all checks
            // and skip the lookup.
            ArgumentsValidater(action);
            Console.WriteLine("Arguments validation completed.");
            return action;
        }

        /// <summary>
        /// Checks the fields each action needs, then resolves dataCenter for any real action. The
        /// local checks come first, so missing arguments are reported before any DNS lookup. The
        /// existence check for the selective export file comes last.
        /// </summary>
        internal void ArgumentsValidater(Action action)
        {
            if (action == Action.Import || action == Action.Export || action == Action.MaskedExport || action == Action.SelectiveExport)
            {
                if (string.IsNullOrEmpty(connectionInfo.ServerName))
                    throw new ArgumentException("Server name must be specified.");
                if (string.IsNullOrEmpty(connectionInfo.DatabaseName))
                    throw new ArgumentException("Database name must be specified.");
            }
            if (action == Action.Import || action == Action.Export || action == Action.MaskedExport || action == Action.SelectiveExport)
            {
                if (string.IsNullOrEmpty(blobUrl))
                    throw new ArgumentException("BLOB Url must be specified.");
                if (string.IsNullOrEmpty(blobAccessKey))
                    throw new ArgumentException("BLOB Access Key must be specified.");
                if (string.IsNullOrEmpty(blobAccessKeyType))
                    throw new ArgumentException("Access Key Type must be specified as shared or storage level access.");

            }
            // Only null is rejected here; the file's existence is checked at the end of this
            // method.
            if (action == Action.SelectiveExport && selectiveExportFileName == null)
                throw new ArgumentException("Selective Export Input File containing the table names must be specified.");


            // Status needs the credentials because the service is queried per server login.
            if (action == Action.Status)
            {

                // Status requires a server, user and password, but neither a database nor blob
                // settings.
                if (string.IsNullOrEmpty(connectionInfo.ServerName))
                    throw new ArgumentException("Server name must be specified.");
                if (string.IsNullOrEmpty(connectionInfo.UserName))
                    throw new ArgumentException("User Name must be specified.");
                if (string.IsNullOrEmpty(connectionInfo.Password))
                    throw new ArgumentException("User password must be specified.");
            }
            // Every action apart from Invalid and Help, Status included, needs dataCenter, because
            // CreateWebServiceChannel reads its endpoint and security mode.
            if (action != Action.Invalid && action != Action.Help)
            {
                if (endpoint == null)
                {
                    // This can throw ArgumentException from the mapper. On first use it can also
                    // throw TypeInitializationException when the configuration section is missing.
                    dataCenter = DataCenterMapper.GetDatacenterFromServerName(connectionInfo.ServerName);
                }
                else
                {
                    // Custom endpoint- possible staging scenario.
                    dataCenter = new DataCenter();
                    dataCenter.Name = "User Provided";
                    dataCenter.Endpoint = endpoint;
                    dataCenter.SecurityMode = endpoint.StartsWith("http:", StringComparison.OrdinalIgnoreCase) ? WebHttpSecurityMode.None : WebHttpSecurityMode.Transport;
                }
                Console.WriteLine("Server has been mapped to {0} datacenter.", dataCenter.Name);

            }
            // This runs after the data-center lookup, so a bad server name is reported before a
            // missing table file.
            if (!string.IsNullOrEmpty(selectiveExportFileName) && action == Action.SelectiveExport)
            {
                if (!File.Exists(selectiveExportFileName))
                {
                    throw new ArgumentException(string.Format("Filename {0} does not appear to exist.", selectiveExportFileName));
                }
            }
        }
        #endregion

        #region Command starting point
        static void Main(string[] args)
        {
            Program p = new Program();
            p.RunProgram(args);
        }

        /// <summary>
        /// Registers a last-chance handler for the current AppDomain and then does all work on a
        /// fresh Program instance p, whose fields hold the parsed state. ShowLogo runs outside the
        /// try, so an exception there reaches that handler and ends the process with exit code -1.
        /// </summary>
        internal void RunProgram(string[] args)
        {
            Thread.GetDomain().UnhandledException += Program_UnhandledException;

            Program p = new Program();
            p.ShowLogo();

            try
            {
                Action action = p.ProcessCommandLine(args);
                // Any action value without its own case, including Invalid, falls through to
                // Usage.
                switch (action)
                {
                    case Action.Export:
                        p.ExportAction();
                        break;

                    case Action.Import:
                        p.ImportAction();
                        break;

                    case Action.Status:
                        p.StatusAction();
                        break;

                    case Action.SelectiveExport:
                        p.SelectiveExportAction();
                        break;
                    case Action.MaskedExport:
                        p.MaskedExportAction();
                        break;
                    case Action.Help:
                    default:
                        p.Usage();
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("An error has occurred:");
                Console.WriteLine(e.Message);
                Exception inner = e.InnerException;
                while (inner != null)
                {
                    Console.WriteLine(inner.Message);
                    inner = inner.InnerException;
                    Console.WriteLine(String.Empty);
                }
                Console.WriteLine(string.Empty);
            }
        }
        #endregion

        #region Usage
        /// <summary>
        /// Resources.Logo1 is used as a composite format string, with the assembly version supplied
        /// as argument {0}.
        /// </summary>
        public void ShowLogo()
        {
            System.Reflection.Assembly ThisAssm = System.Reflection.Assembly.GetExecutingAssembly();

            Console.WriteLine(Resources.Logo1, ThisAssm.GetName().Version.ToString());
            Console.WriteLine("Copyright (C) Example Software Ltd. All rights reserved.");
            Console.WriteLine("");
        }

        /// <summary>
        /// Fixed help text, printed line by line; nothing here is generated from the parser's
        /// switch table.
        /// </summary>
        public void Usage()
        {
            Console.WriteLine("Command Line Parameters:");
            Console.WriteLine("-H[elp] | -?                                  Show this help text");
            Console.WriteLine("-X[export]                                    Perform an export action(*4)");
            Console.WriteLine("-SX[SelectiveExport]                          Perform a selective export action.");
            Console.WriteLine("-MX[MaskedExport]                             Perform a masked export action.");
            Console.WriteLine("-I[mport]                                     Perform an import action");
            Console.WriteLine("-D[atabase] <database>                        Target database name");
            Console.WriteLine("-S[erver] <servername>                        SQL Azure Server Name");
            Console.WriteLine("-U[ser]                                       Database user name");
            Console.WriteLine("-P[assword]                                   Database user password");
            Console.WriteLine("-EDITION <business|web>                       SQL Azure edition (*2)");
            Console.WriteLine("-SIZE <1>                                     Max SQL Azure database size in GB(*2)");
            Console.WriteLine("-BLOB[URL] <url>                              Azure Blob URL (*6)");
            Console.WriteLine("-BLOBACCESS[K]EY <key>                        Azure Blob Access Key (*6)");
            Console.WriteLine("-ACCESSKEY[T]YPE <shared|storage>             Blob Access Key Type (*6)");
            Console.WriteLine("-STATUS                                       Status of operations (*5)");
            Console.WriteLine("-R[equestId] <requestId>                      Request Id of an operation, used for status (*5)");
            Console.WriteLine("-SXF[SELECTIVEEXPORTFILENAME] <filename>      Name of the file that contains the tables names in xml format for selective export. (*7)");
            Console.WriteLine(string.Empty);
            Console.WriteLine(string.Empty);
            Console.WriteLine("Usage:");
            Console.WriteLine("Export a database to a bacpac in Azure Blob Storage:");
            Console.WriteLine("   {0} -S myserver  -U azureuser -P azurepwd -D northwind -X -BLOBACCESSKEY sharedkey -BLOBURL http://myurl/container/newfile.bacpac -ACCESSKEYTYPE shared", AppName);
            Console.WriteLine(string.Empty);
            Console.WriteLine("Selective Export a database to a bacpac in Azure Blob Storage:");
            Console.WriteLine("   {0} -S myserver  -U azureuser -P azurepwd -D northwind -SX -SXF selectiveExportInputFile.xml -BLOBACCESSKEY storageKey -BLOBURL http://myurl/container/newfile.bacpac -ACCESSKEYTYPE storage", AppName);
            Console.WriteLine(string.Empty);
            Console.WriteLine("Export a database with Masked data to a bacpac in Azure Blob Storage:");
            Console.WriteLine("   {0} -S myserver  -U azureuser -P azurepwd -D northwind -MX -BLOBACCESSKEY sharedkey -BLOBURL http://myurl/container/newfile.bacpac -ACCESSKEYTYPE storage", AppName);
            Console.WriteLine(string.Empty);
            Console.WriteLine("Import a bacpac to SQL Azure from Azure Blob Storage:");
            Console.WriteLine("   {0} -S myazure -U azureuser -P azurepwd -D nw_restored -I -EDITION web -SIZE 5 -BLOBACCESSKEY key -BLOBURL http://myurl/container/file.bacpac -ACCESSKEYTYPE storage", AppName);
            Console.WriteLine(string.Empty);
            Console.WriteLine("Find the status of the requests (requires server and a username / password) :");
            Console.WriteLine("   {0} -STATUS -S myazure -U myuser -P p@ssword [-R myreqId]", AppName);
            Console.WriteLine(string.Empty);
            Console.WriteLine("*Notes and caveats:");
            Console.WriteLine("1. On import the database must not exist.  A new database is");
            Console.WriteLine("   always created. SQL Azure uses system edition defaults if not set.");
            Console.WriteLine("2. Choose the SQL Azure options desired, this may impact billing.");
            Console.WriteLine("   (Only valid against SQL Azure)");
            Console.WriteLine("3. See SQL Server Books Online Topic: ");
            Console.WriteLine("   Understanding Data-tier Applications ");
            Console.WriteLine("   for more information about DAC.");
            Console.WriteLine("4. Blob will be overwritten if it exists.");
            Console.WriteLine("5. Status is for all recent submissions on a server level.");
            Console.WriteLine("   A valid username and password for this server must be supplied.");
            Console.WriteLine("   To see status for a single requestid it must be provided.");
            Console.WriteLine("6. The Azure Storage may be used in storage or shared access modes.");
            Console.WriteLine("   To generate a shared access key see the FAQ.");
            Console.WriteLine("7. The input file needed for selective export has a specific XML schema.");
            Console.WriteLine("   Please check the download site for a sample.");
            Console.WriteLine(string.Empty);
        }
        #endregion

        /// <summary>
        /// GetEntryAssembly can return null, for example when the code is invoked from unmanaged
        /// code. In that case the executing assembly's name is used, and an empty string if neither
        /// is available.
        /// </summary>
        internal string AppName
        {
            get
            {
                System.Reflection.Assembly ThisAssm = System.Reflection.Assembly.GetEntryAssembly();
                if (ThisAssm == null) ThisAssm = System.Reflection.Assembly.GetExecutingAssembly();
                if (ThisAssm != null)
                    return ThisAssm.GetName().Name;
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null for any key type other than the two constants. Validation guarantees a type
        /// for every job.
        /// </summary>
        static BlobCredentials GetBlobCredentials(string blobUrl, string accessKey, string accessKeyType)
        {
            // Equals is called on the constant, so a null accessKeyType just fails both tests
            // instead of throwing.
            if (StorageAccessKey.Equals(accessKeyType))
            {
                return new BlobStorageAccessKeyCredentials { StorageAccessKey = accessKey, Uri = blobUrl };
            }
            if (SharedAccessKey.Equals(accessKeyType))
            {
                return new BlobSharedAccessKeyCredentials
                                                                    {
                                                                        SharedAccessKey = accessKey,
                                                                        Uri = blobUrl
                                                                    };

            }
            return null;
        }

        /// <summary>
        /// Requires dataCenter, which is set only by ArgumentsValidater, so it must run after
        /// ProcessCommandLine. WebHttpBehavior makes the contract's calls plain HTTP requests
        /// rather than SOAP messages.
        /// </summary>
        private IDACWebService CreateWebServiceChannel()
        {
            var factory = new ChannelFactory<IDACWebService>(new WebHttpBinding(dataCenter.SecurityMode),
                                                         new EndpointAddress(dataCenter.Endpoint));
            factory.Endpoint.Behaviors.Add(new WebHttpBehavior());            

            return factory.CreateChannel();
        }

        #region MaskedExport
        /// <summary>
        /// Same flow as ExportAction, but calls ExportWithMaskedData. The request has the same
        /// shape as a normal export.
        /// </summary>
        public void MaskedExportAction()
        {

            Stopwatch stopwatch = new Stopwatch();
            Console.WriteLine("Masked Export started: {0}", DateTime.Now);
            try
            {
                stopwatch.Start();

                var client = CreateWebServiceChannel();


                using (client as IDisposable)
                {
                    var input = GetMaskedExportInput();
                    var requestId = client.ExportWithMaskedData(input);

                    Console.WriteLine("Operation Response: {0}", requestId);

                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null && ex.Response is HttpWebResponse)
                {
                    var response = ex.Response as HttpWebResponse;
                    Console.WriteLine("Service Error: {0} {1} ", response.StatusCode, response.StatusDescription);
                }
                else
                {
                    Console.WriteLine("Error: {0}", ex.Message);
                }
            }
            finally
            {
                stopwatch.Stop();
                Console.WriteLine("Masked Export Submit Complete.  Total time: {0}", stopwatch.Elapsed.ToString());
            }
        }

        /// <summary>
        /// Builds exactly the same input as GetExportInput; only the service call differs.
        /// </summary>
        private ExportInput GetMaskedExportInput()
        {
            return new ExportInput
            {
                BlobCredentials = GetBlobCredentials(blobUrl, blobAccessKey, blobAccessKeyType),
                ConnectionInfo = connectionInfo
            };
        }
        #endregion

        #region Status
        /// <summary>
        /// Fetches job status for the server with the supplied login, passing requestId, which is
        /// null when -R was not given. Entries are printed oldest first by LastModifiedTime.
        /// </summary>
        public void StatusAction()
        {
            Stopwatch stopwatch = new Stopwatch();
            try
            {
                Console.WriteLine("Status Retrieval Started: {0}", DateTime.Now);
                stopwatch.Start();

                var client = CreateWebServiceChannel();

                using (client as IDisposable)
                {
                    IList<StatusInfo> status = client.GetStatus(connectionInfo.ServerName, connectionInfo.UserName, connectionInfo.Password, requestId);
                    // OrderBy is stable, so entries with equal times keep the order the service
                    // returned.
                    var sortedStatus = status.OrderBy(s => s.LastModifiedTime);
                    foreach (StatusInfo s in sortedStatus)
                    {
                        Console.WriteLine("---------------------------");
                        Console.WriteLine("Server: " + s.ServerName);
                        Console.WriteLine("Database Name: " + s.DatabaseName);
                        Console.WriteLine("Blob URI: " + s.BlobUri);
                        Console.WriteLine("Status: " + s.Status);
                        Console.WriteLine("Last Modified Time: " + s.LastModifiedTime);
                        Console.WriteLine("Request Type: " + s.RequestType);

                        // The error line appears only for entries that carry a non-empty message.
                        if (!string.IsNullOrEmpty(s.ErrorMessage))
                        {
                            Console.WriteLine("Error: " + s.ErrorMessage);
                        }
                        Console.WriteLine(string.Empty);
                    }
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null && ex.Response is HttpWebResponse)
                {
                    var response = ex.Response as HttpWebResponse;
                    // Unlike the other actions, status errors put the code and the description on
                    // separate lines.
                    Console.WriteLine("Service Error: {0}\r\n{1} ", response.StatusCode, response.StatusDescription);
                }
                else
                {
                    Console.WriteLine("Error: {0}\r\n", ex.Message);
                }
            }
            finally
            {
                stopwatch.Stop();
                Console.WriteLine("Status Retrieval Complete.  Total time: {0}", stopwatch.Elapsed);
            }
        }
        #endregion

        #region Export
        /// <summary>
        /// Submits a full export to the blob named by the URL and prints the returned request id.
        /// Error handling and timing match the other submit methods.
        /// </summary>
        public void ExportAction()
        {
            Stopwatch stopwatch = new Stopwatch();
            Console.WriteLine("Export started: {0}", DateTime.Now);
            try
            {
                stopwatch.Start();

                var client = CreateWebServiceChannel();


                using (client as IDisposable)
                {
                    var input = GetExportInput();
                    var requestId = client.Export(input);

                    Console.WriteLine("Operation Response: {0}", requestId);

                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null && ex.Response is HttpWebResponse)
                {
                    var response = ex.Response as HttpWebResponse;
                    Console.WriteLine("Service Error: {0} {1} ", response.StatusCode, response.StatusDescription);
                }
                else
                {
                    Console.WriteLine("Error: {0}", ex.Message);
                }
            }
            finally
            {
                stopwatch.Stop();
                Console.WriteLine("Export Submit Complete.  Total time: {0}", stopwatch.Elapsed.ToString());
            }
        }

        private ExportInput GetExportInput()
        {
            return new ExportInput
                                            {
                                                BlobCredentials = GetBlobCredentials(blobUrl, blobAccessKey, blobAccessKeyType),
                                                ConnectionInfo = connectionInfo
                                            };
        }
        #endregion

        #region Selective Export Action
        /// <summary>
        /// Prints the same start and finish text as ExportAction. The table file is read inside the
        /// try when the input is built, but an XmlException is not a WebException, so it passes
        /// through to RunProgram's catch.
        /// </summary>
        public void SelectiveExportAction()
        {
            Stopwatch stopwatch = new Stopwatch();
            Console.WriteLine("Export started: {0}", DateTime.Now);
            try
            {
                stopwatch.Start();

                var client = CreateWebServiceChannel();


                using (client as IDisposable)
                {
                    var input = GetSelectiveExportInput();
                    var requestId = client.SelectiveExport(input);

                    Console.WriteLine("Operation Response: {0}", requestId);
                    
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null && ex.Response is HttpWebResponse)
                {
                    var response = ex.Response as HttpWebResponse;
                    Console.WriteLine("Service Error: {0} {1} ", response.StatusCode, response.StatusDescription);
                }
                else
                {
                    Console.WriteLine("Error: {0}", ex.Message);
                }
            }
            finally
            {
                stopwatch.Stop();
                Console.WriteLine("Export Submit Complete.  Total time: {0}", stopwatch.Elapsed.ToString());
            }
        }

        /// <summary>
        /// ToArray forces the whole file to be read before the request is sent. An empty list still
        /// produces a request with zero tables.
        /// </summary>
        private SelectiveExportInput GetSelectiveExportInput()
        {
            return new SelectiveExportInput
                                                           {
                                                               BlobCredentials = GetBlobCredentials(blobUrl, blobAccessKey, blobAccessKeyType),
                                                               ConnectionInfo = connectionInfo,
                                                               Tables = GetTableNames().ToArray()
                                                           };
        }

        /// <summary>
        /// Reads each TableName element's SchemaName and then its Name, both from within that
        /// element. A file that is not well formed or lacks either child stops the job.
        /// </summary>
        private IEnumerable<TableName> GetTableNames()
        {
            var tableNames = new List<TableName>();

            // FileMode.Open throws if the file has disappeared since ArgumentsValidater checked
            // it.
            using (var stream = new FileStream(selectiveExportFileName, FileMode.Open, FileAccess.Read))
            using (XmlReader reader = XmlReader.Create(stream))
            {
                try
                {
                    // ReadToFollowing finds the next TableName element at any depth, so the
                    // wrapping elements in the file do not matter.
                    while (reader.ReadToFollowing("TableName"))
                    {
                        // Because SchemaName is read before Name is searched for among its later
                        // siblings, SchemaName must come first. For example,
                        // <TableName><SchemaName>dbo</SchemaName><Name>Orders</Name></TableName>
                        // yields schema "dbo" and name "Orders".
                        reader.ReadToDescendant("SchemaName");
                        string schemaName = reader.ReadElementContentAsString();
                        
                        // Reading the SchemaName content leaves the reader just past its end tag.
                        // IsStartElement skips whitespace and checks whether Name is already the
                        // current element; if not, later siblings are searched.
                        if (!reader.IsStartElement("Name")) reader.ReadToNextSibling("Name");
                        string name = reader.ReadElementContentAsString();

                        tableNames.Add(new TableName { SchemaName = schemaName, Name = name });

                    }
                }
                catch (XmlException ex)
                {
                    Console.WriteLine("{0}. Please refer to the sample file for the correct format.", ex.Message);
                    // The bare throw keeps the original stack trace. RunProgram then prints the
                    // message a second time under its error header.
                    throw;
                }
            }

            return tableNames;
        }
        #endregion

        

        /// <summary>
        /// Prints the full exception text, including the stack trace, and ends the process with
        /// exit code -1. This avoids the default crash handling.
        /// </summary>
        private void Program_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Console.WriteLine("Unhandled Exception: {0}", e.ExceptionObject.ToString());
            Environment.Exit(-1);
        }
    }    
}
