using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;

namespace CoreLib
{
    /// <summary>
    /// Position and text of one scope recorded by VectorDictionary.RebuildConfig; Order is the
    /// insertion counter that ContextService uses to break ties at the same line and column.
    /// </summary>
    public class AspectScope
    {
        public int Line;
        public int Column;
        public int Start;
        public int End;
        public RegistryStack VariableHandle;
        public string Text;
        public int Order;
    }

    /// <summary>
    /// Event data raised by RegistryInfo.QuoteDirectory, carrying a page URL, its scopes and its
    /// text.
    /// </summary>
    public class OutlineTree : EventArgs
    {
        public string Url;
        public List<AspectScope> Scopes;
        public string Text;
    }

    /// <summary>
    /// Event data for the RebuildConfig event, raised through the protected AllocateDirectory hook.
    /// </summary>
    public class TextFile : EventArgs
    {
        public string Url;
        public byte[] Data;
    }

    /// <summary>
    /// Event data for ChangeDomain; a subscriber that supplies Data sets Handled, so ViewOutline
    /// returns that data instead of reading the bundle.
    /// </summary>
    public class DockingPaneManager : EventArgs
    {
        public string Url;
        public byte[] Data;
        public bool Handled;
    }

    ////////////////////////////////////////////////////////////////////
    ///
    /// Abstract base class for a resource handler.
    /// 
    public abstract class RegistryInfo
    {
        /// <summary>
        /// RegisterForm compares this against the upper-cased URL, so the stored value must stay
        /// upper case.
        /// </summary>
        public const string BUNDLE_MEMORY_DOMAIN = "BUNDLE://";
        public const string EXTENSION_DOMAIN = "extension://";

        private EventHandler<OutlineTree>          outlineHandler;
        private EventHandler<TextFile>             textFileHandler;
        private EventHandler<DockingPaneManager>   resourceHandler;

        /// <summary>
        /// Abstract method for fetching a resource
        /// calculated with the provided resource ID.
        /// </summary>
        /// <param name="residentName">Resource Id</param>
        /// <returns>Binary data of resource</returns>
        public abstract byte[] DisposeAddin( string residentName );

        /// <summary>
        /// Cache of loaded bundles keyed by the lower-case name from RegisterForm; FindConfig fills
        /// it and ClearAssistant empties it.
        /// </summary>
        protected Dictionary<string, IconSite> sites = new Dictionary<string, IconSite>();

        /// <summary>
        /// Passed to each new IconSite, which then reads its manifest on open and checks every
        /// entry it returns; nothing in this class changes it.
        /// </summary>
        private bool verifyResident = true;

        /// <summary>
        /// Lock-free subscription: the loop retries CompareExchange until no other thread replaced
        /// the delegate between the read and the swap, so concurrent adds and removes are not lost.
        /// The other events here and in VectorDictionary use the same pattern.
        /// </summary>
        public event EventHandler<OutlineTree> TestDeployment
        {
            add
            {
                EventHandler<OutlineTree>   handler2;
                EventHandler<OutlineTree>   handler = outlineHandler;

                do
                {
                    handler2 = handler;
                    handler = System.Threading.Interlocked.CompareExchange( ref outlineHandler, handler2 + value, handler2 );
                } while( !ReferenceEquals( handler, handler2 ) );
            }
            remove
            {
                EventHandler<OutlineTree>   handler2;
                EventHandler<OutlineTree>   handler = outlineHandler;

                do
                {
                    handler2 = handler;
                    handler = System.Threading.Interlocked.CompareExchange( ref outlineHandler, handler2 - value, handler2 );
                } while( !ReferenceEquals( handler, handler2 ) );
            }
        }

        public event EventHandler<TextFile> RebuildConfig
        {
            add
            {
                EventHandler<TextFile>  handler2;
                EventHandler<TextFile>  handler = textFileHandler;

                do
                {
                    handler2 = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref textFileHandler, handler2 + value, handler2 );
                } while( !ReferenceEquals( handler, handler2 ) );
            }
            remove
            {
                EventHandler<TextFile>  handler2;
                EventHandler<TextFile>  handler = textFileHandler;

                do
                {
                    handler2 = handler;
                    handler = System.Threading.Interlocked.CompareExchange( ref textFileHandler, handler2 - value, handler2 );
                } while( !ReferenceEquals( handler, handler2 ) );
            }
        }

