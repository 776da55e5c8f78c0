// The host's part, as NinjaTrader does it: runs DirectionalBot200 over bars from a file or standard input.
// Usage: Example BARS SIGNALS [Property=Value ...]   (BARS "-" reads standard input)
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Strategies;

/// <summary>
/// Settings from the command line are applied between SetDefaults and DataLoaded, so they override
/// the strategy's defaults before it loads.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        var strategy = new DirectionalBot200();
        strategy.SetState(State.SetDefaults);
        strategy.CsvFilePath = args[1];
        foreach (string setting in args.Skip(2))
        {
            // Splits at the first '=' only, so a value may itself contain '='.
            string[] parts = setting.Split(new[] { '=' }, 2);
            var property = typeof(DirectionalBot200).GetProperty(parts[0]);
            // The converter turns the invariant text into the property's type, e.g.
            // "EnableProfitTarget=true" into a bool; a name that is not a public property leaves
            // property null and this call throws.
            property.SetValue(strategy, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(parts[1]));
        }
        // PointValue 50 turns each point of price into 50 of currency in every profit the host
        // computes.
        strategy.Instrument = new Instrument { FullName = "ES 12-26", MasterInstrument = new MasterInstrument { PointValue = 50 } };
        strategy.SetState(State.DataLoaded);
        strategy.SetState(State.Historical);

        TextReader bars = args[0] == "-" ? Console.In : new StreamReader(args[0]);
        string line;
        while ((line = bars.ReadLine()) != null)
        {
            string[] fields = line.Split(',');
            DateTime time;
            // Skips lines with fewer than five fields or a time not in exactly this format, such
            // as a header row.
            if (fields.Length < 5 || !DateTime.TryParseExact(fields[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            {
                continue;
            }
            // Fields one to four are open, high, low and close; a field that is not a number
            // throws here.
            double[] prices = fields.Skip(1).Take(4).Select(f => double.Parse(f, CultureInfo.InvariantCulture)).ToArray();
            strategy.AddBar(time, prices[0], prices[1], prices[2], prices[3]);
        }
        // Sums only closed trades; a position still open at the last bar adds nothing.
        Console.WriteLine("Trades: {0}, total {1}", strategy.SystemPerformance.AllTrades.Count, strategy.SystemPerformance.AllTrades.Sum(t => t.ProfitCurrency));
    }
}
