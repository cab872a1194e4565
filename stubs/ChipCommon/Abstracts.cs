// Stand-in for the host program's plug-in bases (Nova.PDLayer.Plugins.ChipCommon.Abstracts): the chip base with
// the host's init and virtual hooks, the per-frequency parameter base, and a plain timing calculator.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ChipCommon;
using ChipCommon.Attributes;
using ChipCommon.Helper;
using ChipCommon.Interfaces;
using ChipCommon.Model;
using Common.Params;
using Common.Public.Enums;
using Common.SmartSetting.CommonData;
using Nova.DMLayer.Common;
using Nova.DMLayer.Object.ArrayOfDPChipsSetting;
using Nova.DMLayer.Object.ScanBoard;

namespace Nova.PDLayer.Plugins.ChipCommon.Abstracts
{
    /// <summary>
    /// 多场频芯片基类，每个场频一组参数
    /// </summary>
    public abstract class ChipAbstract2<T> : IChipCommon where T : Chip_DP_CapabilityBase, new()
    {
        public List<T> CardParam { get; set; } = new List<T>();
        public List<RegisterModel> Register { get; set; } = new List<RegisterModel>();
        public List<AddFrequencyModel> FrequencyDefaults { get; set; }
        public int SelectIndex { get; set; }

        public virtual float VsFreqVersion
        {
            get
            {
                return 1;
            }
        }

        public string ModeName
        {
            get
            {
                return GetType().GetCustomAttribute<ChipPluginAttribute>()?.ChipName;
            }
        }

        /// <summary>
        /// 主机的初始化：一页寄存器，每个场频一组参数
        /// </summary>
        public virtual void InitParam(ReceiverCard receiverCard, DPChipsSetting chipSetting)
        {
            ConstValue.NowSelectChipCommon = this;
            Register = new List<RegisterModel> { new RegisterModel { Registers = receiverCard.RegisterList } };
            CardParam = new List<T>();
            foreach (var model in FrequencyDefaults)
            {
                var param = new T { _receiverCard = receiverCard, _chipSetting = chipSetting };
                param.Init(this, receiverCard.RegisterList, model);
                CardParam.Add(param);
            }
            AfterInitParam();
        }

        #region 主机调用的虚函数
        public virtual void AfterInitParam()
        {
        }

        public virtual void SynAllFreParam(ReceiverParamEnum paramEnum)
        {
        }

        public virtual void NotifyUpdateCapability(Register register)
        {
        }

        public virtual void IReplace02Address(ref byte[] data, bool isSmartMode = false)
        {
        }

        public virtual void IReplacecbbAddress(byte[] data, bool isSmartMode = false)
        {
        }

        public virtual void UpdateScanParamBeforeReturnScanSetting(ReceiverCard card)
        {
        }

        public virtual bool FilledModuleInfoToScanBoardProperty()
        {
            return true;
        }

        public virtual bool UpdateScanBoardParamAfterScanSetting(AutoSetStepParam param)
        {
            return true;
        }

        public virtual bool UpdateScanBoardParamAfterDistributionFinish(AutoSetStepParam param)
        {
            return true;
        }
        #endregion

        #region 析构对象
        /// <summary>
        /// 运行结束时主机调用，释放引用
        /// </summary>
        public void ClearReferences()
        {
            ClearRegisterVMReferences();
            ClearCardParamReferences();
        }

        protected virtual void ClearRegisterVMReferences()
        {
            Register?.Clear();
        }

        protected virtual void ClearCardParamReferences()
        {
            CardParam?.Clear();
        }
        #endregion
    }

    /// <summary>
    /// 一个场频的参数基类
    /// </summary>
    public abstract class Chip_DP_CapabilityBase
    {
        protected internal ReceiverCard _receiverCard;
        protected internal DPChipsSetting _chipSetting;
        protected List<Register> _registers;

        public AddFrequencyModel FrequencyModel { get; set; }

        #region 界面值
        public int BlankTime { get; set; }
        public int BalnkStartTimecbb { get; set; }
        public int RowChangPointEndLabCbb { get; set; }
        public int RowCtrlEndCbb { get; set; }
        public int PLLM { get; set; }
        public int PLLN { get; set; }
        public int GrayDepth { get; set; }
        public int RefreshRate { get; set; }
        public decimal? DclkClock { get; set; }
        public decimal GclkClock { get; set; }
        /// <summary>
        /// 百分比
        /// </summary>
        public decimal BrightEfficiency { get; set; }
        public bool IsEnabled { get; set; }
        public int BlankTimeMax { get; set; }
        public int HighGrayMax { get; set; }
        public int HighGrayRefreshMax { get; set; }
        public int GclkNumLinesMax { get; set; }
        #endregion

        public virtual void Init(object chipTemp, List<Register> regs, AddFrequencyModel frequencyModel, bool isFirst = true)
        {
            _registers = regs;
            if (isFirst)
            {
                UpdateReceiverCardToUIParam();
            }
        }

        public virtual AddFrequencyModel GetFrequencyModel()
        {
            return FrequencyModel;
        }

        public abstract void UpdateCapability(float vsfreq = -1f);

        public abstract void RegisterUpdateCapability(float vsfreq = -1f);

        #region 界面值与接收卡
        public void UpdateReceiverCardToUIParam()
        {
            var decode = _receiverCard.ConstData.DecodeParamCBB;
            var capability = _receiverCard.ConstData.CapabilityParam;
            BlankTime = decode.BlankTime;
            BalnkStartTimecbb = decode.BlankStartTime;
            RowChangPointEndLabCbb = decode.RowChangPointEnd;
            RowCtrlEndCbb = decode.RowCtrlEnd;
            DclkClock = capability.DclkClock;
            PLLM = capability.PLLM;
            PLLN = capability.PLLN;
        }

