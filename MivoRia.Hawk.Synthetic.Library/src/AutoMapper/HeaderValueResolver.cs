/*
 * Rebuilds a raw HTTP header block as text from a list of key/value pairs. If the first pair is
 * marked as the status line, its value is written as is. Otherwise a request or response start
 * line is built from context items for header type, method, version, path and status, unless the
 * first pair already begins with that line. Each remaining pair is then written as "Key: Value"
 * with CRLF, and one more CRLF closes the block.
 */
using AutoMapper;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using System.Net;
using System.Linq;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
   public class HeaderValueResolver : IMemberValueResolver<Object, Object, IReadOnlyList<KeyValuePair<String, String>>, String>
   {
      /// <summary>
      /// Tells whether a start line should be synthesized as a request line or a status line; None
      /// means no start line is written.
      /// </summary>
      public enum HeaderType
      {
         None,
         Request,
         Response
      }

      /// <summary>
      /// Keys into the context items that supply the values for a synthesized start line.
      /// </summary>
      public const String TypeKey = "http-header-type";
      public const String MethodKey = "http-method";
      public const String VersionKey = "http-version";
      public const String PathKey = "http-uri-path";
      public const String StatusCodeKey = "http-status-code";
      public const String StatusTextKey = "http-status-text";

      private const String CrLf = "\r\n";

      public String Resolve(Object source, Object destination, IReadOnlyList<KeyValuePair<String, String>> sourceMember,
         String destinationMember, ResolutionContext context)
      {
         return Resolve(sourceMember, (Dictionary<String, Object>)context.Items);
      }

      public String Resolve(IReadOnlyList<KeyValuePair<String, String>> sourceMember,
         IReadOnlyDictionary<string, object> contextItems)
      {
         var bob = new StringBuilder();
         // A null or empty list yields an empty string, without even the closing CRLF.
         if ((sourceMember?.Count ?? 0) > 0)
         {
            var firstKvp = sourceMember[0];
            var statusLineIsPresent = firstKvp.Key == HeaderStatusLineKey;
            if (statusLineIsPresent)
            {
               bob.Append(firstKvp.Value + CrLf);
            }
            else
            {
               SynthesizeMessageLineHeaderIfMissing(bob, firstKvp, contextItems);
            }

            // When the status line was written from the first pair it is skipped here; otherwise
            // the first pair is an ordinary header and is written too.
            var headers = !statusLineIsPresent
               ? sourceMember
               : sourceMember.Skip(1);
            foreach (var headerKvp in headers)
            {
               var headerStr = headerKvp.Key + ": " + headerKvp.Value + CrLf;
               bob.Append(headerStr);
            }

            // The extra CRLF leaves an empty line after the last header, ending the block as in an
            // HTTP message.
            if (bob.Length > 0)
            {
               bob.Append(CrLf);
            }
         }

         return bob.ToString();
      }

      /// <summary>
      /// Tests whether the key or the value of the first pair begins with the token, ignoring case
      /// by the current culture and leading whitespace. For example, a key " GET /x HTTP/1.1"
      /// matches the token "GET".
      /// </summary>
      private Boolean FirstHeaderStartsWithToken(KeyValuePair<String, String> firstHeader, String token)
      {
         //HawkHeaderMsg key value pairs might start with a useless space, so clean them up for testing
         var firstHeaderKeyTrimmed = firstHeader.Key.TrimStart();
         var firstHeaderValueTrimmed = firstHeader.Value.TrimStart();

         var retVal = firstHeaderKeyTrimmed.IndexOf(token, StringComparison.CurrentCultureIgnoreCase) == 0
            || firstHeaderValueTrimmed.IndexOf(token, StringComparison.CurrentCultureIgnoreCase) == 0;
         return retVal;
      }

      private void SynthesizeMessageLineHeaderIfMissing(StringBuilder sb, KeyValuePair<String, String> firstHeader, 
         IReadOnlyDictionary<string, object> contextItems)
      {
         var headerType = AutoMapperUtility.GetValueObjectFromDictionary<HeaderType>(contextItems, TypeKey);
         if (headerType == HeaderType.None)
         {
            //Should never happen
            return;
         }

         var httpVersion = AutoMapperUtility.GetValueObjectFromDictionary<HttpProtocolVersion>(contextItems, VersionKey);
         // The version enum value indexes HttpVersionsTable, so value 1 gives "HTTP/1.1" and a
         // value of 3 or more writes no start line.
         if ((Int32)httpVersion >= HttpVersionsTable.Length)
         {
            //No message syntax line is known for this protocol version
            return;
         }
         var httpVersionStr = HttpVersionsTable[(Int32)httpVersion];
       
         var headerStr = headerType == HeaderType.Request
               ? SynthesizeRequestHeaderMessageLine(firstHeader, httpVersionStr, contextItems)
               : SynthesizeResponseHeaderMessageLine(firstHeader, httpVersionStr, contextItems);

         if (!String.IsNullOrEmpty(headerStr))
         {
            sb.Append(headerStr + CrLf);
         }
      }

      private String SynthesizeRequestHeaderMessageLine(KeyValuePair<String, String> firstHeader, 
         String httpVersionStr, IReadOnlyDictionary<string, object> contextItems)
      {
         String retVal = null;

         var httpMethod = AutoMapperUtility.GetValueObjectFromDictionary<HttpMethod>(contextItems, MethodKey);
         var methodUcStr = httpMethod.Method.ToUpperInvariant();

         if (FirstHeaderStartsWithToken(firstHeader, methodUcStr))
         {
            //Hawk message contents already starts with method line
            return retVal;
         }

         var urlPath = AutoMapperUtility.GetValueObjectFromDictionary<String>(contextItems, PathKey);
         // For example, method GET, path "index.html" and "HTTP/1.1" give "GET /index.html
         // HTTP/1.1".
         retVal = methodUcStr + " /" + urlPath + " " + httpVersionStr;

         return retVal;
      }

      private String SynthesizeResponseHeaderMessageLine(KeyValuePair<String, String> firstHeader, 
         String httpVersionStr, IReadOnlyDictionary<string, object> contextItems)
      {
         String retVal = null;

         if (FirstHeaderStartsWithToken(firstHeader, httpVersionStr))
         {
            //Hawk message contents already starts with 'HTTP/' version str
            return retVal;
         }

         var statusCode = AutoMapperUtility.GetValueObjectFromDictionary<HttpStatusCode>(contextItems, StatusCodeKey);
         var statusText = AutoMapperUtility.GetValueObjectFromDictionary<String>(contextItems, StatusTextKey)?.ToUpperInvariant();

         // For example, status 404 with text "Not Found" gives "HTTP/1.1 404 NOT FOUND", since the
         // text is upper-cased.
         retVal = $"{httpVersionStr} {(Int32)statusCode} {statusText}";

         return retVal;
      }


      /// <summary>
      /// Key marking a first pair whose value is already the full start line; Resolve compares
      /// against it with ordinal equality.
      /// </summary>
      private readonly String HeaderStatusLineKey = String.Empty;

      private static readonly String[] HttpVersionsTable = { "HTTP/1.0", "HTTP/1.1", "HTTP/2" };
   }
}
