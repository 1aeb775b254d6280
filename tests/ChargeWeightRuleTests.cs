using System;
using LordaVio.bmc;
using LordaVio.entity;
using LordaVio.vo;
using Xunit;

namespace LordaVio.Tests
{
    /// <summary>
    /// The chargeable-weight rules of both price classes, which need no database.
    /// </summary>
    public class ChargeWeightRuleTests
    {
        private static CalculateChargeWeightInputVO input(string ruleId, double volumeBase, params double[][] pieces)
        {
            CalculateChargeWeightInputVO inputVO = new CalculateChargeWeightInputVO();
            inputVO.ruleId = ruleId;
            inputVO.volumeBase = volumeBase;
            foreach (double[] p in pieces)
            {
                inputVO.detail01.Add(new CalculateChargeWeightInputDetail01VO { weight = p[0], length = p[1], width = p[2], height = p[3] });
            }
            return inputVO;
        }

        private static CalculateChargeWeightOutputVO group(CalculateChargeWeightInputVO inputVO, LgPrice price = null)
        {
            return new LgPriceBMC().calculateChargeWeightNoDb(inputVO, price ?? new LgPrice());
        }

        private static CalculateChargeWeightOutputVO channel(CalculateChargeWeightInputVO inputVO, LgPriceChannelPrice channelPrice = null)
        {
            return new LgPriceChannelPriceBMC().calculateChargeWeightNoDb(inputVO, channelPrice ?? new LgPriceChannelPrice());
        }

        [Fact]
        public void cw02RoundsEachPieceUpToHalfAndFloorsOversizePiecesAt40()
        {
            // 2.3 rounds up to 2.5; 100x60x40 has length plus girth 300, so its volume weight 48 stands.
            CalculateChargeWeightOutputVO outVO = group(input("CW02", 5000, new[] { 2.3, 10, 10, 10 }, new[] { 5.0, 100, 60, 40 }));
            Assert.Equal(2.5, outVO.detail01[0].chargeWeight);
            Assert.Equal(48, outVO.detail01[1].chargeWeight);
            Assert.Equal(50.5, outVO.totalChargeWeight);

            // Length plus girth 340 lies between 330 and 419: the floor 40 beats volume 6.
            outVO = group(input("CW02", 100000, new[] { 1.0, 120, 60, 50 }));
            Assert.Equal(40, outVO.totalChargeWeight);
            Assert.Equal(40, outVO.totalVolumeWeight);

            // The channel rule rounds each piece the same way (3.6 to 4) but has no oversize floor.
            outVO = channel(input("CW02", 100000, new[] { 2.3, 120, 60, 50 }, new[] { 2.0, 0, 0, 0 }));
            Assert.Equal(6, outVO.totalChargeWeight);
        }

        [Fact]
        public void cw03SumsTheLargerWeightOfEachPieceWithoutRounding()
        {
            CalculateChargeWeightInputVO inputVO = input("CW03", 5000, new[] { 2.3, 10, 10, 10 }, new[] { 1.0, 50, 40, 30 });
            Assert.Equal(14.3, group(inputVO).totalChargeWeight, 6);
            Assert.Equal(14.3, channel(inputVO).totalChargeWeight, 6);
            Assert.Equal(3.3, channel(inputVO).totalActualWeight, 6);
        }

        [Fact]
        public void otherRulesCompareTotalsAndDiscountTheExcess()
        {
            // Volume 12 + 0 against actual 3 + 3: the volume wins on totals.
            CalculateChargeWeightInputVO inputVO = input("CW01", 5000, new[] { 3.0, 50, 40, 30 }, new[] { 3.0, 0, 40, 30 });
            CalculateChargeWeightOutputVO outVO = group(inputVO);
            Assert.Equal(12, outVO.totalChargeWeight);
            Assert.Equal(12, outVO.detail01[0].chargeWeight);
            Assert.Equal(0, outVO.detail01[1].chargeWeight);

            // com2 (group) and com5 (channel) discount only the excess: 6 * 0.5 + 6 = 9.
            Assert.Equal(9, group(inputVO, new LgPrice { com2 = "0.5" }).totalChargeWeight, 6);
            Assert.Equal(9, channel(inputVO, new LgPriceChannelPrice { com5 = "0.5" }).totalChargeWeight, 6);

            // Actual weight wins: each piece charges its own weight.
            outVO = channel(input("CW01", 5000, new[] { 20.0, 50, 40, 30 }));
            Assert.Equal(20, outVO.totalChargeWeight);
            Assert.Equal(20, outVO.detail01[0].chargeWeight);
        }

        [Fact]
        public void missingRuleOrBaseFallsBackToThePriceAndAZeroBaseThrows()
        {
            // No rule on the input: channelId "CW03" and the price's base 6000 are used instead.
            CalculateChargeWeightInputVO inputVO = input("", 5000, new[] { 1.0, 60, 50, 40 }, new[] { 1.0, 10, 10, 10 });
            Assert.Equal(21, group(inputVO, new LgPrice { channelId = "CW03", volumeBase = 6000 }).totalChargeWeight, 6);
            Assert.Equal(21, channel(inputVO, new LgPriceChannelPrice { channelId = "CW03", volumeBase = 6000 }).totalChargeWeight, 6);

            inputVO = input("CW03", 0, new[] { 1.0, 10, 10, 10 });
            Exception e = Assert.Throws<Exception>(() => group(inputVO, new LgPrice { volumeBase = 0 }));
            Assert.Contains("体积基数为0", e.Message);
            Assert.Throws<Exception>(() => channel(inputVO, new LgPriceChannelPrice { volumeBase = 0 }));
        }
    }
}
