/*
 * Turns each frame of twelve pressure readings from one insole into a centre-of-pressure model,
 * and derives a left/right balance split from it. HandleNewLivePressureData sends the frame to the
 * right (primary) or left model through CalibrateAndUpdateCOP. That method gets position and
 * aggregate pressure from UpdateCOPFromPressureData, then adapts a running minimum to produce a
 * calibrated pressure. Both feet then pass through UpdatePmax, which tracks per-step pressure
 * peaks using the stepRight and stepLeft flags. After that a combined centre model is built and
 * the balance percentages are recomputed. All adaptive state lives in the COPModel instances and
 * the two step flags, so each frame builds on the results of the frames before it.
 */
using System;
using dorviVo.App.Models;
using System.Linq;

namespace dorviVo.App.Utils
{
	public class CentreOfPressureController
	{
		#region public members

		/// <summary>
		/// Recalculated only from primary-insole frames, and replaced by a clone at the start of
		/// every frame.
		/// </summary>
		public COPModel RightCOP { get; set; } = new COPModel();
		/// <summary>
		/// Recalculated only from non-primary frames, and cloned every frame just like RightCOP.
		/// </summary>
		public COPModel LeftCOP { get; set; } = new COPModel();
		/// <summary>
		/// Rebuilt from both foot models under CenterCOPLock after every frame.
		/// </summary>
		public COPModel CenterCOP { get; set; } = new COPModel();
		/// <summary>
		/// Always 100 minus LeftBalanceValue once a frame has been handled.
		/// </summary>
		public int RightBalanceValue { get; set; }
		public int LeftBalanceValue { get; set; }

		public void ResetAdaptiveCalibration()
		{
		}

		/// <summary>
		/// Only the model matching isPrimaryInsole is recalculated. The other foot keeps its
		/// previous values but still feeds peak tracking, the centre model and the balance split,
		/// so every frame refreshes the derived values of both sides.
		/// </summary>
		public void HandleNewLivePressureData(bool isPrimaryInsole, int[] pressureData)
		{
			// New instances for every frame, so a consumer that compares references sees each update.
			this.RightCOP = this.RightCOP.Clone();
			this.LeftCOP = this.LeftCOP.Clone();

			if (isPrimaryInsole)
			{
				// The step flag goes in and comes back because CalibrateAndUpdateCOP raises it
				// whenever this foot is judged to be on the ground.
				this.stepRight = this.CalibrateAndUpdateCOP(isPrimaryInsole, this.RightCOP, this.stepRight, pressureData);
			}
			else
			{
				this.stepLeft = this.CalibrateAndUpdateCOP(isPrimaryInsole, this.LeftCOP, this.stepLeft, pressureData);
			}


			// Both feet are checked on every frame, each against the other foot's in-air state. A
			// grounded foot records a peak only while the opposite foot could be in the air, and
			// its step closes once it lifts again.
			this.stepRight = UpdatePmax(this.RightCOP, this.LeftCOP, this.stepRight, nPMaxMaxAvgSamples);
			this.stepLeft = UpdatePmax(this.LeftCOP, this.RightCOP, this.stepLeft, nPMaxMaxAvgSamples);

			/* calculate balancing on the fly */
			this.RightCOP.CalcBalanceValue();
			this.LeftCOP.CalcBalanceValue();

			lock (this.CenterCOPLock)
			{
				this.CenterCOP = new COPModel(this.RightCOP, this.LeftCOP);
			}
			double balanceSum = this.RightCOP.BalanceValue + this.LeftCOP.BalanceValue;
			// Math.Round uses its default round-to-even rule. Left 30 and right 70 give 30/70;
			// left 1 and right 7 give 12.5, which rounds to 12, so the split is 12/88. A sum of
			// zero or less falls back to 50/50.
			LeftBalanceValue = balanceSum > 0 ? (int)Math.Round((this.LeftCOP.BalanceValue / balanceSum) * 100) : 50;
			RightBalanceValue = 100 - LeftBalanceValue;
		}
		#region Ctor

		/// <summary>
		/// Initializes a new instance of the <see cref="CentreOfPressureController" /> class.
		/// </summary>
		public CentreOfPressureController()
		{
		}
		#endregion

		#endregion

