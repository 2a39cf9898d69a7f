using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp.Helpers
{
    /// <summary>
    /// Natural-order comparison by Name. Digit runs compare by numeric value and text runs
    /// case-insensitively, so "Client 2" sorts before "Client 10".
    /// </summary>
    public class ClientComparer : IComparer<Pelrevio.MyPasswordApp.Models.Client>
    {
        /// <summary>
        /// Both names must be non-null, since their Length is read directly.
        /// </summary>
        public int Compare(Models.Client clientA, Models.Client clientB)
        {
            string xStr = clientA.Name;
            string yStr = clientB.Name;

            // Uses the current culture, so the order of text runs can change with the device
            // language.
            System.Globalization.CompareInfo compareInfo = System.Globalization.CompareInfo.GetCompareInfo(System.Globalization.CultureInfo.CurrentCulture.LCID);
            System.Globalization.CompareOptions compareOptions = System.Globalization.CompareOptions.IgnoreCase;

            int xPos = 0;
            int yPos = 0;
            int savedDifference = 0;
            int differenceDifferentiator = 0;
            while (xPos < xStr.Length && yPos < yStr.Length)
            {
                /* check if character is a digit */
                bool xIsDigit = char.IsDigit(xStr[xPos]);
                bool yIsDigit = char.IsDigit(yStr[yPos]);

                /* if one is digit and other not then we're done */
                if (xIsDigit != yIsDigit)
                    return compareInfo.Compare(xStr, xPos, yStr, yPos, compareOptions);

                /* if none are digits then just do string compare */
                if (!xIsDigit && !yIsDigit)
                {
                    /* find all digits of two strings */
                    int xChunkStart = xPos;
                    int yChunkStart = yPos;

                    while (xChunkStart < xStr.Length && !char.IsDigit(xStr[xChunkStart]))
                        xChunkStart++;

                    while (yChunkStart < yStr.Length && !char.IsDigit(yStr[yChunkStart]))
                        yChunkStart++;

                    /* compare two strings, but doing it case insensitively - e.g. "abc" vs "ABC" */
                    int difference = compareInfo.Compare(xStr, xPos, xChunkStart - xPos, yStr, yPos, yChunkStart - yPos, compareOptions);
                    if (difference != 0)
                    {
                        /* to make e.g. "123" to be bigger than "0xxx" and "022x" to be smaller than "21x3" */
                        string xTail = xStr.Substring(xPos, xChunkStart - xPos);
                        string yTail = yStr.Substring(yPos, yChunkStart - yPos);

                        // Appending "1" and "2" shows whether the text difference holds regardless
                        // of what follows. If the sign stays the same it decides the result.
                        // Otherwise the first such difference is kept as a tie-breaker and
                        // comparison continues.
                        if (compareInfo.Compare(xTail + "1", yTail + "2", compareOptions) == compareInfo.Compare(xTail + "2", yTail + "1", compareOptions))
                        {
                            /* swap if "1" < "2" and "2" > "1" and reverse if "1" > "2" and "2" < "1" */
                            return compareInfo.Compare(xStr, xPos, yStr, yPos, compareOptions);
                        }
                        else if (differenceDifferentiator < 1)
                        {
                            //Save the original difference to be returned if both digits are equal to each other
                            savedDifference = difference;
                            differenceDifferentiator = 1;
                        }
                    }

                    xPos = xChunkStart;
                    yPos = yChunkStart;
                    continue;
                }

                /* at this point we know that both characters are digits so we need to collect all of them to an Integer and compare strings as numbers
                /* this works with chuncks of the same width only! idea is to calculate N and make "0" * N + string */
                char zero1 = (char)(xStr[xPos] - char.GetNumericValue(xStr[xPos]));
                char zero2 = (char)(yStr[yPos] - char.GetNumericValue(yStr[yPos]));

                int chunkStart1 = xPos;
                int chunkStart2 = yPos;

                // Leading zeros are skipped, so "007" and "7" have equal numeric value.
                while (chunkStart1 < xStr.Length && xStr[chunkStart1] == zero1)
                    chunkStart1 ++;

                while (chunkStart2 < yStr.Length && yStr[chunkStart2] == zero2)
                    chunkStart2 ++;

                /* this is result of comparision of two first number chunks assuming that N = 0 (e.g. "01" string would be equal to "1") */
                int result = 0;

                /* at this point sub1/sub2 contains substring which starts at first non-zero character in the string to the next non-digit character or end of the string */
                do
                {
                    xIsDigit = chunkStart1 < xStr.Length && char.IsDigit(xStr[chunkStart1]);
                    yIsDigit = chunkStart2 < yStr.Length && char.IsDigit(yStr[chunkStart2]);

                    int digit1Value = xIsDigit ? (int)char.GetNumericValue(xStr[chunkStart1]) : 0;
                    int digit2Value = yIsDigit ? (int)char.GetNumericValue(yStr[chunkStart2]) : 0;

                    // A digit from a different script than the run's first digit ends the run.
                    if (xIsDigit && (ushort)(xStr[chunkStart1] - digit1Value) != zero1)
                        xIsDigit = false;

                    if (yIsDigit && (ushort)(yStr[chunkStart2] - digit2Value) != zero2)
                        yIsDigit = false;

                    if (xIsDigit && yIsDigit)
                    {
                        if (digit1Value != digit2Value && result == 0)
                        {
                            result = digit1Value < digit2Value ? -1 : 1;
                        }
                        chunkStart1 ++;
                        chunkStart2 ++;
                    }
                } while (xIsDigit && yIsDigit);

                // The longer significant run is the larger number: "100" beats "99" even though
                // '1' < '9'.
                if (xIsDigit != yIsDigit)
                {
                    return xIsDigit ? 1 : -1;
                }

                if (result != 0)
                    return result;

                /*
                    now we need to skip W in N * [0] + W and N * [0] + W' where N * [0] is the same for both, but W and W' are different like 05 and 50
                /* we know that they're in same chunk count, but they're not in same overall substring length, so for comparision we need to add zeroes some place to make it equal */
                int length1 = chunkStart1 - xPos;
                int length2 = chunkStart2 - yPos;
                // Values are equal here, so the run with more leading zeros sorts first: "007"
                // before "7".
                if (length1 != length2)
                {
                    return length1 > length2 ? -1 : 1;
                }

                /* if they're in same length then just assume that the one with first non-zero is bigger */
                if (zero1 != zero2 && differenceDifferentiator < 2)
                {
                    savedDifference = compareInfo.Compare(xStr, xPos, 1, yStr, yPos, 1, compareOptions);
                    differenceDifferentiator = 2;
                }
                /* move pointers to the after-number substrings and continue */
                xPos = chunkStart1;
                yPos = chunkStart2;
            }

            /* one of the string reached its end so another one is greater */
            if (xPos < xStr.Length || yPos < yStr.Length)
            {
                return xPos >= xStr.Length ? -1 : 1;
            }
            /* same strings?! will return preference to one with less leading zeroes */
            else if (savedDifference != 0)
            {
                //If the two strings were equal except for case we can return the original saved difference
                return savedDifference;
            }
            return 0;
        }
    }
}
