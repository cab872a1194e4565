/*
 * Hosts a user control whose view model computes two register values in a native library. The
 * constructor sets a fresh view model as the data context, and its CallDllToReg override passes
 * the chip name, target current and inflection gray level to the native function, which fills both
 * values through ref parameters.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using GalaSoft.MvvmLight;
using Nova.PDLayer.Plugins.ChipCommon.MVVM;
using System.Windows.Controls;

namespace Chip_DP3365SA_Pro.ViewModel
{
    /// <summary>
    /// UC_DP3365SA_Extend.xaml 的交互逻辑
    /// </summary>
    public partial class UC_DP3365SA_Extend : UserControl
    {
        public UC_DP3365SA_Extend()
        {
            this.InitializeComponent();
            // Each control instance gets its own view model, which the markup bindings resolve
            // against.
            DataContext = new UC_DP3365SA_ExtendViewModel();
        }
    }

    public class UC_DP3365SA_ExtendViewModel : UC_DP_ExtendViewModel
    {
        [DllImport("excel_dll.dll", EntryPoint = "IGAIN_REG_CALCULATION", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int IGAIN_REG_CALCULATION(ref int REG08, ref int REG0F, [MarshalAs(UnmanagedType.LPStr)] string CHIP_NAME, double ISET, int CORNER);

        /// <summary>
        /// 调用德普excel_dll计算寄存器值
        /// </summary>
        /// <param name="reg08">输出的reg08参数</param>
        /// <param name="reg0f">输出的reg0f参数</param>
        /// <param name="gaincacl">目标电流</param>
        /// <param name="inflectPointLevel">拐点灰阶</param>
        public override void CallDllToReg(ref int reg08, ref int reg0f, double gaincacl, byte inflectPointLevel)
        {
            try
            {
                //计算参数添加芯片名称“DP3365S”
                IGAIN_REG_CALCULATION(ref reg08, ref reg0f, "DP3365S", gaincacl, inflectPointLevel);
            }
            catch (Exception ex)
            {
                // Exceptions are logged, not rethrown, so reg08 and reg0f may be left as the
                // caller supplied them.
                Common.Log.LogHelper.WriteLog(new Common.Log.MsgInfo() { Content = "调用德普excel_dll IGAIN_REG_CALCULATION失败, ex = $" + ex.StackTrace });
            }
        }



    }
}
