using System;
using System.Net;

namespace Dordetro.Core.Exceptions
{
    /// <summary>
    /// Carries the HTTP status code of a failed response.
    /// </summary>
    public class HttpResponseException : Exception
    {
        public HttpStatusCode Status { get; set; }
    }
}
