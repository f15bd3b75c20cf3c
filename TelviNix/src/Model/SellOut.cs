/*
 * One sell-out figure for a point-of-sale number, SKU and date: units sold, decimal money value,
 * and week and year references.
 */
using System;

namespace TelviNix.Model
{
    public class SellOut
    {
        public long id { get; set; }
        public string posNumber { get; set; }
        public DateTime dateRef { get; set; }
        public string sku { get; set; }
        public int sellOutVolume { get; set; }
        public decimal sellOutValue { get; set; }
        public int weekRef { get; set; }
        public int yearRef { get; set; }
    }
}
