// Stand-in for NinjaTrader 8: the custom files import these namespaces but use nothing in them.
namespace NinjaTrader.Gui
{
}

namespace NinjaTrader.Gui.Tools
{
}

namespace NinjaTrader.NinjaScript.Indicators
{
}
