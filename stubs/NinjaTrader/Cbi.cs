// Stand-in for NinjaTrader 8: orders, executions, instruments, positions and trades, as the strategy uses them.
using System;
using System.Collections.Generic;

namespace NinjaTrader.Cbi
{
    /// <summary>
    /// Only three states exist here; NinjaTrader's OrderState also has states such as Submitted,
    /// Accepted and PartFilled.
    /// </summary>
    public enum OrderState { Working, Filled, Cancelled }

    public enum OrderAction { Buy, Sell, SellShort, BuyToCover }

    public enum OrderType { Market, Limit }

    public enum MarketPosition { Flat, Long, Short }

    public enum ErrorCode { NoError }

    public enum PerformanceUnit { Currency }

    public class Order
    {
        public string Name { get; set; }
        public OrderState OrderState { get; set; }
        public OrderAction OrderAction { get; set; }
        public OrderType OrderType { get; set; }
        public int Quantity { get; set; }
        public double LimitPrice { get; set; }
        public double StopPrice { get; set; }
        public string Oco { get; set; }
        public double AverageFillPrice { get; set; }
        internal int SubmittedBar;

        internal bool IsBuy
        {
            get { return OrderAction == OrderAction.Buy || OrderAction == OrderAction.BuyToCover; }
        }
    }

    public class Execution
    {
        public Order Order { get; set; }
    }

    public class MasterInstrument
    {
        public double PointValue { get; set; }
    }

    public class Instrument
    {
        public string FullName { get; set; }
        public MasterInstrument MasterInstrument { get; set; }
    }

    public class Trade
    {
        public double ProfitCurrency { get; set; }
    }

    public class SystemPerformance
    {
        public List<Trade> AllTrades { get; } = new List<Trade>();
    }

    public class Position
    {
        private int signedQuantity;
        private double averagePrice;
        private double pointValue;

        public MarketPosition MarketPosition
        {
            get { return signedQuantity > 0 ? MarketPosition.Long : signedQuantity < 0 ? MarketPosition.Short : MarketPosition.Flat; }
        }

        public int Quantity
        {
            get { return Math.Abs(signedQuantity); }
        }

        /// <summary>
        /// The unit argument is ignored and the result is always in currency, whereas NinjaTrader
        /// also gives points, ticks or percent for other PerformanceUnit values.
        /// </summary>
        public double GetUnrealizedProfitLoss(PerformanceUnit unit, double price)
        {
            return (price - averagePrice) * signedQuantity * pointValue;
        }

        // Applies a fill; returns the profit of the part that it closes, or null where it closes nothing.
        internal double? Fill(bool buy, int quantity, double price, double instrumentPointValue)
        {
            int change = buy ? quantity : -quantity;
            double? profit = null;
            pointValue = instrumentPointValue;
            if (signedQuantity != 0 && Math.Sign(change) != Math.Sign(signedQuantity))
            {
                profit = (price - averagePrice) * Math.Sign(signedQuantity) * Math.Min(quantity, Quantity) * pointValue;
                if (quantity > Quantity)
                {
                    averagePrice = price;
                }
            }
            else
            {
                averagePrice = (averagePrice * Quantity + price * quantity) / (Quantity + quantity);
            }
            signedQuantity += change;
            return profit;
        }
    }
}
