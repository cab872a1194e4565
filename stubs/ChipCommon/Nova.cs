// Stand-in for the host program's data layer and plug-in framework types (Nova.*, ScanBoardAccessor):
// the receiver card model, chip settings, singletons, the CBB frame builder and the messenger token.
using System.Collections.Generic;
using ChipCommon.Interfaces;
using ChipCommon.Model;
using Nova.DMLayer.Object.RegValue;
using Nova.DMLayer.Object.ScanBoard;
using Nova.SILayer.HardwareWrapper;

namespace Nova.DMLayer.Common
{
    public enum ModuleChipType
    {
        None
    }

    /// <summary>
    /// 全局状态
    /// </summary>
    public class CommonConstValue
    {
        public static CommonConstValue Instance { get; } = new CommonConstValue();

        public bool IsSending { get; set; }
        public bool IsCaculateChipParam { get; set; }
    }
}

namespace Nova.DMLayer.Object.ArrayOfDPChipsSetting
{
    public class DPChipsSetting
    {
        public int K_ROW_EDGE { get; set; }
        public int K_OPEN_DET { get; set; }
    }
}

namespace Nova.DMLayer.Object.RegValue
{
    /// <summary>
    /// 一个寄存器的各色值
    /// </summary>
    public class RegValueGroup
    {
        public ushort Red { get; set; }
        public ushort Green { get; set; }
        public ushort Blue { get; set; }
        public ushort VRed { get; set; }

        public RegValueGroup Clone()
        {
            return (RegValueGroup)MemberwiseClone();
        }
    }
}

namespace Nova.DMLayer.Object.ScanBoard
{
    /// <summary>
    /// 接收卡
    /// </summary>
    public class ReceiverCard
    {
        public ConstData ConstData { get; set; } = new ConstData();
        public VarData VarData { get; set; } = new VarData();
        public Scanboard02Info Scanboard02Info { get; set; } = new Scanboard02Info();
        public List<Register> RegisterList { get; set; } = new List<Register>();
        public List<IChipCommon> ChipList { get; set; } = new List<IChipCommon>();
        public int SelectChipModelIndex { get; set; }
    }

    public class ConstData
    {
        public RegValueGroup[] ChipRegisterGroups { get; set; }
        public RegValueGroup[] ChipRegisterBadPoint { get; set; }
        public RegValueGroup[] ChipRegisterLatPower { get; set; }
        public RegValueGroup[] ChipRegisterPointDetect { get; set; }
        public CapabilityParam CapabilityParam { get; set; } = new CapabilityParam();
        public DecodeParamCBB DecodeParamCBB { get; set; } = new DecodeParamCBB();
        public CabinetConstructionInfo CabinetConstructionInfo { get; set; } = new CabinetConstructionInfo();
    }

    /// <summary>
    /// 芯片性能参数
    /// </summary>
    public class CapabilityParam
    {
        /// <summary>
        /// MHz
        /// </summary>
        public decimal DclkClock { get; set; }
        public int PLLM { get; set; }
        public int PLLN { get; set; }
        public int ShiftUnitCount { get; set; }
        public int DclkUnitCycle { get; set; }
        public int DclkPhase { get; set; }
        public int TotalGclkUintCountPerScan { get; set; }
        public int RefNumPerVs { get; set; }
        public int AddrExtend { get; set; }
        /// <summary>
        /// 0..1
        /// </summary>
        public float BrightEfficiency { get; set; }
        public float MaxGamma { get; set; }
        public uint GrayDepth { get; set; }
    }

    public class DecodeParamCBB
    {
        public int BlankTime { get; set; }
        public int BlankStartTime { get; set; }
        public int RowChangPointEnd { get; set; }
        public int RowCtrlEnd { get; set; }
    }

    public class CabinetConstructionInfo
    {
        public List<ModuleInfo> ModuleInfos { get; set; } = new List<ModuleInfo>();
    }

    public class ModuleInfo
    {
        /// <summary>
        /// 扫描行数
        /// </summary>
        public int ScanType { get; set; }
        public ModuleScreenDriverType ScreenDriverType { get; set; }
    }

    public class VarData
    {
        public int LogicalDataGroupCount { get; set; }
    }

    /// <summary>
    /// 发往扫描板的各帧数据
    /// </summary>
    public class Scanboard02Info
    {
        public byte[] SendDataDisplay { get; set; }
        public byte[] SendDataBadPoint { get; set; }
        public byte[] SendDataPowerOn { get; set; }
        public byte[] SendDataPointDtect { get; set; }
    }
}

namespace Nova.SILayer.HardwareWrapper
{
    public enum ModuleScreenDriverType
    {
        Normal,
        Screen4To7
    }
}

namespace Nova.SampleFrameWork.Common
{
    public class NormalSingleton<T> where T : new()
    {
        public static T Instance { get; } = new T();
    }
}

namespace ScanBoardAccessor
{
    public class ReceiverCardOperate
    {
        /// <summary>
        /// 新建一帧 CBB 数据（1024 字节），由芯片填写各字段
        /// </summary>
        public byte[] ScanboardCbbData(ReceiverCard card, bool isSmartMode)
        {
            return new byte[1024];
        }
    }
}

namespace Nova.PDLayer.Plugins.ChipCommon.Model
{
    public static class MessengerToken
    {
        public const string Update_MinFrequency = "Update_MinFrequency";
    }
}

namespace Nova.PDLayer.Plugins.ChipCommon.MVVM
{
    /// <summary>
    /// 扩展参数界面的 ViewModel 基类
    /// </summary>
    public abstract class UC_DP_ExtendViewModel
    {
        public List<Register> Registers { get; set; }

        /// <summary>
        /// 由目标电流和拐点灰阶计算 REG08、REG0F
        /// </summary>
        public abstract void CallDllToReg(ref int reg08, ref int reg0f, double gaincacl, byte inflectPointLevel);

        public virtual void ClearReferences()
        {
            Registers = null;
        }
    }
}
