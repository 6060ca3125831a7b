// Stand-in for Cysharp UniTask (Cysharp.Threading.Tasks: awaits on the frame loop); not UniTask's code.
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    // Returns plain Tasks completed by the frame pump (before MonoBehaviour.Update).
    public static class UniTask
    {
        public static Task WaitUntil(Func<bool> predicate) => OnFrames(predicate, default);

        public static Task Delay(int millisecondsDelay)
        {
            int start = Time.frameCount;
            float t = 0;
            return OnFrames(() => Time.frameCount != start && (t += Time.deltaTime) >= millisecondsDelay / 1000f, default);
        }

        public static Task Yield(CancellationToken cancellationToken) => OnFrames(() => true, cancellationToken);

        static Task OnFrames(Func<bool> done, CancellationToken token)
        {
            if (token.IsCancellationRequested) return Task.FromCanceled(token);
            var s = new TaskCompletionSource();
            EngineLoop.Poll(() =>
            {
                if (token.IsCancellationRequested) return s.TrySetCanceled(token);
                try { return done() && s.TrySetResult(); }
                catch (Exception e) { return s.TrySetException(e); }
            });
            return s.Task;
        }
    }
}
