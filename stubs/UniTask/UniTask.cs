// Stand-in for the UniTask package (Cysharp.Threading.Tasks): task-likes over .NET tasks that
// continue on Unity's frame loop, Forget, and awaiting coroutines and scene loads.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        readonly Task task;
        public UniTask(Task task) { this.task = task; }

        public static UniTask CompletedTask => default;
        public TaskAwaiter GetAwaiter() => (task ?? Task.CompletedTask).GetAwaiter();
    }

    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly Task<T> task;
        public UniTask(Task<T> task) { this.task = task; }

        public TaskAwaiter<T> GetAwaiter() => task.GetAwaiter();
    }

    public struct UniTaskMethodBuilder
    {
        AsyncTaskMethodBuilder builder;

        public static UniTaskMethodBuilder Create() => new UniTaskMethodBuilder { builder = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => new UniTask(builder.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => builder.SetStateMachine(stateMachine);
        public void SetResult() => builder.SetResult();
        public void SetException(Exception exception) => builder.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => builder.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct UniTaskMethodBuilder<T>
    {
        AsyncTaskMethodBuilder<T> builder;

        public static UniTaskMethodBuilder<T> Create() => new UniTaskMethodBuilder<T> { builder = AsyncTaskMethodBuilder<T>.Create() };
        public UniTask<T> Task => new UniTask<T>(builder.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => builder.SetStateMachine(stateMachine);
        public void SetResult(T result) => builder.SetResult(result);
        public void SetException(Exception exception) => builder.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => builder.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public static class UniTaskExtensions
    {
        public static async void Forget(this UniTask task)
        {
            try { await task; }
            catch (Exception e) { Debug.LogException(e); }
        }

        // Runs the enumerator as a coroutine of the frame loop.
        public static TaskAwaiter GetAwaiter(this IEnumerator routine)
        {
            var source = new TaskCompletionSource();
            World.StartCoroutine(routine, null, e => { if (e == null) source.TrySetResult(); else source.TrySetException(e); });
            return source.Task.GetAwaiter();
        }

        public static TaskAwaiter GetAwaiter(this AsyncOperation operation)
        {
            var source = new TaskCompletionSource();
            if (operation.isDone) source.SetResult();
            else operation.completed += _ => source.TrySetResult();
            return source.Task.GetAwaiter();
        }
    }
}
