/*
 * Enforces a precondition at run time: when the condition is false, it raises the contract-failed
 * event, then builds an exception of the requested type by reflection and throws it.
 */
using System;
using System.Diagnostics.Contracts;
using System.Diagnostics.Contracts.Internal;
using System.Diagnostics;
using System.Runtime.ConstrainedExecution;
using System.Reflection;

namespace System.Diagnostics.Contracts
{
    internal static class __ContractsRuntime
    {
        [DebuggerNonUserCodeAttribute]
        [ReliabilityContractAttribute(Consistency.WillNotCorruptState, Cer.MayFail)]
        internal static void Requires<TException>(bool condition, String message, string conditionText) where TException : Exception
        {
            if (!condition)
            {
                // The text returned here becomes the failure message handed to whichever exception
                // constructor is found below.
                string failureMessage = ContractHelper.RaiseContractFailedEvent(ContractFailureKind.Precondition, message, conditionText, null /* innerException */);
                Exception exceptionToThrow = null;

                ConstructorInfo cInfo = typeof(TException).GetConstructor(new Type[] { typeof(string), typeof(string) });
                if (cInfo != null)
                {
                    // A first parameter named paramName, as in ArgumentNullException, receives the
                    // caller's message, and the failure text goes second; other two-string
                    // constructors take the failure text first.
                    if (cInfo.GetParameters()[0].Name == "paramName")
                        exceptionToThrow = cInfo.Invoke(new object[] { message, failureMessage }) as Exception;
                    else
                        exceptionToThrow = cInfo.Invoke(new object[] { failureMessage, message }) as Exception;
                }
                else
                {
                    // With no two-string constructor, a single-string one gets only the failure
                    // text.
                    cInfo = typeof(TException).GetConstructor(new Type[] { typeof(string) });
                    if (cInfo != null)
                        exceptionToThrow = cInfo.Invoke(new Object[] { failureMessage }) as Exception;
                }

                // If no usable constructor exists, an ArgumentException carrying the failure text
                // is thrown instead.
                if (exceptionToThrow == null)
                    throw new ArgumentException(failureMessage, message);

                throw exceptionToThrow;
            }
        }

    }
}
