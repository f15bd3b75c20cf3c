/*
 * Stock count for a point-of-sale number and SKU on a date, with week and year references.
 */
using System;

namespace TelviNix.Model
{
    public class Stock
    {
        public long id { get; set; }
        public string posNumber { get; set; }
        public DateTime dateRef { get; set; }
        public string sku { get; set; }
        public int stockVolume { get; set; }
        public int weekRef { get; set; }
        public int yearRef { get; set; }
    }
}
