/*
 * Placed on an operation, the attribute replaces the dispatcher's formatter at dispatch time with
 * a JsonDateFormatter that wraps it. For each request the wrapper checks the body format. A JSON
 * body is turned back into JSON text and read with Newtonsoft.Json into the type of the
 * operation's first body part. Every other body, and every reply, goes to the wrapped formatter.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using Newtonsoft.Json;

namespace jalrobex.service.launcher.Helpers.Hosting.Wcf
{
    /// <summary>
    /// Lets the JSON request of the operation carry its dates in ISO 8601 ("2024-01-02T10:00:00Z"),
    /// as POS systems send them, besides WCF's "\/Date(ms)\/", the only form WCF's JSON serializer
    /// reads. SOAP requests and all replies keep WCF's own formatting.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class DatetimeBehaviorAttribute : Attribute, IOperationBehavior
    {
        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) { }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation) { }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            // Only the type of the first body part of the first message is read, so the operation
            // is expected to take a single request parameter. The previous formatter is kept as
            // the fallback.
            dispatchOperation.Formatter = new JsonDateFormatter(dispatchOperation.Formatter, operationDescription.Messages[0].Body.Parts[0].Type);
        }

        public void Validate(OperationDescription operationDescription) { }

        private class JsonDateFormatter : IDispatchMessageFormatter
        {
            private readonly IDispatchMessageFormatter _formatter;
            private readonly Type _requestType;

            public JsonDateFormatter(IDispatchMessageFormatter formatter, Type requestType)
            {
                _formatter = formatter;
                _requestType = requestType;
            }

            public void DeserializeRequest(Message message, object[] parameters)
            {
                // A missing body-format property counts as non-JSON, which sends SOAP and other
                // bodies down the unchanged path.
                if (!message.Properties.TryGetValue(WebBodyFormatMessageProperty.Name, out var format) || ((WebBodyFormatMessageProperty)format).Format != WebContentFormat.Json)
                {
                    _formatter.DeserializeRequest(message, parameters);
                    return;
                }
                using (var stream = new MemoryStream())
                {
                    // WCF exposes a JSON body as an XML reader, and writing those nodes through a
                    // JSON writer restores the JSON text. The writer's using block ends before
                    // stream.ToArray is called, so its output is flushed.
                    using (var writer = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, false))
                    {
                        writer.WriteNode(message.GetReaderAtBodyContents(), false);
                    }
                    // Only parameters[0] is filled.
                    parameters[0] = JsonConvert.DeserializeObject(Encoding.UTF8.GetString(stream.ToArray()), _requestType);
                }
            }

            public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result) => _formatter.SerializeReply(messageVersion, parameters, result);
        }
    }
}