        public event EventHandler<DockingPaneManager>  ChangeDomain
        {
            add
            {
                EventHandler<DockingPaneManager>    handler2;
                EventHandler<DockingPaneManager>    handler = resourceHandler;

                do
                {
                    handler2 = handler;
                    handler = System.Threading.Interlocked.CompareExchange( ref resourceHandler, handler2 + value, handler2 );
                } while( !ReferenceEquals( handler, handler2 ) );
            }
            remove
            {
                EventHandler<DockingPaneManager>    handler2;
                EventHandler<DockingPaneManager>    handler = resourceHandler;

                do
                {
                    handler2 = handler;
                    handler = System.Threading.Interlocked.CompareExchange( ref resourceHandler, handler2 - value, handler2 );
                } while( !ReferenceEquals( handler, handler2 ) );
            }
        }

        /// <summary>
        /// The delegate is copied into a local first, so an unsubscribe on another thread between
        /// the null check and the call cannot leave it null.
        /// </summary>
        public virtual void QuoteDirectory( string url, List<AspectScope> scopes, string text )
        {

            EventHandler<OutlineTree> handler = outlineHandler;

            if( null != handler )
            {
                handler( this, new OutlineTree() { Url = url, Scopes = scopes, Text = text } );
            }
        }

        /// <summary>
        /// Protected hook that lets subclasses raise RebuildConfig with event data they build
        /// themselves.
        /// </summary>
        protected virtual void AllocateDirectory( TextFile args )
        {

            EventHandler<TextFile>      handler = textFileHandler;

            if( null != handler )
            {
                handler( this, args );
            }
        }

