using System.Collections.Generic;

namespace LordaVio.vo
{
    /// <summary>
    /// Input of the charge-weight rules: the rule id, the volume divisor and one line a piece.
    /// </summary>
    class CalculateChargeWeightInputVO
    {
        public string ruleId { get; set; }

        public double volumeBase { get; set; }

        public List<CalculateChargeWeightInputDetail01VO> detail01 { get; set; } = new List<CalculateChargeWeightInputDetail01VO>();
    }
}
