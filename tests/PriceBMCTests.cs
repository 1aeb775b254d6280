/*
 * Exercises the two price calculators on rows set up per test: calPriceChargeForGroup with a group
 * price, its bands and its handling row, and calChargeForBase with a channel price, its bands and
 * its handling row. Each helper builds one price or band and returns the price id. Inputs carry
 * either detail lines to weigh (flag "2") or a given charge weight (flag "1"). Each test traces
 * freight, fuel, handling and total through one band, then checks which faulty inputs are refused
 * and with which message.
 */
using System;
using LordaVio.bmc;
using LordaVio.entity;
using LordaVio.vo;
using Xunit;

namespace LordaVio.Tests
{
    /// <summary>
    /// The group price (instock) and the channel price (outstock) calculations against their rows.
    /// </summary>
    [Collection("database")]
    public class PriceBMCTests
    {
        /// <summary>
        /// One group band at level L1 and package type P02, covering min to max in steps of 0.5,
        /// with a fuel proportion of 0.1. constantFuel decides whether that fuel is charged.
        /// </summary>
        private static void groupBand(string priceId, int groupSeq, string destination, string areaCode, string priceType, double price,
            double min, double max, string constantFuel)
        {
            Db.insert("LG_VIEW_PRICE_GROUP", "PRICE_ID", priceId, "GROUP_SEQ", groupSeq, "PRICE_LEVEL", "L1", "DESTINATION_ID", destination,
                "AREA_CODE", areaCode, "PACKAGE_TYPE", "P02", "ACOUNT_MIN", min, "ACOUNT_MAX", max, "PRICE_TYPE", priceType, "PRICE", price,
                "STEP", 0.5, "CONSTANT_FUEL", constantFuel, "FUEL_CHARGE_PROPORTION", 0.1);
        }

        private static string groupPrice(int groupSeq, string handlingType, double handling)
        {
            string priceId = Db.id("GP");
            // The version is written with a trailing space, and the first test expects
            // realPriceVersion "V2", so it comes back trimmed.
            Db.insert("LG_PRICE_GROUP_PRICE", "PRICE_ID", priceId, "GROUP_SEQ", groupSeq, "PRICE_VERSION", "V2 ");
            // Handling covers 0 to 30 under handlingType. The tests' numbers show "KG" charging
            // per weight unit and "DR" charging a flat amount.
            Db.insert("LG_PRICE_LEVEL_CHARGE_OTHER_GROUP", "PRICE_ID", priceId, "PRICE_LEVEL", "L1", "GROUP_SEQ", groupSeq,
                "WEIGHT_FROM", 0, "WEIGHT_TO", 30, "CAL_TYPE", handlingType, "CHARGE", handling);
            return priceId;
        }

        private static CalPriceChargeInVO groupInput(string priceId, int groupSeq, string flag, string destination)
        {
            // Package type P02 matches every band groupBand writes.
            return new CalPriceChargeInVO { calChargeWeightFlag = flag, priceId = priceId, groupSeq = groupSeq, destination = destination, packageType = "P02" };
        }

        private static CalPriceChargeInVO channelInput(string priceId, string destination, params double[] weights)
        {
            // Detail lines carry only a weight: no dimensions and no count.
            CalPriceChargeInVO inVO = new CalPriceChargeInVO { calChargeWeightFlag = "2", priceId = priceId, destination = destination };
            foreach (double weight in weights)
            {
                inVO.detail01.Add(new CalculatePriceInputDetail01VO { weight = weight });
            }
            return inVO;
        }

        private static string channelPrice(string destination, string areaCode, string calType, double charge, string handlingType, double handling)
        {
            string priceId = Db.id("CP");
            Db.insert("LG_PRICE_CHANNEL_PRICE", "PRICE_ID", priceId, "BANKER_ID", AppConfig.bankerId);
            channelBand(priceId, destination, areaCode, calType, charge);
            // The handling row spans 0 to 30 at level L1, like the band.
            Db.insert("LG_PRICE_CHANNEL_PRICE_LEVEL_CHARGE_BASE_OTHER", "PRICE_ID", priceId, "PRICE_LEVEL", "L1", "WEIGHT_FROM", 0,
                "WEIGHT_UTIL", 30, "CAL_TYPE", handlingType, "CHARGE", handling);
            return priceId;
        }

