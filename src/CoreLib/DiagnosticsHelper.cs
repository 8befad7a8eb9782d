/*
 * Builds short diagnostic text from a ping server, a license service and a set of watched files.
 * Each method wraps its query in ClientSiteDirectoryTable.QuoteDirectory with a TimeSpan and the
 * caller's token. Cancellation or any other exception becomes a labelled text result instead of
 * being thrown, so a caller can gather several reports and show whatever comes back.
 * GetFileInfoAsync can throw, but only when the token is cancelled between files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utils;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    public static class DiagnosticsHelper
    {
        public static async Task<string> GetCacheInfoAsync(Seldevel.Controller.IPingServer server, CancellationToken cancellationToken)
        {
            try
            {
                return await ClientSiteDirectoryTable.QuoteDirectory(() =>
                {
                    var byteCounts = server.GetDatabaseIntegrity();
                    // Joins the values from GetDatabaseIntegrity with commas after the label, so
                    // an empty result leaves only the label.
                    return string.Concat("Кэш: ", string.Join(", ", byteCounts));
                }, TimeSpan.FromSeconds(5), cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Cancellation becomes a text result rather than an exception, so the caller still
                // gets a line.
                return "Кэш: отменено";
            }
            catch (Exception ex)
            {
                return string.Concat("Кэш: ", ex.Message);
            }
        }

        public static async Task<string[]> GetLicenseInfoAsync(Seldevel.Licensing.ILicenseService licenseService, CancellationToken cancellationToken)
        {
            try
            {
                // Returns the service's debug lines unchanged, and errors become a one-element
                // array so the result is still a list of lines.
                return await ClientSiteDirectoryTable.QuoteDirectory(() =>
                    licenseService.GetDebugInfo(true, true), TimeSpan.FromSeconds(2.5), cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return new[] { "Лицензии: отменено" };
            }
            catch (Exception ex)
            {
                return new[] { string.Concat("Лицензии: ", ex.Message) };
            }
        }

        public static async Task<string> GetCollectorInfoAsync(Seldevel.Controller.IPingServer server, CancellationToken cancellationToken)
        {
            try
            {
                return await ClientSiteDirectoryTable.QuoteDirectory(() =>
                {
                    int totalClients = server.CollectorCount();
                    int runningClients = server.RunningCollectorCount();
                    // For example, counts of 4 and 3 give "Collectors: 4 total / 3 running".
                    return string.Format("Collectors: {0} total / {1} running", totalClients, runningClients);
                }, TimeSpan.FromSeconds(2.5), cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return "Collectors: отменено";
            }
            catch (Exception ex)
            {
                return string.Concat("Collectors: ", ex.Message);
            }
        }

        /// <summary>
        /// Path is the base file name, and Description labels that file's block in the report.
        /// </summary>
        public class WatchedFile
        {
            public string Path { get; set; }
            public string Description { get; set; }
        }
        public static async Task<string> GetFileInfoAsync(IEnumerable<WatchedFile> files, CancellationToken cancellationToken)
        {
            // Each file is checked as its base path plus each suffix, and the empty suffix checks
            // the base path itself.
            string[] suffixes = { "", "X-Attachments-Count", "X-Inline-Count" };

            // Collects one text block per file and is distinct from the per-file parts list built
            // inside the lambda.
            var Parts = new List<string>();
            foreach (var file in files)
            {
                try
                {
                    var line = await ClientSiteDirectoryTable.QuoteDirectory(() =>
                    {
                        var path = file.Path;
                        var caption = string.Format("{0}:\n", file.Description);
                        var anyFound = false;
                        var parts = new List<string>();
                        foreach (var h in suffixes)
                        {
                            try
                            {
                                var filePath = string.Concat(path, h);
                                if (File.Exists(filePath))
                                {
                                    // Each file found adds its length, formatted by
                                    // BuilderDesignerDirectoryTable.QuoteDirectory, followed by
                                    // the suffix name.
                                    parts.Add(string.Concat(BuilderDesignerDirectoryTable.QuoteDirectory(new FileInfo(filePath).Length, 1, ""), h));
                                    anyFound = true;
                                }
                            }
                            catch { }
                        }
                        // Null means none of the three files exist, and the caller then leaves
                        // this file out of the report altogether.
                        if (!anyFound) return null;
                        return string.Concat(caption, string.Join("; ", parts));
                    }, TimeSpan.FromSeconds(2.5), cancellationToken);
                    if (line != null) Parts.Add(line);
                }
                catch (OperationCanceledException)
                {
                    Parts.Add(string.Format("{0}: отменено", file.Description));
                }
                catch (Exception ex)
                {
                    Parts.Add(string.Concat(string.Format("{0}: ", file.Description), ex.Message));
                }
                // Once cancellation is requested the loop stops between files by throwing, not by
                // returning a partial report. A cancellation inside one file's call is first
                // recorded as text and then thrown here.
                cancellationToken.ThrowIfCancellationRequested();
            }
            // Blocks are separated by CRLF, so with no files, or no files found, the result is an
            // empty string.
            return string.Join("\r\n", Parts);
        }
    }
}
