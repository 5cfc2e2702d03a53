// Stand-in for the WebSocketManager client packages (not served here): the handler table of method
// invocations pushed by the server (wire format: stubs/DeviceCloud/Hub.cs).
using System;
using System.Collections.Generic;

namespace WebSocketManager.Common
{
    public class StringMethodInvocationStrategy
    {
        readonly Dictionary<string, Action<object[]>> _handlers = new Dictionary<string, Action<object[]>>();

        /// <summary>Registers the handler of a method name; a name can be registered once.</summary>
        public void On(string methodName, Action<object[]> handler)
        {
            lock (_handlers)
                _handlers.Add(methodName, handler);
        }

        internal Action<object[]> Find(string methodName)
        {
            lock (_handlers)
                return methodName != null && _handlers.TryGetValue(methodName, out var handler) ? handler : null;
        }
    }
}