		#region Static calibration constants
		/// <summary>
		/// Both factors multiply the running minimum. With a minimum of 100, pressures at or below
		/// 115 are offset by 115, those at or above 120 are offset by 100, and values in between
		/// are interpolated.
		/// </summary>
		private const double COPDynamicMinValueOffsetFactor = 1.15; // adaptivity: bottom limit relative to minMaxAvg
		private const double COPDynamicMinValueInterpFactor = 1.2; // adaptivity: switch from interp. region to dynamic region

		/// <summary>
		/// Caps the MinAvgSamples counter that CalibrateAndUpdateCOP increments.
		/// </summary>
		private const int nPMinMaxAvgSamples = 100; // adaptivity: max number of min-samples
		/// <summary>
		/// UpdatePmax copies peaks straight into PmaxAvg while fewer than this many steps have been
		/// counted, and switches to a moving average afterwards.
		/// </summary>
		private const int nPMaxMaxAvgSamples = 5; // adaptivity: max number of max-samples

		/// <summary>
		/// Raised while a foot is seen on the ground, and cleared by UpdatePmax once that foot's
		/// step peak has been recorded.
		/// </summary>
		private bool stepLeft;
		private bool stepRight;

		/* locks */
		private readonly Object CenterCOPLock = new Object();
		#endregion

		#region Static calculation helper
		/// <summary>
		/// Returns the offset to subtract from val. For minVal 100, valLeft is 115 and valRight is
		/// 120. A val of 110 returns 115, 125 returns 100, and 117.5 gives alpha 0.5 and returns
		/// 107.5, so the offset slides down as pressure rises.
		/// </summary>
		private double CalcInterpolatedMinVal(double val, double minVal)
		{
			var valLeft = minVal * COPDynamicMinValueOffsetFactor;
			var valRight = minVal * COPDynamicMinValueInterpFactor;

			if (val <= valLeft)
			{
				return valLeft;
			}
			if (val >= valRight)
			{
				return minVal;
			}

			var alpha = (valRight - val) / (valRight - valLeft);

			return (1 - alpha) * minVal + alpha * valLeft;
		}
		/// <summary>
		/// Weighted running mean in which the old value counts n times. For cur 160, old 100 and n
		/// 5 it gives (160 + 500) / 6 = 110.
		/// </summary>
		private static double ConMovAvg(double cur, double old, int n)
		{
			return (cur + n * old) / (n + 1);
		}

		/// <summary>
		/// Applies the regression correction.
		/// </summary>
		/// <param name="val">The value.</param>
		/// <returns>a double representing the corrected value.</returns>
		private static double ApplyRegressionCorrection(double val)
		{
			// Quadratic correction of a raw reading. For example, 300 becomes 90000/1619 + 100,
			// about 155.6.
			return Math.Pow(val, 2) / (1619d) + (val / 3);
		}

		/// <summary>
		/// Calculate the pressure aggregation are weighted.
		/// </summary>
		/// <param name="vals">array of values to build aggregate from</param>
		/// <returns>aggregated pressure value.</returns>
		private double calc_pressure_aggregation_area_weighted(double[] vals)
		{
			// Each reading is scaled by its sensor's factor in sensor_areas_rel_to_sensor_area_
			// and by 24. vals must hold at least 12 entries.
			double avg_weight = 12 * 2;
			return
					vals[0] * this.sensor_areas_rel_to_sensor_area_[0] * avg_weight +
					vals[1] * this.sensor_areas_rel_to_sensor_area_[1] * avg_weight +
					vals[2] * this.sensor_areas_rel_to_sensor_area_[2] * avg_weight +
					vals[3] * this.sensor_areas_rel_to_sensor_area_[3] * avg_weight +
					vals[4] * this.sensor_areas_rel_to_sensor_area_[4] * avg_weight +
					vals[5] * this.sensor_areas_rel_to_sensor_area_[5] * avg_weight +
					vals[6] * this.sensor_areas_rel_to_sensor_area_[6] * avg_weight +
					vals[7] * this.sensor_areas_rel_to_sensor_area_[7] * avg_weight +
					vals[8] * this.sensor_areas_rel_to_sensor_area_[8] * avg_weight +
					vals[9] * this.sensor_areas_rel_to_sensor_area_[9] * avg_weight +
					vals[10] * this.sensor_areas_rel_to_sensor_area_[10] * avg_weight +
					vals[11] * this.sensor_areas_rel_to_sensor_area_[11] * avg_weight;
		}

