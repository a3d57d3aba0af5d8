// Stand-in for UniTask (Cysharp.Threading.Tasks): a UniTask wraps a Task, whose awaits resume in the engine
// stand-in's frames.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks;

public enum PlayerLoopTiming { Update }

[AsyncMethodBuilder(typeof(UniTaskMethodBuilder))]
public readonly struct UniTask
{
    internal readonly Task task;
    public UniTask(Task task) => this.task = task;
    public TaskAwaiter GetAwaiter() => (task ?? Task.CompletedTask).GetAwaiter();

    // Continues in the next frame.
    public static YieldAwaitable Yield(PlayerLoopTiming timing) => Task.Yield();

    public static async UniTask Delay(int millisecondsDelay)
    {
        float end = Time.timeSinceLevelLoad + millisecondsDelay / 1000f;
        while (Time.timeSinceLevelLoad < end) await Task.Yield();
    }
}

public static class UniTaskExtensions
{
    public static UniTask AsUniTask(this Task task) => new(task);

    /// <summary>
    /// Faults are written to the console with Debug.Log here; UniTask's Forget passes them to
    /// UniTaskScheduler, which by default logs them as exceptions.
    /// </summary>
    public static void Forget(this UniTask task) =>
        task.task?.ContinueWith(t => Debug.Log(t.Exception), TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
}

public struct UniTaskMethodBuilder
{
    AsyncTaskMethodBuilder builder;
    public static UniTaskMethodBuilder Create() => new() { builder = AsyncTaskMethodBuilder.Create() };
    public UniTask Task => new(builder.Task);
    public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => builder.Start(ref stateMachine);
    public void SetStateMachine(IAsyncStateMachine stateMachine) => builder.SetStateMachine(stateMachine);
    public void SetResult() => builder.SetResult();
    public void SetException(Exception exception) => builder.SetException(exception);
    public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
        where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => builder.AwaitOnCompleted(ref awaiter, ref stateMachine);
    public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
        where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
}
