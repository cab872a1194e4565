/*
 * An empty subclass; all calculation behavior comes from the inherited base.
 */
using Nova.PDLayer.Plugins.ChipCommon.Abstracts;

namespace Chip_DP3365SA_Pro.SupportFrequency2_1
{
    class Chip_DP3365SA_Caculator : Chip_DP_CaculatorBase
    {
        public Chip_DP3365SA_Caculator()
        {
           
        }

    }

}
