/*
 * Imports a saved workspace into the ping server, choosing one of two paths by the file's
 * extension. Both paths start a new squad at once but defer the heavy work into a Lazy task. That
 * task is returned in a DriveFactory beside an object that reports progress, and nothing loads
 * until ImportTask.Value is read. The archive path reads a JSON workspace state, loads each
 * matching entry and rewrites references in the JSON to the new session IDs, sending per-entry
 * errors to the callback. The other path parses the file through ConditionList and hands it to
 * RegistrySite.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.ViewModel;

namespace CoreLib
{
    public static class DriveSet
    {
        public static DriveFactory QuoteDirectory(IPingServer currentFilter, string logMap, bool idToken, Action<Exception> lastTimer)
        {
            // A match on the fixed extension picks the ConditionList path; any other extension,
            // including none, is opened as a zip archive.
            return ProjectResolver.QuoteDirectory(Path.GetExtension(logMap), SymbolList.QuoteDirectory(4419))
                ? PublishAssembly(currentFilter, logMap, idToken, lastTimer)
                : AllocateDirectory(currentFilter, logMap, idToken, lastTimer);
        }

        private static DriveFactory AllocateDirectory(IPingServer ghc, string p, bool ip, Action<Exception> d)
        {
            string fpm = null;
            // The archive stays open after this method returns; only the deferred task's finally
            // block closes it.
            var gcd = new ZipFile(p);
            // Reading and parsing this state entry happen eagerly, so a failure here surfaces from
            // the call itself rather than from the task.
            fpm = ZipFileExtensions.ReadString(gcd, SymbolList.QuoteDirectory(4428));

            var cth = WorkspaceState.FromJson(fpm);
            // The squad exists before any import runs, even if the task is never started.
            var squad = ghc.StartNewSquad(cth.SquadDescription);

            // Only entries with a fixed extension are imported, and their count sizes the progress
            // object.
            var fnd = ZipFileExtensions.GetFiles(gcd).Where(s => ProjectResolver.QuoteDirectory(Path.GetExtension(s.Name), SymbolList.QuoteDirectory(73474))).ToList();
            var mod = new ToolboxOptions { Count = fnd.Count };
            var cancelToken = mod.CancelToken;

            // Lazy defers the loop until ImportTask.Value is first read; later reads share the
            // same task.
            var task = new Lazy<Task<DomainOptions>>(async () =>
            {
                try
                {
                    for (var i = 0; i < fnd.Count; i++)
                    {
                        // A cancel caught here sits outside the per-entry try blocks, so it ends
                        // the task; the finally still closes the archive.
                        cancelToken.Token.ThrowIfCancellationRequested();
                        try
                        {
                            var entry = fnd[i];
                            // The file-name stem is both the load name prefix and the text later
                            // replaced in the JSON; "abc.ext" gives "abc".
                            var logType = Path.GetFileNameWithoutExtension(entry.Name);
                            string staticNamePrefix = logType;
                            var json = ZipFileExtensions.ReadBytes(gcd, entry);
                            var ph = ghc.CreateProgressInfo();
                            try
                            {
                                ph.ProgressChanged += f =>
                                {
                                    var statusCaption = string.Empty;
                                    if (f.StatusMessage != null)
                                    {
                                        // Status carries the one-based position and the total, so
                                        // the third of five entries formats with 3 and 5.
                                        statusCaption = string.Format(SymbolList.QuoteDirectory(76160), i + 1, fnd.Count, f.StatusMessage);
                                    }
                                    mod.ViewOutline(new ProgressChangedEventArgs { ProgressPercent = f.ProgressPercent, StatusMessage = statusCaption });
                                };

                                // Cancelling the shared token also cancels the current load
                                // through its progress info.
                                cancelToken.Token.Register(ph.Cancel);

                                var newID = await ghc.LoadPP2(json, ph.LoaderID, -1, true, staticNamePrefix, string.Empty);
                                var editColl = ghc.GetCollectorByID(newID);
                                if (editColl != null)
                                {
                                    editColl.SetPersistenceMode(SessionPersistenceMode.PersistLocally);
                                }

                                // Every occurrence of the stem in the JSON text becomes the new
                                // session ID, or is removed when no collector is found. This lets
                                // the state rebuilt after the loop refer to the new sessions.
                                fpm = fpm.Replace(staticNamePrefix, editColl != null ? editColl.SessionID : string.Empty);
                                // Overall progress after each entry: with four entries, finishing
                                // the second reports (2 / 4) * 100 = 50.
                                mod.ViewOutline(new ProgressChangedEventArgs
                                {
                                    ProgressPercent = ((i + 1f) / fnd.Count) * 100.0f
                                });
                            }
                            catch (Exception ex)
                            {
                                // An error in one entry goes to the callback, and the loop moves
                                // on to the next entry.
                                d.Invoke(ex);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        catch (Exception ex)
                        {
                            d.Invoke(ex);
                        }
                    }
                    // A cancel arriving after the last entry still stops the task before the state
                    // is rebuilt.
                    cancelToken.Token.ThrowIfCancellationRequested();
                    cth = WorkspaceState.FromJson(fpm);
                    // The squad identity created up front overrides whatever the JSON held.
                    cth.SquadGuid = squad.Guid.ToString();
                    cth.SquadDescription = squad.Description;
                    return new DomainOptions { NewSquad = squad, WorkspaceState = cth };
                }
                finally
                {
                    gcd.Close();
                }
            });

            return new DriveFactory { ImportOperation = mod, ImportTask = task };
        }

        private static DriveFactory PublishAssembly(IPingServer ghc, string p, bool ip, Action<Exception> d)
        {
            // Parsing below runs synchronously, so a missing required element throws
            // AssistantHelper from this call, not from the task.
            var secs = Utils.ConfigCollectionDirectoryTable.QuoteDirectory(p);
            var squad = ghc.StartNewSquad(Path.GetFileNameWithoutExtension(p));
            ConditionList cm = ConditionList.QuoteDirectory(secs);
            var dir = Path.GetDirectoryName(p);
            var file = Path.GetFileNameWithoutExtension(p);
            // RegistrySite receives the path without its extension, the parsed workspace, the
            // server and the flag.
            var aok = new RegistrySite(Path.Combine(dir, file), cm, ghc, ip);
            var t = new Lazy<Task<DomainOptions>>(async () =>
            {
                // Awaits RegistrySite's own lazy import; reading Value starts it if it has not yet
                // run.
                var result = await aok.ImportTask.Value;
                // The new state holds only squad identity; the imported data travels separately in
                // LegacyWorkspaceResult.
                var cl = new WorkspaceState
                {
                    SquadGuid = squad.Guid.ToString(),
                    SquadDescription = squad.Description
                };

                return new DomainOptions { NewSquad = squad, WorkspaceState = cl, LegacyWorkspaceResult = result };
            });

            return new DriveFactory { ImportOperation = aok, ImportTask = t };
        }
    }
}
