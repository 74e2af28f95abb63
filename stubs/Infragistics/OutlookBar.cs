// Stand-in for the Infragistics outlook bar (Infragistics.Windows.OutlookBar), which no package
// registry serves. Only the members that JalnoVio uses: the bar stacks its groups, and each group
// shows its header above its content.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://infragistics.com/OutlookBar", "Infragistics.Windows.OutlookBar")]

namespace Infragistics.Windows.OutlookBar
{
    public class XamOutlookBar : ItemsControl { }

    public class OutlookBarGroup : GroupBox { }
}
