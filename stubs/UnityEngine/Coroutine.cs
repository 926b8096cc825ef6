// Stand-in for UnityEngine.Coroutine, WaitForSeconds and AnimationState: a coroutine is stepped by
// the engine's frame loop; it resumes the next frame after `yield return null` or a finished WWW,
// and once game time has passed a WaitForSeconds (one cached instance may be yielded again and
// again, by several coroutines at once).
using System;
using System.Collections;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        internal bool stopped, finished;
        private long resumeFrame;
        private double resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Due => !stopped && !finished && !owner.destroyed && Engine.frame > resumeFrame && Engine.time + 1e-6 >= resumeTime;

        internal void Step()
        {
            try
            {
                if (!routine.MoveNext())
                {
                    finished = true;
                    return;
                }
            }
            catch (Exception e)
            {
                finished = true;
                Engine.LogException(e);
                return;
            }

            resumeFrame = Engine.frame;
            resumeTime = routine.Current is WaitForSeconds wait ? Engine.time + wait.seconds : 0;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class AnimationState
    {
        public string name { get; internal set; }
    }
}
