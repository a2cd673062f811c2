/*
 * Keeps a set of IResettable subscribers and calls Reset on each of them in ResetAll, so
 * registered caches are cleared together.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Fields
{
    internal class ResetBroadcaster
    {
        public void Subscribe(ResetBroadcaster.IResettable item)
        {
            if (!this.items.Contains(item))
            {
                this.items.Add(item);
            }
        }

        public void Unsubscribe(ResetBroadcaster.IResettable item)
        {
            this.items.Remove(item);
        }

        /// <summary>
        /// Enumerates the set directly, so a Reset that subscribes or unsubscribes makes the
        /// enumerator throw InvalidOperationException. Call order follows the HashSet and is not
        /// fixed.
        /// </summary>
        public void ResetAll()
        {
            using (HashSet<IResettable>.Enumerator enumerator = this.items.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    IResettable item = enumerator.Current;
                    item.Reset();
                }
            }
        }

        private HashSet<IResettable> items = new HashSet<IResettable>();

        internal interface IResettable
        {
            void Reset();
        }
    }
}
