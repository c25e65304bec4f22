/*
 * Pairs a test status enum value with its display label.
 */
using System;

namespace GALBERIX.ISQM.Domain
{
    public class TestStatus
    {
        public TestStatusEnum Type { get; set; }

        public string Label { get; set; }
    }
}
