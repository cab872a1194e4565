// Stand-in for the host program's WPF controls (Common.Controls) that UC_DP3365SA_Extend.xaml names: plain WPF controls.
using System.Windows.Controls;

namespace Common.Controls
{
    /// <summary>
    /// 数字输入框
    /// </summary>
    public class NovaNumberField : TextBox
    {
    }

    /// <summary>
    /// 按钮
    /// </summary>
    public class NovaButton : Button
    {
    }
}
