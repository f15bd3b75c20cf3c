/*
 * Reply to a synchronization: a success flag, newly assigned inventory space ids, insert and
 * update dates, and error text.
 */
using System;
using System.Collections.Generic;

namespace TelviNix.Model
{
    public class SynchronizationObjectReturn
    {
        public bool result { get; set; }
        public List<int> newInventorySpaceIds { get; set; }
        public List<DateTime> dateIns { get; set; }
        public List<DateTime> dateUpd { get; set; }

        public string errorSync { get; set; }
    }
}
