/*
 * Runs DirectionalBot200 under the host in stubs and checks what it prints, its fills, its
 * position and its closed trades. Each test writes a signal CSV into its own temporary folder,
 * builds the strategy with Start and feeds one-minute bars with Feed and Warm. The host fills a
 * market order at the open of the next bar, which Feed sets to the close before, so each expected
 * entry or exit price is the close of the bar that triggered it. Console output is captured for
 * the life of each instance and restored by Dispose.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Strategies;
using Xunit;

// Each test drives DirectionalBot200 as the host does: SetDefaults, properties, DataLoaded, Historical, then bars.
// One class, so that the tests run one at a time while they capture standard output.
public class DirectionalBot200Tests : IDisposable
{
    /// <summary>
    /// Columns date, qty, biosPoints, stopLoss: one contract long on 2026-12-14, a 3-point move and
    /// a 300 loss limit.
    /// </summary>
    private const string Signal = "2026-12-14,1,3,300\n";
    /// <summary>
    /// A new folder for each test instance, removed with its contents in Dispose.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly StringWriter output = new StringWriter();
    private readonly TextWriter console = Console.Out;

    public DirectionalBot200Tests()
    {
        Directory.CreateDirectory(folder);
        Console.SetOut(output);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        Directory.Delete(folder, true);
    }

    private string Output
    {
        get { return output.ToString(); }
    }

    /// <summary>
    /// Same order of steps as Program.Main: defaults, then the file and any overrides, then the
    /// instrument, then DataLoaded and Historical.
    /// </summary>
    private DirectionalBot200 Start(string signals, Action<DirectionalBot200> configure = null)
    {
        var strategy = new DirectionalBot200();
        strategy.SetState(State.SetDefaults);
        strategy.CsvFilePath = Path.Combine(folder, "UserInput.csv");
        // The file is written before configure runs, so a configure that moves CsvFilePath leaves
        // the strategy without this file.
        File.WriteAllText(strategy.CsvFilePath, signals);
        configure?.Invoke(strategy);
        strategy.Instrument = new Instrument { FullName = "ES 12-26", MasterInstrument = new MasterInstrument { PointValue = 50 } };
        strategy.SetState(State.DataLoaded);
        strategy.SetState(State.Historical);
        return strategy;
    }

    // One-minute bars from start, each opening at the close before it.
    private static void Feed(DirectionalBot200 strategy, string start, params double[] closes)
    {
        DateTime time = DateTime.Parse(start, CultureInfo.InvariantCulture);
        // Continues from the last close when bars already exist, so a second Feed does not gap;
        // the very first bar opens at its own close.
        double open = strategy.CurrentBar < 0 ? closes[0] : strategy.Close[0];
        foreach (double close in closes)
        {
            // The 0.25 beyond open and close lets a limit at the close price fill, e.g. a bar from
            // 104 to 105.5 reaches a sell limit at 105.25.
            strategy.AddBar(time, open, Math.Max(open, close) + 0.25, Math.Min(open, close) - 0.25, close);
            open = close;
            time = time.AddMinutes(1);
        }
    }

    // Ten bars at 100 before the strategy starts to trade, so that the 11th bar opens the reference at 100.
    private static double[] Warm(params double[] closes)
    {
        return Enumerable.Repeat(100.0, 10).Concat(closes).ToArray();
    }

    private int Count(string text)
    {
        // Escaped, so the text is matched literally; overlapping occurrences count once.
        return Regex.Matches(Output, Regex.Escape(text)).Count;
    }

    [Fact]
    public void LoadsEachParsedSignalRowAndSkipsBlankHeaderAndMalformedRows()
    {
        // Six lines give two signals: the header, the blank line, the row with qty "x" and the
        // three-field row are skipped.
        Start("date,qty,biosPoints,stopLoss\n2026-12-14,1,2,300\n\n2026-12-15,x,2,300\nnot,a,row\n2026-12-16,-2,1.5,400\n");

        Assert.Equal(2, Count(" date: "));
        Assert.Contains("Signal: 1,  BiosPoints 2  StopLoss 300", Output);
        Assert.Contains("Signal: -2,  BiosPoints 1.5  StopLoss 400", Output);
    }

    [Fact]
    public void ReloadsTheSignalsAMinuteAfterTheFileChanges()
    {
        var strategy = Start(Signal);
        File.AppendAllText(strategy.CsvFilePath, "2026-12-16,-1,3,300\n");

        var clock = Stopwatch.StartNew();
        // Polls for up to 90 seconds; the range then requires the reload to come no sooner than 55
        // seconds after the change.
        while (!Output.Contains("File updated at") && clock.Elapsed < TimeSpan.FromSeconds(90))
        {
            Thread.Sleep(500);
        }
        Assert.InRange(clock.Elapsed, TimeSpan.FromSeconds(55), TimeSpan.FromSeconds(90));
        // With the appended short row for 2026-12-16, the 96.75 close at 09:10 is more than 3
        // below 100, so a short fills at 09:11.
        Feed(strategy, "2026-12-16 09:00", Warm(96.75, 96.5));
        Assert.Equal(MarketPosition.Short, strategy.Position.MarketPosition);
    }

    [Fact]
    public void AFolderThatDoesNotExistPrintsAnErrorAndTheStrategyGoesOn()
    {
        var strategy = Start(Signal, s => s.CsvFilePath = Path.Combine(folder, "missing", "UserInput.csv"));
        Feed(strategy, "2026-12-14 09:00", Warm(100));

        Assert.Contains("Error setting up file watcher", Output);
        // The watcher fails, yet bars are still processed.
        Assert.Contains("First Bar Open Price 100", Output);
    }

    [Fact]
    public void EntersLongWhenACloseIsMoreThanTheSignalsBiosPointsAboveTheWindowsFirstOpen()
    {
        var strategy = Start(Signal);
        // With the reference at 100 and 3 points, the 103 close at 09:11 is not more than 3 above
        // and 103.25 at 09:12 is, so the fill is at the 09:13 open of 103.25; the 104 close brings
        // no second fill.
        Feed(strategy, "2026-12-14 09:00", Warm(102.5, 103, 103.25, 104));

        Assert.Equal(1, Count(" Fill "));
        Assert.Contains("Fill long1 Buy 1 @ 103.25", Output);
        Assert.Equal(MarketPosition.Long, strategy.Position.MarketPosition);
    }

    [Fact]
    public void ADateWithNoSignalMakesNoEntryAndNoError()
    {
        var strategy = Start("2026-12-15,1,3,300\n");
        Feed(strategy, "2026-12-14 09:00", Warm(103.25, 104));

        Assert.DoesNotContain(" Fill ", Output);
        Assert.DoesNotContain("Error", Output);
    }

    [Fact]
    public void CsvModeWithANegativeQtyEntersShortWithItsSizeButNeverLong()
    {
        var strategy = Start("2026-12-14,-2,3,300\n", s => s.EnableShortQuantityPerTrade = false);
        // The 103.25 close would suit a long but the qty is negative; 96.75 at 09:12 is below 97,
        // and the short takes the CSV's 2 contracts because EnableShortQuantityPerTrade is off.
        Feed(strategy, "2026-12-14 09:00", Warm(103.25, 100, 96.75, 96));

        Assert.DoesNotContain("long1", Output);
        Assert.Contains("Fill short1 SellShort 2 @ 96.75", Output);
        Assert.Equal(2, strategy.Position.Quantity);
    }

    [Fact]
    public void AWindowWhoseStartIsAfterItsEndHoldsAcrossMidnight()
    {
        var strategy = Start("2026-12-15,1,3,300\n", s => s.UseWindow2 = s.UseWindow3 = s.UseWindow4 = s.UseWindow5 = false);
        // The ten warm bars run from 23:55 to 00:04, so the 103.25 close comes at 00:05 and the
        // entry fills at 00:06 on the signal's date.
        Feed(strategy, "2026-12-14 23:55", Warm(103.25, 104));

        Assert.Contains("Fill long1 Buy 1 @ 103.25", Output);
    }

    [Fact]
    public void AnEntryFillPlacesAProfitTargetThatFillsAtItsPrice()
    {
        var strategy = Start("2026-12-14,2,3,300\n", s =>
        {
            s.EnableLongQuantityPerTrade = false;
            s.EnableProfitTarget = true;
            s.PrtofitTargetPrice = 100;
        });
        // Entry fills at 103.25 at 09:11; the target 2 points higher matches 100 per contract at a
        // point value of 50, and the 09:12 bar's high of 105.75 reaches it: 2 points × 2 contracts
        // × 50 = 200.
        Feed(strategy, "2026-12-14 09:00", Warm(103.25, 104, 105.5));

        Assert.Contains("Fill LongTarget Sell 2 @ 105.25", Output);
        Assert.Equal(200, strategy.SystemPerformance.AllTrades.Single().ProfitCurrency);
    }

    [Fact]
    public void APositionIsClosedAtMarketOnTheFirstBarOutsideTheWindows()
    {
        var strategy = Start(Signal);
        // Entry fills at 15:16; the exit fills at the 15:32 open, so it was sent on the close of
        // 15:31.
        Feed(strategy, "2026-12-14 15:05", Warm(103.25).Concat(Enumerable.Repeat(104.0, 17)).ToArray());

        Assert.Contains(" 15:32:00 Fill CloseExitLong Sell 1 @ 104", Output);
        Assert.Equal(MarketPosition.Flat, strategy.Position.MarketPosition);
    }

    // A loss of 162.5 stays open under the -500 setting; one of 512.5 is closed and blocks the session.
    // From 17:00 the bars belong to the next day's session and signal, a short one.
    private DirectionalBot200 BlockedByDailyLoss()
    {
        var strategy = Start(Signal + "2026-12-15,-1,3,300\n", s => s.UseMaxDailyLossFromCsv = false);
        // Long fills at 09:11 for 103.25; the 100 close leaves (100 − 103.25) × 50 = −162.5, the
        // 93 close −512.5, so the exit fills at 09:13 for 93 and the later 110 closes bring no
        // entry.
        Feed(strategy, "2026-12-14 09:00", Warm(103.25, 100, 93, 92, 110, 110));
        return strategy;
    }

    [Fact]
    public void TheDailyLossLimitClosesThePositionAndBlocksTheSession()
    {
        var strategy = BlockedByDailyLoss();

        Assert.Contains(" 09:13:00 Fill CloseExitLong Sell 1 @ 93", Output);
        Assert.Equal(2, Count(" Fill "));
        Assert.Equal(MarketPosition.Flat, strategy.Position.MarketPosition);
    }

    [Fact]
    public void ARealizedLossPastTheLimitBlocksTheSessionWhileFlat()
    {
        var strategy = Start(Signal);
        Feed(strategy, "2026-12-14 15:05", Warm(103.25).Concat(Enumerable.Repeat(100.0, 16)).ToArray());
        // A gap to 92 at the exit bar makes the realized loss (92 − 103.25) × 50 = −562.5.
        strategy.AddBar(DateTime.Parse("2026-12-14 15:32", CultureInfo.InvariantCulture), 92, 92.25, 91.75, 92);
        // The 95.25 close is more than 3 above 92, yet the test expects no third fill.
        Feed(strategy, "2026-12-14 15:33", Enumerable.Repeat(92.0, 13).Concat(new[] { 95.25, 95.5 }).ToArray());

        Assert.Contains(" 15:32:00 Fill CloseExitLong Sell 1 @ 92", Output);
        Assert.Equal(2, Count(" Fill "));
    }

    [Fact]
    public void TheSignalsStopLossLimitsTheRealizedPlusUnrealizedLoss()
    {
        var strategy = Start(Signal, s =>
        {
            s.EnableProfitTarget = true;
            s.PrtofitTargetPrice = 100;
        });
        // The first long at 103.25 reaches its target at 105.25 for +100 at 09:12, and the 105.5
        // close enters again at 105.5; at 98.5 the total is 100 − 350 = −250 and the trade stays,
        // at 97.5 it is 100 − 400 = −300, which reaches the 300 limit, so the exit fills at the
        // 09:15 open.
        Feed(strategy, "2026-12-14 09:00", Warm(103.25, 104, 105.5, 98.5, 97.5, 97.5));

        Assert.Contains(" 09:15:00 Fill CloseExitLong Sell 1 @ 97.5", Output);
        Assert.Equal(-300, strategy.SystemPerformance.AllTrades.Sum(t => t.ProfitCurrency));
    }

    [Fact]
    public void ANewSessionResetsTheBlockTheRealizedLossAndTheReference()
    {
        var strategy = BlockedByDailyLoss();
        // The 17:00 bar opens at the morning's last close of 110 and closes at 92; 88.75 at 17:31
        // is the first close more than 3 below 92, and a short filling at 17:32 needs the block
        // and the −512.5 to be cleared.
        Feed(strategy, "2026-12-14 17:00", Enumerable.Repeat(92.0, 31).Concat(new[] { 88.75, 88.5, 88.5 }).ToArray());

        Assert.Contains("Fill short1 SellShort 1 @ 88.75", Output);
        Assert.Equal(MarketPosition.Short, strategy.Position.MarketPosition);
    }
}
