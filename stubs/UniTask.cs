// Stand-in for UniTask (Cysharp.Threading.Tasks): a small replacement holding only what the game's scripts call.
// A UniTask wraps a Task; its awaits resume in the frames of the engine stand-in, on its thread, and Delay counts
// the game time of the frames that pass.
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

    /// <summary>Continues in the next frame.</summary>
    public static YieldAwaitable Yield(PlayerLoopTiming timing) => Task.Yield();

    public static async UniTask Delay(int millisecondsDelay)
    {
        float end = Time.timeSinceLevelLoad + millisecondsDelay / 1000f;
        while (Time.timeSinceLevelLoad < end)
        {
            await Task.Yield();
        }
    }
}

public static class UniTaskExtensions
{
    public static UniTask AsUniTask(this Task task) => new UniTask(task);

    public static void Forget(this UniTask task) =>
        task.task?.ContinueWith(t => Debug.Log(t.Exception), TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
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
