/*
 * Holds instock and outstock measurements for one tracked package of an order.
 */
namespace LordaVio.entity
{
    class LgOrderPackageCharge
    {
        public string bankerId { get; set; }

        public string orderId { get; set; }

        public string trackingNumber { get; set; }

        public string timeIn { get; set; }

        public string timeOut { get; set; }

        /// <summary>
        /// Every measurement here is a string, unlike the doubles in LgOrderPackage, so callers
        /// must convert before doing arithmetic.
        /// </summary>
        public string lengthInstock { get; set; }

        public string widthInstock { get; set; }

        public string heightInstock { get; set; }

        public string weightInstock { get; set; }

        public string weightInReal { get; set; }

        public string lengthOutstock { get; set; }

        public string widthOutstock { get; set; }

        public string heightOutstock { get; set; }

        public string weightOutstock { get; set; }

        public string weightOutReal { get; set; }
    }
}
