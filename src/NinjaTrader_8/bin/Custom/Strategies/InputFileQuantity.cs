#region Using declarations
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
#endregion

//This namespace holds Strategies in this folder and is required. Do not change it. 
namespace NinjaTrader.NinjaScript.Strategies
{
	/// <summary>
	/// Only Csv lets the row quantity's sign choose the side; other modes choose by mode.
	/// </summary>
	public enum TradeDirections { Csv, LongOnly, ShortOnly, Both }
	
}
