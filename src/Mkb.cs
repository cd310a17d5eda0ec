/*
 * Computes the force a sensor sees from a web tension along incoming and outgoing angles plus a
 * roll weight, each projected onto a measuring angle, then derives a differential signal, an
 * amplifier gain and signed and unsigned 16-bit busbox counts from those forces. Input setters
 * raise PropertyChanged for data binding and rerun the part of the chain that depends on them:
 * Calculate runs CalculateForces, then CalculateGain, which ends in CalculateBusbox. Each stage
 * reads the fields the one before it has just written. The three Angle objects belong to the
 * instance and are watched through their PropertyChanged events. In ResultForceDirection mode the
 * measuring angle is derived from the other two and locked, while the fixed modes pin it to 0, 90,
 * 180 or 270 degrees. BlockPosition limits which measuring directions may be chosen and switches
 * to Right when the current one becomes disallowed.
 */
using System;
using System.Windows;
using System.ComponentModel;

namespace MKB2.src {
    public class Mkb: INotifyPropertyChanged {
        private BlockPosition blockPosition;
        private Angle incomingAngle;
        private Angle outgoingAngle;
        private Angle measureAngle;
        private MeasureDirectionType myMeasureDirectionType;
        private double tension;
        private double rollWeight;
        private RollWeightType rollWeightType;
        private Storage storage;
        /// <summary>
        /// The three force results are written only by CalculateForces through their private
        /// setters; CalculateGain and CalculateBusbox read these fields.
        /// </summary>
        private double totalForce;
        private double webTensionPortion;
        private double rollWeightPortion;
        private double oppositeForce;
        /// <summary>
        /// sensorFactor, sensorNominalPower and gainVoltage feed CalculateGain; busbox is compared
        /// with sensorFactor in CalculateBusbox to rescale the counts.
        /// </summary>
        private double sensorFactor;
        private double sensorNominalPower;
        private double differentialSensorSignal;
        private double gainVoltage;
        private double gainResult;
        private double busbox;

        public event PropertyChangedEventHandler PropertyChanged;

        public Mkb() {
            sensorFactor = 1.5;
            sensorNominalPower = 100;
            gainVoltage = 10;
            totalForce = 0;
            webTensionPortion = 0;
            rollWeightPortion = 0;
            oppositeForce = 0;
            busbox = 1.5;

            incomingAngle = new Angle();
            outgoingAngle = new Angle();
            measureAngle = new Angle();
            rollWeight = 0;
            rollWeightType = RollWeightType.kg;
            blockPosition = BlockPosition.None;
            // Goes through the property setter, not the field. BlockPosition is already None, so
            // the direction is allowed, and the ResultForceDirection branch derives the measure
            // angle and runs a first Calculate. The angle handlers are attached only afterwards,
            // so this write triggers none of them.
            MeasureDirectionType = MeasureDirectionType.ResultForceDirection;
            tension = 0;
            storage = Storage.dualSided;

            // Attached last, so later edits to any of the three angles rerun the calculation; the
            // read-only properties expose these same objects for editing in place.
            incomingAngle.PropertyChanged += new PropertyChangedEventHandler(IncomingOrOutgoingAngle_PropertyChanged);
            outgoingAngle.PropertyChanged += new PropertyChangedEventHandler(IncomingOrOutgoingAngle_PropertyChanged);
            measureAngle.PropertyChanged += new PropertyChangedEventHandler(MeasureAngle_PropertyChanged);
        }

        public double Busbox {
            get {
                return busbox;
            }
            set {
                busbox = value;
                // Only the busbox counts depend on this value, so neither the forces nor the gain
                // are recomputed.
                CalculateBusbox();
                FirePropertyChanged("Busbox");
            }
        }

        /// <summary>
        /// Outputs of CalculateBusbox: S is the clamped signed count, U is the same 16 bits read as
        /// unsigned, and each Limit flag is true when its count had to be clamped to the short
        /// range.
        /// </summary>
        public int BusboxTotalForceS { get; set; }
        public int BusboxTotalForceU { get; set; }
        public int BusboxWebTensionPortionS { get; set; }
        public int BusboxWebTensionPortionU { get; set; }
        public int BusboxRollWeightPortionS { get; set; }
        public int BusboxRollWeightPortionU { get; set; }
        public bool LimitBusboxTotalForce { get; set; }
        public bool LimitBusboxWebTensionPortion { get; set; }
        public bool LimitBusboxRollWeightPortion { get; set; }