        private static void channelBand(string priceId, string destination, string areaCode, string calType, double charge)
        {
            Db.insert("LG_VIEW_PRICE_CHANNEL_PRICE_BASE", "PRICE_ID", priceId, "PRICE_LEVEL", "L1", "DESTINATION_ID", destination,
                "AREA_CODE", areaCode, "WEIGHT_FROM", 0, "WEIGHT_UTIL", 30, "CAL_TYPE", calType, "CHARGE", charge, "STEP", 0.5,
                "FUEL_CHARGE_PROPORTION", 0.2);
        }

        [Fact]
        public void groupPriceFromDetailLinesChargesPerStepWithFuel()
        {
            string priceId = groupPrice(7, "KG", 2);
            groupBand(priceId, 7, "GB", "X", "MU", 10, 0, 30, "0");
            CalPriceChargeInVO inVO = groupInput(priceId, 7, "2", "GB");
            // A line of two 2.3 kg pieces: 4.6 kg, rounded up to the 0.5 step, is 5 kg.
            inVO.detail01.Add(new CalculatePriceInputDetail01VO { weight = 2.3, length = 10, width = 10, height = 10, count = 2 });

            // Freight MU is 10 × 5 = 50. KG handling is 2 × 5 = 10. Fuel is 0.1 × 50 = 5, since
            // CONSTANT_FUEL is "0". The total is 50 + 10 + 5 = 65.
            CalPriceChargeOutVO outVO = new LgPriceBMC().calPriceChargeForGroup(inVO, new LgPrice { chargeWeightCalType = "CW03", volumeBase = 5000 });
            Assert.Equal(5, outVO.chargeWeight);
            Assert.Equal(50, outVO.freightCharge);
            Assert.Equal(10, outVO.handlingCharge);
            Assert.Equal(5, outVO.fuelCharge);
            Assert.Equal(65, outVO.totalCharge);
            Assert.Equal("V2", outVO.realPriceVersion);
        }

        [Fact]
        public void groupPriceFromAGivenWeightIsFlatForItsBand()
        {
            string priceId = groupPrice(8, "DR", 15);
            // The two NY bands meet at 10. The CA band of 500 is never chosen for area NY.
            groupBand(priceId, 8, "US", "NY", "FX", 80, 0, 10, "1");
            groupBand(priceId, 8, "US", "NY", "FX", 120, 10, 20, "1");
            groupBand(priceId, 8, "US", "CA", "FX", 500, 0, 10, "1");
            CalPriceChargeInVO inVO = groupInput(priceId, 8, "1", "US");
            inVO.chargeWeight = "10";
            inVO.areaCode = "NY";

            // 10 lies on the edge and falls in the lower band; no fuel unless CONSTANT_FUEL is '0'.
            CalPriceChargeOutVO outVO = new LgPriceBMC().calPriceChargeForGroup(inVO, new LgPrice());
            Assert.Equal(80, outVO.freightCharge);
            Assert.Equal(0, outVO.fuelCharge);
            // DR handling is the flat 15, so the total is 80 + 15 = 95.
            Assert.Equal(15, outVO.handlingCharge);
            Assert.Equal(95, outVO.totalCharge);
            Assert.Equal(10, outVO.chargeWeight);

            // Outside the US the area code is dropped, so the GB band of any area matches.
            groupBand(priceId, 8, "GB", "ZZ", "FX", 70, 0, 10, "1");
            inVO = groupInput(priceId, 8, "1", "GB");
            inVO.chargeWeight = "3";
            inVO.areaCode = "NY";
            Assert.Equal(70, new LgPriceBMC().calPriceChargeForGroup(inVO, new LgPrice()).freightCharge);
        }

