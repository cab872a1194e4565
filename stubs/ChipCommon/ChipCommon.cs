// Stand-in for the host program's chip framework (ChipCommon): the attributes, enums, bit helpers,
// interfaces and models that the plug-in calls, with only the members it uses.
using System;
using System.Collections.Generic;
using System.Linq;
using ChipCommon.Interfaces;
using Common.Public.Enums;
using Nova.DMLayer.Object.RegValue;
using Nova.DMLayer.Object.ScanBoard;

namespace ChipCommon
{
    /// <summary>
    /// 全局状态
    /// </summary>
    public class ConstValue
    {
        public static ConstValue Instance { get; } = new ConstValue();

        /// <summary>
        /// 主机当前选中的芯片
        /// </summary>
        public static IChipCommon NowSelectChipCommon { get; set; }

        public bool IsEditing { get; set; }
    }
}

namespace ChipCommon.Attributes
{
    /// <summary>
    /// 标记主机加载的芯片插件
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ChipPluginAttribute : Attribute
    {
        public ChipPluginAttribute(string chipName, string chipId, bool isEnabled, string version, string code)
        {
            ChipName = chipName;
            ChipId = chipId;
            IsEnabled = isEnabled;
            Version = version;
            Code = code;
        }

        public string ChipName { get; }
        public string ChipId { get; }
        public bool IsEnabled { get; }
        public string Version { get; }
        public string Code { get; }
        public string MainFrmDllFullName { get; set; }
        public string AddFrequencyFullName { get; set; }
        public string UpdateCapabilityFullName { get; set; }
        public Enums.FreVerionEnum VsFreqVersion { get; set; }
    }

    /// <summary>
    /// 指明插件的扩展参数界面
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ChipChildAttribute : Attribute
    {
        public ChipChildAttribute(string childFullName)
        {
            ChildFullName = childFullName;
        }

        public string ChildFullName { get; }
    }
}

namespace ChipCommon.Enums
{
    public enum FreVerionEnum
    {
        Version1,
        Version2_1
    }
}

namespace ChipCommon.Helper
{
    /// <summary>
    /// 位操作，位号 highBit..lowBit 含两端
    /// </summary>
    public static class BitHelper
    {
        public static int GetBitsValue(this ushort value, int highBit, int lowBit)
        {
            return (value >> lowBit) & ((1 << (highBit - lowBit + 1)) - 1);
        }

        public static ushort SetBitsValue(this ushort value, int highBit, int lowBit, int bitsValue)
        {
            int mask = ((1 << (highBit - lowBit + 1)) - 1) << lowBit;
            return (ushort)((value & ~mask) | ((bitsValue << lowBit) & mask));
        }

        public static byte SetBitsValue(this byte value, int highBit, int lowBit, int bitsValue)
        {
            return (byte)((ushort)value).SetBitsValue(highBit, lowBit, bitsValue);
        }
    }

    /// <summary>
    /// 写寄存器
    /// </summary>
    public static class WriteRegisterHelper
    {
        public static RegValueGroup[] CopyRegValueGroup(RegValueGroup[] groups)
        {
            return groups?.Select(x => x?.Clone()).ToArray();
        }

        /// <summary>
        /// 把 value 写入 groups[index] 的 highBit..lowBit 位
        /// </summary>
        public static void SetSync(RegValueGroup[] groups, RGBType type, int index, int highBit, int lowBit, long value)
        {
            var group = groups[index];
            if (type == RGBType.rn || type == RGBType.bFINTonEN)
            {
                group.Red = group.Red.SetBitsValue(highBit, lowBit, (int)value);
            }
            if (type == RGBType.gn || type == RGBType.bFINTonEN)
            {
                group.Green = group.Green.SetBitsValue(highBit, lowBit, (int)value);
            }
            if (type == RGBType.bn || type == RGBType.bFINTonEN)
            {
                group.Blue = group.Blue.SetBitsValue(highBit, lowBit, (int)value);
            }
        }

        /// <summary>
        /// 写接收卡寄存器，并同步到寄存器列表
        /// </summary>
        public static void WriteReceiverRegister(ReceiverCard card, RGBType type, int index, int highBit, int lowBit, long value)
        {
            SetSync(card.ConstData.ChipRegisterGroups, type, index, highBit, lowBit, value);
            foreach (var register in card.RegisterList.Where(x => x.Address == index))
            {
                register.Value = card.ConstData.ChipRegisterGroups[index].Clone();
            }
        }
    }
}

namespace ChipCommon.Interfaces
{
    public interface IChipCommon
    {
        string ModeName { get; }
    }

    public interface ICommonCbbInterface
    {
        void IReplace02Address(ref byte[] data, bool isSmartMode = false);

        void IReplacecbbAddress(byte[] data, bool isSmartMode = false);
    }

    public interface ICommunication2
    {
        void SetRegisterBadPoint(bool isSmartMode = false);
    }

    public interface IConvertChipReadDataFromScanBoard
    {
        bool FilledModuleInfoToScanBoardProperty();
    }
}

namespace ChipCommon.Model
{
    public class Register
    {
        public int Address { get; set; }
        public RegValueGroup Value { get; set; }
    }

    /// <summary>
    /// 一个场频，单位 Hz
    /// </summary>
    public class AddFrequencyModel
    {
        public float FixedValue { get; set; }
    }

    /// <summary>
    /// 一页寄存器及其界面
    /// </summary>
    public class RegisterModel
    {
        public List<Register> Registers { get; set; }

        /// <summary>
        /// 主机显示的 WPF 界面；用 dynamic，因为 WPF 类型的成员在 Mono 下会使本类无法加载
        /// </summary>
        public dynamic UC_Resister { get; set; }
    }
}
