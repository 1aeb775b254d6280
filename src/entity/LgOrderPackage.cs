/*
 * Holds one package of an order: its dimensions and weight as doubles plus reference strings.
 */
namespace LordaVio.entity
{
    class LgOrderPackage
    {
        public string orderId { get; set; }

        public string trackingNumber { get; set; }

        /// <summary>
        /// detailSeq and packageIndex are doubles, not integers.
        /// </summary>
        public double detailSeq { get; set; }

        public double packageIndex { get; set; }

        public string referenceNumber { get; set; }

        public double length { get; set; }

        public double width { get; set; }

        public double height { get; set; }

        public double weight { get; set; }

        public string invoiceNo { get; set; }

        public string com1 { get; set; }

        public string com2 { get; set; }

    }
}
