/*
 * Pairs an overlay message with a timestamp. It supplies a Comparison-style method that orders
 * containers newest first, with null entries placed before any non-null ones.
 */
using Solrarel.UIDependencies;
using System;

namespace solrarel
{
    public class OverlayMessageContainer
    {
        public DateTime MessageDate { get; set; }
        public IUIOverlayMessage Message { get; set; }

        public static int CompareMessagesByUpdatedDateDescending(OverlayMessageContainer left, OverlayMessageContainer right)
        {
            if (left == null)
            {
                if (right == null)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else if (right == null)
            {
                return 1;
            }

            // The arguments are swapped to get descending order. For example, left at 10:00 and
            // right at 09:00 returns -1, so left sorts first.
            return right.MessageDate.CompareTo(left.MessageDate);
        }
    }
}
