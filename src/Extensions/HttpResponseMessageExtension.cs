/*
 * Tells whether an HTTP response has a client error status, 400 through 499 inclusive, so server
 * errors such as 500 give false.
 */
using System.Net.Http;

namespace CyraLia.Web.Extensions
{
    public static class HttpResponseMessageExtension
    {
        public static bool IsErrorStatusCode(
            this HttpResponseMessage respnse)
        {
            return (int)respnse.StatusCode >= 400 &&
                (int)respnse.StatusCode <= 499;
        }

    }
}
