using System;
using System.Collections.Generic;

namespace welreTix.netcore.TestOnly
{
    public class MemoryUtil
    {
        /// <summary>
        /// Lazily yields the slices between separators. Text after the last separator is
        /// yielded as the final slice, when position reaches length.
        /// </summary>
        public static IEnumerable<ReadOnlyMemory<char>> ExtractString(ReadOnlyMemory<char> c, char separator)
        {
            int startPosition = 0;
            int length = c.Length;
            int position = 0;

            while (position <= length)
            {
                if (position == length || c.Span[position] == separator)
                {
                    // Slice the source on the left, upto not including the split-character, and store the range
                    int start = startPosition;
                    // Two separators next to each other yield an empty slice.
                    yield return c.Slice(start, position - start);

                    // And move the left bounds to be just after the current split-character 
                    startPosition = position + 1;
                }

                position++;
            }
        }
    }
}
