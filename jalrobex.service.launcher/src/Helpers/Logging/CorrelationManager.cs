/*
 * Keeps an operation id in the logical call context, where it flows along to async continuations
 * started after it is set.
 */
using System.Runtime.Remoting.Messaging;

namespace jalrobex.service.launcher.Helpers.Logging
{
    public static class CorrelationManager
    {
        private const string OperationIdKey = "OperationId";

        public static void SetOperationId(string operationId)
        {
            CallContext.LogicalSetData(OperationIdKey, operationId);
        }

        /// <summary>
        /// An unset id yields a new GUID on each call, and that GUID is not stored.
        /// </summary>
        public static string GetOperationId()
        {
            return CallContext.LogicalGetData(OperationIdKey) is string operationId
                ? operationId
                : System.Guid.NewGuid().ToString();
        }
    }
}
