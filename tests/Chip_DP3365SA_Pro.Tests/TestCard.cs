/*
 * Builds a test receiver card and initializes a chip on it. The card gets 32 identical-per-colour
 * register groups, fixed capability and decode values, and one 32-scan module. Then a chip with 60
 * and 120 frequency defaults is added to the card's chip list and initialized against that card,
 * after all of this is set.
 */
using System.Collections.Generic;
using System.Linq;
using ChipCommon.Model;
using Chip_DP3365SA_Pro.SupportFrequency;
using Nova.DMLayer.Object.ArrayOfDPChipsSetting;
using Nova.DMLayer.Object.RegValue;
using Nova.DMLayer.Object.ScanBoard;

namespace Chip_DP3365SA_Pro.Tests
{
    /// <summary>
    /// 构建接收卡（寄存器 i 各色为 0x0i0A），并像主机一样初始化芯片（60 Hz、120 Hz）
    /// </summary>
    internal static class TestCard
    {
        public static Chip_DP3365SA InitChip(out ReceiverCard card)
        {
            // Group i holds i shifted into the high byte plus 0x0A, e.g. i = 3 gives 0x030A, so
            // values run 0x000A through 0x1F0A.
            var groups = Enumerable.Range(0, 32).Select(i => (ushort)(i << 8 | 0x0A)).Select(x => new RegValueGroup { Red = x, Green = x, Blue = x }).ToArray();
            card = new ReceiverCard();
            card.ConstData.ChipRegisterGroups = groups;
            // Each register's address equals its group index.
            card.RegisterList = groups.Select((g, i) => new Register { Address = i, Value = g.Clone() }).ToList();
            var capability = card.ConstData.CapabilityParam;
            capability.DclkClock = 25;
            capability.PLLM = 8;
            capability.PLLN = 2;
            capability.DclkUnitCycle = 2;
            capability.DclkPhase = 1;
            capability.ShiftUnitCount = 320;
            card.ConstData.DecodeParamCBB.BlankTime = 100;
            card.ConstData.CabinetConstructionInfo.ModuleInfos.Add(new ModuleInfo { ScanType = 32 });
            var chip = new Chip_DP3365SA
            {
                FrequencyDefaults = new List<AddFrequencyModel> { new AddFrequencyModel { FixedValue = 60 }, new AddFrequencyModel { FixedValue = 120 } }
            };
            card.ChipList.Add(chip);
            // Called last, once the card data and chip list are filled in.
            chip.InitParam(card, new DPChipsSetting { K_ROW_EDGE = 1 });
            return chip;
        }
    }
}
