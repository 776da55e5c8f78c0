/*
 * Declares two enums for drawing tools: an internal choice between time-based and price-based
 * highlighting, and five text anchor positions displayed through the named TypeConverter.
 */
#region Using declarations
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using System.Windows.Media.Animation;
using NinjaTrader.Data;
#endregion

namespace NinjaTrader.NinjaScript.DrawingTools
{
	internal enum RegionHighlightMode
	{
		Time,
		Price
	}

	[TypeConverter("NinjaTrader.Custom.ResourceEnumConverter")]
	public enum TextPosition
	{
		BottomLeft,
		BottomRight,
		Center,
		TopLeft,
		TopRight
	}
}
