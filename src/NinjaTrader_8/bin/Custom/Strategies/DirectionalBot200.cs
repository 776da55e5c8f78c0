/*
 * Trades one instrument with market orders driven by a CSV of per-date rows that hold a quantity,
 * a point offset and a loss limit. The file is parsed into a date-keyed dictionary when the
 * strategy goes historical, and again one minute after the watcher's last write event; the
 * dictionary is swapped under csvLock because the timer runs on another thread. On each bar,
 * OnBarUpdate maps the bar to a trading date and applies a session loss cutoff fed by
 * OnExecutionUpdate. It then flattens outside the enabled time windows and enters when the close
 * moves past the window's first open and a row exists. OnOrderUpdate adds an optional profit
 * target after an entry fills.
 */
#region Using declarations
using System;
using System.ComponentModel.DataAnnotations;
using System.Drawing.Drawing2D;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using System.Collections.Generic;
using NinjaTrader.Cbi;
using NinjaTrader.Gui;
using NinjaTrader.NinjaScript;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript.Indicators;
using NinjaTrader.Gui.Tools;
#endregion

//This namespace holds Strategies in this folder and is required. Do not change it. 
namespace NinjaTrader.NinjaScript.Strategies
{
    public class DirectionalBot200 : Strategy
    {
        /// <summary>
        /// Maps a trading date at midnight to its CSV row. Each reload replaces the dictionary as a
        /// whole, and both the replacement and every lookup happen under csvLock.
        /// </summary>
        private Dictionary<DateTime, CsvSignal> csvSignals = new Dictionary<DateTime, CsvSignal>();

        /// <summary>
        /// Guards csvSignals between the bar thread and the debounce timer's thread-pool callback.
        /// </summary>
        private readonly object csvLock = new object();


        private FileSystemWatcher fileWatcher;
        /// <summary>
        /// Recreated on every file change event; null until the first change arrives.
        /// </summary>
        private System.Timers.Timer debounceTimer;
        /// <summary>
        /// Entry orders are given these names, and OnOrderUpdate matches filled orders against them
        /// by name to attach the profit target.
        /// </summary>
        string entryLongSignalName = "long1";
        string entryShortSignalName = "short1";

        private int exitBar;
        private double cumulativePnL;
        private DateTime sessionStart;
        /// <summary>
        /// Set by the loss cutoff. While it is true, OnBarUpdate returns right after the cutoff
        /// step, until the first bar of the next session clears it.
        /// </summary>
        private bool tradingBlocked;
        /// <summary>
        /// Closed-trade profit in account currency since the session began. OnExecutionUpdate adds
        /// to it each time an exit leaves the position flat.
        /// </summary>
        private double sessionRealizedPnL;

        string longStop = "longStop";
        /// <summary>
        /// Open of the first bar inside the current time window. A value of 0 means there is no
        /// anchor yet. It is reset to 0 on every bar outside all windows and at each session start.
        /// </summary>
        private double FirstBarOpenPrice;


        string LongTarget = "LongTarget";
        string shortStop = "shortStop";
        string shortTarget = "shortTarget";
        private int numberOfStopLossTicks;

        /// <summary>
        /// Row for the current bar's trading date, looked up again on every bar; null when that
        /// date has no row.
        /// </summary>
        private CsvSignal csvSignalRow;


        [NinjaScriptProperty]
        [Display(Name = "Trade Mode", Order = 6, GroupName = "Trade Settings")]
        public TradeDirections TradeMode { get; set; }



        [NinjaScriptProperty]
        [Display(Name = "Version", Order = 0, GroupName = "System Settings")]
        public string Version { get; } = "800.0.0";

        /// <summary>
        /// Each line is expected as date, qty, points and loss limit, separated by commas; see
        /// GetCsvSignals for the parsing rules.
        /// </summary>
        [NinjaScriptProperty]
        [Display(Name = "CSV File Path", Order = 0, GroupName = "Trade Settings")]
        public string CsvFilePath { get; set; } = @"C:\working\Taltevel\UserInput.csv";