		/// <summary>
		/// Calculate the center cop.
		/// </summary>
		/// <param name="copR">cop model from right foot.</param>
		/// <param name="copL">cop model from left foot.</param>
		/// <returns>cop model from center point.</returns>
		private static COPModel calcCenterCOP(COPModel copR, COPModel copL)
		{
			double pR = copR.PressureValue; /* right press value */
			double pL = copL.PressureValue; /* left press value */
			// Raw pressures are summed for the combined model. The weights below come from the
			// calibrated values instead.
			double pM = pR + pL; /* adding left and right pressure value */

			double dR = copR.CalibratedPressureValue;
			double dL = copL.CalibratedPressureValue;
			double dM = dR + dL;

			double wR = 0;
			double wL = 0;

			// When both calibrated pressures are zero, both weights stay zero, so the centre lands
			// at X 0 and Y 0.
			if (dM != 0)
			{ // dynamic pressurepoint weight
				wR = dR / dM;
				wL = dL / dM;
			}
			else
			{ //  static pressurepoint weight
				wR = 0;
				wL = 0;
			}

			double wcR = 0.5 * wR;
			double wcL = 0.5 * wL;
			double wpR = 1.0 * wR;
			double wpL = 1.0 * wL;

			// X places the left foot on 0..1 and the right foot on 1..2, then halves the result.
			// With equal weights of 0.5 this gives 0.25·xL + 0.25·(xR + 1). Y is the weighted mean
			// of both feet. The combined model counts as possibly in the air only if both feet do.
			COPModel copM = new COPModel(copL.X * wcL + (copR.X + 1.0) * wcR, copL.Y * wpL + copR.Y * wpR, pM, copR.CouldBeInAir && copL.CouldBeInAir);

			{ // max calibrate pressure value with weight factor
				double w = 1d;
				if (dM > 0)
				{
					// Boosts uneven loading. Equal feet give w = 1, and all load on one foot gives
					// 1 + 0.5·1.75 = 1.875.
					w = 1.0 + (Math.Max(dL, dR) / dM - 0.5) * 1.75;
				}
				copM.CalibratedPressureValue = dM * w;
			}

			return copM;
		}
		#endregion
		/// <summary>
		/// Tracks the peak pressure of copMain across a step and folds it into PmaxAvg when the
		/// step ends. Returns the possibly cleared step flag for the caller to store.
		/// </summary>
		private static bool UpdatePmax(COPModel copMain, COPModel copSec, bool step, int nMax)
        {
            // A peak is raised only while this foot is grounded and the other foot could be in the
            // air.
            if (copMain.CouldBeInAir == false && copSec.CouldBeInAir == true && copMain.Pmax < copMain.PressureValue)
            {
                copMain.Pmax = copMain.PressureValue;
            }
            // A step ends when this foot lifts, a step was flagged, and the peak exceeds 80% of
            // the current average. Lower peaks leave the flag set and keep accumulating.
            if ((copMain.CouldBeInAir == true) && (step == true) && copMain.Pmax > copMain.PmaxAvg * 0.8)
            {
                step = false;
                // For the first nMax steps, PmaxAvg is replaced by each new peak. After that,
                // ConMovAvg weights the history MaxAvgSamples times against the new peak.
                if (copMain.MaxAvgSamples < nMax)
                {
                    copMain.MaxAvgSamples++;
                    copMain.PmaxAvg = copMain.Pmax;
                }
                else
                    copMain.PmaxAvg = ConMovAvg(copMain.Pmax, copMain.PmaxAvg, copMain.MaxAvgSamples);
                // Reset so the next step starts collecting its peak from zero.
                copMain.Pmax = 0;
            }
            return step;
        }

