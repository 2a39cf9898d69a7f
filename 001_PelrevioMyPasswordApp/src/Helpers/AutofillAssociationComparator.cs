/*
 * Orders autofill associations by TimesUsed from highest to lowest, so a sort with this comparer
 * puts the most-used association first.
 */
using Pelrevio.MyPasswordApp.Models;
using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp.Helpers
{
    public class AutofillAssociationComparator : IComparer<AutofillAssociation>
    {
        public int Compare(AutofillAssociation x, AutofillAssociation y)
        {
            if (x.TimesUsed == y.TimesUsed)
            {
                return 0;
            }

            // A smaller count returns 1, so x with 3 uses sorts after y with 7; neither argument
            // may be null.
            if (x.TimesUsed < y.TimesUsed)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }
}