        [NinjaScriptProperty]
        [Display(Name = "UseWindow1", Order = 1, GroupName = "Parameters")]
        public bool UseWindow1 { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "StartTime1", Order = 2, GroupName = "Parameters")]
        public TimeSpan StartTime1 { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "EndTime1", Order = 3, GroupName = "Parameters")]
        public TimeSpan EndTime1 { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "UseWindow2", Order = 4, GroupName = "Parameters")]
        public bool UseWindow2 { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "StartTime2", Order = 5, GroupName = "Parameters")]
        public TimeSpan StartTime2 { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "EndTime2", Order = 6, GroupName = "Parameters")]
        public TimeSpan EndTime2 { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "UseWindow3", Order = 7, GroupName = "Parameters")]
        public bool UseWindow3 { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "StartTime3", Order = 8, GroupName = "Parameters")]
        public TimeSpan StartTime3 { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "EndTime3", Order = 9, GroupName = "Parameters")]
        public TimeSpan EndTime3 { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "UseWindow4", Order = 10, GroupName = "Parameters")]
        public bool UseWindow4 { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "StartTime4", Order = 11, GroupName = "Parameters")]
        public TimeSpan StartTime4 { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "EndTime4", Order = 12, GroupName = "Parameters")]
        public TimeSpan EndTime4 { get; set; }

        [NinjaScriptProperty]
        [Display(Name = "UseWindow5", Order = 13, GroupName = "Parameters")]
        public bool UseWindow5 { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "StartTime5", Order = 14, GroupName = "Parameters")]
        public TimeSpan StartTime5 { get; set; }
        [NinjaScriptProperty]
        [Display(Name = "EndTime5", Order = 15, GroupName = "Parameters")]
        public TimeSpan EndTime5 { get; set; }




        /// <summary>
        /// Bars stamped at or after this time of day use the next calendar date's CSV row.
        /// </summary>
        [NinjaScriptProperty]
        [Display(Name = " Market Open Time", Order = 1, GroupName = "Trade settings")]
        public TimeSpan MarketOpenTime { get; set; } = TimeSpan.Parse("17:00:00");


        /// <summary>
        /// When true, LongQuantityPerTrade replaces the CSV quantity for long entries.
        /// </summary>
        [NinjaScriptProperty]
        [Display(Name = "Override Long", Order = 2, GroupName = "Trade Settings")]
        public bool EnableLongQuantityPerTrade { get; set; } = true;

        [NinjaScriptProperty]
        [Display(Name = "Override Long Qty", Order = 3, GroupName = "Trade Settings")]
        public int LongQuantityPerTrade { get; set; } = 1;

        [NinjaScriptProperty]
        [Display(Name = "Override Short", Order = 4, GroupName = "Trade Settings")]
        public bool EnableShortQuantityPerTrade { get; set; } = true;

        [NinjaScriptProperty]
        [Display(Name = "Override Short Qty", Order = 5, GroupName = "Trade Settings")]
        public int ShortQuantityPerTrade { get; set; } = 1;


        private Cbi.Order exitShortStopOrder = null;
        private Cbi.Order exitLongStopOrder = null;
        private Cbi.Order enterShortStopOrder = null;
        private Cbi.Order enterLongOrder = null;
        private Cbi.Order closeShortStopOrder = null;
        private Cbi.Order closeLongStopOrder = null;
        private Cbi.Order profitTargetOrder = null;

        

        private Cbi.Order enterShortOrder = null;
        private Cbi.Order stopOrder = null;
        private Cbi.Order targetOrder = null;
       
        /// <summary>
        /// OCO id created fresh on each entry fill. CloseAllPositions also attaches it to its
        /// market orders.
        /// </summary>
        private string Oco;
       
        


        [NinjaScriptProperty]
        [Range(0, int.MaxValue)]
        [Display(Name = "No TradeBars AfterExit", Order = 19, GroupName = "Parameters")]
        public int noTradeBarsAfterExit { get; set; }


        /// <summary>
        /// Target in account currency per contract, converted to points by dividing by the
        /// instrument's point value; for example, 10 with a point value of 50 gives 0.2 points.
        /// </summary>
        [NinjaScriptProperty]
        [Range(1, int.MaxValue)]
        [Display(Name = "Profit Target Currency", Order = 1, GroupName = "Risk")]
        public double PrtofitTargetPrice
        { get; set; } = 10;


        [NinjaScriptProperty]
        [Display(Name = "Enable Profit Target", Order = 2, GroupName = "Risk")]
        public bool EnableProfitTarget
        { get; set; } = false;


        [NinjaScriptProperty]
        [Display(Name = "Use Max Daily Loss From Csv", Order = 9, GroupName = "Risk")]
        public bool UseMaxDailyLossFromCsv
        { get; set; } = true;

        /// <summary>
        /// Session threshold compared against realized plus open profit, so it is expected to be
        /// negative. A row with a nonzero StopLoss overwrites this property, and that value then
        /// stays in place on later bars and days until another row replaces it.
        /// </summary>
        [NinjaScriptProperty]
        [Display(Name = "Max Daily Loss", Order = 3, GroupName = "Risk")]
        public double MaxDailyLoss
        { get; set; } = -500;

        [NinjaScriptProperty]
        [Display(Name = "Use Daily Loss", Order = 4, GroupName = "Risk")]
        public bool useDailyLoss
        { get; set; } = true;


        [NinjaScriptProperty]
        [Display(Name = "Market Close Time", Order = 5, GroupName = "Risk")]
        public TimeSpan MarketCloseTime { get; set; } = TimeSpan.Parse("16:00:00");


        [NinjaScriptProperty]
        [Display(Name = "Use Long Direction Points for Enter", Order = 6, GroupName = "Risk")]
        public bool useLongDirectionPointsForEnter
        { get; set; } = true;

        /// <summary>
        /// Points by which the close must exceed the window's first open before a long signal. A
        /// row's BiosPoints can overwrite it, and the new value then persists.
        /// </summary>
        [Display(Name = "Long Direction Points", Order = 7, GroupName = "Risk")]
        public double LongDirectionPoints
        { get; set; } = 2;

        [NinjaScriptProperty]
        [Display(Name = "Use Short Direction Points for Enter", Order = 8, GroupName = "Risk")]
        public bool useShortDirectionPointsForEnter
        { get; set; } = true;

        [NinjaScriptProperty]
        [Display(Name = "Use Bios Points From CSV", Order = 9, GroupName = "Risk")]
        public bool useBiosPointsFromCSV
        { get; set; } = true;

        [Display(Name = "Short Direction Points", Order = 9, GroupName = "Risk")]
        public double ShortDirectionPoints
        { get; set; } = 2;




        /// <summary>
        /// Reacts only to fills of the two entry orders. For each fill it creates a fresh OCO id
        /// and, if enabled, places a limit target for the filled quantity at the fill price plus or
        /// minus the target converted to points. For example, a long fill at 4500.00 with a target
        /// of 10 and a point value of 50 puts a sell limit at 4500.20. The stored entry handle is
        /// cleared either way.
        /// </summary>
        protected override void OnOrderUpdate(Cbi.Order order, double limitPrice, double stopPrice, int quantity, int filled, double averageFillPrice, Cbi.OrderState orderState, DateTime time, ErrorCode error, string comment)
        {
            if (order == null)
            { return; }


            if (order.OrderState == Cbi.OrderState.Filled)
            {
                if (order.Name == entryLongSignalName)
                {

                    Oco = "Long" + Guid.NewGuid().ToString();
                    double targetPrice = order.AverageFillPrice + (PrtofitTargetPrice / Instrument.MasterInstrument.PointValue);

                    if (EnableProfitTarget == true)

                        targetOrder = SubmitOrderUnmanaged(0, OrderAction.Sell, OrderType.Limit, filled, targetPrice, 0, Oco, LongTarget);
                    enterLongOrder = null;

                }
                else if (order.Name == entryShortSignalName)
                {

                    Oco = "short" + Guid.NewGuid().ToString();
                    double targetPrice = order.AverageFillPrice - (PrtofitTargetPrice / Instrument.MasterInstrument.PointValue);

                    if (EnableProfitTarget == true)

                        targetOrder = SubmitOrderUnmanaged(0, OrderAction.BuyToCover, OrderType.Limit, filled, targetPrice, 0, Oco, shortTarget);
                    enterShortOrder = null;

                }

            }
        }


        /// <summary>
        /// One parsed CSV row. In Csv trade mode the sign of qty picks the direction, positive for
        /// long and negative for short, while 99 permits either side at the fixed per-trade
        /// quantity. StopLoss feeds the loss cutoff and BiosPoints feeds the entry offsets.
        /// </summary>
        public class CsvSignal
        {
            public int qty { get; set; }
            public double StopLoss { get; set; }
            public double BiosPoints { get; set; }
        }

        /// <summary>
        /// Sets defaults, starts the file watcher once data is loaded, and loads the CSV on
        /// entering the historical state. Any exception in these steps is printed rather than
        /// rethrown.
        /// </summary>
        protected override void OnStateChange()
        {

            try
            {
                if (State == State.SetDefaults)
                {



                    Name = "DirectionalBot200";
   


                    // IgnoreAllErrors keeps the strategy running after realtime order errors
                    // instead of stopping it.
                    RealtimeErrorHandling = RealtimeErrorHandling.IgnoreAllErrors;

                    Calculate = Calculate.OnBarClose;

                    EntriesPerDirection = 6;
              
                    // Unmanaged mode, so entries, targets and exits are all placed explicitly with
                    // SubmitOrderUnmanaged.
                    IsUnmanaged = true;

                    UseWindow1 = true;
                    StartTime1 = new TimeSpan(17, 30, 0);
                    // An end time earlier than the start makes this an overnight window: InWindow
                    // covers 17:30 through midnight and midnight through 15:30, so 16:00 falls
                    // outside it.
                    EndTime1 = new TimeSpan(15, 30, 0);

                    UseWindow2 = true;
                    StartTime2 = new TimeSpan(13, 0, 0);
                    EndTime2 = new TimeSpan(13, 30, 0);

                    UseWindow3 = true;
                    StartTime3 = new TimeSpan(13, 30, 0);
                    EndTime3 = new TimeSpan(14, 0, 0);

                    UseWindow4 = true;
                    StartTime4 = new TimeSpan(14, 30, 0);
                    EndTime4 = new TimeSpan(15, 30, 0);

                    UseWindow5 = true;
                    StartTime5 = new TimeSpan(15, 45, 0);
                    EndTime5 = new TimeSpan(16, 0, 0);



                }
                else if (State == State.DataLoaded)
                {
                    // Watching from DataLoaded means any write after this point schedules a
                    // reload; the initial load happens in the Historical branch below.
                    SetupFileWatcher();
                }
                else if (State == State.Historical)
                {


                    Print($" {Instrument.FullName}  CsvFilePath " + CsvFilePath);

    

                    // With no path or no file, csvSignals stays empty, so no bar finds a row and
                    // no entries are made.
                    if (!string.IsNullOrEmpty(CsvFilePath) && File.Exists(CsvFilePath))
                    {
                        Print($" {Instrument.FullName}  CsvFilePath " + CsvFilePath);

                        lock (csvLock)
                        {
                            csvSignals = GetCsvSignals();

                            foreach (var item in csvSignals)
                            {
                                Print(string.Format(" {0} date: {1}, Signal: {2},  BiosPoints {3}  StopLoss {4}", Instrument.FullName, item.Key, item.Value.qty, item.Value.BiosPoints, item.Value.StopLoss));
                            }

                        }
                    }




                }
            
            }
            catch (Exception e)
            {
                
                Print($"error {e}");
            }


        }




        /// <summary>
        /// Reads the whole file into a new dictionary. A line is kept only if it has at least four
        /// comma-separated fields and all four parse; extra fields are ignored. Other lines, such
        /// as a header whose first field is not a date, are skipped silently. Dates parse with the
        /// current culture and numbers with the invariant culture. A repeated date keeps its last
        /// line. Because lookups use midnight dates, only rows without a time of day can ever
        /// match. I/O errors propagate to the caller.
        /// </summary>
        private Dictionary<DateTime, CsvSignal> GetCsvSignals()
        {


        var csvSignals = new Dictionary<DateTime, CsvSignal>();
            var ci = System.Globalization.CultureInfo.InvariantCulture;

            // FileShare.ReadWrite lets the read succeed while another program still has the file
            // open for writing.
            using (FileStream fs = new FileStream(CsvFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(fs))
            {
                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    if (string.IsNullOrWhiteSpace(line)) continue;

                    string[] parts = line.Split(',');
                    if (parts.Length >= 4 &&
                        DateTime.TryParse(parts[0], out DateTime date) &&
                        int.TryParse(parts[1], System.Globalization.NumberStyles.Integer, ci, out int qty) &&
                        double.TryParse(parts[2], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, ci, out double BiosPoints) &&
                        double.TryParse(parts[3], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, ci, out double StopLoss))


                        csvSignals[date] = new CsvSignal { qty = qty,  StopLoss = StopLoss , BiosPoints = BiosPoints };
                }
            }
            return csvSignals;
        }

        #region Watchers

        /// <summary>
        /// Watches only last-write changes to the single file named by CsvFilePath. An exception
        /// during setup is printed rather than thrown.
        /// </summary>
        private void SetupFileWatcher()
        {

            try
            {

                Print(Instrument.FullName + " File watcher starting for " + CsvFilePath);

                string directory = Path.GetDirectoryName(CsvFilePath);
                string fileName = Path.GetFileName(CsvFilePath);

                fileWatcher = new FileSystemWatcher
                {
                    Path = directory,
                    Filter = fileName,
                    NotifyFilter = NotifyFilters.LastWrite
                };

                fileWatcher.Changed += OnFileChanged;
                fileWatcher.EnableRaisingEvents = true;

                Print(Instrument.FullName + " File watcher started for " + CsvFilePath);
            }
            catch (Exception e)
            {
                Print($"Error setting up file watcher: {e}");
            }

        }

        /// <summary>
        /// Runs on a thread-pool thread when the debounce period ends. GetCsvSignals completes
        /// before the assignment, so if reading fails the previous dictionary stays in place and
        /// only the error is printed.
        /// </summary>
        private void DebounceTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {

                Print($"{Instrument.FullName} File time updated at {DateTime.Now}:");

                lock (csvLock)
                {
                    csvSignals = GetCsvSignals();

                    Print($"{Instrument.FullName} File updated at {DateTime.Now}: ==========================================================================");

                    foreach (var item in csvSignals)
                    {
                        
                        Print($"{Instrument.FullName} date: {item.Key}, Signal: {item.Value}");
                    }
                }
            }
            catch (Exception te)
            {
                Print($"Error {te}");
            }
         
        }

        /// <summary>
        /// Each change event stops and disposes any pending timer, then starts a new 60-second
        /// timer. A burst of write events therefore produces a single reload one minute after the
        /// last event.
        /// </summary>
        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                if (debounceTimer != null)
                {
                    debounceTimer.Stop();
                    debounceTimer.Dispose();
                }

                debounceTimer = new System.Timers.Timer(60000); // 1 minute
                debounceTimer.Elapsed += DebounceTimerElapsed;
                // One-shot: the timer fires once and is not restarted unless another change event
                // arrives.
                debounceTimer.AutoReset = false;
                debounceTimer.Start();
            }
            catch (Exception oc)
            {
                Print($"Error {oc}");
            }

          
        }

        #endregion

        /// <summary>
        /// Tests the bar's time of day against an inclusive range. When start is before end, the
        /// range lies within one day; otherwise it wraps past midnight. If start equals end, the
        /// else branch accepts every time, so such a window is always open.
        /// </summary>
        private bool InWindow(TimeSpan start, TimeSpan end)
        {
            TimeSpan currentTime = Time[0].TimeOfDay;
            if (start < end)
                return currentTime >= start && currentTime <= end;
            else
                return currentTime >= start || currentTime <= end;
        }

        /// <summary>
        /// True when any enabled window contains the current bar; disabled windows are ignored even
        /// if their times cover the bar.
        /// </summary>
        private bool IsInActiveWindow()
        {
            return
                (UseWindow1 && InWindow(StartTime1, EndTime1)) ||
                (UseWindow2 && InWindow(StartTime2, EndTime2)) ||
                (UseWindow3 && InWindow(StartTime3, EndTime3)) ||
                (UseWindow4 && InWindow(StartTime4, EndTime4)) ||
                (UseWindow5 && InWindow(StartTime5, EndTime5));
        }


        /// <summary>
        /// Sends a market order for the full position size in the opposite direction and does
        /// nothing when flat. Both orders carry the current Oco string, which is the same id given
        /// to the latest profit target.
        /// </summary>
        protected void CloseAllPositions()
        {
            if (Position.MarketPosition == MarketPosition.Long)
            {
                SubmitOrderUnmanaged(0,OrderAction.Sell, OrderType.Market, Position.Quantity,0,0, Oco, "CloseExitLong");
            }

            if (Position.MarketPosition == MarketPosition.Short)
            {

                SubmitOrderUnmanaged(0, OrderAction.BuyToCover, OrderType.Market, Position.Quantity, 0, 0, Oco, "CloseExitShort");

            }

        }

        /// <summary>
        /// When a filled sell or buy-to-cover leaves the position flat, records the bar and adds
        /// the profit of the most recent trade in SystemPerformance. Exits that leave part of the
        /// position open add nothing until the final fill.
        /// </summary>
        protected override void OnExecutionUpdate(Cbi.Execution execution, string executionId, double price, int quantity, Cbi.MarketPosition marketPosition, string orderId, DateTime time)
        {

            
         

            if (execution.Order != null)
                if (execution.Order.OrderState == Cbi.OrderState.Filled)
                {
                    if (execution.Order.OrderAction == Cbi.OrderAction.Sell || execution.Order.OrderAction == Cbi.OrderAction.BuyToCover)
                    {


                        if (Position.MarketPosition == MarketPosition.Flat)
                        {
                            exitBar = CurrentBar;

                            // Guards the last-index access when no trades are recorded yet.
                            if (SystemPerformance.AllTrades.Count > 0)
                            {
                                var lastTrade = SystemPerformance.AllTrades[SystemPerformance.AllTrades.Count - 1];
                                sessionRealizedPnL += lastTrade.ProfitCurrency;
                                Print($"{time} sessionRealizedPnL {sessionRealizedPnL} lastTrade.ProfitCurrency {lastTrade.ProfitCurrency}");

                            }
                        }

                    }


                }

        }

      

        /// <summary>
        /// Submits a long market entry on a bullish bar. In Csv mode the row needs a qty of at
        /// least 1, which includes 99; in Both or LongOnly mode the sign is not checked, and in
        /// ShortOnly mode no long is entered. For sizing, 99 always uses LongQuantityPerTrade;
        /// otherwise the override is used when enabled, else the absolute value of Qty, so qty 3
        /// with the override off buys 3.
        /// </summary>
        private void EnterLong(bool bullish, bool tradingAllowed , int Qty )
        {

            if (tradingAllowed == true && bullish == true)

                if ((TradeMode == TradeDirections.Csv && (Qty >= 1 || Qty == 99)) || (TradeMode == TradeDirections.Both || TradeMode == TradeDirections.LongOnly))
                {



                    Print(Time[0] + " " + Instrument.FullName + " 3" + " EnterLong");
                    int quantity = Math.Abs(EnableLongQuantityPerTrade ? LongQuantityPerTrade : Qty);

                    if (Qty == 99)
                    {
                        enterLongOrder = SubmitOrderUnmanaged(0, OrderAction.Buy, OrderType.Market, LongQuantityPerTrade, 0, 0, "", entryLongSignalName);
                    }
                    else if (TradeMode == TradeDirections.Csv)
                    {

                       

                        Print(" " + Time[0] + " " + Instrument.FullName + " 4" + " Entering long with Qty " + Qty);
                        enterLongOrder = SubmitOrderUnmanaged(0, OrderAction.Buy, OrderType.Market, quantity, 0, 0, "", entryLongSignalName);
                    }
                    else
                    {
                        Print(" " + Time[0] + " " + Instrument.FullName + " " + "Entering long with QuantityPerTrade " + EnableLongQuantityPerTrade);
                        enterLongOrder = SubmitOrderUnmanaged(0, OrderAction.Buy, OrderType.Market, quantity, 0, 0, "", entryLongSignalName);
                    }

                   



                }

        }



        /// <summary>
        /// Mirrors EnterLong. In Csv mode the row needs a qty of -1 or less, or 99, and LongOnly
        /// mode never shorts. The size drops the sign, so -2 with the override off sells short 2.
        /// The two branches after the 99 case submit identical orders.
        /// </summary>
        private void EnterShort(bool bearish, bool tradingAllowed, int Qty)
        {
            if (tradingAllowed == true && bearish == true)

                if ((TradeMode == TradeDirections.Csv && (Qty <= -1 || Qty == 99))  || (TradeMode == TradeDirections.Both || TradeMode == TradeDirections.ShortOnly))
                {

                    Print(Time[0] + " " + Instrument.FullName + " EnterShort");
                    int quantity = Math.Abs(EnableShortQuantityPerTrade ? ShortQuantityPerTrade : Qty);
                    if (Qty == 99)
                    {
                        enterShortOrder = SubmitOrderUnmanaged(0, OrderAction.SellShort, OrderType.Market, ShortQuantityPerTrade, 0, 0, "", entryShortSignalName);
                    }
                    else if (TradeMode == TradeDirections.Csv)
                    {
                        enterShortOrder = SubmitOrderUnmanaged(0, OrderAction.SellShort, OrderType.Market, quantity, 0, 0, "", entryShortSignalName);
                    }
                    else
                    {
                        enterShortOrder = SubmitOrderUnmanaged(0, OrderAction.SellShort, OrderType.Market, quantity, 0, 0, "", entryShortSignalName);
                    }






                }

        }



        /// <summary>
        /// Runs a fixed sequence on each bar: session reset, trading-date lookup, loss cutoff,
        /// window exit, window anchor, then entry. The cutoff runs before the window checks, so
        /// losses are enforced outside trading windows too. An exception is printed, and the rest
        /// of that bar is skipped.
        /// </summary>
        protected override void OnBarUpdate()
        {
            


            try
            {

            

                // The first ten bars are skipped entirely, including the session reset.
                if (CurrentBar < 10)
                    return;


                // Clears all per-session state, including the block set by the loss cutoff.
                if (Bars.IsFirstBarOfSession)
                {
                    
                    
                    cumulativePnL = 0;
                    FirstBarOpenPrice = 0;
                    exitBar = 0;
                    sessionRealizedPnL = 0;
                    tradingBlocked = false;



                    Print($"{Time[0]} {Instrument.FullName} New session started: {sessionStart}");

                    csvSignalRow = null;

                }


                bool foundCsvSignal;
                // Bars at or after MarketOpenTime belong to the next day's row. With the default
                // 17:00, a bar stamped Monday 18:00 uses Tuesday's row, and so does Tuesday 09:00.
                DateTime barDate = Time[0].Date;
                if (Time[0].TimeOfDay >= MarketOpenTime)
                {
                    barDate = barDate.AddDays(1);
                }


                lock (csvLock)
                {

                    // On a miss, TryGetValue sets csvSignalRow to null, so the row is read below
                    // only when foundCsvSignal is true.
                    foundCsvSignal = csvSignals.TryGetValue(barDate, out csvSignalRow);


                }



                // --- Daily Loss Cutoff ---
                if (!tradingBlocked && useDailyLoss)
                {
                    // Calculate cumulative P&L for the session
                    double unrealizedPNL = Position.MarketPosition == MarketPosition.Flat ? 0 : Position.GetUnrealizedProfitLoss(PerformanceUnit.Currency, Close[0]);

                    // For example, realized -300 plus open -250 gives -550, which triggers the
                    // cutoff against a MaxDailyLoss of -500.
                    cumulativePnL = sessionRealizedPnL + unrealizedPNL;


                    // The single & evaluates both operands, which has no effect here because
                    // neither operand has side effects.
                    if (UseMaxDailyLossFromCsv & foundCsvSignal)
                    {

                        // A zero StopLoss keeps the current MaxDailyLoss, and a positive value is
                        // flipped negative, so 300 becomes -300.
                        if (csvSignalRow.StopLoss != 0)
                        {

                            MaxDailyLoss = csvSignalRow.StopLoss;

                            if (MaxDailyLoss > 0)
                            {
                                MaxDailyLoss = -MaxDailyLoss;
                            }
                        }


                    }
                
          
                    

                   
                    // At or below the limit, the position is flattened and trading is blocked for
                    // the rest of the session.
                    if (cumulativePnL <= MaxDailyLoss )
                    {
                        CloseAllPositions();
                        tradingBlocked = true;


                    }

                }

                if (tradingBlocked)
                {
                    return;

                }






                // Close position at end of window if needed
                if (!IsInActiveWindow() && Position.MarketPosition != MarketPosition.Flat )
                {
                    // Leaving every enabled window flattens any open position on this bar.
                    CloseAllPositions();
                }





                // --- Automatic first-bar-of-window logic ---
                if (!IsInActiveWindow())
                {
                    // Resetting here lets the first bar of the next window set a fresh anchor.
                    FirstBarOpenPrice = 0;
                    return;
                }

                // Track if this is the first bar of a new window
                if (FirstBarOpenPrice == 0)
                {
                    FirstBarOpenPrice = Open[0];
                    Print($"{Time[0]} {Instrument.FullName} First Bar Open Price {FirstBarOpenPrice}");

                }

                // Only one position at a time. Since the window-exit step has already run, any
                // position still open here is inside a window, and no new entry is made.
                if (Position.MarketPosition != MarketPosition.Flat)
                {
                    return;
                }




                // --- Entry logic ---
                bool bullish = false;

                bool bearish = false;

   
                if (useLongDirectionPointsForEnter == true)
                {

                    if (useBiosPointsFromCSV & foundCsvSignal)
                    {

                        // The check is on the row's StopLoss: when it is nonzero, BiosPoints
                        // replaces LongDirectionPoints, which keeps that value on later bars.
                        if (csvSignalRow.StopLoss != 0)
                        {
                            LongDirectionPoints = csvSignalRow.BiosPoints;
                        }


                    }



                    // With an anchor of 4500 and 2 points, only a close above 4502 is bullish.
                    double longPricePlusPoints = FirstBarOpenPrice + LongDirectionPoints;

                    if (Close[0] > longPricePlusPoints)
                    {

                        bullish = true;
                    }


                }
                else
                {

                    if (Close[0] > FirstBarOpenPrice)
                    {

                        bullish = true;
                    }


                }


                if (useShortDirectionPointsForEnter == true)
                {

                    if (useBiosPointsFromCSV & foundCsvSignal)
                    {

                        if (csvSignalRow.StopLoss != 0)
                        {
                            // The same rule applies on the short side: a nonzero StopLoss lets
                            // BiosPoints overwrite ShortDirectionPoints persistently.
                            ShortDirectionPoints = csvSignalRow.BiosPoints;
                        }


                    }


                    // With an anchor of 4500 and 2 points, a close below 4498 is bearish. With
                    // non-negative points on both sides, bullish and bearish cannot both be true
                    // on one bar.
                    double shortPriceMinusPoints = FirstBarOpenPrice - ShortDirectionPoints;

                    if (Close[0] < shortPriceMinusPoints)
                    {
                        bearish = true;
                    }
                }
                else
                {

                    if (Close[0] < FirstBarOpenPrice)
                    {
                        bearish = true;
                    }
                }


                // True on every path that reaches this line, because blocked sessions returned
                // earlier.
                var tradingAllowed = true;
                



                // Entries need a CSV row for the trading date; without one, the bar only maintains
                // the anchor. Both helpers are called, and each checks its own direction and trade
                // mode.
                if (foundCsvSignal && Position.MarketPosition == MarketPosition.Flat)
                {
                
                    Print($"time 1 {Time[0]} {Instrument.FullName} barDate {barDate}  Position.MarketPosition {Position.MarketPosition} csvSingalRow.qty {csvSignalRow.qty} csvSingalRow.StopLoss {csvSignalRow.StopLoss}  {csvSignalRow.BiosPoints}  ");

                    EnterLong(bullish,tradingAllowed, csvSignalRow.qty);
                    EnterShort(bearish,tradingAllowed, csvSignalRow.qty);

                
                }






            }
            catch (Exception e)
            {
                // Prints the bar time with the exception; the strategy keeps running on later
                // bars.
                Print($"{Time[0]}Error in OnBarUpdate: {e}");
            }
        }




    }
}
