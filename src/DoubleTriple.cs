/*
 * Immutable value type holding three doubles, which are set once through the constructor and
 * exposed through read-only properties.
 */
using System.Runtime.CompilerServices;

namespace ArtHistoryFlashcards
{
    internal struct DoubleTriple
    {
        /// <summary>
        /// Because the fields are readonly, a copy of the struct cannot change after construction;
        /// default(DoubleTriple) holds three zeros.
        /// </summary>
        private readonly double first;
        private readonly double second;
        private readonly double third;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DoubleTriple(double first, double second, double third)
        {
            this.first = first;
            this.second = second;
            this.third = third;
        }

        /// <summary>
        /// The properties return the stored values unchanged, with no validation or rounding.
        /// </summary>
        public double First
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return first;
            }
        }

        public double Second
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return second;
            }
        }

        public double Third
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return third;
            }
        }
    }
}
