// Stand-in for the Unity engine: coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // One running routine. A yielded IEnumerator runs nested inside it; a yielded Coroutine is waited for.
    public sealed class Coroutine : YieldInstruction
    {
        private enum Wait { NextFrame, Seconds, FixedUpdate, EndOfFrame, Coroutine }

        // Running coroutines, in the order they were started.
        private static readonly List<Coroutine> running = new List<Coroutine>();

        internal readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private bool done;

        private Wait wait;
        private int waitFrame;
        private double waitUntil;
        private int waitFixedStep;
        private Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        internal void Start()
        {
            running.Add(this);
            Run();
        }

        internal void Stop()
        {
            done = true;
            running.Remove(this);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (ReferenceEquals(coroutine.owner, owner))
                    coroutine.Stop();
            }
        }

        internal static void Reset()
        {
            running.Clear();
        }

        // After Update: routines that yielded null, WaitForSeconds that have run out, finished Coroutines.
        internal static void ResumeFrame()
        {
            foreach (Coroutine coroutine in running.ToArray())
            {
                bool ready = coroutine.wait switch
                {
                    Wait.NextFrame => Time.frameCount > coroutine.waitFrame,
                    Wait.Seconds => Time.frameCount > coroutine.waitFrame && Time.Now >= coroutine.waitUntil - 1e-5,
                    Wait.Coroutine => coroutine.waitFor.done,
                    _ => false
                };
                if (ready && !coroutine.done)
                    coroutine.Run();
            }
        }

        // After each fixed step's physics.
        internal static void ResumeFixedUpdate()
        {
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (coroutine.wait == Wait.FixedUpdate && Engine.fixedStepCount > coroutine.waitFixedStep && !coroutine.done)
                    coroutine.Run();
            }
        }

        // After LateUpdate.
        internal static void ResumeEndOfFrame()
        {
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (coroutine.wait == Wait.EndOfFrame && !coroutine.done)
                    coroutine.Run();
            }
        }

        private void Run()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    Stop();
                    return;
                }
                if (done)
                    return;
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        Stop();
                        ResumeWaiters();
                        return;
                    }
                    continue;
                }

                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                SetWait(current);
                return;
            }
        }

        private void SetWait(object instruction)
        {
            waitFrame = Time.frameCount;
            switch (instruction)
            {
                case WaitForSeconds seconds:
                    wait = Wait.Seconds;
                    waitUntil = Time.Now + seconds.seconds;
                    break;
                case WaitForFixedUpdate _:
                    wait = Wait.FixedUpdate;
                    waitFixedStep = Engine.fixedStepCount;
                    break;
                case WaitForEndOfFrame _:
                    wait = Wait.EndOfFrame;
                    break;
                case Coroutine other when !other.done:
                    wait = Wait.Coroutine;
                    waitFor = other;
                    break;
                default:
                    wait = Wait.NextFrame;
                    break;
            }
        }

        // Routines waiting on this one go on as soon as it ends.
        private void ResumeWaiters()
        {
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (coroutine.wait == Wait.Coroutine && coroutine.waitFor == this && !coroutine.done)
                    coroutine.Run();
            }
        }
    }
}
