// Stand-in for Cysharp's UniTask package (Cysharp.Threading.Tasks), not UniTask's code: only the members
// src/ calls. UniTask and UniTaskVoid are awaitable async return types; their waits (Yield, Delay,
// DelayFrame) are ticked by the engine stand-in's frame loop (UnityEngine.Host.Frame), on one thread and
// in game time, so continuations run inside the frame loop. A cancelled wait throws
// OperationCanceledException into the awaiting method; a fire-and-forget task swallows that quietly and
// logs any other exception with Debug.LogException.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum DelayType
    {
        DeltaTime,
        UnscaledDeltaTime
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private readonly UniTaskPromise _promise; // null: already completed

        internal UniTask(UniTaskPromise promise) => _promise = promise;

        public Awaiter GetAwaiter() => new Awaiter(_promise);

        /// <summary>Resumes on the next frame.</summary>
        public static UniTask Yield() => Yield(CancellationToken.None);

        public static UniTask Yield(CancellationToken cancellationToken) =>
            FrameWaits.Schedule(cancellationToken, () => true);

        /// <summary>Waits the given milliseconds of scaled game time (Time.deltaTime).</summary>
        public static UniTask Delay(int millisecondsDelay, CancellationToken cancellationToken = default) =>
            Delay(TimeSpan.FromMilliseconds(millisecondsDelay), DelayType.DeltaTime, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType, CancellationToken cancellationToken = default)
        {
            float delay = (float)delayTimeSpan.TotalSeconds;
            float elapsed = 0f;
            return FrameWaits.Schedule(cancellationToken, () =>
            {
                elapsed += delayType == DelayType.UnscaledDeltaTime ? Time.unscaledDeltaTime : Time.deltaTime;
                return elapsed >= delay;
            });
        }

        /// <summary>Resumes after the given number of frames.</summary>
        public static UniTask DelayFrame(int delayFrameCount)
        {
            int frames = 0;
            return FrameWaits.Schedule(CancellationToken.None, () => ++frames >= delayFrameCount);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTaskPromise _promise;

            internal Awaiter(UniTaskPromise promise) => _promise = promise;

            public bool IsCompleted => _promise == null || _promise.IsCompleted;

            public void GetResult() => _promise?.GetResult();

            public void OnCompleted(Action continuation)
            {
                if (_promise == null) continuation();
                else _promise.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        /// <summary>The method already runs on its own; errors are reported by its builder.</summary>
        public void Forget()
        {
        }
    }

    public static class UniTaskExtensions
    {
        /// <summary>Runs the task without awaiting it: cancellation ends quietly, other errors are logged.</summary>
        public static void Forget(this UniTask task)
        {
            var awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted)
            {
                Observe(awaiter);
            }
            else
            {
                awaiter.OnCompleted(() => Observe(awaiter));
            }
        }

        private static void Observe(UniTask.Awaiter awaiter)
        {
            try
            {
                awaiter.GetResult();
            }
            catch (Exception e)
            {
                UniTaskPromise.Report(e);
            }
        }
    }

    public static class UniTaskCancellationExtensions
    {
        private static readonly ConditionalWeakTable<Component, CancellationTokenSource> _tokens = new();

        /// <summary>A token cancelled when the component (or its GameObject) is destroyed.</summary>
        public static CancellationToken GetCancellationTokenOnDestroy(this Component component)
        {
            if (component == null)
            {
                return new CancellationToken(true);
            }

            if (!_tokens.TryGetValue(component, out var cts))
            {
                cts = new CancellationTokenSource();
                _tokens.Add(component, cts);
                component.AddDestroyCallback(cts.Cancel);
            }

            return cts.Token;
        }
    }

    /// <summary>The completion state behind a pending UniTask.</summary>
    internal sealed class UniTaskPromise
    {
        private Action _continuation;
        private ExceptionDispatchInfo _error;

        internal bool IsCompleted { get; private set; }

        internal void SetResult() => Finish(null);

        internal void SetException(Exception e) => Finish(ExceptionDispatchInfo.Capture(e));

        internal void SetCanceled(CancellationToken token) =>
            SetException(new OperationCanceledException(token));

        internal void GetResult() => _error?.Throw();

        internal void OnCompleted(Action continuation)
        {
            if (IsCompleted) continuation();
            else _continuation += continuation;
        }

        private void Finish(ExceptionDispatchInfo error)
        {
            if (IsCompleted) return;
            IsCompleted = true;
            _error = error;
            var continuation = _continuation;
            _continuation = null;
            continuation?.Invoke();
        }

        /// <summary>What an unobserved failure does: cancellation is quiet, anything else is logged.</summary>
        internal static void Report(Exception e)
        {
            if (e is OperationCanceledException) return;
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Pending waits, ticked once per frame from Host.Frame. A wait never ticks in the frame it was
    /// made in, so Yield resumes on the next frame and a delay counts from the next frame on.
    /// </summary>
    internal static class FrameWaits
    {
        private sealed class Wait
        {
            public UniTaskPromise Promise;
            public CancellationToken Token;
            public int Frame;
            public Func<bool> Tick;
        }

        private static readonly List<Wait> _waits = new();

        internal static UniTask Schedule(CancellationToken token, Func<bool> tick)
        {
            var promise = new UniTaskPromise();
            if (token.IsCancellationRequested)
            {
                promise.SetCanceled(token);
                return new UniTask(promise);
            }

            // Re-subscribing keeps exactly one handler, even if the host cleared its subscribers.
            Host.Frame -= OnFrame;
            Host.Frame += OnFrame;
            _waits.Add(new Wait { Promise = promise, Token = token, Frame = Time.frameCount, Tick = tick });
            return new UniTask(promise);
        }

        /// <summary>Drops every pending wait without resuming it (Host.Reset, between tests).</summary>
        internal static void Clear() => _waits.Clear();

        private static void OnFrame()
        {
            // Waits made while these run (by the continuations) start ticking next frame.
            var waits = _waits.ToArray();
            foreach (var wait in waits)
            {
                try
                {
                    if (wait.Token.IsCancellationRequested)
                    {
                        _waits.Remove(wait);
                        wait.Promise.SetCanceled(wait.Token);
                    }
                    else if (wait.Frame != Time.frameCount && wait.Tick())
                    {
                        _waits.Remove(wait);
                        wait.Promise.SetResult();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}

namespace Cysharp.Threading.Tasks.CompilerServices
{
    /// <summary>Holds the boxed state machine of an async method after its first real await.</summary>
    internal sealed class StateMachineBox<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        public TStateMachine StateMachine;

        public void MoveNext() => StateMachine.MoveNext();

        /// <summary>
        /// Boxes the state machine once: the slot (a field of the builder inside the state machine)
        /// is filled before the copy, so the boxed copy reuses the same MoveNext action.
        /// </summary>
        internal static Action GetMoveNext(ref Action slot, ref TStateMachine stateMachine)
        {
            if (slot != null) return slot;
            var box = new StateMachineBox<TStateMachine>();
            slot = box.MoveNext;
            box.StateMachine = stateMachine;
            return slot;
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private UniTaskPromise _promise;
        private Action _moveNext;

        public static AsyncUniTaskMethodBuilder Create() => default;

        public UniTask Task => new UniTask(_promise);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine =>
            stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult() => _promise?.SetResult();

        public void SetException(Exception exception)
        {
            _promise ??= new UniTaskPromise();
            _promise.SetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new UniTaskPromise();
            awaiter.OnCompleted(StateMachineBox<TStateMachine>.GetMoveNext(ref _moveNext, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            AwaitOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        private Action _moveNext;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine =>
            stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
        }

        public void SetException(Exception exception) => UniTaskPromise.Report(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            awaiter.OnCompleted(StateMachineBox<TStateMachine>.GetMoveNext(ref _moveNext, ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            AwaitOnCompleted(ref awaiter, ref stateMachine);
    }
}
