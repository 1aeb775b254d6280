namespace LordaVio.vo
{
    /// <summary>
    /// Result of a price calculation: the charges, the charge weight used and the price version.
    /// </summary>
    class CalPriceChargeOutVO
    {
        public double freightCharge { get; set; }

        public double handlingCharge { get; set; }

        public double fuelCharge { get; set; }

        public double totalCharge { get; set; }

        public double chargeWeight { get; set; }

        public string realPriceVersion { get; set; }
    }
}