		/// <summary>
		/// Twelve x,y pairs, read as coord[i*2] and coord[i*2+1] for sensor i. Used for
		/// primary-insole frames.
		/// </summary>
		private readonly double[] sensor_coords_right_rel_ =
		{
				    0.25624948116270374,
				    0.8713561414500364,
				    0.2021789708703141,
				    0.716584978847471,
				    0.37364754192654986,
				    0.5308864973774043,
				    0.5161228379056205,
				    0.7074721969003426,
				    0.3559743613539311,
				    0.7103133489493855,
				    0.6707668341424672,
				    0.6891329568399276,
				    0.7080163397696928,
				    0.42438184475480384,
				    0.6881123200773415,
				    0.13211635593495727,
				    0.8156292661850225,
				    0.6659506021000277,
				    0.43969285589862056,
				    0.2574482602574879,
				    0.46049432484378544,
				    0.11703540608826929,
				    0.5774052061405351,
				    0.8585276949481766,
		};
		/// <summary>
		/// Same pair layout, used for frames from the other insole.
		/// </summary>
		private readonly double[] sensor_coords_left_rel_ =
		{
				    0.7437505188372964,
				    0.8713561414500364,
				    0.7978210291296859,
				    0.716584978847471,
				    0.6263524580734502,
				    0.5308864973774043,
				    0.4838771620943796,
				    0.7074721969003426,
				    0.6440256386460689,
				    0.7103133489493855,
				    0.3292331658575329,
				    0.6891329568399276,
				    0.29198366023030725,
				    0.42438184475480384,
				    0.3118876799226585,
				    0.13211635593495727,
				    0.18437073381497754,
				    0.6659506021000277,
				    0.5603071441013795,
				    0.2574482602574879,
				    0.5395056751562145,
				    0.11703540608826929,
				    0.4225947938594648,
				    0.8585276949481766,
		};

		/// <summary>
		/// Per-sensor areas. They are copied and divided by sensor_areas_rel_sum_ on each frame
		/// before being used as position weights.
		/// </summary>
		private readonly double[] sensor_areas_rel_ =
		{
				     0.040927891247700666,
				     0.01851438814164048,
				     0.047406186847622316,
				     0.021798437318380107,
				     0.02215880785078406,
				     0.02104522736370256,
				     0.1010851823180315,
				     0.02920757531032701,
				     0.015305535705967791,
				     0.04567403138310434,
				     0.03341972412688643,
				     0.06356792080742328,
		};
		private readonly double sensor_areas_rel_sum_ = 0.46011090842157054;
		/// <summary>
		/// Per-sensor factors used only by calc_pressure_aggregation_area_weighted for the
		/// aggregate pressure.
		/// </summary>
		private readonly double[] sensor_areas_rel_to_sensor_area_ = new double[]{
				     0.0889522297745678,
				     0.040238968046106216,
				     0.10303208635120431,
				     0.04737648449405502,
				     0.048159709855175495,
				     0.045739466242821936,
				     0.21969742613755538,
				     0.06347942371226277,
				     0.03326488337012931,
				     0.09926743866993067,
				     0.0726340617342331,
				     0.138157821611958 };

