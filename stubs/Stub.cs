// Stand-in support shared by the replacements in this folder (see README.md): the copies that the
// in-memory account hands out, paging, and failures as Google's services report them.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Google;
using Newtonsoft.Json;

namespace GoogleStubs
{
    internal static class Stub
    {
        /// <summary>
        /// A copy through JSON, so a returned object changes nothing stored.
        /// </summary>
        public static T Copy<T>(T value)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// The page token is the offset of the page's first item; the next token is set while
        /// more items remain.
        /// </summary>
        public static List<T> Page<T>(string service, IList<T> items, string pageToken, long? maxResults, long defaultMax, out string nextPageToken)
        {
            int start = 0;
            if (!string.IsNullOrEmpty(pageToken) && (!int.TryParse(pageToken, out start) || start < 0))
            {
                throw Fail(service, HttpStatusCode.BadRequest, "Invalid page token");
            }
            int size = (int)(maxResults > 0 ? maxResults.Value : defaultMax);
            nextPageToken = start + size < items.Count ? (start + size).ToString() : null;
            return Copy(items.Skip(start).Take(size).ToList());
        }

        public static GoogleApiException Fail(string service, HttpStatusCode status, string message)
        {
            return new GoogleApiException(service, message + " [" + (int)status + " " + status + "]")
            {
                HttpStatusCode = status
            };
        }
    }
}
