/*
 * Saves one Mkb through PersistenceHelper to a temp file, loads it into a second Mkb that already
 * holds a conflicting setup, and compares the stored settings and two derived results. One test
 * loads a custom angle over a block-fixed direction, the other a block-fixed direction over a
 * custom angle.
 */
using System.IO;
using MKB2.src;
using MKB2.src.persistence;
using Xunit;

namespace MKB2.Tests
{
    public class PersistenceHelperTests
    {
        /// <summary>
        /// Returns opened itself, now filled from the file. The finally deletes the temp file even
        /// when Serialize or Deserialize throws.
        /// </summary>
        private static Mkb RoundTrip(Mkb saved, Mkb opened)
        {
            string fileName = Path.GetTempFileName();
            try
            {
                PersistenceHelper helper = new PersistenceHelper();
                helper.Serialize(fileName, saved);
                helper.Deserialize(fileName, opened);
                return opened;
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// TotalForce and GainResult are derived doubles, compared to 9 places; they differ only if
        /// some input setting was lost or applied differently.
        /// </summary>
        private static void AssertSameSetup(Mkb expected, Mkb actual)
        {
            Assert.Equal(expected.BlockPosition, actual.BlockPosition);
            Assert.Equal(expected.MeasureDirectionType, actual.MeasureDirectionType);
            Assert.Equal(expected.MeasureAngle.Value, actual.MeasureAngle.Value);
            Assert.Equal(expected.IncomingAngle.Value, actual.IncomingAngle.Value);
            Assert.Equal(expected.OutgoingAngle.Value, actual.OutgoingAngle.Value);
            Assert.Equal(expected.Tension, actual.Tension);
            Assert.Equal(expected.RollWeight, actual.RollWeight);
            Assert.Equal(expected.RollWeightType, actual.RollWeightType);
            Assert.Equal(expected.Storage, actual.Storage);
            Assert.Equal(expected.SensorFactor, actual.SensorFactor);
            Assert.Equal(expected.Busbox, actual.Busbox);
            Assert.Equal(expected.TotalForce, actual.TotalForce, 9);
            Assert.Equal(expected.GainResult, actual.GainResult, 9);
        }

        [Fact]
        public void OpenRestoresCustomAngleWithoutBlockOverFixedDirectionWithBlock()
        {
            // SensorFactor 2 and Busbox 1.2 differ from the 1.5 values behind the MkbTests gain
            // and busbox examples, so a field the file drops shows up as a mismatch.
            Mkb saved = new Mkb { Tension = 120, RollWeight = 30, RollWeightType = RollWeightType.lb, Storage = Storage.singleSided, SensorFactor = 2, Busbox = 1.2 };
            saved.IncomingAngle.Value = 10;
            saved.OutgoingAngle.Value = -100;
            saved.MeasureDirectionType = MeasureDirectionType.Custom;
            saved.MeasureAngle.Value = 33;

            // In MkbTests a set block refuses Custom and falls back to Right, so opened's block
            // Top must be replaced before Custom 33 can be restored.
            Mkb opened = new Mkb();
            opened.BlockPosition = BlockPosition.Top;
            opened.MeasureDirectionType = MeasureDirectionType.Bottom;

            AssertSameSetup(saved, RoundTrip(saved, opened));
        }

        [Fact]
        public void OpenRestoresFixedDirectionWithBlockOverCustomAngle()
        {
            Mkb saved = new Mkb { Tension = 80, RollWeight = 5 };
            saved.BlockPosition = BlockPosition.Left;
            saved.MeasureDirectionType = MeasureDirectionType.Top;

            // With Left restored, Top fixes the angle at 90, as in MkbTests, so opened's custom
            // 200 must not survive the load.
            Mkb opened = new Mkb();
            opened.MeasureDirectionType = MeasureDirectionType.Custom;
            opened.MeasureAngle.Value = 200;

            AssertSameSetup(saved, RoundTrip(saved, opened));
        }
    }
}
