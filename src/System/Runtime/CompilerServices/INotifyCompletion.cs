/*
 * Awaiter contract: OnCompleted registers the continuation that runs once the awaited operation
 * finishes.
 */
namespace System.Runtime.CompilerServices
{
    using System;
    using System.Security;

    internal interface INotifyCompletion
    {
        void OnCompleted(Action continuation);
    }
}
