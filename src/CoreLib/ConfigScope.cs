/*
 * Posts a test report with optional screenshots as one multipart form to ReportUrl and returns the
 * response body. QuoteDirectory fills the text fields from its arguments and from the
 * ReferenceFactory's Platform and string form. It adds one file part per ReferenceEditor and sends
 * ReportCredentials as Basic authorization. A non-success status raises HttpRequestException
 * instead of returning the body.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CoreLib
{
	public class ConfigScope
	{
		/// <summary>
		/// Where reports go; runs and tests set a listener on 127.0.0.1.
		/// </summary>
		public static string ReportUrl { get; set; } = "https://queue.service.example/enqueue";

		/// <summary>
		/// The "user:password" pair sent as Basic authorization with each report.
		/// </summary>
		public static string ReportCredentials { get; set; } = "USERNAME:PASSWORD";

		/// <summary>
		/// Holds one file part: its bytes, form field name and file name.
		/// </summary>
		public class ReferenceEditor
		{
			public byte[] Content { get ; private set ; }
			public string Name { get ; private set ; }
			public string FileName { get ; private set ; }

			public ReferenceEditor( byte[] content, string name, string fileName )
			{
				this.Content = content ;
				this.Name = name ;
				this.FileName = fileName ;
			}
		}

		public static async Task<string> QuoteDirectory( ReferenceFactory reportType, string testType, string systemId, string projectId, string authorizationToken, string deviceName, string[] buildNumbers, ReferenceEditor[] screenshots, CancellationToken cancellationToken )
		{
			var httpClient = new HttpClient();

			// Null arrays become empty so the join and the screenshot loop run on nothing.
			if( buildNumbers == null ) buildNumbers = new string[] { };
			if( screenshots == null ) screenshots = new ReferenceEditor[] { };

			try
			{
				using( var formData = new MultipartFormDataContent() )
				{
					// The two ids are sent as a bracketed pair, so 1 and 7 give "[1,7]".
					formData.Add( new StringContent( string.Format( "[{0},{1}]", systemId, projectId ), Encoding.UTF8, "application/json" ), "vates" );
					formData.Add( new StringContent( authorizationToken, Encoding.UTF8, "application/json" ), "token" );
					formData.Add( new StringContent( reportType.Platform, Encoding.UTF8, "application/json" ), "platform" );
					formData.Add( new StringContent( reportType.ToString(), Encoding.UTF8, "application/json" ), "collectionType" );

					// The three pieces are joined with commas, and the build numbers are
					// themselves comma-joined; with no build numbers the middle piece is empty,
					// leaving two adjacent commas.
					formData.Add( new StringContent( 
						string.Join( ",", @"""testType"":""" + testType, string.Join(",", buildNumbers ), @"""deviceName"":""" + deviceName ), 
						Encoding.UTF8, "application/json" ), "metaData" );

					foreach( var screenshot in screenshots )
					{
						formData.Add( new ByteArrayContent( screenshot.Content ), screenshot.Name, screenshot.FileName );
					}
						
					formData.Headers.ContentType.CharSet = "";

					var requestMessage = new HttpRequestMessage( HttpMethod.Post, ReportUrl );
					requestMessage.Content = formData ;
					requestMessage.Headers.Add( "Authorization", "Basic " + Convert.ToBase64String( Encoding.ASCII.GetBytes( ReportCredentials ) ) );
					requestMessage.Headers.Add( "User-Agent", reportType.Platform + " " + reportType.ToString() );

					var responseMessage = await httpClient.SendAsync( requestMessage, cancellationToken );
						
					// The body is read before the status check but returned only on success.
					var responseBody = await responseMessage.Content.ReadAsStringAsync();

					if( !responseMessage.IsSuccessStatusCode )
					{
						throw new System.Net.Http.HttpRequestException( "Error " + responseMessage.StatusCode + ": " + responseMessage.ReasonPhrase );
					}
					else
					{
						return responseBody ;
					}
				}
			}
			finally
			{
				// Disposing in finally releases the client whether the send succeeds, fails or is
				// cancelled.
				httpClient.Dispose();
			}
		}
	}
}
