/*
 * Reuses List<T> instances for each element type through one static stack. Get pops a pooled list
 * or creates a new one, and Add clears a list and pushes it back for later Get calls.
 */
using System.Collections.Generic;

namespace SelviNia.Map
{
    public static class ListPool<T>
    {
        static Stack<List<T>> stack = new Stack<List<T>>();
        public static List<T> Get()
        {
            if (stack.Count > 0)
            {
                return stack.Pop();
            }
            return new List<T>();
        }
        public static void Add(List<T> list)
        {
            list.Clear();
            stack.Push(list);
        }
    }
}
