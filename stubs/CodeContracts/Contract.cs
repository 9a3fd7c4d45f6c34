// Stands in for the Code Contracts binary rewriter (ccrewrite). The parts were built with it: it
// turned each Contract.Requires<TException>(condition, message) into a call of the rewriter's
// helper __ContractsRuntime.Requires (BRINENOR.Layout), which throws TException when the condition fails.
// Without the rewriter .NET ends the process on every such call, so this class, compiled into each
// part in place of the framework's Contract, makes the same call the rewritten code made.
using System.Runtime.CompilerServices;

namespace System.Diagnostics.Contracts
{
    internal static class Contract
    {
        public static void Requires<TException>(bool condition, string userMessage = null, [CallerArgumentExpression("condition")] string conditionText = null) where TException : Exception
        {
            __ContractsRuntime.Requires<TException>(condition, userMessage, conditionText);
        }

        // The rewriter removed the plain forms unless CONTRACTS_FULL was defined, as the framework does.
        [Conditional("CONTRACTS_FULL")]
        public static void Requires(bool condition)
        {
        }

        [Conditional("CONTRACTS_FULL")]
        public static void Requires(bool condition, string userMessage)
        {
        }

        [Conditional("CONTRACTS_FULL")]
        public static void Ensures(bool condition)
        {
        }

        public static T Result<T>()
        {
            return default(T);
        }
    }
}