        public void SaveUIParamToReceiverCard()
        {
            var decode = _receiverCard.ConstData.DecodeParamCBB;
            var capability = _receiverCard.ConstData.CapabilityParam;
            decode.BlankTime = BlankTime;
            decode.BlankStartTime = BalnkStartTimecbb;
            decode.RowChangPointEnd = RowChangPointEndLabCbb;
            decode.RowCtrlEnd = RowCtrlEndCbb;
            capability.DclkClock = DclkClock.Value;
            capability.PLLM = PLLM;
            capability.PLLN = PLLN;
        }

        /// <summary>
        /// 寄存器列表同步到接收卡
        /// </summary>
        public void SyncRegisterData()
        {
            foreach (var register in _registers)
            {
                _receiverCard.ConstData.ChipRegisterGroups[register.Address] = register.Value.Clone();
            }
        }
        #endregion

        #region 写寄存器
        /// <summary>
        /// 刷新倍数减一：6..0 位写入寄存器1，第7位写入寄存器13的第7位
        /// </summary>
        public void SynRefNumPerVsToReg(ReceiverCard card, List<Register> registers)
        {
            int n = card.ConstData.CapabilityParam.RefNumPerVs - 1;
            WriteRegisterHelper.WriteReceiverRegister(card, RGBType.bFINTonEN, 1, 6, 0, n);
            WriteRegisterHelper.WriteReceiverRegister(card, RGBType.bFINTonEN, 13, 7, 7, n >> 7);
        }

        /// <summary>
        /// 显示时寄存器13的 7..6 位：刷新倍数减一的第7位，0
        /// </summary>
        public void SetReg13Bit7To6()
        {
            int n = _receiverCard.ConstData.CapabilityParam.RefNumPerVs - 1;
            WriteRegisterHelper.WriteReceiverRegister(_receiverCard, RGBType.bFINTonEN, 13, 7, 6, (n >> 7 & 1) << 1);
        }

        /// <summary>
        /// 扫描行数减一写入寄存器 index 的 startBit..endBit 位
        /// </summary>
        public virtual void SetScanCountToRegister(List<Register> registers, ushort index = 0, byte startBit = 5, byte endBit = 0)
        {
            int scanCount = _receiverCard.ConstData.CabinetConstructionInfo.ModuleInfos[0].ScanType - 1;
            var register = registers.First(x => x.Address == index);
            WriteRegisterHelper.SetSync(new[] { register.Value }, RGBType.bFINTonEN, 0, startBit, endBit, scanCount);
        }
        #endregion

        #region 界面范围与状态
        public void SetParamStatus()
        {
            IsEnabled = !CommonConstValue.Instance.IsSending;
        }

        public void UpdateDecodeParamRange()
        {
            BlankTimeMax = _receiverCard.ConstData.CapabilityParam.DclkUnitCycle * 0xFFFF;
        }

        public void SetNUmerHighGrayMaxVal()
        {
            HighGrayMax = (1 << GrayDepth) - 1;
        }

        public void SetNUmerHighGrayIndependentRefresh()
        {
            HighGrayRefreshMax = _receiverCard.ConstData.CapabilityParam.RefNumPerVs;
        }

        public void SetGclkClockToPLLjust()
        {
            if (PLLN != 0)
            {
                GclkClock = DclkClock.Value * PLLM / PLLN;
            }
        }

        public void SetGclkNumLinesMaxVal()
        {
            GclkNumLinesMax = _receiverCard.ConstData.CapabilityParam.TotalGclkUintCountPerScan;
        }

        public void CheckBrightEfficiency()
        {
            BrightEfficiency = Math.Max(0, Math.Min(100, BrightEfficiency));
        }
        #endregion
    }

    /// <summary>
    /// 时序计算
    /// </summary>
    public abstract class Chip_DP_CaculatorBase
    {
        private ReceiverCard _card;

        /// <summary>
        /// args：接收卡、场频、标志、DPChipsSetting；结果写入接收卡的 CapabilityParam
        /// </summary>
        public T UpdateCapability<T>(params object[] args)
        {
            _card = (ReceiverCard)args[0];
            double frequency = Convert.ToSingle(args[1]);
            var capability = _card.ConstData.CapabilityParam;
            int scan = _card.ConstData.CabinetConstructionInfo.ModuleInfos[0].ScanType;
            double dclk = (double)capability.DclkClock * 1000000;
            capability.TotalGclkUintCountPerScan = capability.ShiftUnitCount + _card.ConstData.DecodeParamCBB.BlankTime / capability.DclkUnitCycle;
            capability.RefNumPerVs = Math.Max(1, (int)(dclk / frequency / ((double)capability.TotalGclkUintCountPerScan * capability.DclkUnitCycle * scan)));
            capability.BrightEfficiency = (float)((double)capability.ShiftUnitCount * capability.RefNumPerVs * scan * capability.DclkUnitCycle * frequency / dclk);
            capability.GrayDepth = (uint)GetGrayDepth(_card);
            return default(T);
        }

        public int GetGrayDepth(ReceiverCard card)
        {
            var capability = card.ConstData.CapabilityParam;
            return Math.Min(16, (int)Math.Log((double)capability.ShiftUnitCount * capability.RefNumPerVs, 2));
        }

        public float GetMaxGamma()
        {
            return (float)(_card.ConstData.CapabilityParam.GrayDepth * Math.Log(2) / Math.Log(255));
        }
    }
}
