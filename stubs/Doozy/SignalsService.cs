// Stand-in for Doozy UI Manager signals (Doozy.Runtime.Signals): streams by category and name, delivered synchronously.
using System;
using System.Collections.Generic;

namespace Doozy.Runtime.Signals
{
    public static class SignalsService
    {
        private static readonly Dictionary<(string, string), Action<string>> streams = new();

        public static void Connect(string category, string name, Action<string> receiver)
        {
            streams.TryGetValue((category, name), out Action<string> old);
            streams[(category, name)] = old + receiver;
        }

        public static void Disconnect(string category, string name, Action<string> receiver)
        {
            if (streams.TryGetValue((category, name), out Action<string> old)) streams[(category, name)] = old - receiver;
        }

        public static bool SendSignal(string category, string name, string message)
        {
            streams.TryGetValue((category, name), out Action<string> receivers);
            receivers?.Invoke(message);
            return true;
        }
    }
}
