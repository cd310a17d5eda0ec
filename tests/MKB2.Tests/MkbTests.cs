using MKB2.src;
using Xunit;

namespace MKB2.Tests
{
    public class MkbTests
    {
        /// <summary>
        /// A new Mkb with page 1's start angles: incoming 0, outgoing -90.
        /// </summary>
        private static Mkb NewMkb()
        {
            Mkb mkb = new Mkb();
            mkb.OutgoingAngle.Value = -90;
            mkb.IncomingAngle.Value = 0;
            return mkb;
        }

        /// <summary>
        /// Only the incoming strand pulls along the measure direction Right or against Left.
        /// </summary>
        private static Mkb NewSingleSidedMkbWithTension50(MeasureDirectionType measureDirectionType)
        {
            Mkb mkb = NewMkb();
            mkb.MeasureDirectionType = measureDirectionType;
            mkb.Storage = Storage.singleSided;
            mkb.RollWeight = 0;
            mkb.Tension = 50;
            return mkb;
        }

        [Fact]
        public void ForcesPerSensorFollowTensionWeightStorageAndAngles()
        {
            Mkb mkb = NewMkb();
            mkb.MeasureDirectionType = MeasureDirectionType.Bottom;
            mkb.Storage = Storage.singleSided;
            mkb.RollWeightType = RollWeightType.kg;
            mkb.RollWeight = 10;
            mkb.Tension = 100;

            // Measuring at 270: the outgoing strand (-90) pulls fully along it, the incoming (0)
            // not at all, and the whole weight counts.
            Assert.Equal(100, mkb.WebTensionPortion, 6);
            Assert.Equal(98.0665, mkb.RollWeightPortion, 6);
            Assert.Equal(198.0665, mkb.TotalForce, 6);

            // Dual-sided halves both portions; lb converts with 4.44822.
            mkb.Storage = Storage.dualSided;
            mkb.RollWeightType = RollWeightType.lb;
            Assert.Equal(50, mkb.WebTensionPortion, 6);
            Assert.Equal(22.2411, mkb.RollWeightPortion, 6);
            Assert.Equal(72.2411, mkb.TotalForce, 6);
        }

        [Fact]
        public void ResultForceDirectionDerivesTheMeasureAngleFromBothStrands()
        {
            Mkb mkb = NewMkb();
            Assert.Equal(MeasureDirectionType.ResultForceDirection, mkb.MeasureDirectionType);
            Assert.Equal(315, mkb.MeasureAngle.Value, 6);

            mkb.IncomingAngle.Value = 180;
            mkb.OutgoingAngle.Value = -180;
            Assert.Equal(180, mkb.MeasureAngle.Value, 6);

            // The derived angle is read-only.
            mkb.MeasureAngle.Value = 10;
            Assert.Equal(180, mkb.MeasureAngle.Value, 6);

            // An outgoing 270, as a setup file may hold, is the same strand as -90.
            mkb.IncomingAngle.Value = 0;
            mkb.OutgoingAngle.Value = 270;
            Assert.Equal(315, mkb.MeasureAngle.Value, 6);
        }

        [Fact]
        public void BlockPositionRefusesDerivedAndCustomDirectionsAndFallsBackToRight()
        {
            Mkb mkb = NewMkb();
            mkb.BlockPosition = BlockPosition.Left;

            Assert.Equal(MeasureDirectionType.Right, mkb.MeasureDirectionType);
            Assert.Equal(0, mkb.MeasureAngle.Value);
            Assert.False(mkb.IsMeasureDirectionCustomAllowed);
            Assert.False(mkb.IsMeasureDirectionResultForceDirectionAllowed);
            Assert.True(mkb.IsMeasureDirectionTopAllowed);

            mkb.MeasureDirectionType = MeasureDirectionType.Custom;
            Assert.Equal(MeasureDirectionType.Right, mkb.MeasureDirectionType);
            mkb.MeasureDirectionType = MeasureDirectionType.Top;
            Assert.Equal(90, mkb.MeasureAngle.Value);

            mkb.BlockPosition = BlockPosition.None;
            mkb.MeasureDirectionType = MeasureDirectionType.Custom;
            mkb.MeasureAngle.Value = 45;
            Assert.Equal(MeasureDirectionType.Custom, mkb.MeasureDirectionType);
            Assert.Equal(45, mkb.MeasureAngle.Value);
        }

        [Fact]
        public void GainFollowsSensorFactorNominalForceAndOutputVoltage()
        {
            Mkb mkb = NewSingleSidedMkbWithTension50(MeasureDirectionType.Right);

            // 1.5 mV/V * 10 V * 50 N / 100 N = 7.5 mV; 10 V / 7.5 mV = 1333.33
            Assert.Equal(7.5, mkb.DifferentialSensorSignal, 6);
            Assert.Equal(1333.333333, mkb.GainResult, 5);

            mkb.SensorFactor = 2;
            mkb.SensorNominalPower = 200;
            mkb.GainVoltage = 5;
            Assert.Equal(5, mkb.DifferentialSensorSignal, 6);
            Assert.Equal(1000, mkb.GainResult, 6);
        }

        [Fact]
        public void BusboxCountsScaleClampAndShowUnsigned()
        {
            Mkb mkb = NewSingleSidedMkbWithTension50(MeasureDirectionType.Left);

            // -50 N of 100 N nominal is -10240 counts; unsigned that is 65536 - 10240.
            Assert.Equal(-50, mkb.TotalForce, 6);
            Assert.Equal(-10240, mkb.BusboxTotalForceS);
            Assert.Equal(55296, mkb.BusboxTotalForceU);
            Assert.False(mkb.LimitBusboxTotalForce);

            // A sensor factor of 2.0 with a busbox of 1.5 scales by 4/3.
            mkb.SensorFactor = 2;
            Assert.Equal(-13653, mkb.BusboxTotalForceS);

            // 200 N is 40960 counts, clamped to the signed 16-bit range and flagged.
            mkb.SensorFactor = 1.5;
            mkb.Tension = -200;
            Assert.Equal(32767, mkb.BusboxTotalForceS);
            Assert.Equal(32767, mkb.BusboxTotalForceU);
            Assert.True(mkb.LimitBusboxTotalForce);
            Assert.False(mkb.LimitBusboxRollWeightPortion);
            mkb.Tension = 200;
            Assert.Equal(-32768, mkb.BusboxTotalForceS);
            Assert.Equal(32768, mkb.BusboxTotalForceU);
            Assert.True(mkb.LimitBusboxTotalForce);

            // No force on a nominal force of 0 gives 0 counts instead of throwing.
            mkb.Tension = 0;
            mkb.SensorNominalPower = 0;
            Assert.Equal(0, mkb.BusboxTotalForceS);
        }
    }
}
