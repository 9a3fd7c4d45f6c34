// Stands in for the Silverlight 5 runtime (mscorlib): where Silverlight keeps the contract helper
// that the Code Contracts rewriter's code calls.
namespace System.Diagnostics.Contracts.Internal
{
    public static class ContractHelper
    {
        public static string RaiseContractFailedEvent(ContractFailureKind failureKind, string userMessage, string conditionText, Exception innerException)
        {
            return System.Runtime.CompilerServices.ContractHelper.RaiseContractFailedEvent(failureKind, userMessage, conditionText, innerException);
        }
    }
}
