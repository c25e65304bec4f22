/*
 * A related test reference with its status type and label.
 */
using System;

namespace GALBERIX.ISQM.Domain.UserItemManagement
{
    public class RelatedUserTest : RelatedItem
    {
        public UserTestStatusEnum Type { get; set; }
        public string TypeLabel { get; set; }
    }
}
