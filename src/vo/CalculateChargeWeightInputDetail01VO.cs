namespace LordaVio.vo
{
    /// <summary>
    /// One piece given to the charge-weight rules.
    /// </summary>
    class CalculateChargeWeightInputDetail01VO
    {
        public double weight { get; set; }

        public double length { get; set; }

        public double width { get; set; }

        public double height { get; set; }
    }
}
