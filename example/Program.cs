/*
 * Loads the Chip_DP3365SA_Pro assembly, picks the class whose ChipPluginAttribute names DP3365SA,
 * and drives it the way the host would. It builds one receiver card with 32 register groups and
 * fixed timing values, then initialises one parameter set per frequency. After that it calls the
 * capability updates, frame builders, set-up steps and register edits in turn, printing what each
 * one leaves behind. The card, its CapabilityParam and its register group array are shared
 * objects, so later lines read values that earlier calls wrote into them. ClearReferences comes
 * last because it empties the parameter sets and pages that the earlier steps index.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using ChipCommon.Attributes;
using ChipCommon.Interfaces;
using ChipCommon.Model;
using Chip_DP3365SA_Pro.SupportFrequency;
using Chip_DP3365SA_Pro.ViewModel;
using Common.Params;
using Common.SmartSetting.CommonData;
using GalaSoft.MvvmLight.Messaging;
using Nova.DMLayer.Object.ArrayOfDPChipsSetting;
using Nova.DMLayer.Object.RegValue;
using Nova.DMLayer.Object.ScanBoard;
using Nova.PDLayer.Plugins.ChipCommon.Model;

namespace Example
{
    /// <summary>
    /// 做主机的那部分：找到 DP3365SA 插件，初始化，再像主机一样调用它的各项功能
    /// </summary>
    internal class Program
    {
        private static void Main()
        {
            Type[] types;
            try
            {
                types = Assembly.Load("Chip_DP3365SA_Pro").GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Types that failed to load come back as null in ex.Types; the rest are kept so
                // the plug-in class can still be found.
                types = ex.Types.Where(x => x != null).ToArray();//Mono 下 WPF 界面类型无法加载
            }
            // First throws InvalidOperationException if no type carries the DP3365SA attribute;
            // types without the attribute give null here and never match.
            var chipType = types.First(x => x.GetCustomAttribute<ChipPluginAttribute>()?.ChipName == "DP3365SA");
            // CreateInstance needs a public parameterless constructor, and the cast throws
            // InvalidCastException if the found type is not Chip_DP3365SA or a subclass.
            var chip = (Chip_DP3365SA)Activator.CreateInstance(chipType);

            var groups = Enumerable.Range(0, 32).Select(i => new RegValueGroup { Red = 0x0A, Green = 0x0A, Blue = 0x0A }).ToArray();
            // Each list entry gets its own clone, addressed 0..31 by position, so edits made
            // through RegisterList leave the card's groups untouched until something copies them
            // back per address, as SyncRegisterData does.
            var card = new ReceiverCard { RegisterList = groups.Select((x, i) => new Register { Address = i, Value = x.Clone() }).ToList() };
            // The card holds the same array as groups, so groups[i] later shows bits the chip
            // writes into the card's register groups.
            card.ConstData.ChipRegisterGroups = groups;
            // This is the card's own CapabilityParam object, so RefNumPerVs, ShiftUnitCount and
            // MaxGamma computed later can be read through it.
            var capability = card.ConstData.CapabilityParam;
            // In Chip_DP_CaculatorBase these give 320 + 100 / 2 = 370 GCLK units per scan; at 120
            // Hz with 32 scan lines, 25 000 000 / 120 / (370 × 2 × 32) ≈ 8.8, truncated to 8
            // refreshes, gray depth floor(log2(320 × 8)) = 11, and GCLK 25 × 8 / 2 = 100 MHz.
            capability.DclkClock = 25;
            capability.PLLM = 8;
            capability.PLLN = 2;
            capability.DclkUnitCycle = 2;
            capability.ShiftUnitCount = 320;
            card.ConstData.DecodeParamCBB.BlankTime = 100;
            // The calculator and SetScanCountToRegister read ModuleInfos[0], so at least one
            // module must be present.
            card.ConstData.CabinetConstructionInfo.ModuleInfos.Add(new ModuleInfo { ScanType = 32 });
            card.ChipList.Add(chip);
            // InitParam iterates this list to make one parameter set per entry, so it must be set
            // first; CardParam[0] is then the 60 Hz set and CardParam[1] the 120 Hz set.
            chip.FrequencyDefaults = new List<AddFrequencyModel> { new AddFrequencyModel { FixedValue = 60 }, new AddFrequencyModel { FixedValue = 120 } };
            Messenger.Default.Register<float>(chip, MessengerToken.Update_MinFrequency, x => Console.WriteLine("minimum frequency message: {0} Hz", x));
            // In the base InitParam each set copies blank time, DCLK and PLL values from the card,
            // which is why the printed blank time is 100.
            chip.InitParam(card, new DPChipsSetting { K_ROW_EDGE = 1 });
            Console.WriteLine("init: {0}, version {1}, {2} parameter sets, blank time {3}", chip.ModeName, chip.VsFreqVersion, chip.CardParam.Count, chip.CardParam[1].BlankTime);

            var param = chip.CardParam[1];
            // With no frequency given (-1), it is expected to calculate at the set's own 120 Hz.
            param.UpdateCapability();
            Console.WriteLine("capability at {0} Hz: gray depth {1}, GCLK {2} MHz, refresh {3} Hz, efficiency {4:F1} %, max gamma {5:F2}",
                param.GetFrequencyModel().FixedValue, param.GrayDepth, param.GclkClock, param.RefreshRate, param.BrightEfficiency, capability.MaxGamma);
            // Recalculating at 60 Hz gives 25 000 000 / 60 / 23 680 ≈ 17.6, so 17 refreshes and a
            // refresh rate of 17 × 60 = 1020 Hz.
            param.Update(card, chip.FrequencyDefaults[0]);
            Console.WriteLine("capability updated to {0} Hz: refresh {1} Hz", param.FrequencyModel.FixedValue, param.RefreshRate);

            // A 512-byte frame is needed; the tests expect a shorter buffer to come back
            // unchanged.
            var data02 = new byte[512];
            ((ICommonCbbInterface)chip).IReplace02Address(ref data02);
            Console.WriteLine("02-address: bytes 402/425/493 = {0:X2} {1:X2} {2:X2}", data02[402], data02[425], data02[493]);
            var cbb = new byte[1024];
            ((ICommonCbbInterface)chip).IReplacecbbAddress(cbb);
            // The tests expect 320, 50 and 370 at offsets 62, 64 and 91 for these card values,
            // with 370 = 320 + 100 / 2.
            Console.WriteLine("CBB: shift units {0}, blank {1}, GCLK per scan {2}, byte 183 = {3:X2}", BitConverter.ToUInt16(cbb, 62), BitConverter.ToUInt16(cbb, 64), BitConverter.ToUInt16(cbb, 91), cbb[183]);

            ((ICommunication2)chip).SetRegisterBadPoint();
            Console.WriteLine("bad point: register 0 = {0:X4}, bad-point frame byte 123 = {1:X2}, power-on {2} groups, point detect {3} groups",
                card.ConstData.ChipRegisterBadPoint[0].Red, card.Scanboard02Info.SendDataBadPoint[123], card.ConstData.ChipRegisterLatPower.Length, card.ConstData.ChipRegisterPointDetect.Length);

            // Only set 0 changes; with SelectIndex at 0, SynAllFreParam is expected to copy its
            // blank time to every set and into the card, then recalculate.
            chip.CardParam[0].BlankTime = 120;
            chip.SynAllFreParam(ReceiverParamEnum.blankTime1);
            Console.WriteLine("same value: blank times {0}, card {1}", string.Join("/", chip.CardParam.Select(x => x.BlankTime)), card.ConstData.DecodeParamCBB.BlankTime);
            // The handler registered above prints the frequency this sends.
            chip.NotifyUpdateCapability(card.RegisterList[0]);

            // Writes 32 − 1 = 31 into bits 5..0 of the list entry with address 0 and keeps its
            // other bits; that entry is a clone, so groups[0] does not change here.
            chip.CardParam[0].SetScanCountToRegister(card.RegisterList);
            Console.WriteLine("scan count: register 0 = {0:X4}", card.RegisterList[0].Value.Red);

            ((IConvertChipReadDataFromScanBoard)chip).FilledModuleInfoToScanBoardProperty();
            Console.WriteLine("module info: {0} data groups, {1} shift units, refresh count {2}, register 1 = {3:X4}",
                card.VarData.LogicalDataGroupCount, capability.ShiftUnitCount, capability.RefNumPerVs, groups[1].Red);

            // The three set-up steps run in the host's order; the tests expect them to write
            // refresh and scan counts into register groups 0, 1 and 13.
            chip.UpdateScanBoardParamAfterScanSetting(new AutoSetStepParam());
            chip.UpdateScanBoardParamAfterDistributionFinish(new AutoSetStepParam());
            chip.UpdateScanParamBeforeReturnScanSetting(card);
            Console.WriteLine("set-up steps: refresh count {0} (20 Hz), register 0 = {1:X4}, register 1 = {2:X4}", capability.RefNumPerVs, groups[0].Red, groups[1].Red);

            // The list edit alone does not reach the card; RegisterUpdateCapability at set 0's 60
            // Hz is expected to copy the list into ChipRegisterGroups.
            card.RegisterList[2].Value.Red = 0x1234;
            chip.CardParam[0].RegisterUpdateCapability(60);
            Console.WriteLine("register edited: card register 2 = {0:X4}", card.ConstData.ChipRegisterGroups[2].Red);

            var viewModel = new UC_DP3365SA_ExtendViewModel { Registers = card.RegisterList };
            int reg08 = 0x100, reg0f = 0x30;
            // The ref arguments come back as the new REG08 and REG0F; the tests expect 0x17D and
            // 0x33 for these inputs.
            viewModel.CallDllToReg(ref reg08, ref reg0f, 12.5, 3);
            Console.WriteLine("gain registers: REG08 = {0:X4}, REG0F = {1:X4}", reg08, reg0f);

            dynamic panel = new ExpandoObject();//Mono 下无法创建 WPF 界面，以其 DataContext 代之
            panel.DataContext = viewModel;
            // UC_Resister is dynamic, so any object with a DataContext member can be stored, and
            // ClearReferences is expected to reach the view model through it.
            chip.Register[0].UC_Resister = panel;
            // The base version clears CardParam and Register, which every step above indexes, so
            // this must run last.
            chip.ClearReferences();
            Console.WriteLine("release: view model registers {0}, parameter sets {1}, pages {2}", viewModel.Registers == null ? "dropped" : "kept", chip.CardParam.Count, chip.Register.Count);
        }
    }
}
