/*
 * Presents an enumerator of base-type items as an enumerator of a derived type by forwarding
 * MoveNext, Reset and Dispose to the wrapped enumerator and casting the current item each time it
 * is read.
 */
using System.Collections;
using System.Collections.Generic;

namespace Synotec.Common.Utils
{
    public class DescendantEnumerator<TTo, TFrom> : IEnumerator<TTo> where TTo : TFrom
    {
        public IEnumerator<TFrom> BaseEnumerator;

        public DescendantEnumerator(IEnumerator<TFrom> baseEnumerator)
        {
            BaseEnumerator = baseEnumerator;
        }

        public void Dispose()
        {
            BaseEnumerator.Dispose();
        }

        object IEnumerator.Current
        {
            get
            {
                return BaseEnumerator.Current;
            }
        }

        public bool MoveNext()
        {
            return BaseEnumerator.MoveNext();
        }

        public void Reset()
        {
            BaseEnumerator.Reset();
        }

        public TTo Current
        {
            get
            {
                // Casting through object means an item that is not actually a TTo throws
                // InvalidCastException here, when it is read, rather than during MoveNext.
                return (TTo)(object)BaseEnumerator.Current;
            }
        }
    }
}