		/// <summary>
		/// Computes aggregate pressure, position and in-air state from one frame and writes them
		/// into copModel. Returns false, leaving the model untouched, when the aggregate pressure
		/// is not positive. pressureData must hold at least 12 readings.
		/// </summary>
		private bool UpdateCOPFromPressureData(bool isPrimaryInsole, int[] pressureData, COPModel copModel)
		{
			// ----------area weights--------------------------------------------------- 
			var saw = new double[12];
			// Works on a copy so the per-frame normalization never alters the shared area table.
			this.sensor_areas_rel_.CopyTo(saw, 0);

			var coord = isPrimaryInsole
				? this.sensor_coords_right_rel_
				: this.sensor_coords_left_rel_;

			for (var i = 0; i < 12; i++) saw[i] = saw[i] / this.sensor_areas_rel_sum_; // normalize area weights

			var valsVec = pressureData;

			// ----reset-temp-vals----------------------------------------------------

			var valsWorkingVecCorrected = new double[12];
			var valsWeightyInfluence = new double[12];

			double area_weight_influence_sum = 0;

			// Minimum corrected reading of the frame, used as the baseline for both the influence
			// weights and the in-air test.
			double valMin = double.MaxValue;
			double xSum = 0;
			double ySum = 0;

			for (var i = 0; i < 12; i++)
			{ //sensor_area_idx
				double val = ApplyRegressionCorrection(valsVec[i]);

				valsWorkingVecCorrected[i] = val;
				if (val < valMin)
				{
					valMin = val;
				}
			}

			var couldBeInAir = true;

			for (var i = 0; i < 12; i++)
			{ //sensor_area_idx
				var val = valsWorkingVecCorrected[i];
				// Fifth power of the excess over the minimum, so the most loaded sensors dominate
				// the position. Excesses of 10 and 20 give 1e5 and 3.2e6, a 32-fold difference.
				// The minimum sensor itself always gets zero influence.
				var influence = Math.Pow(val - valMin, 5) * saw[i];

				valsWeightyInfluence[i] = influence;

				area_weight_influence_sum += influence;

				// The foot counts as possibly in the air only if every corrected reading is below
				// 650 and no reading exceeds the minimum by 160 or more.
				couldBeInAir = couldBeInAir && val < 650; // and unrealistic rib out significating value
				couldBeInAir = couldBeInAir && (val - valMin) < 160;// and unrealistic differnce from minium too high
			}

			{ // cop-algorithm
				double copPressureValue = calc_pressure_aggregation_area_weighted(valsWorkingVecCorrected);
				// Rejecting a non-positive aggregate keeps the previous position and pressure on
				// the model.
				if (copPressureValue <= 0d)
				{
					return false;
				}
				copModel.PressureValue = copPressureValue;
				copModel.CouldBeInAir = couldBeInAir;

				// A zero influence sum means all readings are equal, so the position falls back to
				// the middle.
				if (area_weight_influence_sum <= 0d)
				{
					copModel.X = 0.5;
					copModel.Y = 0.5;
				}
				else
				{
					for (var i = 0; i < 12; i++)
					{ //sensor_area_idx
						var areaWeightedInfluenceRel = valsWeightyInfluence[i] / area_weight_influence_sum;
						xSum += coord[(i * 2) + 0] * areaWeightedInfluenceRel;
						ySum += coord[(i * 2) + 1] * areaWeightedInfluenceRel;
					}
					copModel.X = xSum;
					// Y is flipped so that larger sensor y values give smaller model Y.
					copModel.Y = 1.0 - ySum;
				}
			}
			return true;
		}

		/// <summary>
		///Calibrates the COP and updates the value for min-value.
		/// </summary>
		/// <param name="isPrimaryInsole">is the active insole the primary one?</param>
		/// <param name="step">if set to <c>true</c> [step].</param>
		/// <param name="pressureData">the pressure data.</param>
		private bool CalibrateAndUpdateCOP(bool isPrimaryInsole, COPModel copModel, bool step, int[] pressureData)
		{
			// Nothing is updated when the frame is rejected, and step is returned unchanged.
			if (this.UpdateCOPFromPressureData(isPrimaryInsole, pressureData, copModel))
			{
				if (copModel.CouldBeInAir == false)
				{
					step = true;
				}

				var minValueNew = copModel.Pmin;

				/* --------  REALTIME - MINIMUM-CALIBRATION ------------------------------------------------- */
				if (copModel.PressureValue < copModel.Pmin * COPDynamicMinValueInterpFactor)
				{
					if (copModel.MinAvgSamples < nPMinMaxAvgSamples)
					{
						copModel.MinAvgSamples++;
					}
					if (copModel.PressureValue < copModel.Pmin)
					{
						copModel.Pmin = copModel.PressureValue;
						copModel.PminAvg = copModel.PressureValue;
						minValueNew = copModel.PressureValue;
					}
				}
				/* --------  REALTIME - MINIMUM-CALIBRATION - END ------------------------------------------- */

				/* --------  MINIMUM-CALIBRATION ------------------------------------------------------------ */
				this.TryCalibrate(copModel, minValueNew);
				/* --------  MINIMUM-CALIBRATION - END ------------------------------------------------------ */

			}
			return step;
		}

		/// <summary>
		/// Tries the calibrate the specified cop.
		/// </summary>
		/// <param name="cop">The cop.</param>
		/// <param name="dynamicMinValue">current minimum dynamic value.</param>
		private void TryCalibrate(COPModel cop, double dynamicMinValue)
		{
			// Calibrated pressure is the pressure minus the interpolated minimum offset, clamped
			// at 0. For example, with a minimum of 100, a pressure of 117.5 gives 10 and 110 gives
			// 0.
			cop.CalibratedPressureValue = Math.Max(cop.PressureValue - this.CalcInterpolatedMinVal(cop.PressureValue, dynamicMinValue), 0);
		}
	}
}
