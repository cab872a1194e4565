/*
 * Tests call one DP3365SA chip through the same interfaces and virtual hooks the host uses,
 * starting each test from a chip and card returned by TestCard.InitChip. They check the frame
 * bytes, register bits and capability figures that come back. Tests that change process-wide flags
 * (ConstValue.Instance.IsEditing, CommonConstValue.Instance.IsSending) put them back in a finally
 * block, so a failed assertion does not leak into later tests. Log checks swap Console.Error,
 * where LogHelper writes, through CaptureLog. Messenger.Default keeps every handler ever
 * registered, so the messaging test collects into its own list.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using ChipCommon;
using ChipCommon.Interfaces;
using ChipCommon.Model;
using Chip_DP3365SA_Pro.SupportFrequency;
using Chip_DP3365SA_Pro.ViewModel;
using Common.Params;
using Common.SmartSetting.CommonData;
using GalaSoft.MvvmLight.Messaging;
using Nova.DMLayer.Common;
using Nova.PDLayer.Plugins.ChipCommon.Model;
using Nova.SILayer.HardwareWrapper;
using Xunit;

namespace Chip_DP3365SA_Pro.Tests
{
    /// <summary>
    /// 各项功能，经主机同样的调用；共用全局状态，故在同一个类中依次运行
    /// </summary>
    public class ChipTests
    {
        /// <summary>
        /// A chip of another model; putting it in the card's chip list makes
        /// RegisterUpdateCapability see that the card no longer belongs to this chip.
        /// </summary>
        private class OtherChip : IChipCommon
        {
            public string ModeName => "DP3265";
        }

        /// <summary>
        /// Runs action with Console.Error redirected into a StringWriter and returns what was
        /// written; the finally block restores the old writer even if action throws.
        /// </summary>
        private static string CaptureLog(Action action)
        {
            var error = Console.Error;
            var log = new StringWriter();
            Console.SetError(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(error);
            }
            return log.ToString();
        }

        /// <summary>
        /// The base VsFreqVersion is 1, so the expected 2 shows the chip's own override; IsEnabled
        /// true means IsSending was false at init, and BlankTimeMax is DclkUnitCycle × 0xFFFF with
        /// a unit cycle of 2.
        /// </summary>
        [Fact]
        public void InitParam_GivesOneParamSetPerFrequencyFromTheCard()
        {
            var chip = TestCard.InitChip(out var card);

            Assert.Equal("DP3365SA", chip.ModeName);
            Assert.Equal(2, chip.VsFreqVersion);
            Assert.Equal(2, chip.CardParam.Count);
            Assert.All(chip.CardParam, x =>
            {
                Assert.Equal(100, x.BlankTime);
                Assert.Equal(25m, x.DclkClock);
                Assert.True(x.IsEnabled);
                Assert.Equal(2 * 0xFFFF, x.BlankTimeMax);
            });
        }

        [Fact]
        public void IReplace02Address_SetsBytesFromRegister10()
        {
            var chip = TestCard.InitChip(out var card);
            var data = new byte[512];

            ((ICommonCbbInterface)chip).IReplace02Address(ref data);
            // The same buffer is reused below, so only byte 425 is checked again after register 10
            // changes from 0x0A to 0x08.
            Assert.Equal(new byte[] { 0x06, 0x55, 0x01 }, new[] { data[402], data[425], data[493] });

            card.ConstData.ChipRegisterGroups[10].Red = 0x08;
            ((ICommonCbbInterface)chip).IReplace02Address(ref data);
            Assert.Equal(0x54, data[425]);
        }

        [Fact]
        public void IReplacecbbAddress_WritesTimingFromCapabilityAndRegisters()
        {
            var chip = TestCard.InitChip(out var card);
            // Runs first so the card's CapabilityParam holds computed timing before the CBB frame
            // is filled.
            chip.CardParam[0].UpdateCapability();
            var data = new byte[1024];

            ((ICommonCbbInterface)chip).IReplacecbbAddress(data);

            Assert.Equal(320, BitConverter.ToUInt16(data, 62));
            Assert.Equal(50, BitConverter.ToUInt16(data, 64));
            Assert.Equal(0x08, data[84]);
            // 370 = 320 shift units + blank time 100 / DclkUnitCycle 2, the
            // TotalGclkUintCountPerScan formula; 50 above is that 100 / 2.
            Assert.Equal(370, BitConverter.ToUInt16(data, 91));
            Assert.Equal(1, data[138]);
            // Register value 0x0A plus one, read as a two-byte field.
            Assert.Equal(0x0A + 1, BitConverter.ToUInt16(data, 181));
            Assert.Equal((1 << 6) + 8, data[183]);
        }

        [Fact]
        public void ShortData_IsLeftUnchanged()
        {
            var chip = TestCard.InitChip(out var card);
            // One byte short of 512 and 1024; both methods must neither throw nor write, so every
            // byte stays zero.
            var data02 = new byte[511];
            var cbb = new byte[1023];

            ((ICommonCbbInterface)chip).IReplace02Address(ref data02);
            ((ICommonCbbInterface)chip).IReplacecbbAddress(cbb);

            Assert.All(data02.Concat(cbb), x => Assert.Equal(0, x));
        }

        [Fact]
        public void SetRegisterBadPoint_BuildsFramesAndRegisterGroups()
        {
            var chip = TestCard.InitChip(out var card);

            ((ICommunication2)chip).SetRegisterBadPoint();

            // Bad-point register groups, four frames in Scanboard02Info, and the power-on and
            // point-detect group arrays are all built by the one call; the arrays hold 31 and 9
            // groups.
            var badPoint = card.ConstData.ChipRegisterBadPoint;
            Assert.Equal(0x008A, badPoint[0].Red);
            Assert.Equal(0x0108, badPoint[1].Blue);
            Assert.Equal(0x098A, badPoint[2].Green);
            Assert.Equal(0x0A0B, badPoint[4].Red);
            Assert.Equal(0x0A0A, badPoint[5].Red);
            var info = card.Scanboard02Info;
            Assert.Equal(0x2a, info.SendDataDisplay[123]);
            Assert.Equal(0x06, info.SendDataBadPoint[123]);
            Assert.Equal(0x29, info.SendDataPowerOn[56]);
            Assert.Equal(0xFF, info.SendDataPointDtect[56]);
            Assert.Equal(0x0A, info.SendDataPointDtect[24]);
            var latPower = card.ConstData.ChipRegisterLatPower;
            Assert.Equal(0x090A, latPower[8].Red);
            Assert.Equal(31, latPower.Length);
            var pointDetect = card.ConstData.ChipRegisterPointDetect;
            Assert.Equal(9, pointDetect.Length);
            Assert.Equal(0x0D4A, pointDetect[6].Red);
            Assert.Equal(0x1D0E, pointDetect[7].Red);
            Assert.Equal(0x1D0A, pointDetect[8].Red);
        }

        [Fact]
        public void DealICReg_GivesEmptyArraysForNullOrShortInput()
        {
            // Null input, and a point-detect array of only 29 groups, must give empty arrays
            // rather than throw.
            Assert.Empty(Chip_DP3365SA.DealPowerOnICReg(null));
            Assert.Empty(Chip_DP3365SA.DealPointDetectICReg(null));
            Assert.Empty(Chip_DP3365SA.DealPointDetectICReg(new Nova.DMLayer.Object.RegValue.RegValueGroup[29]));
        }

        [Fact]
        public void SynAllFreParam_CopiesSelectedValueToAllSavesAndRecalculates()
        {
            var chip = TestCard.InitChip(out var card);
            // SelectIndex is 0 by default, so set 0 is the source copied to every set and saved
            // into the card's DecodeParamCBB.
            chip.CardParam[0].RowCtrlEndCbb = 7;

            chip.SynAllFreParam(ReceiverParamEnum.rowCtrlEnd);

            Assert.All(chip.CardParam, x => Assert.Equal(7, x.RowCtrlEndCbb));
            Assert.Equal(7, card.ConstData.DecodeParamCBB.RowCtrlEnd);
            // The recalculation gives 17 refreshes at 60 Hz, so 1020 Hz.
            Assert.Equal(1020, chip.CardParam[0].RefreshRate);
        }

        [Fact]
        public void SynAllFreParam_DoesNothingWhileEditingAndLogsFailures()
        {
            var chip = TestCard.InitChip(out var card);
            chip.CardParam[0].BlankTime = 120;
            // While editing, SynAllFreParam must do nothing, so set 1 keeps its blank time of 100.
            ConstValue.Instance.IsEditing = true;
            try
            {
                chip.SynAllFreParam(ReceiverParamEnum.blankTime1);
            }
            finally
            {
                ConstValue.Instance.IsEditing = false;
            }
            Assert.Equal(100, chip.CardParam[1].BlankTime);

            // Index 2 is past the two sets; the failure is expected to be caught and logged under
            // the method name, not thrown.
            chip.SelectIndex = 2;
            Assert.Contains("SynAllFreParam", CaptureLog(() => chip.SynAllFreParam(ReceiverParamEnum.blankTime1)));
        }

        [Fact]
        public void NotifyUpdateCapability_SendsSelectedFrequency()
        {
            var chip = TestCard.InitChip(out var card);
            // Set 1 is the 120 Hz entry, so exactly one message of 120 is expected.
            chip.SelectIndex = 1;
            var received = new List<float>();
            Messenger.Default.Register<float>(this, MessengerToken.Update_MinFrequency, received.Add);

            chip.NotifyUpdateCapability(card.RegisterList[0]);

            Assert.Equal(new[] { 120f }, received);
        }

        [Fact]
        public void FilledModuleInfoToScanBoardProperty_DependsOnDriverType()
        {
            var chip = TestCard.InitChip(out var card);

            // Normal driver type gives 16 data groups and 320 shift units; Screen4To7 gives 32 and
            // 960.
            Assert.True(((IConvertChipReadDataFromScanBoard)chip).FilledModuleInfoToScanBoardProperty());
            Assert.Equal(16, card.VarData.LogicalDataGroupCount);
            Assert.Equal(320, card.ConstData.CapabilityParam.ShiftUnitCount);
            Assert.Equal(5, card.ConstData.CapabilityParam.AddrExtend);
            Assert.Equal(52, card.ConstData.CapabilityParam.RefNumPerVs);
            Assert.Equal(0x0133, card.RegisterList[1].Value.Red);

            card.ConstData.CabinetConstructionInfo.ModuleInfos[0].ScreenDriverType = ModuleScreenDriverType.Screen4To7;
            ((IConvertChipReadDataFromScanBoard)chip).FilledModuleInfoToScanBoardProperty();
            Assert.Equal(32, card.VarData.LogicalDataGroupCount);
            Assert.Equal(960, card.ConstData.CapabilityParam.ShiftUnitCount);
        }

        [Fact]
        public void SetUpSteps_WriteRefreshCountAndScanCount()
        {
            var chip = TestCard.InitChip(out var card);
            var groups = card.ConstData.ChipRegisterGroups;
            // Preset so the bit changes show: 0x0DCA to 0x0D4A clears bit 7 after scan setting,
            // and 0x0D0A then clears bit 6 after distribution.
            groups[13].Red = 0x0DCA;

            chip.UpdateScanBoardParamAfterScanSetting(new AutoSetStepParam());
            // Bits 5..0 now hold 0x1F and the bits above them are zero.
            Assert.Equal(0x001F, groups[0].Red);
            // WriteReceiverRegister copies the card group back into each RegisterList entry with
            // the same address, so the list entry shows the write too.
            Assert.Equal(0x0110, card.RegisterList[1].Value.Green);
            Assert.Equal(0x0D4A, groups[13].Red);

            chip.UpdateScanBoardParamAfterDistributionFinish(new AutoSetStepParam());
            Assert.Equal(0x0D0A, groups[13].Red);

            chip.UpdateScanParamBeforeReturnScanSetting(card);
            Assert.Equal(0x0133, groups[1].Blue);
        }

        [Fact]
        public void ClearReferences_EmptiesViewModelsCapabilitiesAndLists()
        {
            var chip = TestCard.InitChip(out var card);
            var capability = chip.CardParam[0];
            // The view model is reached only through the page's UC_Resister.DataContext, so
            // ClearReferences must follow that path to null its Registers.
            var viewModel = new UC_DP3365SA_ExtendViewModel { Registers = card.RegisterList };
            dynamic panel = new ExpandoObject();
            panel.DataContext = viewModel;
            chip.Register[0].UC_Resister = panel;

            chip.ClearReferences();

            Assert.Null(viewModel.Registers);
            Assert.Null(capability.FrequencyModel);
            Assert.Empty(chip.CardParam);
            Assert.Empty(chip.Register);
        }

        [Fact]
        public void UpdateCapability_CalculatesAtTheSetOrGivenFrequency()
        {
            var chip = TestCard.InitChip(out var card);
            var capability = chip.CardParam[1];

            // GetGrayDepth floors log2(320 × 8 = 2560) ≈ 11.3 to 11; GCLK is 25 MHz × PLLM / PLLN;
            // 960 Hz is 8 refreshes × 120 Hz.
            capability.UpdateCapability();
            Assert.Equal(11, capability.GrayDepth);
            Assert.Equal(100m, capability.GclkClock);
            Assert.Equal(960, capability.RefreshRate);
            // The set's BrightEfficiency is a percentage, so 78.6 matches a CapabilityParam ratio
            // of 0.786.
            Assert.Equal(78.6m, Math.Round(capability.BrightEfficiency, 1));
            // GetMaxGamma's formula, GrayDepth × ln 2 / ln 255 ≈ 1.376 for 11 bits, checked to
            // five decimal places.
            Assert.Equal(11 * Math.Log(2) / Math.Log(255), card.ConstData.CapabilityParam.MaxGamma, 5);

            // An explicit 30 Hz overrides the set's 120 Hz: 35 refreshes × 30 = 1050 Hz.
            capability.UpdateCapability(30);
            Assert.Equal(1050, capability.RefreshRate);

            card.ConstData.DecodeParamCBB.BlankTime = 120;
            // Update must re-read the card's changed blank time and then calculate at 60 Hz, 17 ×
            // 60 = 1020.
            capability.Update(card, chip.FrequencyDefaults[0]);
            Assert.Equal(120, capability.BlankTime);
            Assert.Equal(1020, capability.RefreshRate);
        }

        [Fact]
        public void UpdateCapability_LogsPllnZeroWithoutThrowing()
        {
            var chip = TestCard.InitChip(out var card);
            // With PLLN 0, the error must be caught and logged under UpdateCapability rather than
            // thrown.
            chip.CardParam[0].PLLN = 0;

            Assert.Contains("UpdateCapability", CaptureLog(() => chip.CardParam[0].UpdateCapability()));
        }

        [Fact]
        public void RegisterUpdateCapability_SyncsRegistersIntoTheCard()
        {
            var chip = TestCard.InitChip(out var card);
            card.RegisterList[2].Value.Red = 0x1234;

            // 60 Hz matches set 0's frequency, so the list is synced into the card and the
            // capability recalculated.
            chip.CardParam[0].RegisterUpdateCapability(60);

            Assert.Equal(0x1234, card.ConstData.ChipRegisterGroups[2].Red);
            Assert.Equal(1020, chip.CardParam[0].RefreshRate);
        }

        [Fact]
        public void RegisterUpdateCapability_SkipsWhileSendingOtherFrequencyOrOtherModel()
        {
            var chip = TestCard.InitChip(out var card);
            card.RegisterList[2].Value.Red = 0x1234;
            // Each of the three calls meets a different guard: sending in progress, a frequency
            // that is not set 0's, and a card whose chip is another model.
            CommonConstValue.Instance.IsSending = true;
            try
            {
                chip.CardParam[0].RegisterUpdateCapability(60);
            }
            finally
            {
                CommonConstValue.Instance.IsSending = false;
            }
            chip.CardParam[0].RegisterUpdateCapability(120);
            card.ChipList[0] = new OtherChip();
            chip.CardParam[0].RegisterUpdateCapability(60);

            // Still the initial 0x020A, so none of the three calls copied the 0x1234 edit into the
            // card.
            Assert.Equal(0x020A, card.ConstData.ChipRegisterGroups[2].Red);
        }

        [Fact]
        public void GetFrequencyModel_GivesTheSetsEntryOrNullOutOfRange()
        {
            var chip = TestCard.InitChip(out var card);

            Assert.Equal(120, chip.CardParam[1].GetFrequencyModel().FixedValue);

            // After this removal index 1 is out of range, and the expected null shows the model is
            // looked up in FrequencyDefaults by the set's position.
            chip.FrequencyDefaults.RemoveAt(1);
            Assert.Null(chip.CardParam[1].GetFrequencyModel());
        }

        [Fact]
        public void SetScanCountToRegister_WritesScanCountIntoRegister0()
        {
            var chip = TestCard.InitChip(out var card);
            // Bit 7 survives and bits 5..0 become 0x1F, so 0x80 turns into 0x9F in the list entry
            // that was passed.
            card.RegisterList[0].Value.Red = 0x80;

            chip.CardParam[0].SetScanCountToRegister(card.RegisterList);

            Assert.Equal(0x9F, card.RegisterList[0].Value.Red);
        }

        [Fact]
        public void CallDllToReg_ComputesGainRegisters()
        {
            int reg08 = 0x100, reg0f = 0x30;

            new UC_DP3365SA_ExtendViewModel().CallDllToReg(ref reg08, ref reg0f, 12.5, 3);

            Assert.Equal(0x17D, reg08);
            Assert.Equal(0x33, reg0f);
        }
    }
}
