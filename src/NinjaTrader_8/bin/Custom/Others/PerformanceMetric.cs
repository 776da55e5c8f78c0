/*
 * Declares a performance metric class that derives from PerformanceMetricBase and has an empty
 * constructor, adding no behavior of its own.
 */
#region Using declarations
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript;
using NinjaTrader.Gui.Tools;
using System.ComponentModel.DataAnnotations;
#endregion

namespace NinjaTrader.NinjaScript.PerformanceMetrics
{
	public class PerformanceMetric : PerformanceMetricBase
	{
		public PerformanceMetric()
		{
		
		}
	}
}
