/*
 * Singly linked node holding two integers; IsSameAs treats two nodes as equal when both values
 * match. Length, Last and DistanceTo walk the Next links, with Length and DistanceTo recursing, so
 * their cost grows with the rest of the chain.
 */
namespace GrapeCity.Documents.Excel
{
    internal class ChainNode
    {
        private int primaryValue;
        private int secondaryValue;
        private ChainNode next;

        public ChainNode(int primary, int secondary)
        {
            this.PrimaryValue = primary;
            this.SecondaryValue = secondary;
        }

        public int PrimaryValue
        {
            get { return this.primaryValue; }
            set { this.primaryValue = value; }
        }

        public int SecondaryValue
        {
            get { return this.secondaryValue; }
            set { this.secondaryValue = value; }
        }

        public ChainNode Next
        {
            get { return this.next; }
            set { this.next = value; }
        }

        public int Length
        {
            // Counts this node and all that follow it, for example 1 + 1 + 1 = 3 for a three-node
            // chain.
            get { return 1 + ((this.Next == null) ? 0 : this.Next.Length); }
        }

        public void Append(ChainNode value)
        {
            // Only the last link is set, so any nodes already following value come along with it.
            this.Last.Next = value;
        }

        public ChainNode Last
        {
            get
            {
                ChainNode node;
                for (node = this; node.Next != null; node = node.Next) { }
                return node;
            }
        }

        public bool IsSameAs(ChainNode other)
        {
            if (other == null)
            {
                return false;
            }
            return other.PrimaryValue == this.PrimaryValue && other.SecondaryValue == this.SecondaryValue;
        }

        /// <summary>
        /// Counts the links from this node to the first node equal to other. For
        /// (1,0)-&gt;(2,0)-&gt;(3,0) and other (3,0), the result is 2. A miss at depth k returns
        /// int.MinValue + k, so any miss yields a negative value.
        /// </summary>
        public int DistanceTo(ChainNode other)
        {
            if (this.IsSameAs(other))
            {
                return 0;
            }
            if (this.Next != null)
            {
                return 1 + this.Next.DistanceTo(other);
            }
            return int.MinValue;
        }
    }
}
