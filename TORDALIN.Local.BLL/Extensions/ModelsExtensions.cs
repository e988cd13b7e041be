/*
 * Provides extension methods on meter and place DTOs. One picks a single meter reading by a
 * lowercase column code. The other turns a place's energy totals and its tariff settings into a
 * bill with cost, feed-in income and savings. Both compute from their arguments alone and share no
 * state.
 */
using TORDALIN.Local.DTO.Place;
using TORDALIN.Local.Models.BLL;

namespace TORDALIN.Local.BLL.Extensions
{
    public static class ModelsExtensions
    {
        public static decimal? GetValue(this BIZ_MeterData o, string columnName)
        {
            // Column codes that are unknown or differently cased fall through the switch and
            // return zero rather than null, while a matching column can still return null.
            decimal? result = decimal.Zero;
            switch (columnName)
            {
                case "dy":
                    result = o.DY;
                    break;
                case "dl":
                    result = o.DL;
                    break;
                case "gl":
                    result = o.GL;
                    break;
                case "ydl":
                    result = o.YDL;
                    break;
                case "kdl":
                    result = o.KDL;
                    break;
                case "pl":
                    result = o.PL;
                    break;
                case "glys":
                    result = o.GLYS;
                    break;
            }
            return result;
        }

        public static PlaceEnergyBillDTO GetPlaceBill(this PlaceOverviewEnergyColumnDTO o, 
            BIZ_Place placeSetting)
        {
            decimal Times = 100;
            var result = new PlaceEnergyBillDTO 
            {
                TimeString = o.TimeString,
                ToGrid = o.ToGrid,
                FromGrid = o.FromGrid,
                Yield = o.Yield,
                SelfUse = o.SelfUse,
                PriceUnit = placeSetting.PriceUnit
            };
            // A missing price or feed-in price is treated as 0, so the amounts built from it come
            // out as zero.
            var price = placeSetting.Price ?? 0;
            var feedInPrice = placeSetting.FeedInPrice ?? 0;
            // Self-use share as a percentage: a yield of 8 and self-use of 6 give 100*6/8 = 75,
            // and a zero yield gives 0 instead of dividing by zero.
            result.SelfUsePercent = o.Yield == decimal.Zero? decimal.Zero : (Times * o.SelfUse) / o.Yield;
            result.Bill = o.FromGrid * price;

            result.Income = o.ToGrid * feedInPrice;
            result.Saving = o.SelfUse * price;
            // Total saving adds the grid purchases avoided through self-use to the income from
            // exported energy.
            result.TotalSaving = result.Saving + result.Income;
            return result;
        }
    }
}
