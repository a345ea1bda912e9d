/*
 * Splits a character buffer at each separator and lazily yields slices of the original memory, so
 * no text is copied.
 */
using System;
using System.Collections.Generic;

namespace welreTix.SupportClasses;

public class MemoryUtil
{
    public static IEnumerable<ReadOnlyMemory<char>> ExtractString(ReadOnlyMemory<char> c, char separator)
    {

        int st = 0;
        int length = c.Length;
        int en;
        for (int pst = 0; pst < length; pst++)
        {
            if (c.Span[pst] == separator || pst == length)
            {
                en = st;
                // Adjacent separators yield empty slices, so "a,,b" gives "a", "", "b".
                yield return c.Slice(en, pst - en);
                st = pst + 1;
            }
        }
        // Yields the text after the last separator, but a trailing separator adds no final empty
        // slice, so "a,b," gives only "a", "b".
        if (st < length)
        {
            en = st;
            yield return c.Slice(en, length - en);
        }
    }
}
