/*
 * Adapts a receiver-card chip plugin to one chip model. It stores the receiver card and chip
 * settings handed to InitParam, fills the byte buffers sent to the scan board, and derives several
 * register-group copies used by the bad-point, power-on and point-detect modes. IReplacecbbAddress
 * is the shared fill: the bad-point, power-on and point-detect builders each call it first and
 * then overwrite selected bytes, so their changes win. SetRegisterBadPoint runs these builders in
 * sequence and stores each result on the receiver card. The auto-flow overrides rerun a capability
 * calculator, resync card parameter 0 into register set 0 and write the scan type into register
 * group 0.
 */
using ChipCommon;
using ChipCommon.Attributes;
using ChipCommon.Enums;
using ChipCommon.Helper;
using ChipCommon.Interfaces;
using ChipCommon.Model;
using Chip_DP3365SA_Pro.SupportFrequency2_1;
using Chip_DP3365SA_Pro.ViewModel;
using Common.Log;
using Common.Params;
using Common.Public.Enums;
using Common.SmartSetting.CommonData;
using GalaSoft.MvvmLight.Messaging;
using Nova.DMLayer.Common;
using Nova.DMLayer.Object.ArrayOfDPChipsSetting;
using Nova.DMLayer.Object.RegValue;
using Nova.DMLayer.Object.ScanBoard;
using Nova.PDLayer.Plugins.ChipCommon;
using Nova.PDLayer.Plugins.ChipCommon.Abstracts;
using Nova.PDLayer.Plugins.ChipCommon.Model;
using Nova.SampleFrameWork.Common;
using Nova.SILayer.HardwareWrapper;
using ScanBoardAccessor;
using System;

namespace Chip_DP3365SA_Pro.SupportFrequency
{
    /// <summary>
    /// Registers the class as a chip plugin through the ChipPlugin attribute, naming the main UI,
    /// add-frequency UI and capability-update types as assembly and type-name strings. The class
    /// adds the communication, scan-board read-conversion and common buffer interfaces on top of
    /// the generic ChipAbstract2 base.
    /// </summary>
    [ChipPlugin("DP3365SA", "1", true, "1.0.0.1", "222222",
        MainFrmDllFullName = "Nova.PDLayer.Plugins.ChipCommonUI.dll,Nova.PDLayer.Plugins.ChipCommon.CommonUI.UC_FrequencyContent",
        AddFrequencyFullName = "Nova.PDLayer.Plugins.ChipCommonUI.dll,Nova.PDLayer.Plugins.ChipCommon.AddFrequencyUIs.AddFrequency_CPNZSY2",
        UpdateCapabilityFullName = "ChipCommon.dll,ChipCommon.Instances.UpdateCapabilityByCharp", VsFreqVersion = FreVerionEnum.Version2_1)]
    public class Chip_DP3365SA : ChipAbstract2<Chip_DP3365SA_Capability>, ICommunication2, IConvertChipReadDataFromScanBoard, ICommonCbbInterface
    {
        #region 字段
        /// <summary>
        /// Receiver card set by InitParam. IReplace02Address, IReplacecbbAddress, the bad-point
        /// builders and the auto-flow methods all read its ConstData, so InitParam must run before
        /// any of them.
        /// </summary>
        private ReceiverCard _receiverCard;
        /// <summary>
        /// Chip settings set by InitParam. IReplacecbbAddress reads K_ROW_EDGE and K_OPEN_DET from
        /// it, and each capability calculator call receives it in its argument array.
        /// </summary>
        private DPChipsSetting _chipSetting;
        #endregion
        #region 属性
        public override float VsFreqVersion
        {
            get
            {
                // Returns 2 as a float, whatever VsFreqVersion value the ChipPlugin attribute
                // carries.
                return 2;
            }
        }
        #region 析构对象
        /// <summary>
        /// 析构卡型參數對象（即曾出現的Card_*對象）
        /// </summary>
        protected override void ClearCardParamReferences()
        {
            // Each card-parameter entry drops its own references first, then the base class
            // performs its cleanup.
            foreach (var vc in CardParam)
            {
                vc.ClearReferences();
            }
            base.ClearCardParamReferences();
        }
        /// <summary>
        /// 當運行结束或者更改了方案模组選項，需要將內存释放（清空UC裏面頓悟viewmodel的引用）
        /// [需释放：当前类中  RegisterVM 的引用釋放]
        /// 目的，釋放內在資源，由于UC中的viewmodel 頓悟引用導致釋放不掉
        /// </summary>
        protected override void ClearRegisterVMReferences()
        {
            // Only entries whose UC_Resister exists and whose DataContext is a
            // UC_DP3365SA_ExtendViewModel have that view model cleared. Other entries, and a null
            // or empty Register, are skipped before the base cleanup runs.
            if (Register?.Count > 0)
            {
                foreach (var vc in Register)
                {
                    var ucVm = vc.UC_Resister?.DataContext as UC_DP3365SA_ExtendViewModel;
                    if (ucVm != null)
                    {
                        ucVm.ClearReferences();
                    }
                }
            }
            base.ClearRegisterVMReferences();
        }
        #endregion
        #endregion
        public override void IReplace02Address(ref byte[] data, bool isSmartMode = false)
        {
            // The base fills the buffer first, then three bytes are overwritten. A buffer that is
            // null or shorter than 512 bytes keeps only what the base wrote.
            base.IReplace02Address(ref data, isSmartMode);
            if (data == null || data.Length < 512)
            {
                return;
            }
            data[402] = 0x06;
            // Byte 425 follows bit 1 of register group 10's red value: 0x55 when that bit is 1,
            // 0x54 when it is 0.
            data[425] = (byte)(_receiverCard.ConstData.ChipRegisterGroups[10].Red.GetBitsValue(1, 1) == 1 ? 0x55 : 0x54);
            data[493] = 0x01;
        }
        #region 更新參數