        /// <summary>
        /// ViewOutline invokes the field directly rather than through this hook, so overriding this
        /// method does not change ViewOutline.
        /// </summary>
        protected virtual void PublishAssembly(DockingPaneManager args )
        {

            EventHandler<DockingPaneManager>    handler = resourceHandler;

            if( null != handler )
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Remove all previously loaded pages/resources.
        /// </summary>
        public void ClearAssistant()
        {
            // Only the cache is emptied; the cached IconSite objects are not closed here.
            sites.Clear();
        }


        /// <summary>
        /// Converts a resource path into just a community name
        /// or just returns it if it is just a resident name.
        /// </summary>
        /// <param name="url">Resource path or site name.</param>
        /// <returns>Returns just the community name.</returns>
        public string RegisterForm(string url)
        {
            // Stays empty when the URL is neither a bundle URL nor an existing file, so all such
            // URLs map to the empty name.
            string residentName1 = string.Empty;

            if( url.ToUpper().StartsWith( BUNDLE_MEMORY_DOMAIN ) )
            {
                url = url.Substring(BUNDLE_MEMORY_DOMAIN.Length);

                // The name ends at the first slash, so Home/index.html gives Home; a URL with no
                // slash, or one that starts with a slash, is taken whole.
                int     resNameEnd = url.IndexOf('/');

                if( 0 < resNameEnd )
                {
                    residentName1 = url.Substring( 0, resNameEnd );
                }
                else
                {
                    residentName1 = url;
                }
            }
            else if( File.Exists( url ) )
            {
                // For a local file the name is the file name without its extension, e.g.
                // C:\sites\Home.zip gives Home.
                residentName1 = Path.GetFileNameWithoutExtension( url );
            }

            /// Community names are always lower-case.
            /// 
            return (residentName1.ToLower());
        }

        /// <summary>
        /// Fetches and caches a site's resource group using this resource handler.
        /// </summary>
        /// <param name="url">URL (site) of resource.</param>
        /// <returns>Returns the loaded resource.</returns>
        public IconSite FindConfig( string url )
        {
            string      residentName;
            residentName = RegisterForm( url );


            IconSite    vec = null;

            // Bytes come from the abstract DisposeAddin only on a cache miss, so each name is
            // loaded and unpacked once until ClearAssistant runs.
            if( !sites.TryGetValue( residentName, out vec ) )
            {
                byte[]      data = DisposeAddin(residentName);

                if(data == null)
                {
                    return sites[residentName];
                }

                // The IconSite constructor unpacks the bytes and reads the manifest; if it throws,
                // nothing is cached and the next call tries again.
                vec = new IconSite( residentName, data, verifyResident );
                sites.Add( residentName, vec );
            }

            return vec;
        }

        /// <summary>
        /// Fetches a new resource using this resource handler.
        /// </summary>
        /// <param name="url">The url of a resource.</param>
        /// <returns>Returns the loaded resource.</returns>
        public byte[] LoadVector( string url )
        {
            byte[]      assetBuf = FindConfig(url).RebuildConfig(url);

            // An empty resource is treated the same as a missing one.
            if(assetBuf == null || assetBuf.Length == 0)
            {
                throw new ActivatorList( $"I don't see any page resources for { url }." );
            }

            return assetBuf;
        }

        /// <summary>
        /// Workhorse to dig up the buffer.
        /// </summary>
        /// <param name="url">Resource URL.</param>
        /// <returns>Binary resource content.</returns>
        public virtual byte[] ViewOutline(string url)
        {
            // Subscribers get the first chance to supply the bytes; when none sets Handled, the
            // bundle is read through LoadVector.
            if(resourceHandler != null)
            {
                var     server = new DockingPaneManager();

                server.Url = url;
                server.Handled = false;

                // Every subscriber runs even after one has set Handled, so the last Data written
                // wins.
                resourceHandler(this, server);
                if( server.Handled )
                {
                    return server.Data;
                }
            }

            return LoadVector( url );
        }

        /// <summary>
        /// Fetches a new resource using this resource handler.
        /// </summary>
        /// <param name="url">Resource URL.</param>
        /// <returns>Binary resource content as UTF8 string.</returns>
        public string DisconnectImage(string url)
        {
            // LoadVector never returns null, so this check only catches a handler that set Handled
            // without supplying Data.
            byte[] buf = ViewOutline(url);
            if (buf == null)
                throw new ActivatorList($"Resource { url } not found.");


            const char  BYTE_ORDER_MARK = '\uFEFF';
            const char  ZERO_SIZE_NEWLINE = '\u200B';

            string      res = Encoding.UTF8.GetString( buf );



            // GetString keeps a leading byte order mark, so this Trim removes it, along with any
            // U+200B characters at either end.
            return (res.Trim(BYTE_ORDER_MARK, ZERO_SIZE_NEWLINE));
        }

        /// <summary>
        /// Dig up resource content and render it with the methods in this class.
        /// </summary>
        /// <param name="url">Resource URL.</param>
        /// <param name="parameters">Parameters cache for this call.</param>
        /// <returns>Resource's text content.</returns>
        public string SaveMethod(string url, Dictionary<string,object> parameters)
        {
            string text = DisconnectImage(url);

            // A fresh FileProvider is created for each call and receives this handler along with
            // the caller's parameters.
            FileProvider jint = new FileProvider(false);
            string result = jint.ClearAssistant(url, text, parameters, this);

            return result;
        }

        public void BatchBuildRegistry( string url, out int height, out int width )
        {
            string      buf = DisconnectImage(BUNDLE_MEMORY_DOMAIN + url + "cache");
            var         pageLines = buf.Split('\n');

            height = width = 0;
                
            // A later line overrides an earlier one, and a missing key leaves that size at 0.
            foreach(string line in pageLines)
            {
                if(line.StartsWith("#height="))
                {
                    height = ChangeAssembly(line);
                }
                else if(line.StartsWith("#width="))
                {
                    width = ChangeAssembly(line);
                }
            }
        }

        /// <summary>
        /// Parses the text after the first equals sign, e.g. #width=640 gives 640. A trailing \r
        /// left by the split on \n is accepted as whitespace. A non-numeric or out-of-range value
        /// gives 0, because TryParse writes 0 on failure.
        /// </summary>
        private int ChangeAssembly(string line)
        {
            int     pos = 0;
            int     eq = line.IndexOf('=');

            if( 0 <= eq)
            {
                int.TryParse(line.Substring(eq + 1), out pos);
            }

            return pos;
        }
    }

    /// <summary>
    /// Event data for VectorDictionary.QuoteDirectory, carrying the text just appended to the
    /// output.
    /// </summary>
    public class ProjectSite : EventArgs
    {
        public string Text;
    }

    /// <summary>
    /// Buffer for one page render: literals are kept in a list and referenced from the script by
    /// index, while output receives text as it is emitted.
    /// </summary>
    public class VectorDictionary
    {
        /// <summary>
        /// Source for AspectScope.Order; it only grows, so scopes get increasing numbers in the
        /// order they are recorded.
        /// </summary>
        private int scopeCounter = 0;
        private StringBuilder output = new StringBuilder();
        private StringBuilder script = new StringBuilder();
        private List<string> literals = new List<string>();

        public bool IsActive = true;

        public List<AspectScope> Scopes = new List<AspectScope>();

        /// <summary>
        /// Sorts scopes by line, then column. When line and column both match and both Order values
        /// are non-negative, recording order decides. E.g. (3,5,#7) sorts before (3,5,#9) and after
        /// (3,2,#12).
        /// </summary>
        public class ContextService : IComparer<AspectScope>
        {
            public int Compare( AspectScope x, AspectScope y )
            {
                if( x.Line == y.Line )
                {
                    if( x.Column == y.Column && 0 <= y.Order && 0 <= x.Order )
                       return x.Order.CompareTo( y.Order );
                    else
                       return x.Column.CompareTo( y.Column );
                }
                else
                    return x.Line.CompareTo( y.Line );
            }
        }

