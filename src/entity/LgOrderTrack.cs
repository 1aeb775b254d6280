namespace LordaVio.entity
{
    /// <summary>
    /// One tracking event of an order, keyed by order and banker.
    /// </summary>
    class LgOrderTrack
    {
        /// <summary>
        /// 订单编号
        /// </summary>
        public string orderId { get; set; }

        public string bankerId { get; set; }

        /// <summary>
        /// The flag is kept as a free string; no values are enforced here.
        /// </summary>
        public string trackFlag { get; set; }

        /// <summary>
        /// 轨迹信息
        /// </summary>
        public string trackInfo { get; set; }

        /// <summary>
        /// 轨迹时间
        /// </summary>
        public string trackTime { get; set; }

        /// <summary>
        /// 轨迹地点
        /// </summary>
        public string trackPlace { get; set; }

        /// <summary>
        /// 轨迹状态
        /// </summary>
        public string trackState { get; set; }
    }
}
