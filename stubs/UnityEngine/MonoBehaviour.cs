// Stand-in for UnityEngine.MonoBehaviour (Unity engine): coroutines and Invoke/InvokeRepeating,
// driven by the frame loop of EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<Invocation> invocations = new List<Invocation>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.finished = true;
            coroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in coroutines.Where(c => c.root == routine).ToList()) StopCoroutine(co);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in coroutines.ToList()) StopCoroutine(co);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate) { AddInvocation(methodName, time, repeatRate); }

        private void AddInvocation(string methodName, float time, float repeatRate)
        {
            MethodInfo m = World.Message(GetType(), methodName);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            invocations.Add(new Invocation { method = m, due = Time.time + time, repeat = repeatRate });
        }

        public void CancelInvoke() { invocations.Clear(); }

        public void CancelInvoke(string methodName) { invocations.RemoveAll(i => i.method.Name == methodName); }

        internal void RunInvocations()
        {
            foreach (Invocation inv in invocations.Where(i => i.due <= Time.time + 1e-5f).ToList())
            {
                if (!invocations.Contains(inv)) continue;
                if (inv.repeat > 0f) inv.due += inv.repeat; else invocations.Remove(inv);
                try { inv.method.Invoke(this, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                if (destroyed) return;
            }
        }

        internal class Invocation
        {
            public MethodInfo method;
            public float due;
            public float repeat;
        }
    }

    public class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingFor;
        private float resumeAt;
        internal bool finished;
        internal int lastStep = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal bool WaitsForEndOfFrame { get { return waitingFor is WaitForEndOfFrame; } }

        internal bool Ready()
        {
            switch (waitingFor)
            {
                case null: return true;
                case WaitForSeconds w: return Time.time + 1e-5f >= resumeAt;
                case AsyncOperation op: return op.isDone;
                case Coroutine co: return co.finished;
                case WaitForEndOfFrame _: return true;
                default: return true;
            }
        }

        /// <summary>Runs the routine to its next yield; nested enumerators run in place.</summary>
        internal void Step()
        {
            lastStep = Time.frameCount;
            waitingFor = null;
            while (!finished && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                if (finished) return;
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is Coroutine))
                {
                    stack.Push(nested);
                    continue;
                }
                waitingFor = y;
                if (y is WaitForSeconds ws) resumeAt = Time.time + ws.seconds;
                return;
            }
            Finish();
        }

        private void Finish()
        {
            finished = true;
            owner.coroutines.Remove(this);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Unity's AsyncOperation gives no public way to finish an operation. Here anyone holding
        /// one can call Complete, and once done it never goes back.
        /// </summary>
        private bool done;
        public bool isDone { get { return done; } }

        /// <summary>Marks the operation done (the stand-in's own code and the host call this).</summary>
        public void Complete()
        {
            if (done) return;
            done = true;
        }
    }
}
