using System.Collections.Generic;

namespace LordaVio.vo
{
    /// <summary>
    /// Input of a price calculation: the price and destination, and either a given charge weight
    /// (flag "1") or the package lines to derive it from (flag "2").
    /// </summary>
    class CalPriceChargeInVO
    {
        public string calChargeWeightFlag { get; set; }

        public string chargeWeight { get; set; }

        public string priceId { get; set; }

        public string priceVersion { get; set; }

        public string areaCode { get; set; }

        public string destination { get; set; }

        public string packageType { get; set; }

        public double groupSeq { get; set; }

        public List<CalculatePriceInputDetail01VO> detail01 { get; set; } = new List<CalculatePriceInputDetail01VO>();
    }
}