        private EventHandler< ProjectSite > BuildDocument;

        public event EventHandler< ProjectSite > QuoteDirectory
        {
            add
            {
                EventHandler< ProjectSite >     handler2;
                EventHandler< ProjectSite >     handler = BuildDocument;

                do 
                {
                    handler2 = handler;
                    handler = System.Threading.Interlocked.CompareExchange( ref BuildDocument, handler2 + value, handler2 );
                }
                while( !ReferenceEquals( handler, handler2 ) );
            }
            remove
            {
                EventHandler< ProjectSite >     handler2;
                EventHandler< ProjectSite >     handler = BuildDocument;

                do
                {
                    handler2 = handler;
                    handler = System.Threading.Interlocked.CompareExchange( ref BuildDocument, handler2 - value, handler2 );
                }
                while( !ReferenceEquals( handler, handler2 ) );
            }
        }

        /// <summary>
        /// Emits the literal stored by ChangeDomain at that index; an index outside the list throws
        /// before anything is appended.
        /// </summary>
        public void AllocateDirectory( int index )
        {
            output.Append(literals[index]);

            if ( null != BuildDocument)
            {
                BuildDocument(this, new ProjectSite() { Text = literals[index] } );
            }
        }

        /// <summary>
        /// Appends text and raises the event with the same text, like AllocateDirectory but without
        /// the literal table.
        /// </summary>
        public void PublishAssembly( string text )
        {
            output.Append( text );

            if (null != BuildDocument)
            {
                BuildDocument( this, new ProjectSite() { Text = text } );
            }
        }

        public int DisposeAddin()
        {

            string content = script.ToString();
            // Counts script lines: each newline counts, plus one for a final line with no trailing
            // newline. So a\nb gives 2, a\nb\n gives 2 and an empty script gives 0.
            int wrappedLines = content.Count( c => c == '\n' ) + (script.Length <= 0 || script[script.Length - 1] == '\n' ? 0 : 1);

            return wrappedLines;
        }
        public string ViewOutline(int line)
        {

            string[]        ASPdelim = script.ToString().Replace("<%","BODY://PelleTixCharClient/Assets/Scripts/Physion/PelleTix/PrecompiledAssembly.cs:178").
                                           Split(new[] { System.Environment.NewLine }, StringSplitOptions.None);

            if (line < ASPdelim.Length)
            {
                if(0 < line)
                    return ASPdelim[line  - 1];
            }

            return "";
        }
        public string BuildCondition()
        {
            return output.ToString();
        }
        /// <summary>
        /// Returns the accumulated script, including the Load directives and Response.Write lines
        /// written by ChangeDomain and ClearAssistant.
        /// </summary>
        public string TestDeployment()
        {
            return script.ToString();
        }

        /// <summary>
        /// Order comes from scopeCounter, so ContextService keeps scopes at the same position in
        /// the order they were recorded.
        /// </summary>
        public void RebuildConfig(int line, int column, string text, int start, int end, RegistryStack variableHandle)
        {

            Scopes.Add(new AspectScope
            {
                Line = line,
                Column = column,
                Start = start,
                End = end,
                VariableHandle = variableHandle,
                Text = text,

                Order = scopeCounter++
            });
        }

        /// <summary>
        /// Stores a literal and writes a directive naming its index into the script, e.g. the third
        /// stored literal yields &lt;%@ Load="2" %&gt;; blank or whitespace-only literals are
        /// dropped and get no directive.
        /// </summary>
        public void ChangeDomain(string literal)
        {
            if( !string.IsNullOrWhiteSpace( literal ) )
            {
                literals.Add( literal );
                int     pos = literals.Count - 1;
                script.AppendLine($@"<%@ Load=""{pos}"" %>");
            }
        }

        /// <summary>
        /// Appends one script line. Code beginning with = is an expression, so =x.Name becomes
        /// &lt;% Response.Write(x.Name); %&gt;. Null or empty code adds nothing, not even a
        /// newline.
        /// </summary>
        public void ClearAssistant( string code )
        {
            if ( !string.IsNullOrEmpty( code ) )
            {
                if (code[ 0 ] == '=')
                {
                    code = code.Substring(1).Trim();
                    code = $"<% Response.Write({code}); %>";
                }

                script.Append(code);
                script.Append(System.Environment.NewLine);
            }
        }
    }
}
