using System;

namespace TALBETRA
{
    /// <summary>
    /// A pair whose items are fixed at construction, since both setters are private. Inside
    /// TALBETRA, unqualified Tuple means this class rather than System.Tuple.
    /// </summary>
    public class Tuple<A, B>
    {
        A item1;
        /// <summary>
        /// Gets the first element in the tuple
        /// </summary>
        public A Item1 {
            get { return item1; }
            private set { item1 = value; }
        }
        B item2;
        /// <summary>
        /// Gets the second element in the tuple
        /// </summary>
        public B Item2
        {
            get { return item2; }
            private set { item2 = value; }
        }

        /// <summary>
        /// Constructs a new tuple with the given arguments
        /// </summary>
        public Tuple(A item1, B item2)
        {
            Item1 = item1;
            Item2 = item2;
        }
    }
}
