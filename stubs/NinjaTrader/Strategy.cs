// Stand-in for NinjaTrader 8: the Strategy base class and the host's part of running one.
// The host sets the state, adds bars, fills the orders that work on them, keeps the position and the trades,
// and prints to standard output as the Output window would.
using System;
using System.Collections.Generic;
using System.Linq;
using NinjaTrader.Cbi;
using NinjaTrader.Data;

namespace NinjaTrader.NinjaScript.Strategies
{
    public abstract class Strategy
    {
        // The session start of CME futures: a fixed setting of this stand-in.
        private static readonly TimeSpan SessionStartTime = new TimeSpan(17, 0, 0);

        private readonly List<Order> workingOrders = new List<Order>();
        private int executionCount;

        public string Name { get; set; }
        public Calculate Calculate { get; set; }
        public int EntriesPerDirection { get; set; }
        public bool IsUnmanaged { get; set; }
        public RealtimeErrorHandling RealtimeErrorHandling { get; set; }
        public State State { get; private set; }
        public Instrument Instrument { get; set; }
        public Bars Bars { get; } = new Bars();
        public int CurrentBar { get; private set; } = -1;
        public Series<DateTime> Time { get; } = new Series<DateTime>();
        public Series<double> Open { get; } = new Series<double>();
        public Series<double> Close { get; } = new Series<double>();
        public Position Position { get; } = new Position();
        public SystemPerformance SystemPerformance { get; } = new SystemPerformance();

        public void SetState(State state)
        {
            State = state;
            OnStateChange();
        }

        /// <summary>
        /// High and low are used only to test limit fills and are not kept as series, unlike
        /// NinjaTrader's High and Low.
        /// </summary>
        public void AddBar(DateTime time, double open, double high, double low, double close)
        {
            DateTime sessionStart = time.Date + SessionStartTime;
            if (time < sessionStart)
            {
                sessionStart = sessionStart.AddDays(-1);
            }
            Bars.IsFirstBarOfSession = CurrentBar < 0 || Time[0] < sessionStart;
            Time.Add(time);
            Open.Add(open);
            Close.Add(close);
            CurrentBar++;

            // Market orders first, at the open; then limit orders that the bar reaches, at their price.
            foreach (Order order in workingOrders.OrderBy(o => o.OrderType).ToArray())
            {
                if (order.OrderState != OrderState.Working || order.SubmittedBar == CurrentBar)
                {
                    continue;
                }
                if (order.OrderType == OrderType.Market)
                {
                    Fill(order, open);
                }
                else if (order.IsBuy ? low <= order.LimitPrice : high >= order.LimitPrice)
                {
                    Fill(order, order.LimitPrice);
                }
            }
            OnBarUpdate();
        }

        public Order SubmitOrderUnmanaged(int selectedBarsInProgress, OrderAction orderAction, OrderType orderType, int quantity, double limitPrice, double stopPrice, string oco, string signalName)
        {
            Order order = new Order
            {
                Name = signalName,
                OrderState = OrderState.Working,
                OrderAction = orderAction,
                OrderType = orderType,
                Quantity = quantity,
                LimitPrice = limitPrice,
                StopPrice = stopPrice,
                Oco = oco,
                SubmittedBar = CurrentBar
            };
            workingOrders.Add(order);
            return order;
        }

        private void Fill(Order order, double price)
        {
            order.OrderState = OrderState.Filled;
            order.AverageFillPrice = price;
            workingOrders.Remove(order);
            foreach (Order other in workingOrders.ToArray())
            {
                if (!string.IsNullOrEmpty(order.Oco) && other.Oco == order.Oco)
                {
                    other.OrderState = OrderState.Cancelled;
                    workingOrders.Remove(other);
                }
            }

            double? profit = Position.Fill(order.IsBuy, order.Quantity, price, Instrument.MasterInstrument.PointValue);
            if (profit.HasValue)
            {
                SystemPerformance.AllTrades.Add(new Trade { ProfitCurrency = profit.Value });
            }
            Print(string.Format("{0} Fill {1} {2} {3} @ {4}", Time[0], order.Name, order.OrderAction, order.Quantity, price));

            string executionId = (++executionCount).ToString();
            // OnOrderUpdate is called only at the fill, so an OCO partner cancelled above gets no
            // update; NinjaTrader also calls it as an order is submitted, accepted, working or
            // cancelled.
            OnOrderUpdate(order, order.LimitPrice, order.StopPrice, order.Quantity, order.Quantity, price, order.OrderState, Time[0], ErrorCode.NoError, "");
            OnExecutionUpdate(new Execution { Order = order }, executionId, price, order.Quantity, Position.MarketPosition, executionId, Time[0]);
        }

        public void Print(object value)
        {
            Console.WriteLine(value);
        }

        protected virtual void OnStateChange()
        {
        }

        protected virtual void OnBarUpdate()
        {
        }

        protected virtual void OnOrderUpdate(Order order, double limitPrice, double stopPrice, int quantity, int filled, double averageFillPrice, OrderState orderState, DateTime time, ErrorCode error, string comment)
        {
        }

        protected virtual void OnExecutionUpdate(Execution execution, string executionId, double price, int quantity, MarketPosition marketPosition, string orderId, DateTime time)
        {
        }
    }
}
