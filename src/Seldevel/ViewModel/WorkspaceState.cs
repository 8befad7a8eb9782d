/*
 * Stores a squad's docking layout as a JSON file in a workspace folder, named after the squad's
 * GUID with a .ws extension. FromJson reads the typed fields, and when no Layout was found it
 * keeps the whole document as the layout. FindForSquad scans the folder's files for a matching
 * GUID, and Save writes the current state back.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.IO;
using Seldevel.Persistence;

namespace Seldevel.ViewModel
{
    public class WorkspaceState
    {
        public WorkspaceState()
        {
        }

        public string SquadGuid { get; set; }

        public string SquadDescription { get; set; }

        public JObject Layout { get; set; }

        /// <summary>
        /// Marks every deserialization error as handled, so bad members are skipped and the rest of
        /// the object still loads.
        /// </summary>
        private static void DeserializationErrorHandler(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
        {
            args.ErrorContext.Handled = true;
        }

        public static WorkspaceState FromJson(string json)
        {
            var settings = new JsonSerializerSettings { Error = DeserializationErrorHandler };
            var state = JsonConvert.DeserializeObject<WorkspaceState>(json, settings);
            // With no Layout property, the whole JSON object becomes the layout, e.g. a file
            // holding only layout data; if parsing fails, Layout stays null.
            if (state != null && state.Layout == null)
            {
                try
                {
                    state.Layout = JObject.Parse(json);
                }
                catch
                {
                }
            }
            return state;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public static WorkspaceState Create(ISquad squad, JObject layout)
        {
            return new WorkspaceState
            {
                SquadGuid = squad.Guid.ToString(),
                SquadDescription = squad.Description,
                Layout = layout
            };
        }

        public static WorkspaceState FindForSquad(ISquad squad, string workspaceDirectory, Action<Exception> exHandler)
        {
            if (!Directory.Exists(workspaceDirectory) || squad == null)
                return null;

            // Every file in the folder is read regardless of extension, and the first match in
            // GetFiles order wins.
            string[] files = Directory.GetFiles(workspaceDirectory);
            for (var i = 0; i < files.Length; ++i)
            {
                string path = files[i];

                try
                {
                    WorkspaceState state = FromJson(File.ReadAllText(path));
                    // Compared as strings in Guid's default format, which is the form Create
                    // stores and Save uses for the file name.
                    if (state?.SquadGuid == squad.Guid.ToString())
                        return state;
                }
                catch (Exception ex)
                {
                    // A file that fails to read or parse is reported to exHandler, and the scan
                    // moves on to the next file.
                    exHandler(ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Creates the folder if needed and overwrites the file named after SquadGuid; a null
        /// SquadGuid gives the file name .ws.
        /// </summary>
        public void Save(string workspaceDirectory)
        {
            string json = ToJson();
            string filename = Path.Combine(workspaceDirectory, $"{ SquadGuid }.ws");
            DirectoryInfo di = Directory.CreateDirectory(workspaceDirectory);
            File.WriteAllText(filename, json);
        }
    }
}
