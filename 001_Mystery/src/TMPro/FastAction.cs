using System;
using System.Collections.Generic;

namespace TMPro
{
    /// <summary>
    /// Each delegate appears at most once. Handlers added during Call are appended at the end and
    /// run in the same pass.
    /// </summary>
    public class FastAction
    {
        // Why a linked list - inserts/removes without allocations.
        LinkedList<Action> delegates = new LinkedList<Action>();

        // Maintains a mapping between a key and the list node. O(1) lookup vs O(n) if the linkedlist contains is used.
        Dictionary<Action, LinkedListNode<Action>> lookup = new Dictionary<Action, LinkedListNode<Action>>();

        /// <summary>
        /// Add a delegate to the end of the list.
        /// </summary>
        public void Add(Action rhs)
        {
            // Delegates with the same method and target count as duplicates. A null delegate
            // throws from the Dictionary.
            if (lookup.ContainsKey(rhs))
                return;

            // Append at the end.
            // Add node object to list stored in mapping - so we know where the node is for O(1) removal.
            lookup[rhs] = delegates.AddLast(rhs);
        }

        /// <summary>
        /// Remove a delegate.
        /// </summary>
        public void Remove(Action rhs)
        {
            LinkedListNode<Action> removeDelegate;
            // Removing a delegate that was never added does nothing.
            if (lookup.TryGetValue(rhs, out removeDelegate))
            {
                // Remove from mapping and list.
                lookup.Remove(rhs);
                delegates.Remove(removeDelegate);
            }
        }

        /// <summary>
        /// Invoke.
        /// </summary>
        public void Call()
        {
            for (LinkedListNode<Action> node = delegates.First; node != null; node = node.Next)
                node.Value.Invoke();
        }
    }

    /// <summary>
    /// Single-argument version of FastAction with the same add, remove and call rules.
    /// </summary>
    public class FastAction<A>
    {
        LinkedList<System.Action<A>> delegates = new LinkedList<Action<A>>();

        Dictionary<Action<A>, LinkedListNode<Action<A>>> lookup = new Dictionary<Action<A>, LinkedListNode<Action<A>>>();

        public void Add(System.Action<A> rhs)
        {
            if (lookup.ContainsKey(rhs)) return;
            lookup[rhs] = delegates.AddLast(rhs);
        }

        public void Remove(System.Action<A> rhs)
        {
            LinkedListNode<Action<A>> removeDelegate;
            if (lookup.TryGetValue(rhs, out removeDelegate))
            {
                lookup.Remove(rhs);
                delegates.Remove(removeDelegate);
            }
        }

        public void Call(A a)
        {
            for (LinkedListNode<Action<A>> node = delegates.First; node != null; node = node.Next)
                node.Value.Invoke(a);
        }
    }
}
