namespace LordaVio.vo
{
    /// <summary>
    /// One package line of a price calculation; count pieces of the same size and weight.
    /// </summary>
    class CalculatePriceInputDetail01VO
    {
        public double weight { get; set; }

        public double length { get; set; }

        public double width { get; set; }

        public double height { get; set; }

        public int count { get; set; } = 1;
    }
}
