/*
 * Holds one order's charge weights, charges and times with no logic of its own.
 */
namespace LordaVio.entity
{
    class LgOrderCharge
    {
        public string bankerId { get; set; }

        public string orderId { get; set; }

        public string userId { get; set; }

        /// <summary>
        /// The charge weights, all doubles, are kept per stage: order, instock, instock confirm,
        /// outstock sale, outstock, channel and channel confirm.
        /// </summary>
        public double chargeWeightOrder { get; set; }

        public double chargeWeightInstock { get; set; }

        public double chargeWeightInstockConfirm { get; set; }

        public double chargeWeightOutstockSale { get; set; }

        public double chargeWeightOutstock { get; set; }

        public double chargeWeightChannel { get; set; }

        public double chargeWeightChannelConfirm { get; set; }

        /// <summary>
        /// Each stage from here to Receivable has the same five charges (freight, fuel, handling,
        /// other and total), stored as doubles; only the instock stage also has
        /// chargeTotalInstock2.
        /// </summary>
        public double chargeFreightInstock { get; set; }

        public double chargeFuelInstock { get; set; }

        public double chargeHandlingInstock { get; set; }

        public double chargeOtherInstock { get; set; }

        public double chargeTotalInstock { get; set; }

        public double chargeTotalInstock2 { get; set; }

        public double chargeFreightInstockConfirm { get; set; }

        public double chargeFuelInstockConfirm { get; set; }

        public double chargeHandlingInstockConfirm { get; set; }

        public double chargeOtherInstockConfirm { get; set; }

        public double chargeTotalInstockConfirm { get; set; }

        public double chargeFreightOutstock { get; set; }

        public double chargeFuelOutstock { get; set; }

        public double chargeHandlingOutstock { get; set; }

        public double chargeOtherOutstock { get; set; }

        public double chargeTotalOutstock { get; set; }

        public double chargeFreightChannelConfirm { get; set; }

        public double chargeFuelChannelConfirm { get; set; }

        public double chargeHandlingChannelConfirm { get; set; }

        public double chargeOtherChannelConfirm { get; set; }

        public double chargeTotalChannelConfirm { get; set; }

        public double chargeFreightReceivable { get; set; }

        public double chargeFuelReceivable { get; set; }

        public double chargeHandlingReceivable { get; set; }

        public double chargeOtherReceivable { get; set; }

        public double chargeTotalReceivable { get; set; }

        /// <summary>
        /// The times are kept as strings, so any format or parsing depends on the code that fills
        /// them.
        /// </summary>
        public string timeOrder { get; set; }

        public string timeInstock { get; set; }

        public string timeInstockConfirm { get; set; }

        public string timeOutstock { get; set; }

        public string timeChargeWeightChannelConfirm { get; set; }

    }
}
