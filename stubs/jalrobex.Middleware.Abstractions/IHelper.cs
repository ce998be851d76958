// Stand-in for the maker's jalrobex.Middleware.Abstractions helper contracts (no registry serves them): the members this project calls.
using System;
using System.Collections.Generic;

namespace jalrobex.Middleware.Abstractions
{
    /// <summary>A current (1.3.1 or later) helper, registered by its package's bootstrapper.</summary>
    public interface IHelper
    {
        void StartBegin();
        void StartEnd();
        void StopBegin();
        void StopEnd();
        void Message(string jsonMessage);
    }

    /// <summary>A helper below 1.3.1, as the launcher holds it.</summary>
    public interface Ihelper
    {
        void StartEnd();
        void StopBegin();
        void StopEnd();
        void Message(string jsonMessage);
    }

    /// <summary>Base of a helper below 1.3.1, created by type name in the helper's AppDomain.</summary>
    public abstract class baseHelper : MarshalByRefObject, Ihelper
    {
        public abstract void Init(Dictionary<string, object> configuration);
        public abstract void StartBegin();
        public abstract void StartEnd();
        public abstract void StopBegin();
        public abstract void StopEnd();
        public abstract void Message(string jsonMessage);
    }
}