        public double SensorFactor {
            get {
                return sensorFactor;
            }
            set {
                sensorFactor = value;
                // Reruns the gain and busbox stages only; the forces do not use the sensor
                // settings.
                CalculateGain();
                FirePropertyChanged("SensorFactor");
            }
        }

        public double SensorNominalPower {
            get {
                return sensorNominalPower;
            }
            set {
                sensorNominalPower = value;
                CalculateGain();
                FirePropertyChanged("SensorNominalPower");
            }
        }

        public double DifferentialSensorSignal {
            get {
                return differentialSensorSignal;
            }
            private set {
                differentialSensorSignal = value;
                FirePropertyChanged("DifferentialSensorSignal");
            }
        }

        public double GainVoltage {
            get {
                return gainVoltage;
            }
            set {
                gainVoltage = value;
                CalculateGain();
                FirePropertyChanged("GainVoltage");
            }
        }

        public double GainResult {
            get {
                return gainResult;
            }
            private set {
                gainResult = value;
                FirePropertyChanged("GainResult");
            }
        }

        /// <summary>
        /// CalculateForces overwrites this with TotalForce on each run, so an externally set value
        /// lasts only until the next input change.
        /// </summary>
        public double OppositeForce {
            get {
                return oppositeForce;
            }
            set {
                oppositeForce = value;
                FirePropertyChanged("OppositeForce");
            }
        }

        public double TotalForce {
            get {
                return totalForce;
            }
            private set {
                totalForce = value;
                FirePropertyChanged("TotalForce");
            }
        }

        /// <summary>
        /// These six flags have no field and depend only on BlockPosition, whose setter raises
        /// change events for all of them.
        /// </summary>
        public bool IsMeasureDirectionLeftAllowed {
            get {
                return IsMeasureDirectionAllowed(MeasureDirectionType.Left);
            }
        }

        public bool IsMeasureDirectionRightAllowed {
            get {
                return IsMeasureDirectionAllowed(MeasureDirectionType.Right);
            }
        }

        public bool IsMeasureDirectionBottomAllowed {
            get {
                return IsMeasureDirectionAllowed(MeasureDirectionType.Bottom);
            }
        }

        public bool IsMeasureDirectionCustomAllowed {
            get {
                return IsMeasureDirectionAllowed(MeasureDirectionType.Custom);
            }
        }

        public bool IsMeasureDirectionResultForceDirectionAllowed {
            get {
                return IsMeasureDirectionAllowed(MeasureDirectionType.ResultForceDirection);
            }
        }

        public bool IsMeasureDirectionTopAllowed {
            get {
                return IsMeasureDirectionAllowed(MeasureDirectionType.Top);
            }
        }

        public double WebTensionPortion {
            get {
                return webTensionPortion;
            }
            private set {
                webTensionPortion = value;
                FirePropertyChanged("WebTensionPortion");
            }
        }

        public double RollWeightPortion {
            get {
                return rollWeightPortion;
            }
            private set {
                rollWeightPortion = value;
                FirePropertyChanged("RollWeightPortion");
            }
        }

        public double Tension {
            get {
                return tension;
            }
            set {
                tension = value;
                // The event for the input goes out before Calculate, so listeners see the new
                // tension before the events of the derived values.
                FirePropertyChanged("Tension");
                Calculate();
            }
        }

        public double RollWeight {
            get {
                return rollWeight;
            }
            set {
                rollWeight = value;
                FirePropertyChanged("RollWeight");
                Calculate();
            }
        }

        public RollWeightType RollWeightType {
            get {
                return rollWeightType;
            }
            set {
                rollWeightType = value;
                FirePropertyChanged("RollWeightType");
                Calculate();
            }
        }

        public Storage Storage {
            get {
                return storage;
            }
            set {
                storage = value;
                FirePropertyChanged("Storage");
                Calculate();
            }
        }

