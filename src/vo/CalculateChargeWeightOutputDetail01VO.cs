namespace LordaVio.vo
{
    /// <summary>
    /// One piece's volume weight, actual weight and charge weight.
    /// </summary>
    class CalculateChargeWeightOutputDetail01VO
    {
        public double volumeWeight { get; set; }

        public double weight { get; set; }

        public double chargeWeight { get; set; }
    }
}
