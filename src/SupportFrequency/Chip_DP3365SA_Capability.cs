/*
 * Computes and shows the capability values of a DP3365SA receiver card: refresh rate, gray depth,
 * GCLK clock and brightness efficiency. Init or Update stores the chip object and the refresh-rate
 * model. UpdateCapability then picks a field frequency, runs Chip_DP3365SA_Caculator over the
 * card's registers, and copies the results into the base-class properties and the card's
 * capability parameters. RegisterUpdateCapability is a guarded entry point that first syncs
 * register data and then recomputes.
 */
using System;
using System.Collections.Generic;

using Common.Log;

using ChipCommon;
using ChipCommon.Attributes;
using ChipCommon.Interfaces;
using ChipCommon.Model;

using Nova.DMLayer.Common;
using Nova.DMLayer.Object;
using Nova.DMLayer.Object.ScanBoard;

using Nova.PDLayer.Plugins.ChipCommon.Abstracts;

using Chip_DP3365SA_Pro.SupportFrequency2_1;

namespace Chip_DP3365SA_Pro.SupportFrequency
{
    /// <summary>
    /// DP3365SA接收卡参数设计文件   
    /// </summary>
    [ChipChildAttribute("Chip_DP3365SA_Pro.ViewModel.UC_DP3365SA_Extend")]
    public class Chip_DP3365SA_Capability : Chip_DP_CapabilityBase
    {
        #region Properties

        /// <summary>
        /// Chip object that supplies FrequencyDefaults. Init or Update sets it, and ClearReferences
        /// resets it to null.
        /// </summary>
        private Chip_DP3365SA Chip = null;

        #region Constructors
        public Chip_DP3365SA_Capability()
        {
        }

        #endregion Constructors

        #endregion Properties

        #region common method

        #region 资源清理

        /// <summary>
        /// 清除本类对类或者对象的引用
        /// </summary>
        public void ClearReferences()
        {
            Chip = null;
            FrequencyModel = null;
        }

        #endregion

        #region 按照传入的参数初始化

        /// <summary>
        /// 按照传入的参数初始化
        /// </summary>
        /// <param name="chipTemp">芯片对象</param>
        /// <param name="regs">寄存器列表</param>
        /// <param name="frequencyModel">刷新率模型</param>
        /// <param name="isFirst">是否首次初始化</param>
        public override void Init(object chipTemp, List<Register> regs, AddFrequencyModel frequencyModel, bool isFirst = true)
        {
            Chip = (Chip_DP3365SA)chipTemp;

            FrequencyModel = frequencyModel;

            base.Init(chipTemp, regs, frequencyModel, isFirst);
        }

        #endregion

        #endregion common method

        /// <summary>
        /// 获取自定义刷新率的 FrequencyModel
        /// </summary>
        public override AddFrequencyModel GetFrequencyModel()
        {
            Chip_DP3365SA chip = (Chip_DP3365SA)ConstValue.NowSelectChipCommon;
            // This capability object's position in the selected chip's card list picks the
            // matching entry in FrequencyDefaults. A missing entry yields -1 and returns null.
            int index = chip.CardParam.IndexOf(this);//接收卡在卡参中的索引号
            if (index < 0 || index >= Chip.FrequencyDefaults.Count)
                return null;
            return Chip.FrequencyDefaults[index];
        }

        /// <summary>
        /// 更新对应的UI上的各个全局变量的值
        /// </summary>
        public void Update(ReceiverCard receiver, AddFrequencyModel model)
        {
            // Rebinds to the currently selected chip rather than keeping the one passed to Init,
            // then refreshes the UI fields before recomputing.
            Chip = (Chip_DP3365SA)ConstValue.NowSelectChipCommon;
            FrequencyModel = model;
            this.UpdateReceiverCardToUIParam();
            UpdateCapability();
        }

        public override void SetScanCountToRegister(List<Register> registers, ushort index = 0, byte startBit = 5, byte endBit = 0)
        {
            // The passed index and bit range are ignored, so the scan count always goes to
            // register 0, bits 6 to 0, instead of the default bits 5 to 0.
            base.SetScanCountToRegister(registers, 00, 6, 00);
        }

