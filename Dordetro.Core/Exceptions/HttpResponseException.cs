/*
 * Builds its message from a response's numeric status and reason phrase, e.g. "HTTP 404 Not
 * Found"; a null response gives status 0.
 */
using System;
using System.Net;

namespace Dordetro.Core.Exceptions
{
    public class HttpResponseException : Exception
    {
        public HttpResponseException(System.Net.Http.HttpResponseMessage response) : base($"HTTP {(int?)response?.StatusCode} {response?.ReasonPhrase}")
        {
            Status = response?.StatusCode ?? 0;
        }

        public HttpStatusCode Status { get; set; }
    }
}
