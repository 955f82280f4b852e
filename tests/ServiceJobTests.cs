/*
 * Tests the client end to end against the stub service. StandInService is an xUnit class fixture,
 * started once for all ServiceJobTests. It launches the stub under mono and gathers its stdout
 * asynchronously into a buffer that the reader callback and WaitFor share under one lock, then
 * kills the process on dispose. Each test runs the client, takes the request id it prints, and
 * waits until the service log shows that id with the expected type and values. The stub keeps its
 * requests for the life of the fixture, so requests from earlier tests remain visible to later
 * ones.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace DacIEServiceCli.Tests
{
    /// <summary>
    /// Starts the stand-in service from stubs/ and records what it prints. The server names that the
    /// tests use resolve through the lines of stubs/hosts.
    /// </summary>
    public sealed class StandInService : IDisposable
    {
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();

        public StandInService()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DACWebServiceStub.exe");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Lines arrive on a background thread, so appends take the same lock that WaitFor
            // reads under.
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            // Fails the fixture if the service has not started listening within WaitFor's window,
            // instead of letting tests hit a closed port.
            Assert.True(WaitFor("listening on"), "The stand-in service did not start.");
        }

        /// <summary>
        /// Waits a while for the service to print the text.
        /// </summary>
        public bool WaitFor(string text)
        {
            // 100 tries of 100 ms each, so about ten seconds before giving up.
            for (int i = 0; i < 100; i++)
            {
                lock (output)
                {
                    // Searches all output gathered so far, so text printed for earlier tests still
                    // matches; callers include a fresh request id to keep the match specific.
                    if (output.ToString().Contains(text)) return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        public void Dispose()
        {
            // The stub sleeps forever after opening its host, so it must be killed.
            process.Kill();
            process.Dispose();
        }
    }

    public class ServiceJobTests : IClassFixture<StandInService>
    {
        /// <summary>
        /// Ends with a space and StorageBlob begins with one, so switches concatenate into valid
        /// arguments.
        /// </summary>
        private const string Server = "-S myserver.database.windows.net -U azureuser -P azurepwd ";
        private const string StorageBlob = " -BLOBURL http://myurl/container/file.bacpac -BLOBACCESSKEY key -ACCESSKEYTYPE storage";

        private readonly StandInService service;

        public ServiceJobTests(StandInService service)
        {
            this.service = service;
        }

        /// <summary>
        /// Runs the client and returns the request id that it printed, once the service has printed
        /// the request with that id and the expected request type and values.
        /// </summary>
        private string Submit(string arguments, string requestType, string values)
        {
            var output = CommandLineTests.RunClient(arguments);

            Assert.Contains("Server has been mapped to Local datacenter.", output);
            // Matches a 36-character lowercase GUID with dashes; with no match Groups[1].Value is
            // empty, which Assert.NotEmpty catches.
            var requestId = Regex.Match(output, "Operation Response: ([0-9a-f-]{36})").Groups[1].Value;
            Assert.NotEmpty(requestId);
            // Follows the stub's log format "Type id: server ..., database ..., blob ...,
            // credentials ClassName" plus details; since this is a substring check, values may be
            // just a prefix of the rest.
            Assert.True(service.WaitFor(requestType + " " + requestId + ": server myserver.database.windows.net, " + values),
                "The service did not receive the " + requestType + " request " + requestId + ".");
            return requestId;
        }

        [Fact]
        public void ExportIsSubmitted()
        {
            Submit(Server + "-D exportdb -X" + StorageBlob, "Export",
                "database exportdb, blob http://myurl/container/file.bacpac, credentials BlobStorageAccessKeyCredentials");
        }

        /// <summary>
        /// A table file that holds dbo.Customers and Sales.Orders, laid out on lines or on one line.
        /// </summary>
        [Theory]
        [InlineData("\n  ", "\n    ")]
        [InlineData("", "")]
        public void SelectiveExportSendsTheTablesOfTheFile(string tableIndent, string childIndent)
        {
            var file = Path.GetTempFileName();
            // The two data rows write an indented layout and a single-line layout; both must
            // produce the same tables list.
            File.WriteAllText(file, "<Tables>" +
                tableIndent + "<TableName>" + childIndent + "<SchemaName>dbo</SchemaName>" + childIndent + "<Name>Customers</Name>" + tableIndent + "</TableName>" +
                tableIndent + "<TableName>" + childIndent + "<SchemaName>Sales</SchemaName>" + childIndent + "<Name>Orders</Name>" + tableIndent + "</TableName>" +
                "\n</Tables>\n");
            try
            {
                Submit(Server + "-D selectdb -SX -SXF " + file + StorageBlob, "SelectiveExport",
                    "database selectdb, blob http://myurl/container/file.bacpac, credentials BlobStorageAccessKeyCredentials, tables dbo.Customers, Sales.Orders");
            }
            finally
            {
                // Deletes the temporary file even when an assertion fails.
                File.Delete(file);
            }
        }

        [Fact]
        public void MaskedExportIsSubmitted()
        {
            // An ACCESSKEYTYPE of shared must arrive as BlobSharedAccessKeyCredentials.
            Submit(Server + "-D maskeddb -MX -BLOBURL http://myurl/container/masked.bacpac -BLOBACCESSKEY sas -ACCESSKEYTYPE shared", "ExportWithMaskedData",
                "database maskeddb, blob http://myurl/container/masked.bacpac, credentials BlobSharedAccessKeyCredentials");
        }

        [Fact]
        public void ImportSendsEditionAndSize()
        {
            Submit(Server + "-D importdb -I -EDITION web -SIZE 5" + StorageBlob, "Import",
                "database importdb, blob http://myurl/container/file.bacpac, credentials BlobStorageAccessKeyCredentials, edition web, size 5 GB");
        }

        [Fact]
        public void StatusListsSubmittedRequests()
        {
            // Only the database is checked here; the status listing below checks the rest.
            Submit(Server + "-D statusdb -X -BLOBURL http://myurl/container/status.bacpac -BLOBACCESSKEY key -ACCESSKEYTYPE storage", "Export",
                "database statusdb");

            // No request id is given, so the listing is expected to include this server's
            // requests, among them the one just submitted.
            var output = CommandLineTests.RunClient(Server + "-STATUS");

            // Expects newline-separated fields and a Pending status, because blob credentials were
            // supplied.
            Assert.Contains(
                "Server: myserver.database.windows.net\nDatabase Name: statusdb\nBlob URI: http://myurl/container/status.bacpac\nStatus: Pending\n", output);
        }

        [Theory]
        [InlineData("dc1.int.service.example", "Server has been mapped to Local Internal datacenter.")]
        [InlineData("localhost", "Unable to detect data center for the server name localhost")]
        public void ServerNameIsMappedToItsDataCenter(string serverName, string expected)
        {
            var output = CommandLineTests.RunClient("-S " + serverName + " -D mappeddb -X" + StorageBlob);

            Assert.Contains(expected, output);
        }
    }
}
