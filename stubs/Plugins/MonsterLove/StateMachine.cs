// Stand-in for MonsterLove StateMachine: a state machine over an enum that binds the component's
// <State>_Enter, <State>_Update and <State>_Exit methods by name and runs them, Enter and Exit
// as coroutines when they return IEnumerator. A hidden behaviour beside the component runs it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace MonsterLove.StateMachine {

    public class StateMachine<T> where T : struct, Enum {
        sealed class Methods { public Func<IEnumerator> enter, exit; public Action update; }

        readonly MonoBehaviour component;
        readonly StateMachineRunner runner;
        readonly Dictionary<T, Methods> states = new Dictionary<T, Methods>();
        readonly Queue<T> pending = new Queue<T>();
        bool hasState, inTransition;
        T current;

        public event Action<T> Changed;

        public T State => current;

        StateMachine(MonoBehaviour component) {
            this.component = component;
            foreach (T state in Enum.GetValues(typeof(T))) {
                string name = state.ToString();
                states[state] = new Methods {
                    enter = Bind(name + "_Enter"), exit = Bind(name + "_Exit"),
                    update = Find(name + "_Update") is MethodInfo u ? (Action)u.CreateDelegate(typeof(Action), component) : null
                };
            }
            runner = component.gameObject.AddComponent<StateMachineRunner>();
            runner.hideFlags = HideFlags.HideInInspector;
            runner.update = Update;
        }

        public static StateMachine<T> Initialize(MonoBehaviour component) => new StateMachine<T>(component);

        public static StateMachine<T> Initialize(MonoBehaviour component, T startState) {
            var fsm = new StateMachine<T>(component);
            fsm.ChangeState(startState);
            return fsm;
        }

        // Changing to the current state leaves and enters it again. A change asked for while
        // another is under way (an Exit or Enter running) follows once that one is done.
        public void ChangeState(T newState) {
            pending.Enqueue(newState);
            if (inTransition) return;
            try {
                Advance();
            } catch {
                inTransition = false;
                pending.Clear();
                throw;
            }
        }

        void Advance() {
            while (!inTransition && pending.Count > 0) {
                inTransition = true;
                T next = pending.Dequeue();
                if (hasState && Run(states[current].exit, () => { EnterState(next); if (!inTransition) Advance(); })) return;
                EnterState(next);
            }
        }

        void EnterState(T next) {
            current = next;
            hasState = true;
            if (Run(states[next].enter, () => { Entered(); Advance(); })) return;
            Entered();
        }

        void Entered() {
            inTransition = false;
            Changed?.Invoke(current);
        }

        // Calls a state method; true when it goes on as a coroutine, which calls `then` at its end.
        bool Run(Func<IEnumerator> method, Action then) {
            IEnumerator routine = method?.Invoke();
            if (routine == null) return false;
            runner.StartCoroutine(Follow(routine, then));
            return true;
        }

        static IEnumerator Follow(IEnumerator routine, Action then) {
            while (routine.MoveNext()) yield return routine.Current;
            then();
        }

        void Update() {
            if (hasState && !inTransition && component && component.enabled) states[current].update?.Invoke();
        }

        MethodInfo Find(string name) {
            for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        Func<IEnumerator> Bind(string name) {
            MethodInfo m = Find(name);
            if (m == null) return null;
            if (m.ReturnType == typeof(IEnumerator)) return (Func<IEnumerator>)m.CreateDelegate(typeof(Func<IEnumerator>), component);
            var call = (Action)m.CreateDelegate(typeof(Action), component);
            return () => { call(); return null; };
        }
    }

    internal sealed class StateMachineRunner : MonoBehaviour {
        internal Action update;
        void Update() => update?.Invoke();
    }
}