        public override void InitParam(ReceiverCard receiverCard, DPChipsSetting chipSetting)
        {
            // Both fields are stored before base.InitParam runs, and every later buffer or
            // register builder in this class reads them.
            _receiverCard = receiverCard;
            _chipSetting = chipSetting;
            base.InitParam(receiverCard, chipSetting);
        }
        public override void AfterInitParam()
        {
            // j falls back to 0 when CardParam is null, so the loop body is skipped. Otherwise
            // each entry gets its status set and its decode range refreshed.
            for (int i = 0, j = CardParam?.Count ?? 0; i < j; i++)
            {
                CardParam[i].SetParamStatus();
                CardParam[i].UpdateDecodeParamRange();
            }
            // The selected entry's status is set once more after the loop, so it is the last one
            // applied.
            CardParam[SelectIndex].SetParamStatus();
        }
        public override void SynAllFreParam(ReceiverParamEnum paramEnum)
        {
            try
            {
                // While editing is in progress, nothing is copied or saved.
                if (ConstValue.Instance.IsEditing)
                {
                    return;
                }
                // Copies the chosen field from the selected entry to every entry, including the
                // selected one. Enum values not listed copy nothing and fall through to the save
                // step.
                switch (paramEnum)
                {
                    case ReceiverParamEnum.blankTime1:
                        CardParam.ForEach(x => x.BlankTime = CardParam[SelectIndex].BlankTime);
                        break;
                    case ReceiverParamEnum.blankTime2:
                        CardParam.ForEach(x => x.BalnkStartTimecbb = CardParam[SelectIndex].BalnkStartTimecbb);
                        break;
                    case ReceiverParamEnum.rowChangPointEndLab:
                        CardParam.ForEach(x => x.RowChangPointEndLabCbb = CardParam[SelectIndex].RowChangPointEndLabCbb);
                        break;
                    case ReceiverParamEnum.rowCtrlEnd:
                        CardParam.ForEach(x => x.RowCtrlEndCbb = CardParam[SelectIndex].RowCtrlEndCbb);
                        break;
                }
                // After every call made outside editing, the selected entry is saved back to the
                // receiver card and its capability is recalculated with -1.
                CardParam[SelectIndex].SaveUIParamToReceiverCard();
                CardParam[SelectIndex].UpdateCapability(-1);
            }
            catch (Exception e)
            {
                // Exceptions are logged with their message and not rethrown, so callers see no
                // failure.
                LogHelper.WriteLog(new MsgInfo()
                {
                    Caption = "DP3365S_ND场频2.1更新参数同步异常=>SynAllFreParam",
                    Content = e.Message,
                    ErrLevel = default(ErrLevel),
                });
            }
        }
        public override void NotifyUpdateCapability(ChipCommon.Model.Register register)
        {
            // Sends only when defaults exist, no edit is in progress and the selected card
            // parameter is non-null.
            if (FrequencyDefaults != null && (!ConstValue.Instance.IsEditing && this.CardParam[this.SelectIndex] != null))
            {
                // Broadcasts the selected frequency default's FixedValue as a float to receivers
                // registered on the Update_MinFrequency token.
                Messenger.Default.Send<float>(this.FrequencyDefaults[this.SelectIndex].FixedValue, MessengerToken.Update_MinFrequency);
            }
        }
        public override void IReplacecbbAddress(byte[] data, bool isSmartMode = false)
        {
            // Unlike IReplace02Address, the length check comes before the base call. A null or
            // sub-1024-byte buffer is therefore left untouched, base content included.
            if (data == null || data.Length < 1024)
            {
                return;
            }
            base.IReplacecbbAddress(data, isSmartMode);
            data[56] = 0x2a;//42=2 * 21 = 2 * 10.5 = 42
            // Multi-byte values are written little-endian, low byte first. A ShiftUnitCount of 960
            // gives 0xC0 at byte 62 and 0x03 at byte 63; a count of 320 gives 0x40 and 0x01. The
            // same count is repeated at bytes 76-77.
            data[62] = (byte)_receiverCard.ConstData.CapabilityParam.ShiftUnitCount;
            data[63] = (byte)(_receiverCard.ConstData.CapabilityParam.ShiftUnitCount >> 8);
            // Blank time in units of the DCLK cycle, written here and again at bytes 93-94 and
            // 105-106. For example, BlankTime 1000 with DclkUnitCycle 10 gives 100, written as
            // 0x64 and 0x00.
            data[64] = (byte)(_receiverCard.ConstData.DecodeParamCBB.BlankTime / _receiverCard.ConstData.CapabilityParam.DclkUnitCycle);
            data[65] = (byte)((_receiverCard.ConstData.DecodeParamCBB.BlankTime / _receiverCard.ConstData.CapabilityParam.DclkUnitCycle) >> 8);
            data[76] = (byte)(_receiverCard.ConstData.CapabilityParam.ShiftUnitCount);
            data[77] = (byte)(_receiverCard.ConstData.CapabilityParam.ShiftUnitCount >> 8);
            // Writes 0x08 when bits 15..14 of group 11's VRed are 0, otherwise 0x04. The same bits
            // drive dccLevel below.
            data[84] = (_receiverCard.ConstData.ChipRegisterGroups[11].VRed.GetBitsValue(15, 14) == 0) ? (byte)0x08 : (byte)0x04;
            // Total GCLK units per scan, low byte then high byte, repeated at bytes 111-112.
            data[91] = (byte)_receiverCard.ConstData.CapabilityParam.TotalGclkUintCountPerScan;
            data[92] = (byte)(_receiverCard.ConstData.CapabilityParam.TotalGclkUintCountPerScan >> 8);
            data[93] = (byte)(_receiverCard.ConstData.DecodeParamCBB.BlankTime / _receiverCard.ConstData.CapabilityParam.DclkUnitCycle);
            data[94] = (byte)((_receiverCard.ConstData.DecodeParamCBB.BlankTime / _receiverCard.ConstData.CapabilityParam.DclkUnitCycle) >> 8);
            data[105] = (byte)(_receiverCard.ConstData.DecodeParamCBB.BlankTime / _receiverCard.ConstData.CapabilityParam.DclkUnitCycle);
            data[106] = (byte)((_receiverCard.ConstData.DecodeParamCBB.BlankTime / _receiverCard.ConstData.CapabilityParam.DclkUnitCycle) >> 8);
            data[111] = (byte)_receiverCard.ConstData.CapabilityParam.TotalGclkUintCountPerScan;
            data[112] = (byte)(_receiverCard.ConstData.CapabilityParam.TotalGclkUintCountPerScan >> 8);
            data[123] = 0x2a;//42=2 * 21 = 2 * 10.5 = 42
            data[134] = 0x01;
            // DCLK unit cycle minus DCLK phase, little-endian; a cycle of 10 with a phase of 3
            // writes 7 and 0.
            data[138] = (byte)(_receiverCard.ConstData.CapabilityParam.DclkUnitCycle - _receiverCard.ConstData.CapabilityParam.DclkPhase);
            data[139] = (byte)((_receiverCard.ConstData.CapabilityParam.DclkUnitCycle - _receiverCard.ConstData.CapabilityParam.DclkPhase) >> 8);
            data[140] = 0x07;
            data[162] = 0x00;
            data[163] = 0X00;
            data[169] = 0x01;
            data[161] = 0x00;
            // pvcc is bit 7 of group 13's red value, and tvcc is bits 6..0 of group 1's red value.
            ushort pvcc = (ushort)_receiverCard.ConstData.ChipRegisterGroups[13].Red.GetBitsValue(7, 7);
            ushort tvcc = (ushort)_receiverCard.ConstData.ChipRegisterGroups[1].Red.GetBitsValue(6, 0);
            // Combines them as pvcc * 128 + tvcc + 1. For example, pvcc 1 and tvcc 10 give 139,
            // written as 0x8B and 0x00.
            ushort sdTimeH = (ushort)(pvcc * 128 + tvcc + 1);
            data[181] = (byte)sdTimeH;
            data[182] = (byte)(sdTimeH >> 8);
            // Maps bits 15..14 of group 11's VRed to a level: 0 stays 0, 2 becomes 2, and 1 or 3
            // become 1.
            var dccLevel = _receiverCard.ConstData.ChipRegisterGroups[11].VRed.GetBitsValue(15, 14) == 0 ? (byte)0 : (byte)1;
            dccLevel = _receiverCard.ConstData.ChipRegisterGroups[11].VRed.GetBitsValue(15, 14) == 2 ? (byte)2 : dccLevel;
            var vsEdgeDetectModel = (byte)0; //预留档位，当前置为0,	0：边沿检测模式0	1：边沿检测模式1	2 边沿检测模式2
            // Any nonzero K_ROW_EDGE or K_OPEN_DET collapses to 1, so each flag fits its single
            // bit.
            var rowEdge = _chipSetting.K_ROW_EDGE == 0 ? (byte)0 : (byte)1;//-ROW失能边沿检测 1是  0否
            var checkOnlyColEdge = _chipSetting.K_OPEN_DET == 0 ? (byte)0 : (byte)1;//仅采用列边沿检测 1是，0否
            // Packs the fields into one byte: column-only check in bit 7, row edge in bit 6, edge
            // mode in bits 5..4, and dccLevel plus a constant 8. Flags 1 and 0 with dccLevel 2
            // give 128 + 2 + 8 = 138 (0x8A).
            data[183] = (byte)((checkOnlyColEdge << 7) + (rowEdge << 6) + (vsEdgeDetectModel << 4) + dccLevel + 8);//该手册是 1表示强制开启，0表示，不开启 ，但先加个上个版本对的代码
            data[218] = 0x14;//20
            data[219] = 0x04;//4
        }
        #endregion
        #region 坏点检测
        /// <summary>
        /// 设置接收卡坏点寄存器值
        /// </summary>
        public void SetRegisterBadPoint(bool isSmartMode = false)
        {
            //1.把寄存器组的值先拷贝出来
            _receiverCard.ConstData.ChipRegisterBadPoint = WriteRegisterHelper.CopyRegValueGroup(_receiverCard.ConstData.ChipRegisterGroups);
            //2.设置jizou
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.rn, 0, 0x0f, 0, _receiverCard.ConstData.ChipRegisterBadPoint[0].Red.SetBitsValue(7, 7, 1));
            // Works on a copy of the register groups stored as ChipRegisterBadPoint, so
            // ChipRegisterGroups is not modified. Each step repeats one call for red, green and
            // blue, passing a value computed from one channel of a copied group. SetBitsValue
            // returns the altered value rather than changing the source, which is why step 5
            // assigns its result back.
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.gn, 0, 0x0f, 0, _receiverCard.ConstData.ChipRegisterBadPoint[0].Green.SetBitsValue(7, 7, 1));
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.bn, 0, 0x0f, 0, _receiverCard.ConstData.ChipRegisterBadPoint[0].Blue.SetBitsValue(7, 7, 1));
            //3.设置jizou
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.rn, 1, 0x0f, 0, _receiverCard.ConstData.ChipRegisterBadPoint[1].Red.SetBitsValue(7, 7, 0));
            // The second entry's values carry bit 7 cleared, the reverse of the first entry's bit
            // 7 set.
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.gn, 1, 0x0f, 0, _receiverCard.ConstData.ChipRegisterBadPoint[1].Green.SetBitsValue(7, 7, 0));
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.bn, 1, 0x0f, 0, _receiverCard.ConstData.ChipRegisterBadPoint[1].Blue.SetBitsValue(7, 7, 0));
            // Bits 6..0 of copied group 1 are reduced by 2 for each channel; the inline note calls
            // this framCntInFrame-2, so 34 becomes 32.
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.rn, 1, 0x06, 0x00, _receiverCard.ConstData.ChipRegisterBadPoint[1].Red.GetBitsValue(6, 0) - 0x02);
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.gn, 1, 0x06, 0x00, _receiverCard.ConstData.ChipRegisterBadPoint[1].Green.GetBitsValue(6, 0) - 0x02);
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.bn, 1, 0x06, 0x00, _receiverCard.ConstData.ChipRegisterBadPoint[1].Blue.GetBitsValue(6, 0) - 0x02);//(framCntInFrame-2)
            //4.设置jizou  R254  流出一TP高电平   N792
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.rn, 2, 0x0f, 0, _receiverCard.ConstData.ChipRegisterBadPoint[9].Red.SetBitsValue(7, 5, 0x04));
            // Bits 7..5 of copied group 9 are set to 0x04, binary 100, for each channel.
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.gn, 2, 0x0f, 0, _receiverCard.ConstData.ChipRegisterBadPoint[9].Green.SetBitsValue(7, 5, 0x04));
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.bn, 2, 0x0f, 0, _receiverCard.ConstData.ChipRegisterBadPoint[9].Blue.SetBitsValue(7, 5, 0x04));
            //5.设置jizou
            _receiverCard.ConstData.ChipRegisterBadPoint[3].Red = _receiverCard.ConstData.ChipRegisterBadPoint[3].Red.SetBitsValue(7, 0, _receiverCard.ConstData.ChipRegisterBadPoint[6].Red.GetBitsValue(7, 0) >> 2);
            _receiverCard.ConstData.ChipRegisterBadPoint[3].Green = _receiverCard.ConstData.ChipRegisterBadPoint[3].Green.SetBitsValue(7, 0, _receiverCard.ConstData.ChipRegisterBadPoint[6].Green.GetBitsValue(7, 0) >> 2);
            _receiverCard.ConstData.ChipRegisterBadPoint[3].Blue = _receiverCard.ConstData.ChipRegisterBadPoint[3].Blue.SetBitsValue(7, 0, _receiverCard.ConstData.ChipRegisterBadPoint[6].Blue.GetBitsValue(7, 0) >> 2);


            // Group 6's bits 15..8 go into the same group 3 under bounds 0x0f and 0x08, while the
            // lines above handled its low byte.
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.rn, 3, 0x0f, 0x08, _receiverCard.ConstData.ChipRegisterBadPoint[6].Red.GetBitsValue(15, 8));
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.gn, 3, 0x0f, 0x08, _receiverCard.ConstData.ChipRegisterBadPoint[6].Green.GetBitsValue(15, 8));
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.bn, 3, 0x0f, 0x08, _receiverCard.ConstData.ChipRegisterBadPoint[6].Blue.GetBitsValue(15, 8));

            //6.设置jizou
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.rn, 4, 0x0f, 0, _receiverCard.ConstData.ChipRegisterBadPoint[10].Red.SetBitsValue(0, 0, 1));
            // Entries 4 and 5 take group 10 with bit 0 set and cleared respectively, and entry 10
            // takes group 10 with bit 1 set.
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.gn, 4, 0x0f, 0, _receiverCard.ConstData.ChipRegisterBadPoint[10].Green.SetBitsValue(0, 0, 1));
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.bn, 4, 0x0f, 0, _receiverCard.ConstData.ChipRegisterBadPoint[10].Blue.SetBitsValue(0, 0, 1));
            //7.设置jizou R0A N15742
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.rn, 5, 0x0f, 0, _receiverCard.ConstData.ChipRegisterBadPoint[10].Red.SetBitsValue(0, 0, 0));
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.gn, 5, 0x0f, 0, _receiverCard.ConstData.ChipRegisterBadPoint[10].Green.SetBitsValue(0, 0, 0));
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.bn, 5, 0x0f, 0, _receiverCard.ConstData.ChipRegisterBadPoint[10].Blue.SetBitsValue(0, 0, 0));
            //8. 设置jizou  R0A N15743
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.rn, 10, 0x0f, 0, _receiverCard.ConstData.ChipRegisterBadPoint[10].Red.SetBitsValue(1, 1, 1));
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.gn, 10, 0x0f, 0, _receiverCard.ConstData.ChipRegisterBadPoint[10].Green.SetBitsValue(1, 1, 1));
            WriteRegisterHelper.SetSync(_receiverCard.ConstData.ChipRegisterBadPoint, RGBType.bn, 10, 0x0f, 0, _receiverCard.ConstData.ChipRegisterBadPoint[10].Blue.SetBitsValue(1, 1, 1));
            //2.构建显示卡发送数据
            _receiverCard.Scanboard02Info.SendDataDisplay = NormalSingleton<ReceiverCardOperate>.Instance.ScanboardCbbData(_receiverCard, isSmartMode);
            // Each send buffer is built fresh from ScanboardCbbData and then patched. The display
            // buffer gets only the common fill.
            IReplacecbbAddress(_receiverCard.Scanboard02Info.SendDataDisplay);
            //7.构建显示卡发送数据
            _receiverCard.Scanboard02Info.SendDataBadPoint = NormalSingleton<ReceiverCardOperate>.Instance.ScanboardCbbData(_receiverCard, isSmartMode);
            // The bad-point buffer differs from the display buffer only at byte 123.
            IReplacecbbBadPoint(_receiverCard.Scanboard02Info.SendDataBadPoint);

            //9.构建显示卡点亮发送数据
            _receiverCard.Scanboard02Info.SendDataPowerOn = NormalSingleton<ReceiverCardOperate>.Instance.ScanboardCbbData(_receiverCard, isSmartMode);
            // The power-on buffer is patched before its register set is derived.
            // ChipRegisterLatPower comes from a second copy of the current groups, not from
            // ChipRegisterBadPoint.
            IReplacecbbPowerOn(_receiverCard.Scanboard02Info.SendDataPowerOn);
            _receiverCard.ConstData.ChipRegisterLatPower = DealPowerOnICReg(WriteRegisterHelper.CopyRegValueGroup(_receiverCard.ConstData.ChipRegisterGroups));


            //8.构建显示卡点显发送数据
            _receiverCard.Scanboard02Info.SendDataPointDtect = NormalSingleton<ReceiverCardOperate>.Instance.ScanboardCbbData(_receiverCard, isSmartMode);
            IReplacecbbPointDtect(_receiverCard.Scanboard02Info.SendDataPointDtect);
            // Point detect follows the same pattern: the buffer is patched, then a nine-entry
            // register set is derived from a fresh copy of ChipRegisterGroups.
            _receiverCard.ConstData.ChipRegisterPointDetect = DealPointDetectICReg(WriteRegisterHelper.CopyRegValueGroup(_receiverCard.ConstData.ChipRegisterGroups));
        }
        /// <summary>
        /// 处理点亮寄存器值
        /// </summary>
        /// <param name="regValueGroups"></param>
        /// <returns></returns>
        public static RegValueGroup[] DealPowerOnICReg(RegValueGroup[] regValueGroups)
        {
            // A null input yields an empty array rather than null.
            if (regValueGroups == null)
            {
                return new RegValueGroup[0];
            }
            else
            {
                // Drops group 8 and clones the rest in order. Thirty groups give 29 clones holding
                // indices 0-7 and then 9-29, while eight or fewer groups are cloned whole because
                // index 8 is never reached.
                var result = new RegValueGroup[regValueGroups.Length > 8 ? regValueGroups.Length - 1 : regValueGroups.Length];
                int num = 0;
                for (int i = 0; i < regValueGroups.Length; i++)
                {
                    if (i == 8)
                    {
                        continue;
                    }
                    else
                    {
                        if (num < result.Length)
                        {
                            result[num] = regValueGroups[i].Clone();
                            num++;
                        }
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// 点亮数据
        /// </summary>
        /// <param name="sendDataPowerOn"></param>
        private void IReplacecbbPowerOn(byte[] sendDataPowerOn)
        {
            // Starts from the common fill so every other byte matches the display buffer, then
            // overrides the mode-control bytes 8-13 and bytes 56, 57 and 123.
            IReplacecbbAddress(sendDataPowerOn);
            sendDataPowerOn[8] = 0x00;                                //点亮模式控制0   00   R00 vctrlH vctrlL 点亮0模式
            sendDataPowerOn[9] = 0x0A; 	                      //8 9   vctrla
            sendDataPowerOn[10] = 0x00;                               //点亮模式控制1  00   R00 vctrlH vctrlL 点亮1模式
            sendDataPowerOn[11] = 0x0A;	                     //11 12 vctrla
            sendDataPowerOn[12] = 0x00;                               //点亮模式控制1  00   R00 vctrlH vctrlL 点亮1模式
            sendDataPowerOn[13] = 0x0A;	                     //13 14 vctrla

            // 0x29 replaces the 0x2a that the common fill put at bytes 56 and 123, and byte 57 is
            // cleared.
            sendDataPowerOn[56] = 0x29;                               //gclk_max_cs  R08
            sendDataPowerOn[57] = 0x00; 	                      //57
            sendDataPowerOn[123] = 0x29;                              //无坏点 gclk_max_cs  R08
        }
        /// <summary>
        /// 处理Pointdtect发送数据
        /// </summary>
        /// <param name="sendDataPointDtect"></param>
        private void IReplacecbbPointDtect(byte[] sendDataPointDtect)
        {
            // Applies the common fill first; later writes replace bytes 56, 57, 123, 84, 134 and
            // 136-137 and clear two bits of byte 183.
            IReplacecbbAddress(sendDataPointDtect);
            sendDataPointDtect[56] = 0xFF;                            // 255 gclk_max_cs  R08（中大卡型）

            sendDataPointDtect[57] = 0xFF;                            //地址15:0地址
            sendDataPointDtect[123] = 0x09;                           //9     gclk_max_cs  R08(中大卡型）
            sendDataPointDtect[84] = 0x08;                          //VsCounterH               R22(中大卡型）支持行大屏需此设置
            sendDataPointDtect[134] = 0x01;  	                          //切换行大屏   R27(中大卡型）支持行大屏需此设置
            // Clears bits 1..0, which hold dccLevel in the common fill, and leaves the other
            // flags; 0x8A becomes 0x88.
            sendDataPointDtect[183] = sendDataPointDtect[183].SetBitsValue(1, 0, 0);//该手册是 1表示强制开启，0表示，不开启 ，但先加个上个版本对的代码
            sendDataPointDtect[136] = 16;
            sendDataPointDtect[137] = 0;
            // Writes two 6-byte images of a clone of group 10. Bytes 16-21 get the image with bits
            // 5..4 set to 0. Bytes 24-29 get it with those bits set back to bits 5..4 of group
            // 10's red value. Working on the clone leaves ChipRegisterGroups unmodified.
            var regs = _receiverCard.ConstData.ChipRegisterGroups;
            if (regs != null && regs.Length > 0)
            {
                var regtemps = new RegValueGroup[] { regs[10].Clone() };
                WriteRegisterHelper.SetSync(regtemps, RGBType.bFINTonEN, 0x0000, 0x05, 0x04, 0x0000);
                var bytes = GetBytesOneReg(regtemps[0]);
                // GetBytesOneReg returns null only for a null group, and then nothing is copied.
                if (bytes != null)
                {
                    Array.Copy(bytes, 0, sendDataPointDtect, 16, bytes.Length);
                }
                WriteRegisterHelper.SetSync(regtemps, RGBType.bFINTonEN, 0x0000, 0x05, 0x04, regs[10].Red.GetBitsValue(5, 4));
                bytes = GetBytesOneReg(regtemps[0]);
                if (bytes != null)
                {
                    Array.Copy(bytes, 0, sendDataPointDtect, 24, bytes.Length);
                }
            }
        }
        /// <summary>
        /// 处理Pointdtect寄存器值，
        /// </summary>
        /// <param name="regValueGroups"></param>
        /// <returns></returns>
        public static RegValueGroup[] DealPointDetectICReg(RegValueGroup[] regValueGroups)
        {
            // Needs at least 30 groups because index 29 is read; a shorter or null input yields an
            // empty array.
            if (regValueGroups == null || regValueGroups.Length < 30)
            {
                return new RegValueGroup[0];
            }
            else
            {
                // Builds nine entries from source groups 0, 1, 9, 6, 10, 10, 13, 29 and 29. Each
                // entry is a clone, so the input is not modified, and each then has fields
                // adjusted through SetSync by entry index.
                var results = new RegValueGroup[9];
                results[0] = regValueGroups[0].Clone();
                WriteRegisterHelper.SetSync(results, RGBType.bFINTonEN, 0x0000, 0x07, 7, 1);
                //2.设定CS_MSB=0 R01/ GN-34  0x22
                results[1] = regValueGroups[1].Clone();
                // Entry 1 has bits 6..0 reduced by 2 on every channel, as in the bad-point step,
                // and afterwards has bit 7 cleared.
                WriteRegisterHelper.SetSync(results, RGBType.rn, 0x0001, 0x06, 0, results[1].Red.GetBitsValue(6, 0) - 0x02);
                WriteRegisterHelper.SetSync(results, RGBType.gn, 0x0001, 0x06, 0, results[1].Green.GetBitsValue(6, 0) - 0x02);
                WriteRegisterHelper.SetSync(results, RGBType.bn, 0x0001, 0x06, 0, results[1].Blue.GetBitsValue(6, 0) - 0x02);
                //3.设定CS_MSB=0 R09
                WriteRegisterHelper.SetSync(results, RGBType.bFINTonEN, 0x0001, 0x07, 7, 0);
                results[2] = regValueGroups[9].Clone();
                WriteRegisterHelper.SetSync(results, RGBType.bFINTonEN, 0x0002, 0x07, 0x05, 0x04);
                //4.设定CS_MSB=0 R06  8B8
                results[3] = regValueGroups[6].Clone();
                // Entry 3 takes its own bits 7..0 shifted right by 2, so 0xB8 gives 0x2E. This is
                // the same formula as the group 3 step in SetRegisterBadPoint.
                WriteRegisterHelper.SetSync(results, RGBType.rn, 0x0003, 0x07, 0x00, (results[3].Red.GetBitsValue(7, 0) >> 2));
                WriteRegisterHelper.SetSync(results, RGBType.gn, 0x0003, 0x07, 0x00, (results[3].Green.GetBitsValue(7, 0) >> 2));
                WriteRegisterHelper.SetSync(results, RGBType.bn, 0x0003, 0x07, 0x00, (results[3].Blue.GetBitsValue(7, 0) >> 2));
                //5.JIZOU  R0A N15742
                results[4] = regValueGroups[10].Clone();
                // Entries 4 and 5 both clone group 10, with bit 0 set and cleared respectively;
                // entry 5 also has bits 5..4 cleared.
                WriteRegisterHelper.SetSync(results, RGBType.bFINTonEN, 0x0004, 0x00, 0x00, 0X0001);
                //6.JIZOU  R0A N15742
                results[5] = regValueGroups[10].Clone();
                WriteRegisterHelper.SetSync(results, RGBType.bFINTonEN, 0x0005, 0x00, 0x00, 0X0000);
                //7 jizou
                WriteRegisterHelper.SetSync(results, RGBType.bFINTonEN, 0x0005, 0x05, 0x04, 0X0000);
                //8 jizou
                results[6] = regValueGroups[13].Clone();
                // Entry 6 sets bit 6 of group 13; entries 7 and 8 clone group 29 with bit 2 set
                // and then cleared.
                WriteRegisterHelper.SetSync(results, RGBType.bFINTonEN, 0x0006, 0x06, 0x06, 1);
                //寄存器
                results[7] = regValueGroups[29].Clone();
                WriteRegisterHelper.SetSync(results, RGBType.bFINTonEN, 0x0007, 0x02, 0x02, 1);
                results[8] = regValueGroups[29].Clone();
                WriteRegisterHelper.SetSync(results, RGBType.bFINTonEN, 0x0008, 0x02, 0x02, 0);
                return results;
            }
        }
        /// <summary>
        /// Applies the common fill, then sets byte 123 to 6 instead of 0x2a.
        /// </summary>
        private void IReplacecbbBadPoint(byte[] data)
        {
            IReplacecbbAddress(data);
            data[123] = 0x06;//6
        }
        /// <summary>
        /// Serializes one group into six bytes, low byte first, in the order red, green, blue; a
        /// red value of 0x1234 becomes 0x34 0x12. Returns null for a null group.
        /// </summary>
        private byte[] GetBytesOneReg(RegValueGroup reg)
        {
            if (reg == null)
            {
                return null;
            }
            var result = new byte[6];
            result[0] = (byte)reg.Red;
            result[1] = (byte)(reg.Red >> 8);
            result[2] = (byte)reg.Green;
            result[3] = (byte)(reg.Green >> 8);
            result[4] = (byte)reg.Blue;
            result[5] = (byte)(reg.Blue >> 8);
            return result;
        }
        #endregion
        #region 将模组信息填充到扫描板属性
        /// <summary>
        /// 将模组信息填充到扫描板属性的虚函数
        /// </summary>
        public override bool FilledModuleInfoToScanBoardProperty()
        {
            // The base result is discarded and true is returned; only the first module's driver
            // type is checked.
            base.FilledModuleInfoToScanBoardProperty();
            // Screen4To7 modules get 32 logical data groups and 960 shift units (320 * 3); all
            // others get 16 and 320.
            if (_receiverCard.ConstData.CabinetConstructionInfo.ModuleInfos[0].ScreenDriverType == ModuleScreenDriverType.Screen4To7)
            {
                _receiverCard.VarData.LogicalDataGroupCount = 32;
                _receiverCard.ConstData.CapabilityParam.ShiftUnitCount = 320 * 3;
            }
            else
            {
                _receiverCard.VarData.LogicalDataGroupCount = 16;
                _receiverCard.ConstData.CapabilityParam.ShiftUnitCount = 320;
            }
            Chip_DP3365SA_Caculator caculator = new Chip_DP3365SA_Caculator();
            // The calculator receives the card, 0x14, false and the chip settings. AddrExtend is
            // set to 5 after it runs, so that value overrides whatever the calculator set.
            caculator.UpdateCapability<ModuleChipType>(new object[] { _receiverCard, 0x14, false, _chipSetting });
            _receiverCard.ConstData.CapabilityParam.AddrExtend = 5;
            //修复点检通过后，打开测试图，Regval ->Ref
            CardParam[0].SynRefNumPerVsToReg(_receiverCard, Register[0].Registers);
            return true;
        }
        #endregion
        #region 自动流程
        /// <summary>
        /// 设置扫描板扫描数据，后期覆盖扫描板全部属性
        /// [9.4.参数与扫描分离修复扫描数据，模块串口名称，芯片数据]
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public override bool UpdateScanBoardParamAfterScanSetting(AutoSetStepParam param)
        {
            // The three auto-flow hooks share one sequence: the base step, capability
            // recalculation, a sync of card parameter 0 into register set 0, then writing ScanType
            // - 1 to register group 0. This hook passes 60f to the calculator.
            base.UpdateScanBoardParamAfterScanSetting(param);
            Chip_DP3365SA_Caculator caculator = new Chip_DP3365SA_Caculator();
            caculator.UpdateCapability<bool>(new object[] { _receiverCard, 60f, false, _chipSetting });
            //修复点检通过后，打开测试图，Regval ->Ref
            CardParam[0].SynRefNumPerVsToReg(_receiverCard, Register[0].Registers);
            var scanType = (byte)_receiverCard.ConstData.CabinetConstructionInfo.ModuleInfos[0].ScanType;
            // The value is ScanType minus 1 under bounds 0x06 and 0x00, so a ScanType of 32 writes
            // 31.
            WriteRegisterHelper.WriteReceiverRegister(_receiverCard, RGBType.bFINTonEN, 0, 0x06, 0x00, (scanType - 0x01u));
            return true;
        }
        /// <summary>
        /// 设置扫描板扫描数据，后期覆盖扫描板全部属性
        /// [9.4.参数与扫描分离修复扫描数据，模块串口名称，芯片数据]
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public override bool UpdateScanBoardParamAfterDistributionFinish(AutoSetStepParam param)
        {
            // Same sequence as after scan setting, also with 60f, plus SetReg13Bit7To6 on card
            // parameter 0 before the scan type is written.
            base.UpdateScanBoardParamAfterDistributionFinish(param);
            Chip_DP3365SA_Caculator caculator = new Chip_DP3365SA_Caculator();
            caculator.UpdateCapability<bool>(new object[] { _receiverCard, 60f, false, _chipSetting });
            //修复点检通过后，打开测试图，Regval ->Ref
            CardParam[0].SynRefNumPerVsToReg(_receiverCard, Register[0].Registers);
            CardParam[0].SetReg13Bit7To6();
            var scanType = (byte)_receiverCard.ConstData.CabinetConstructionInfo.ModuleInfos[0].ScanType;
            WriteRegisterHelper.WriteReceiverRegister(_receiverCard, RGBType.bFINTonEN, 0, 0x06, 0x00, (scanType - 0x01u));
            return true;
        }
        /// <summary>
        /// Passes 20f to the calculator instead of 60f, and uses _receiverCard rather than the card
        /// argument for every step after the base call.
        /// </summary>
        public override void UpdateScanParamBeforeReturnScanSetting(ReceiverCard card)
        {
            base.UpdateScanParamBeforeReturnScanSetting(card);
            Chip_DP3365SA_Caculator caculator = new Chip_DP3365SA_Caculator();
            caculator.UpdateCapability<bool>(new object[] { _receiverCard, 20f, false, _chipSetting });
            //修复点检通过后，打开测试图，Regval ->Ref
            CardParam[0].SynRefNumPerVsToReg(_receiverCard, Register[0].Registers);
            var scanType = (byte)_receiverCard.ConstData.CabinetConstructionInfo.ModuleInfos[0].ScanType;
            WriteRegisterHelper.WriteReceiverRegister(_receiverCard, RGBType.bFINTonEN, 0, 0x06, 0x00, (scanType - 0x01u));
        }
        #endregion
    }
}
