/*
 * Declares the state machine interface under the name and namespace that C# async methods bind to.
 */
namespace System.Runtime.CompilerServices
{
    internal interface IAsyncStateMachine
    {
        void MoveNext();
        void SetStateMachine(IAsyncStateMachine stateMachine);
    }
}
