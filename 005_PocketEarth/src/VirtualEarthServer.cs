/*
 * Posts form-encoded parameters to a named .ashx handler on local.live.com and returns the
 * response body as text. DoWebRequest writes the request body, then GetWebRequestResults reads the
 * whole reply.
 */
using System;
using System.Web;
using System.Net;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace PocketEarth
{
	public class VirtualEarthServer
	{
		private VirtualEarthServer()
		{
		}

		internal static string DoWebRequest(string service, string requestParams)
		{
			string retVal = string.Empty;

			// Get the request object calls the create method passing url
			HttpWebRequest searchRequest = (HttpWebRequest) WebRequest.Create(@"http://local.live.com/" + service + ".ashx");
			
			searchRequest.Method = "POST";
			searchRequest.ContentType = "application/x-www-form-urlencoded";
			UTF8Encoding encoding = new UTF8Encoding();
			byte[] buffer = encoding.GetBytes(requestParams);
			// This is the length in UTF-8 bytes, not characters, and it is set before the request
			// stream is opened.
			searchRequest.ContentLength = buffer.Length;
																
		    
			try
			{
				// The using closes the request stream, which finishes the body before GetResponse
				// is called.
				using (Stream requestStream = searchRequest.GetRequestStream())
					requestStream.Write(buffer, 0, buffer.Length);
				
				retVal = GetWebRequestResults(searchRequest);
			}
			catch(WebException)
			{
			}
			// An empty string means a WebException occurred; other exceptions reach the caller.
			return retVal;
		}
	
		internal static string GetWebRequestResults(HttpWebRequest searchRequest)
		{
			StringBuilder sb = new StringBuilder(256);
			// Get results from the http server using GetResponse() and the SearchRequest Object
			HttpWebResponse searchResponse = (HttpWebResponse) searchRequest.GetResponse();

			// The wait cursor shows only while the response stream is being fetched.
			Cursor.Current = Cursors.WaitCursor;

			Stream receiveStream = searchResponse.GetResponseStream();

			Cursor.Current = Cursors.Default;				

			Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
			
			StreamReader readStream = new StreamReader( receiveStream, encode );
			char []chars = new char[4096];

			try
			{
				int read = readStream.Read(chars, 0, 4096);
				// Read returns 0 at the end of the stream; each pass appends up to 4096
				// characters.
				while (read > 0)
				{
					sb.Append(chars, 0, read);    
					read = readStream.Read(chars, 0, 4096);    
				}
			}
			finally
			{
				// Closing the response releases the connection, also when a read fails.
				searchResponse.Close();	
			}
			return sb.ToString();
		}
	}
}
