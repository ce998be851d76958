/*
 * Logs WCF requests and replies at debug level and tracks each request as an Application Insights
 * operation. It does this as an endpoint behavior that adds itself as a dispatch message
 * inspector. On a request it buffers the message, extracts its body and asks the subclass for the
 * method name, content type and URL. It then starts a request operation and stores it under a new
 * Guid, which it returns as correlation state. When the reply is sent, that Guid is used to stop
 * and dispose the operation before the reply is logged.
 */
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml.Linq;
using jalrobex.service.launcher.Extensions;
using jalrobex.service.launcher.Helpers.Logging;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Text;
using System.Xml;
using Microsoft.Extensions.Options;

namespace jalrobex.service.launcher.Helpers.Hosting.Wcf.Logging
{
    internal abstract class MessageLogInspector : IEndpointBehavior, IDispatchMessageInspector
    {
        /// <summary>
        /// Resolved from a provider built from the given collection, so construction throws if no
        /// logger is registered.
        /// </summary>
        private readonly ILogger<MessageLogInspector> _logger;
        private readonly string _protocolName;
        private readonly TelemetryClient _telemetryClient;
        private readonly ConcurrentDictionary<Guid, IOperationHolder<RequestTelemetry>> _operations;

        public MessageLogInspector(string protocolName, IServiceCollection services)
        {
            var serviceProvider = services.BuildServiceProvider();
            _logger = serviceProvider.GetRequiredService<ILogger<MessageLogInspector>>();
            _protocolName = protocolName;
            // Telemetry configuration is optional; when it isn't registered, null is passed to the
            // client.
            _telemetryClient = new TelemetryClient(serviceProvider.GetService<IOptions<TelemetryConfiguration>>()?.Value);
            _operations = new ConcurrentDictionary<Guid, IOperationHolder<RequestTelemetry>>();
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // Buffering consumes the incoming message, so it must be replaced from the buffer in
            // the finally block or the dispatcher would receive a read message.
            var buffer = request.CreateBufferedCopy(int.MaxValue);
            // Returned even if logging fails, in which case no operation is stored under it.
            var state = Guid.NewGuid();
            try
            {
                // An empty message gives a null body, and that null is still passed to
                // GetMethodParameters.
                var body = request.IsEmpty ? null : GetBody(buffer);
                var operation = GetMethodParameters(body);
                var message = "{Protocol} Request | Method name: {MethodName} | Content-Type: {ContentType} | Request url: {RequestUrl}";
                if (!string.IsNullOrEmpty(body))
                {
                    _logger.LogDebug(message + " | Request:" + Environment.NewLine + "{RequestBody}", _protocolName, operation.Name, operation.ContentType, operation.Url, body);
                }
                else
                {
                    _logger.LogDebug(message, _protocolName, operation.Name, operation.ContentType, operation.Url);
                }
                var requestTelemetry = _telemetryClient.StartOperation<RequestTelemetry>(operation.Name);
                // A null or unparsable URL leaves the telemetry URL null instead of throwing.
                requestTelemetry.Telemetry.Url = Uri.TryCreate(operation.Url, UriKind.RelativeOrAbsolute, out var url) ? url : null;
                _operations[state] = requestTelemetry;
                CorrelationManager.SetOperationId(_operations[state].Telemetry.Id);
            }
            catch (Exception)
            {
                _logger.LogDebug("Could not log the response details.");
            }
            finally
            {
                request = buffer.CreateMessage();
            }
            return state;
        }

        /// <summary>
        /// Only the dispatch side is changed, so the client runtime and binding parameters stay
        /// untouched.
        /// </summary>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) =>
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            var buffer = reply.CreateBufferedCopy(int.MaxValue);
            try
            {
                // No entry exists when AfterReceiveRequest threw before storing one, so tracking
                // is skipped for that call. It comes first so a failure to log the reply can't
                // leave the operation open.
                if (_operations.TryRemove((Guid) correlationState, out var originalRequest))
                {
                    originalRequest.Telemetry.Stop();
                    // Disposing the holder tracks the request.
                    originalRequest.Dispose();
                }
                var body = reply.IsEmpty ? null : GetBody(buffer);
                var operation = GetMethodParameters(body);
                var message = "{Protocol} Response | Method name: {MethodName} | Request url: {RequestUrl}";
                // Reply bodies are left out for operations whose name contains "journal" as
                // matched by ContainsIgnoreCase.
                if (!string.IsNullOrEmpty(body) && !operation.Name.ContainsIgnoreCase("journal"))
                {
                    _logger.LogDebug(message + " | Response:" + Environment.NewLine + "{ResponseBody}", _protocolName, operation.Name, operation.Url, body);
                }
                else
                {
                    _logger.LogDebug(message, _protocolName, operation.Name, operation.Url);
                }
            }
            catch (Exception)
            {
                _logger.LogDebug("Could not log the response details.");
            }
            finally
            {
                // Restores a readable reply for the channel after buffering consumed it.
                reply = buffer.CreateMessage();
            }
        }

        public void Validate(ServiceEndpoint endpoint) { }

        /// <summary>
        /// Implemented per protocol to turn a body into the operation's name, content type and URL;
        /// it must accept a null body.
        /// </summary>
        protected abstract Method GetMethodParameters(string body);

        /// <summary>
        /// Reads a fresh copy from the buffer so the buffer itself stays usable for rebuilding the
        /// message.
        /// </summary>
        private string GetBody(MessageBuffer messageBuffer)
        {
            var message = messageBuffer.CreateMessage();
            if (message.IsEmpty)
            {
                return null;
            }
            var stringBuilder = new StringBuilder();

            // Auto conformance lets the writer accept whatever fragment the message writes, not
            // only a complete document.
            using (var writer = XmlWriter.Create(stringBuilder, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Auto }))
            {
                message.WriteMessage(writer);
                writer.Close();
            }

            var xml = XElement.Parse(stringBuilder.ToString());
            // A root element named Binary holds base64 content, which is decoded to bytes and read
            // as UTF-8 text; any other root is returned as its XML text.
            if (xml?.Name == "Binary")
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(xml.Value));
            }
            else if (xml != null)
            {
                return xml.ToString();
            }
            else
            {
                return null;
            }
        }
    }
}
