namespace LordaVio.vo
{
    /// <summary>
    /// One weighed parcel of an order, with its instock and outstock figures held as strings.
    /// </summary>
    class WL0105OrderPackageInfoVO
    {
        public string orderId { get; set; }

        public string trackingNumSysSub { get; set; }

        public string weightInstock { get; set; }

        public string lengthInstock { get; set; }

        public string widthInstock { get; set; }

        public string heightInstock { get; set; }

        public string weightOutstock { get; set; }

        public string lengthOutstock { get; set; }

        public string widthOutstock { get; set; }

        public string heightOutstock { get; set; }

        public string weightInReal { get; set; }

        public string weightOutReal { get; set; }

        public string chargeWeight { get; set; }
    }
}
