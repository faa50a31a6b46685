/*
 * Awaiter interface adding UnsafeOnCompleted, which await code prefers over OnCompleted when an
 * awaiter implements it.
 */
namespace System.Runtime.CompilerServices
{
    using System;
    using System.Security;

    internal interface ICriticalNotifyCompletion : INotifyCompletion
    {
        [SecurityCritical]
        void UnsafeOnCompleted(Action continuation);
    }
}