        /// <summary>
        /// 解析所有的寄存器信息
        /// </summary>
        /// <param name="vsfreq">场频，-1 表示使用默认值</param>
        public override void UpdateCapability(float vsfreq = -1f)
        {
            List<Register> registers = _receiverCard.RegisterList;
            if (null == registers)
                return;
            // Field frequency precedence: an explicit vsfreq wins, then a positive
            // FrequencyModel.FixedValue, else 60.
            float tempVsfreq = 60;
            if (vsfreq != -1f)
            {
                tempVsfreq = vsfreq;//函数已表明是vsfreq针对手动输入直接是vfreq
            }
            //如果是自定义全编频率，则使用自定义的刷新率计算
            if (null != FrequencyModel && FrequencyModel.FixedValue > 0 && vsfreq == -1f)
                tempVsfreq = FrequencyModel.FixedValue;

            Chip_DP3365SA_Caculator chipParamCaculator = new Chip_DP3365SA_Caculator();
            chipParamCaculator.UpdateCapability<ModuleChipType>(_receiverCard, tempVsfreq, false, _chipSetting);
            try
            {
                GrayDepth = (int)_receiverCard.ConstData.CapabilityParam.GrayDepth;
                // PLLN of zero can raise DivideByZeroException; only that exception is caught and
                // logged, and the rest of the method still runs.
                GclkClock = DclkClock.Value * PLLM / PLLN;
                // Example: RefNumPerVs 8 at 60 gives a refresh rate of 480.
                RefreshRate = (int)(_receiverCard.ConstData.CapabilityParam.RefNumPerVs * tempVsfreq);
                // Stored as a percentage, so an efficiency of 0.85 shows as 85.
                BrightEfficiency = (decimal)(_receiverCard.ConstData.CapabilityParam.BrightEfficiency * 100);
            }
            catch (DivideByZeroException ex)
            {
                LogHelper.WriteLog(new MsgInfo() { Caption = "DP类芯片计算参数错误", Content = "Function = UpdateCapability, Exception=" + ex.StackTrace, ErrLevel = ErrLevel.Error });
            }
            SetNUmerHighGrayMaxVal();
            SetNUmerHighGrayIndependentRefresh();
            SetReg13Bit7To6();

            //设置最大伽码值
            _receiverCard.ConstData.CapabilityParam.MaxGamma = chipParamCaculator.GetMaxGamma();

            //设置灰度级
            _receiverCard.ConstData.CapabilityParam.GrayDepth = (uint)chipParamCaculator.GetGrayDepth(_receiverCard);
            // Re-read because GetGrayDepth has just overwritten the value copied into GrayDepth
            // earlier.
            GrayDepth = (int)_receiverCard.ConstData.CapabilityParam.GrayDepth;

            SetGclkClockToPLLjust();
            SetGclkNumLinesMaxVal();

            //设置亮度效率
            CheckBrightEfficiency();
        }

        /// <summary>
        /// 传入新的参数，更新内存参数和计算值并显示在界面
        /// </summary>
        public override void RegisterUpdateCapability(float vsfreq = -1f)
        {
            // 若当前在发送参数中，就不进行刷新了,且只针对新的处理，兼容接功能表的情况
            if (null == _receiverCard.ConstData.CabinetConstructionInfo || null == _receiverCard.ConstData.CabinetConstructionInfo.ModuleInfos ||
                vsfreq != FrequencyModel.FixedValue || CommonConstValue.Instance.IsSending || CommonConstValue.Instance.IsCaculateChipParam)
            {
                // Skips recomputing when the card has no module info, while parameters are being
                // sent or calculated, or when vsfreq differs from the model's fixed frequency.
                return;
            }

            //同系列芯片判断
            IChipCommon chip1 = _receiverCard.ChipList?[_receiverCard.SelectChipModelIndex] as IChipCommon;
            IChipCommon chip2 = Chip as IChipCommon;
            // Proceeds only when the card's selected chip and this object's chip have the same
            // ModeName. A missing chip list or chip also stops here.
            if (null == chip1 || null == chip2 || chip1.ModeName != chip2.ModeName)
                return;

            // Register data is synced before UpdateCapability, which is called without vsfreq, so
            // the model's positive fixed frequency or 60 applies.
            SyncRegisterData();

            UpdateCapability();
        }
    }
}
