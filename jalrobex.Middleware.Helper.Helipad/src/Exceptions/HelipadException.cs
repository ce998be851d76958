/*
 * Defines an exception that carries an HTTP status code next to the usual message and optional
 * inner exception, so code that catches it can read which status to report.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace jalrobex.Middleware.Helper.Helipad.Exceptions;

[Serializable]
public class HelipadException : Exception
{
    /// <summary>
    /// Its setter is private, so only the constructors assign the code.
    /// </summary>
    public HttpStatusCode StatusCode { get; private set; }

    /// <summary>
    /// With no message given, the base Exception supplies its default message.
    /// </summary>
    public HelipadException(HttpStatusCode httpStatusCode) : base()
    {
        StatusCode = httpStatusCode;
    }

    public HelipadException(string message, HttpStatusCode httpStatusCode) : base(message)
    {
        StatusCode = httpStatusCode;
    }

    public HelipadException(string message, HttpStatusCode httpStatusCode, Exception innerException) : base(message, innerException)
    {
        StatusCode = httpStatusCode;
    }

    protected HelipadException(SerializationInfo info, StreamingContext context) : base(info, context) { }
}
