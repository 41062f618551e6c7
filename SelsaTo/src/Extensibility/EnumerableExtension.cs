/*
 * Filters a sequence down to the items that cast to a given reference type, keeping their order
 * and dropping items that fail the cast, nulls included.
 */
using System.Collections.Generic;

namespace SelsaTo.Extensibility
{
    public static class EnumerableExtension
    {
        public static List<Out> SelectByType<Out, In>(IEnumerable<In> list) where Out : class, In
        {
            List<Out> result = new List<Out>();

            foreach (In aObject in list)
            {
                Out aOut = aObject as Out;
                if (aOut != null)
                    result.Add(aOut);
            }

            return result;
        }
    }
}
