/*
 * Generates a random password from four character sets using RandomNumberGenerator. One character
 * from each required set is inserted at a random position, then characters from randomly chosen
 * sets are added until both the length and the distinct-character count reach the options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Pelrevio.MyPasswordApp.Services
{
    public class PasswordGenerator
    {
        public class PasswordOptions
        {
            public int RequiredLength;
            public int RequiredUniqueChars;
            public bool RequireDigit;
            public bool RequireLowercase;
            public bool RequireNonAlphanumeric;
            public bool RequireUppercase;
        }
        public static string GenerateRandomPassword(PasswordOptions opts = null)
        {
            if (opts == null) opts = new PasswordOptions
            {
                RequiredLength = 16,
                RequiredUniqueChars = 4,
                RequireNonAlphanumeric = true,
                RequireLowercase = true,
                RequireUppercase = true,
                RequireDigit = true
            };

            string[] randomChars = new[] {
            "ABCDEFGHJKLMNOPQRSTUVWXYZ",    // uppercase 
            "abcdefghijkmnopqrstuvwxyz",    // lowercase
            "0123456789",                   // digits
            "!@$?_-"                        // non-alphanumeric
            };
            // GetInt32's upper bound is exclusive, so an insert index falls in 0..Count-1 and
            // never at the end; for an empty list next(0, 0) returns 0.
            Func<int, int, int> next = (min, max) => max > min ? RandomNumberGenerator.GetInt32(min, max) : min;
            List<char> chars = new List<char>();

            if (opts.RequireUppercase)
                chars.Insert(next(0, chars.Count),
                    randomChars[0][next(0, randomChars[0].Length)]);

            if (opts.RequireLowercase)
                chars.Insert(next(0, chars.Count),
                    randomChars[1][next(0, randomChars[1].Length)]);

            if (opts.RequireDigit)
                chars.Insert(next(0, chars.Count),
                    randomChars[2][next(0, randomChars[2].Length)]);

            if (opts.RequireNonAlphanumeric)
                chars.Insert(next(0, chars.Count),
                    randomChars[3][next(0, randomChars[3].Length)]);

            // Both targets must hold to stop: with defaults, four required characters give i = 4,
            // twelve more reach length 16, and the loop goes past 16 while fewer than four
            // distinct characters exist.
            for (int i = chars.Count; i < opts.RequiredLength
                || chars.Distinct().Count() < opts.RequiredUniqueChars; i++)
            {
                // A set is picked first and then a character from it, drawing on all four sets
                // whatever the Require flags say.
                string rcs = randomChars[next(0, randomChars.Length)];
                chars.Insert(next(0, chars.Count),
                    rcs[next(0, rcs.Length)]);
            }

            return new string(chars.ToArray());
        }
    }
}
