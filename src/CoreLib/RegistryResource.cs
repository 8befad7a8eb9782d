/*
 * Holds one site bundle as an open ZIP archive and reads entries from it, checking them against a
 * signature manifest stored inside the archive. Bytes given to QuoteDirectory first pass through
 * FunctionInvokerDirectoryTable.ViewOutline with VerifyKey and are then opened as a ZipFile.
 * AllocateDirectory and PublishAssembly instead take an already opened archive or a stream. When
 * verifyResident is set, ViewOutline loads the manifest into signatures and RebuildConfig checks
 * each entry it returns. StoreAttribute is the entry-name encoding that DriveSettings uses when
 * zipping.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Jint;
using Jint.Native;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using Utils;

namespace CoreLib
{
    /// <summary>
    /// Thrown for a resource that is missing, empty or fails verification.
    /// </summary>
    public class ActivatorList : Exception
    {
        public ActivatorList(string message) : base(message)
        {
        }
    }


    public class IconSite
    {
        public Dictionary<string, MemoryStream>     Streams;
        private ZipFile                             zipFile;
        public bool                                 IsLoaded = false;
        public string                               ResidentName;
        private Dictionary<string, string>          signatures = new Dictionary<string, string>();

        /// <summary>
        /// Key for per-entry checks, taken from DriveSettings.VerifyKey when the object is created.
        /// </summary>
        public string                               SignatureKey = DriveSettings.VerifyKey;

        private bool                                verifyResident = true;


        public IconSite()
        {
        }

        public IconSite( string residentName, byte[] zipBuf, bool verifyResident = true)
        {
            this.verifyResident = verifyResident;
            QuoteDirectory(residentName, zipBuf);
        }


        public void QuoteDirectory( string residentName, byte[] zipBuf )
        {
            try
            {
                ResidentName = residentName;

                byte[] data = Utils.FunctionInvokerDirectoryTable.ViewOutline( zipBuf, DriveSettings.VerifyKey );

                if( data == null )
                {
                    throw new Exception( $"The download for community { ResidentName } could not be unpacked." );
                }


                MemoryStream buffer = new MemoryStream( data );


                // SharpZipLib reads entry names with this process-wide code page, so it must be
                // UTF-8 before the archive is opened.
                ZipStrings.CodePage = Encoding.UTF8.CodePage;

                zipFile = new ZipFile( buffer );

                if( verifyResident )
                {
                    ViewOutline();
                }

                IsLoaded = true;
            }
            catch( Exception e )
            {
                // Any failure, including a missing manifest, is rewrapped with the community name
                // and the inner message; the original stays as InnerException.
                throw new Exception( $"The download for community { ResidentName } could not be loaded. { e.Message }", e );
            }
        }


        public void AllocateDirectory( ZipFile zip )
        {
            zipFile = zip;

            if( verifyResident )
            {
                ViewOutline();
            }

            IsLoaded = true;
        }


        /// <summary>
        /// Opens an archive from the caller's stream, which must stay open while entries are read.
        /// </summary>
        public void PublishAssembly( Stream zipStream, bool verify = true )
        {

            ZipStrings.CodePage = Encoding.UTF8.CodePage;

            zipFile = new ZipFile( zipStream );

            if( verifyResident )
            {
                ViewOutline();
            }

            IsLoaded = true;
        }

        /// <summary>
        /// Whole-archive check: every entry except the manifest must be listed and pass its
        /// signature check, and every listed name must exist. It returns false at the first
        /// unlisted or failing entry.
        /// </summary>
        public bool DisposeAddin()
        {

            // Works on a copy, so removing matched names leaves signatures intact for later
            // per-entry checks.
            Dictionary<string, string>  values = new Dictionary<string, string>( signatures );

            for( int i = 0; i < zipFile.Count; i++ )
            {
                ZipEntry    entry = zipFile[i];
                
                if( entry.Name.Equals( DriveSettings.SignatureName ) ) continue;

                if( !values.Remove( entry.Name ) )
                {
                    return false;
                }

                using( var outStream = new MemoryStream() )
                {
                    zipFile.GetInputStream( i ).CopyTo( outStream );

                    byte[] data = outStream.ToArray();
                    
                    if( !BuildCondition( entry.Name, data ) )
                    {
                        return false;
                    }
                }
            }

            return 0 == values.Count;
        }

        /// <summary>
        /// Parses manifest lines of the form name=value, splitting at the first equals sign. Lines
        /// without one, or starting with one, are skipped; a duplicate name makes Add throw.
        /// </summary>
        private void ViewOutline()
        {
            signatures.Clear();

            using( var reader = new StreamReader( ChangeDomain( DriveSettings.SignatureName ) ) )
            {
                string    line;

                while( ( line = reader.ReadLine() ) != null )
                {
                    int     split = line.IndexOf( '=' );

                    if( 0 < split )
                    {
                        string  name = line.Substring( 0, split );
                        string  pass = line.Substring( split + 1 );

                        signatures.Add( name, pass );
                    }
                }
            }
        }

        /// <summary>
        /// Unlisted names fail; a listed value is base64-decoded and checked against the data with
        /// SignatureKey, and invalid base64 throws.
        /// </summary>
        private bool BuildCondition( string name, byte[] data )
        {
            string      base64hash;

            if( signatures.TryGetValue( name, out base64hash ) )
            {
                byte[]      signature = Convert.FromBase64String( base64hash );


                return ConnectionStackDirectoryTable.PublishAssembly( data, signature, this.SignatureKey );
            }

            return false;
        }

        /// <summary>
        /// Closes the archive and marks the bundle unloaded; a second call finds zipFile null and
        /// only clears IsLoaded.
        /// </summary>
        public void TestDeployment()
        {

            if( zipFile != null )
            {
                zipFile.Close();
                zipFile = null;
            }

            IsLoaded = false;
        }

        public byte[] RebuildConfig( string absolutePath )
        {
            string      absolutePathUc = absolutePath.ToUpper();
            string      zorUrlStrUc = $"{ RegistryInfo.BUNDLE_MEMORY_DOMAIN }{ ResidentName.ToUpper() }/";

            if( absolutePathUc.StartsWith( zorUrlStrUc ) )
            {
                absolutePath = absolutePath.Substring( zorUrlStrUc.Length );
            }

            using( Stream outStream = ChangeDomain( absolutePath ) )
            using( var memStream = new MemoryStream() )
            {

                // Resets the position only where the stream allows it, since an entry stream may
                // not be seekable.
                if( outStream.CanSeek )
                {
                    outStream.Position = 0;
                }

                outStream.CopyTo( memStream );


                byte[] data = memStream.ToArray();

                // Verification uses the stripped entry path, so manifest names must be relative to
                // the bundle root.
                if( verifyResident && !BuildCondition( absolutePath, data ) )
                {
                    throw new ActivatorList( $"The site resource { absolutePath } could not be securely verified." );
                }

                return data;
            }
        }

        /// <summary>
        /// Opens an entry by its exact path and throws when nothing is loaded or the entry is
        /// absent; the caller disposes the returned stream.
        /// </summary>
        public Stream ChangeDomain( string absolutePath )
        {
            if( zipFile == null )

                throw new Exception( "No content is loaded." );

            ZipEntry        entry = zipFile.GetEntry( absolutePath );

            if( entry == null )
            {
                throw new Exception( $"{ absolutePath } could not be found." );
            }

            return ( zipFile.GetInputStream( entry ) );
        }
    };


    /// <summary>
    /// UTF-8 encoding that turns CRLF into LF before encoding, used for ZIP entry names.
    /// </summary>
    internal class StoreAttribute : UTF8Encoding
    {


        public StoreAttribute()
        {
        }


        public override byte[] GetBytes( string s )
        {
            s = s.Replace( "\r\n", "\n" );
            return base.GetBytes( s );
        }
    }
}