        [Fact]
        public void groupPriceRefusesMissingDetailsVersionOrBand()
        {
            string priceId = groupPrice(9, "DR", 0);
            groupBand(priceId, 9, "GB", "X", "FX", 80, 0, 10, "0");
            LgPriceBMC bmc = new LgPriceBMC();

            // The first refusal is flag "2" without any detail line.
            Exception e = Assert.Throws<Exception>(() => bmc.calPriceChargeForGroup(groupInput(priceId, 9, "2", "GB"), new LgPrice()));
            Assert.Contains("包裹重量尺寸数据缺失", e.Message);

            // Group 99 has no group price row, so the version lookup fails.
            CalPriceChargeInVO inVO = groupInput(priceId, 99, "1", "GB");
            inVO.chargeWeight = "3";
            e = Assert.Throws<Exception>(() => bmc.calPriceChargeForGroup(inVO, new LgPrice()));
            Assert.Contains("报价被移除", e.Message);

            inVO = groupInput(priceId, 9, "1", "GB");
            // 11 is above the only band's maximum of 10, so no band matches.
            inVO.chargeWeight = "11";
            e = Assert.Throws<Exception>(() => bmc.calPriceChargeForGroup(inVO, new LgPrice()));
            Assert.Contains("入荷报价计算费用不存在", e.Message);
        }

        [Fact]
        public void channelPriceChargesPerWholeUnitAndKeepsTheCheapestRow()
        {
            string priceId = channelPrice("GB", "X", "MU", 10, "KG", 1);
            // This is a second GB band at 12 in another area. With no area code given, both GB
            // rows match and the cheaper 10 is kept, giving 30 rather than 36.
            channelBand(priceId, "GB", "Y", "MU", 12);
            LgPriceChannelPrice channel = new LgPriceChannelPrice { chargeWeightCalType = "CW03", volumeBase = 5000 };

            // 2.1 kg is billed as 3 units of 10; handling 1 per step of 0.5, so 2.5; fuel 20%.
            CalPriceChargeOutVO outVO = new LgPriceChannelPriceBMC().calChargeForBase(channelInput(priceId, "GB", 2.1), channel);
            // Fuel is 0.2 × 30 = 6, and the total is 30 + 6 + 2.5 = 38.5. The charge weight is
            // reported unrounded.
            Assert.Equal(30, outVO.freightCharge);
            Assert.Equal(6, outVO.fuelCharge);
            Assert.Equal(2.5, outVO.handlingCharge);
            Assert.Equal(38.5, outVO.totalCharge);
            Assert.Equal(2.1, outVO.chargeWeight);

            // In the US the area code selects its row: the dearer one here.
            priceId = channelPrice("US", "NY", "FX", 40, "DR", 5);
            // The CA band at 30 is cheaper but is left out by area NY. DR handling is the flat 5.
            channelBand(priceId, "US", "CA", "FX", 30);
            CalPriceChargeInVO inVO = channelInput(priceId, "US", 4);
            inVO.areaCode = "NY";
            outVO = new LgPriceChannelPriceBMC().calChargeForBase(inVO, channel);
            Assert.Equal(40, outVO.freightCharge);
            Assert.Equal(5, outVO.handlingCharge);
        }

        [Fact]
        public void channelPriceRefusesNoBandAndAnUnknownFlag()
        {
            string priceId = channelPrice("GB", "X", "FX", 40, "DR", 5);
            LgPriceChannelPrice channel = new LgPriceChannelPrice { chargeWeightCalType = "CW03", volumeBase = 5000 };

            // 31 is above the band's WEIGHT_UTIL of 30, so there is no result.
            Exception e = Assert.Throws<Exception>(() => new LgPriceChannelPriceBMC().calChargeForBase(channelInput(priceId, "GB", 31), channel));
            Assert.Contains("出荷价格计算无结果", e.Message);

            CalPriceChargeInVO inVO = channelInput(priceId, "GB", 3);
            // Flag "0" is refused with a different message from the one for a missing band.
            inVO.calChargeWeightFlag = "0";
            e = Assert.Throws<Exception>(() => new LgPriceChannelPriceBMC().calChargeForBase(inVO, channel));
            Assert.Contains("出荷报价SQL错误", e.Message);
        }
    }
}