        public MeasureDirectionType MeasureDirectionType {
            get {
                return myMeasureDirectionType;
            }
            set {
                // A direction blocked by the current BlockPosition is dropped silently: no change
                // and no event.
                if(!IsMeasureDirectionAllowed(value)) {
                    return;
                }

                // The field is set before the angle is written because writing measureAngle.Value
                // can reach MeasureAngle_PropertyChanged, which checks this field to decide
                // whether to run Calculate.
                myMeasureDirectionType = value;
                // Unlocked first so the fixed values below can be written; each fixed case locks
                // it again, and Custom leaves the current value editable.
                measureAngle.ReadOnly = false;

                switch(myMeasureDirectionType) {
                    case MeasureDirectionType.Bottom:
                        measureAngle.Value = 270;
                        measureAngle.ReadOnly = true;
                        break;
                    case MeasureDirectionType.Left:
                        measureAngle.Value = 180;
                        measureAngle.ReadOnly = true;
                        break;
                    case MeasureDirectionType.ResultForceDirection:
                        // Derives and locks the angle and runs Calculate itself.
                        CalculateMeasureAngleWithForceDirectionAndUpdateForces();
                        break;
                    case MeasureDirectionType.Right:
                        measureAngle.Value = 0;
                        measureAngle.ReadOnly = true;
                        break;
                    case MeasureDirectionType.Top:
                        measureAngle.Value = 90;
                        measureAngle.ReadOnly = true;
                        break;
                    case MeasureDirectionType.Custom:
                        measureAngle.ReadOnly = false;
                        break;
                }
                FirePropertyChanged("MeasureDirectionType");
            }
        }

        public Angle IncomingAngle {
            get {
                return incomingAngle;
            }
        }

        public Angle OutgoingAngle {
            get {
                return outgoingAngle;
            }
        }

        public Angle MeasureAngle {
            get {
                return measureAngle;
            }
        }

        public BlockPosition BlockPosition {
            get {
                return blockPosition;
            }
            set {
                blockPosition = value;
                // Availability events go out before the direction check, so a bound view updates
                // its allowed options before a forced switch to Right is announced.
                FirePropertyChangedForAllMeasureDirections();
                FirePropertyChanged("BlockPosition");
                ChangeMeasureDirectionIfNecessary();
            }
        }

        /// <summary>
        /// Raises PropertyChanged for any name given, without recomputing anything.
        /// </summary>
        public void CallPropertyChanged(string propertyName) {
            FirePropertyChanged(propertyName);
        }

        private void IncomingOrOutgoingAngle_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
            // The measure angle follows the incoming and outgoing angles in this mode, so it is
            // re-derived first, and that step already runs Calculate; Calculate then runs again in
            // every mode.
            if(myMeasureDirectionType == MeasureDirectionType.ResultForceDirection) {
                CalculateMeasureAngleWithForceDirectionAndUpdateForces();
            }
            Calculate();
        }

