/*
 * A related response reference with its response type and label.
 */
using System;

namespace GALBERIX.ISQM.Domain.UserItemManagement
{
    public class RelatedUserResponse : RelatedItem
    {
        public ResponseTypeEnum Type { get; set; }
        public string TypeLabel { get; set; }
    }
}
