/*
 * Orders playlist items by title for sorting, and places null items after all non-null ones.
 */
using System;
using System.Collections.Generic;
using Syrarel.SyncClient.Common.SyncService;

namespace Syrarel.SyncClient.Common
{
    public class FeedItemComparer : IComparer<PlaylistItem>
    {
        #region IComparer<PlaylistItem> Members

        public int Compare(PlaylistItem x, PlaylistItem y)
        {
            if (x == null && y == null)
                return 0;
            else if (x == null)
                return 1;
            else if (y == null)
                return -1;
            // String.Compare here is culture-sensitive and case-aware, and a null Title sorts
            // before any non-null title.
            return String.Compare(x.Title, y.Title);
        }

        #endregion
    }
}
