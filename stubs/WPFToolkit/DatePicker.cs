// Stand-in for WPFToolkit's DatePicker (not available here): hands on to the DatePicker that WPF itself ships.
namespace Microsoft.Windows.Controls
{
    public class DatePicker : System.Windows.Controls.DatePicker
    {
    }
}
