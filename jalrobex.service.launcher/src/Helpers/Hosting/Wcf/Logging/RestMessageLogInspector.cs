/*
 * Supplies the operation details logged for REST requests, read from the current WCF request
 * context rather than from the message body.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace jalrobex.service.launcher.Helpers.Hosting.Wcf.Logging
{
    class RestMessageLogInspector : MessageLogInspector
    {
        public RestMessageLogInspector(string protocolName, IServiceCollection services) : base(protocolName, services)
        {

        }


        protected override Method GetMethodParameters(string body)
        {
            // Needs a live request context. Name and Url are null when the property or template
            // match is missing. An escaped name such as a_x002F_b becomes a/b.
            return new Method
            {
                Name = (OperationContext.Current.IncomingMessageProperties.TryGetValue("HttpOperationName", out var result) ? result?.ToString()?.Replace("_x002F_", "/") : null),
                Url = WebOperationContext.Current.IncomingRequest.UriTemplateMatch?.RequestUri?.ToString(),
                ContentType = WebOperationContext.Current.IncomingRequest.ContentType
            };
        }
    }
}
