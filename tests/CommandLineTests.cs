using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DacIEServiceCli.Tests
{
    public class CommandLineTests
    {
        /// <summary>
        /// Runs the built client under mono as a user types it and returns what it prints.
        /// </summary>
        internal static string RunClient(string arguments)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DacIEServiceCli.exe");
            // The exe path is quoted so that a base directory with spaces stays one argument; the
            // arguments are appended unquoted, so they split on spaces as a typed command line
            // would.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                // Reading stdout to its end before WaitForExit keeps the child from blocking on a
                // full pipe while the test waits for it to exit.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void HelpPrintsLogoCopyrightAndUsage()
        {
            var output = RunClient("-H");

            Assert.Contains("Version 1.0.0.0", output);
            Assert.Contains("Copyright (C) Example Software Ltd. All rights reserved.", output);
            Assert.Contains("Command Line Parameters:", output);
            Assert.Contains("Usage:", output);
        }

        /// <summary>
        /// For example, "-S x -X" gives no -D, so the database-name rule fires; the -SX case
        /// supplies every blob switch but no -SXF file.
        /// </summary>
        [Theory]
        [InlineData("-FOO", "[ERROR] UNKNOWN COMMAND: FOO")]
        [InlineData("-S x -D db -X -ACCESSKEYTYPE public", "Invalid argument for Azure Storage Key.  (STORAGE or SHARED)")]
        [InlineData("-S x -D db -I -EDITION premium", "Invalid argument for SQL Azure Edition.  (BUSINESS or WEB)")]
        [InlineData("-S x -X", "Database name must be specified.")]
        [InlineData("-S x -I", "Database name must be specified.")]
        [InlineData("-S x -MX", "Database name must be specified.")]
        [InlineData("-STATUS -S x -U user", "User password must be specified.")]
        [InlineData("-S x -D db -SX -BLOBURL u -BLOBACCESSKEY k -ACCESSKEYTYPE storage", "Selective Export Input File containing the table names must be specified.")]
        public void SwitchRulesStopTheRunBeforeAnyLookup(string arguments, string expected)
        {
            var output = RunClient(arguments);

            Assert.Contains(expected, output);
            // Successful runs print this mapping line, so its absence shows that the rule check
            // ended the run first.
            Assert.DoesNotContain("Server has been mapped", output);
        }
    }
}