        private void MeasureAngle_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
            // Skipped in ResultForceDirection mode, where the angle is written by
            // CalculateMeasureAngleWithForceDirectionAndUpdateForces, which calls Calculate
            // itself.
            if(myMeasureDirectionType != MeasureDirectionType.ResultForceDirection) {
                Calculate();
            }
        }

        private void RollWeight_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
            Calculate();
        }

        private bool IsMeasureDirectionAllowed(MeasureDirectionType measureDirectionType) {
            // Only ResultForceDirection and Custom are ever refused, and only while BlockPosition
            // is not None; the four fixed directions are always allowed.
            bool measureDirectionAllowed = true;
            if(BlockPosition != BlockPosition.None) {
                if(measureDirectionType == MeasureDirectionType.ResultForceDirection || measureDirectionType == MeasureDirectionType.Custom) {
                    measureDirectionAllowed = false;
                }
            }
            return measureDirectionAllowed;
        }

        private void FirePropertyChanged(string name) {
            if(PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private void FirePropertyChangedForAllMeasureDirections() {
            FirePropertyChanged("IsMeasureDirectionLeftAllowed");
            FirePropertyChanged("IsMeasureDirectionRightAllowed");
            FirePropertyChanged("IsMeasureDirectionBottomAllowed");
            FirePropertyChanged("IsMeasureDirectionCustomAllowed");
            FirePropertyChanged("IsMeasureDirectionResultForceDirectionAllowed");
            FirePropertyChanged("IsMeasureDirectionTopAllowed");
        }

        private void ChangeMeasureDirectionIfNecessary() {
            if(!IsMeasureDirectionAllowed(MeasureDirectionType)) {
                // Right is always allowed, so this assignment through the setter cannot be
                // rejected; it pins the measure angle to 0.
                MeasureDirectionType = MeasureDirectionType.Right;
                FirePropertyChanged("MeasureDirectionType");
            }
        }

        private void Calculate() {
            // Order matters: CalculateGain reads webTensionPortion, which CalculateForces has just
            // written, and ends with CalculateBusbox, which reads all three force fields.
            CalculateForces();
            CalculateGain();
        }

        /// <summary>
        /// Note the argument order: upper limit first, then lower. A NaN becomes 0.
        /// </summary>
        private double LimitValue(double value, double upperLimit, double lowerLimit) {
            if(double.IsNaN(value)) {
                return 0;
            }

            if(value > upperLimit) {
                return upperLimit;
            }

            if(value < lowerLimit) {
                return lowerLimit;
            }

            return value;
        }

        private int ConvertSignedInt16ToUnsignedInt16(int signedInt16) {
            // Reads a value in the short range as the same 16 bits unsigned: -1 becomes 65535,
            // -32768 becomes 32768, and 0 to 32767 stay unchanged.
            if(signedInt16 < 0) {
                return 65536 + signedInt16;
            } else {
                return signedInt16;
            }
        }

        private void CalculateBusbox() {
            // Converts each force to counts at 20480 per sensorNominalPower: a nominal value of
            // 100 and a total force of 50 give 204.8 * 50 = 10240.
            var busboxTotalForce = 20480 / sensorNominalPower * totalForce;
            var busboxWebTensionPortion = 20480 / sensorNominalPower * webTensionPortion;
            var busboxRollWeightPortion = 20480 / sensorNominalPower * rollWeightPortion;

            // When the busbox factor differs from the sensor factor, the counts are scaled by
            // their ratio. A sensor factor of 1.5 with a busbox of 3 halves 10240 to 5120. Both
            // default to 1.5, so no scaling happens until one of them changes.
            if(sensorFactor != busbox) {
                busboxTotalForce *= sensorFactor / busbox;
                busboxWebTensionPortion *= sensorFactor / busbox;
                busboxRollWeightPortion *= sensorFactor / busbox;
            }

            // Each count is clamped to the short range, and its flag is set when clamping changed
            // the value. A total force of 200 at nominal 100 gives 40960, which becomes 32767 with
            // the flag true. The flag's event fires only when its state flips.
            var newValue = busboxTotalForce;
            var oldLimitBusboxTotalForce = LimitBusboxTotalForce;
            busboxTotalForce = LimitValue(busboxTotalForce, short.MaxValue, short.MinValue);
            LimitBusboxTotalForce = (newValue != busboxTotalForce);
            if( oldLimitBusboxTotalForce != LimitBusboxTotalForce)
            {
                FirePropertyChanged("LimitBusboxTotalForce");
            }

            newValue = busboxWebTensionPortion;
            var oldLimitBusboxWebTensionPortion = LimitBusboxWebTensionPortion;
            busboxWebTensionPortion = LimitValue(busboxWebTensionPortion, short.MaxValue, short.MinValue);
            LimitBusboxWebTensionPortion = (newValue != busboxWebTensionPortion);
            if (oldLimitBusboxWebTensionPortion != LimitBusboxWebTensionPortion)
            {
                FirePropertyChanged("LimitBusboxWebTensionPortion");
            }

            newValue = busboxRollWeightPortion;
            var oldLimitBusboxRollWeightPortion = LimitBusboxRollWeightPortion;
            busboxRollWeightPortion = LimitValue(busboxRollWeightPortion, short.MaxValue, short.MinValue);
            LimitBusboxRollWeightPortion = (newValue != busboxRollWeightPortion);
            if (oldLimitBusboxRollWeightPortion != LimitBusboxRollWeightPortion)
            {
                FirePropertyChanged("LimitBusboxRollWeightPortion");
            }

            // Convert.ToInt32 rounds to the nearest integer, and halves go to the even neighbour.
            // A NaN, such as 0 force with a nominal value of 0, was made 0 by LimitValue and is
            // flagged.
            BusboxTotalForceS = Convert.ToInt32(busboxTotalForce);
            BusboxWebTensionPortionS = Convert.ToInt32(busboxWebTensionPortion);
            BusboxRollWeightPortionS = Convert.ToInt32(busboxRollWeightPortion);
            BusboxTotalForceU = ConvertSignedInt16ToUnsignedInt16(BusboxTotalForceS);
            BusboxWebTensionPortionU = ConvertSignedInt16ToUnsignedInt16(BusboxWebTensionPortionS);
            BusboxRollWeightPortionU = ConvertSignedInt16ToUnsignedInt16(BusboxRollWeightPortionS);

            // All six count events fire on every run, whether or not the values changed.
            FirePropertyChanged("BusboxTotalForceS");
            FirePropertyChanged("BusboxTotalForceU");
            FirePropertyChanged("BusboxWebTensionPortionS");
            FirePropertyChanged("BusboxWebTensionPortionU");
            FirePropertyChanged("BusboxRollWeightPortionS");
            FirePropertyChanged("BusboxRollWeightPortionU");
        }

        private void CalculateGain() {
            // With factor 1.5, nominal 100 and a web tension portion of 200, the signal is 1.5 *
            // 10 * 200 / 100 = 30 and the gain 10 * 1000 / 30, about 333.3. A zero web tension
            // portion, as with the defaults, makes the signal 0, and double division then gives
            // infinity or NaN rather than throwing.
            DifferentialSensorSignal = sensorFactor * 10 * webTensionPortion / sensorNominalPower;
            GainResult = gainVoltage * 1000 / differentialSensorSignal;
            CalculateBusbox();
        }

        private void CalculateForces() {
            // The roll weight acts at 270 degrees, so only its projection on the measure angle
            // counts: cos(270 - 270) = 1 for Bottom, cos(180) = -1 for Top, and about 0 for Left
            // and Right.
            double rollWeightPortion = Math.Cos(MathHelper.DegreeToRadian(270 - measureAngle.Value)) * rollWeight;

            var incomingRelative = incomingAngle.Value - measureAngle.Value;
            var outgoingRelative = outgoingAngle.Value - measureAngle.Value;
            // Both strands carry the same tension, each projected on the measure angle: incoming
            // 30, outgoing 150, measure 90 and tension 100 give cos(-60)*100 + cos(60)*100 = 100.
            double webTensionPortion = Math.Cos(MathHelper.DegreeToRadian(incomingRelative)) * tension + Math.Cos(MathHelper.DegreeToRadian(outgoingRelative)) * tension;

            // Dual-sided storage halves both portions before the unit conversion.
            if(storage == Storage.dualSided) {
                rollWeightPortion /= 2;
                webTensionPortion /= 2;
            }

            // Only the roll weight is converted, by standard gravity for kg and by newtons per
            // pound-force for lb; any other RollWeightType leaves it as entered, and the tension
            // is never converted.
            if(rollWeightType == RollWeightType.kg) {
                rollWeightPortion *= 9.80665;
            } else if(rollWeightType == RollWeightType.lb) {
                rollWeightPortion *= 4.44822;
            }

            // Written through the private setters so each raises its event; TotalForce is summed
            // from the values just stored.
            WebTensionPortion = webTensionPortion;
            RollWeightPortion = rollWeightPortion;
            TotalForce = WebTensionPortion + RollWeightPortion;
            OppositeForce = TotalForce;
        }

        private void CalculateMeasureAngleWithForceDirectionAndUpdateForces() {
            var incomingAngle = this.incomingAngle.Value;
            // The outgoing angle is turned by 180 degrees, the mean of it and the incoming angle
            // is taken, and 90 is subtracted. Incoming 30 and outgoing 150 give a turned value of
            // 330, a mean of 180 and a measure angle of 90.
            var outgoingAngle = (this.outgoingAngle.Value + 180) % 360;

            // The modulo brings values of 360 and above into range before the comparison below;
            // negative angles are raised here.
            while(outgoingAngle < 0) {
                outgoingAngle += 360;
            }

            var calculatedAngle = (incomingAngle + outgoingAngle) / 2 - 90;

            // Incoming 300 with outgoing 0 gives a turned value of 180 and 240 - 90 = 150; since
            // incoming is larger, 180 is added, giving 330.
            if(incomingAngle > outgoingAngle) {
                calculatedAngle += 180;
            }

            // The +180 step can push the value to 360 or beyond, so it is reduced modulo 360; the
            // loop below lifts negative results, since C# % keeps the sign of the dividend.
            calculatedAngle %= 360;

            while(calculatedAngle < 0) {
                calculatedAngle += 360;
            }

            // Unlocked only for this write and locked again, so the derived angle stays read-only.
            // The write can reach MeasureAngle_PropertyChanged, which skips Calculate in this
            // mode, so Calculate is called explicitly.
            MeasureAngle.ReadOnly = false;
            MeasureAngle.Value = calculatedAngle;
            MeasureAngle.ReadOnly = true;
            Calculate();
        }
    }
}
