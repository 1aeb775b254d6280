using System.Collections.Generic;

namespace LordaVio.vo
{
    /// <summary>
    /// Result of the charge-weight rules: one line a piece and the totals.
    /// </summary>
    class CalculateChargeWeightOutputVO
    {
        public List<CalculateChargeWeightOutputDetail01VO> detail01 { get; set; }

        public double totalActualWeight { get; set; }

        public double totalVolumeWeight { get; set; }

        public double totalChargeWeight { get; set; }
    }
}
