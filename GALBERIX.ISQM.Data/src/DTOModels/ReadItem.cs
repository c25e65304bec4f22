/*
 * Lists an item's id, name and string item type within an evaluation period.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class ReadItem
    {
        public Guid Id { get; set; }
        public Guid EvaluationPeriodId { get; set; }
        public string Name { get; set; }
        public string ItemType { get; set; }
    }
}
