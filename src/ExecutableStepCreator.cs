/*
 * Builds the executable instrument steps for a protocol. Each public entry point switches on the
 * domain step type and hands the step, together with the shared command length cap and a timer, to
 * the matching executable step class. Two pieces of state must be set before use. SetLayout stores
 * the layout that decides whether measurements target a cuvette or a plate.
 * SetProtocolForCuvetteBlanking builds the wavelength hasher whose Hash every blank and
 * query-blank step receives. Kinetic loop settings are turned into a cycle count and interval here
 * and passed into the measurement steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Instrument;
using Brimerel.MIP.Reader.MultiskanGO.Domain;
using Brimerel.MIP.Reader.MultiskanGO.Instrument.Resources;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    /// <summary>
    /// Factory class for Executable steps
    /// </summary>
    public class ExecutableStepCreator : ExecutableStepCreatorBase, IGOExecutableStepCreator
    {
        // Constants
        private const uint SINGLE_CMD_MAX_LENGTH = 348; //Max capacity of the first-out FIFO minus a safe margin
        /// <summary>
        /// Passed unchanged to every blank and query-blank step built below.
        /// </summary>
        private const int TIMEOUT = 6000;
        /// <summary>
        /// Null until SetProtocolForCuvetteBlanking runs. Every blanking factory reads its Hash, so
        /// calling one of them earlier throws a NullReferenceException.
        /// </summary>
        private WavelengthHasher _cuvetteWlHasher;
        /// <summary>
        /// Set by SetLayout. A CuvetteLayoutData selects the cuvette measurement steps; any other
        /// value is read as PlateLayoutData.
        /// </summary>
        private LayoutData _layoutData;

        /// <summary>
        /// Replaces the hasher on each call, so the Hash handed to later blank steps reflects the
        /// protocol passed last.
        /// </summary>
        public void SetProtocolForCuvetteBlanking(Protocol protocol)
        {
            _cuvetteWlHasher = new WavelengthHasher();
            _cuvetteWlHasher.Process(protocol);
        }

        public override void SetLayout(LayoutData plateData)
        {
            _layoutData = plateData;
        }

        public override IExecutableStep CreateBackgroundShakeStep(IProtocolStep domainStep, bool onOff, uint defaultTimer)
        {
            return new ExecutableBackgroundShakeStep(domainStep, onOff, SINGLE_CMD_MAX_LENGTH, defaultTimer);
        }

        public override IExecutableStep CreateWaitStep(IProtocolStep domainStep, bool start, bool wait, uint timer, TimeSpan time)
        {
            return new ExecutableWaitStep(domainStep, SINGLE_CMD_MAX_LENGTH, timer, start, wait, time);
        }

        /// <summary>
        /// Builds one init step with no domain step and returns it in a one-item list; the
        /// correction, incubator and gas flags are not forwarded to it.
        /// </summary>
        public override IEnumerable<IExecutableStep> CreateInitStep(uint defaultTimer, bool useOpticalResponseCorrection = false, bool isIncubatorInstalled = true, bool isGasInstalled = false)
        {
            return new List<IExecutableStep> { CreateInitStep(null, defaultTimer)};
        }

        /// <summary>
        /// Delegates to the private overload with a null domain step; the incubator and gas flags
        /// are not forwarded.
        /// </summary>
        public override IExecutableStep CreateProtocolFinalizationStep(uint defaultTimer, bool isIncubatorInstalled = true, bool isGasInstalled = false)
        {
            return CreateProtocolFinalizationStep(null, defaultTimer);
        }

        /// <summary>
        /// Delegates with a null domain step; checkPlateInserted is not forwarded.
        /// </summary>
        public override IExecutableStep CreatePlateInStep(uint defaultTimer, bool checkPlateInserted = false)
        {
            return CreatePlateInStep(null, defaultTimer);
        }

        public override IExecutableStep CreatePlateOutStep(uint defaultTimer)
        {
            return CreatePlateOutStep(null, defaultTimer);
        }

        /// <summary>
        /// Query-blank steps come without the remove-cuvette user prompt that CreateBlankingStep
        /// can add. Only photometric and spectrum measurements are accepted; other types throw
        /// NotImplementedException.
        /// </summary>
        public IEnumerable<IExecutableStep> CreateQueryBlankingStep(IProtocolStep domainStep, uint defaultTimer)
        {
            switch (domainStep.Type)
            {
                case StepType.PhotometricMeasurement:
                    return CreatePhotometricQueryBlankingStep(domainStep, defaultTimer);
                case StepType.PhotometricSpectrumMeasurement:
                    return CreateSpectrumQueryBlankingStep(domainStep, defaultTimer);
                default:
                    throw new NotImplementedException("Blanking not supported for this type");
            }
        }

        /// <summary>
        /// When includeRemoveCuvetteUserAction is true, the list starts with the user interaction
        /// step and ends with the blank step, so the caller runs the prompt first.
        /// </summary>
        public IEnumerable<IExecutableStep> CreateBlankingStep(IProtocolStep domainStep, uint defaultTimer, bool includeRemoveCuvetteUserAction = true)
        {
            switch (domainStep.Type)
            {
                case StepType.PhotometricMeasurement:
                    return CreatePhotometricBlankingStep(domainStep, defaultTimer, includeRemoveCuvetteUserAction);
                case StepType.PhotometricSpectrumMeasurement:
                    return CreateSpectrumBlankingStep(domainStep, defaultTimer, includeRemoveCuvetteUserAction);
                default:
                    throw new NotImplementedException("Blanking not supported for this type");
            }
        }

        /// <summary>
        /// Without a kinetic loop this always yields one cycle with zero interval.
        /// </summary>
        public override IExecutableStep CreateExecutableStep(IProtocolStep domainStep, uint defaultTimer, uint currentIteration = 0)
        {
            return CreateExecutableStep(domainStep, defaultTimer, currentIteration, null);
        }

        /// <summary>
        /// Only the kinetic loop is used. A kineticLoopStep that is not a KineticLoopStep becomes
        /// null through the as cast, giving one cycle with no interval. The well loop and dispense
        /// steps are not passed on, and the iteration is 0.
        /// </summary>
        public override IExecutableStep CreateExecutableLoopStep(IProtocolStep measurementStep, uint defaultTimer, IProtocolStep kineticLoopStep = null, IProtocolStep wellLoopStep = null, IEnumerable<IProtocolStep> dispenseSteps = null)
        {
            return CreateExecutableStep(measurementStep, defaultTimer, 0, kineticLoopStep as KineticLoopStep);
        }

        protected IExecutableStep CreateExecutableStep(IProtocolStep domainStep, uint defaultTimer, uint currentIteration = 0, KineticLoopStep kineticLoop = null)
        {
            IExecutableStep step = null;
            uint cycleCount = 1;
            TimeSpan cycleInterval = TimeSpan.Zero;

            // Without a loop the defaults give one cycle and zero interval. With LoopCount 10 and
            // IterationInterval 30 s, the measurement step gets cycleCount 10 and cycleInterval 30
            // s. A loop with no interval keeps zero, and LoopCount must have a value or .Value
            // throws.
            if (kineticLoop != null)
            {
                cycleCount = (uint)kineticLoop.LoopCount.Value;
                if (kineticLoop.IterationInterval.HasValue)
                {
                    cycleInterval = kineticLoop.IterationInterval.Value;
                }
            }

            // Plate handling, shake and pause steps ignore the cycle values; only the measurement
            // cases receive them. Luminescence measurements share the photometric path.
            switch (domainStep.Type)
            {
                case StepType.PlateIn:
                    step = CreatePlateInStep(domainStep, defaultTimer);
                    break;
                case StepType.PlateOut:
                    step = CreatePlateOutStep(domainStep, defaultTimer);
                    break;
                case StepType.Shaking:
                    step = CreateShakeStep(domainStep, defaultTimer);
                    break;
                case StepType.Pause:
                    step = CreatePauseStep(domainStep);
                    break;
                case StepType.PhotometricMeasurement:
                case StepType.PhotometricLuminescenceMeasurement:
                    return CreatePhotometricMeasurementStep(domainStep, cycleCount, cycleInterval, currentIteration, defaultTimer);
                case StepType.PhotometricSpectrumMeasurement:
                    return CreatePhotometricSpectrumPlateMeasurementStep(domainStep, cycleCount, cycleInterval, currentIteration, defaultTimer);
                default:
                    throw new NotImplementedException("Unknown Domain Step type");
            }
            return step;
        }

        private IEnumerable<IExecutableStep> CreateSpectrumBlankingStep(IProtocolStep domainStep, uint defaultTimer, bool includeRemoveCuvetteUserAction = true)
        {
            var result = new List<IExecutableStep>();
            if (includeRemoveCuvetteUserAction)
            {
                // Shows the cuvette zero info message with a one minute span. This is the platform
                // user interaction step, not the reader one used for pause steps.
                var userStep = new Platform.Instrument.ExecutableUserInteractionStep(MultiskanGO_Instrument.CuvetteZeroNotValidInfoMessage, false, false, true, TimeSpan.FromMinutes(1), true);
                result.Add(userStep);
            }
            
            // The as cast gives null for a step that is not a MeasurementStep, and the property
            // read then throws.
            var domainMeasurementStep = domainStep as MeasurementStep;
            bool continuousMode = domainMeasurementStep.ContinuousMode;

            // Blanking always runs as a single cycle with zero interval, whatever kinetic loop the
            // protocol has. Unlike the photometric path, no wavelength list is passed.
            var blankStep = new ExecutablePhotometricSpectrumCuvetteBlankStep(domainStep, 1, TimeSpan.Zero, _cuvetteWlHasher.Hash, TIMEOUT, SINGLE_CMD_MAX_LENGTH, defaultTimer);
            result.Add(blankStep);
            return result;
        }

        private IEnumerable<IExecutableStep> CreatePhotometricBlankingStep(IProtocolStep domainStep, uint defaultTimer, bool includeRemoveCuvetteUserAction = true)
        {
            var result = new List<IExecutableStep>();
            if (includeRemoveCuvetteUserAction)
            {
                var userStep = new Platform.Instrument.ExecutableUserInteractionStep(MultiskanGO_Instrument.CuvetteZeroNotValidInfoMessage, false, false, true, TimeSpan.FromMinutes(1), true);
                result.Add(userStep);
            }

            var domainMeasurementStep = domainStep as MeasurementStep;
            bool continuousMode = domainMeasurementStep.ContinuousMode;

            // The step must be a PhotometricMultiWavelengthMeasurementStep. Wavelengths are copied
            // as ints; the blank step base converts them to uint and picks a platewise mode only
            // when exactly one is present.
            var multiMeasurementStep = domainStep as PhotometricMultiWavelengthMeasurementStep;
            List<int> waveLengths = multiMeasurementStep.Wavelengths.Select(w => w.Wavelength).ToList();

            ExecutablePhotometricWavelengthCuvetteBlankStep blankingStep = new ExecutablePhotometricWavelengthCuvetteBlankStep(domainStep, 1, TimeSpan.Zero, _cuvetteWlHasher.Hash, TIMEOUT, SINGLE_CMD_MAX_LENGTH, defaultTimer, waveLengths);
            result.Add(blankingStep);
            return result;
        }

        private IEnumerable<IExecutableStep> CreateSpectrumQueryBlankingStep(IProtocolStep domainStep, uint defaultTimer)
        {
            var domainMeasurementStep = domainStep as MeasurementStep;
            bool continuousMode = domainMeasurementStep.ContinuousMode;
            var result = new List<IExecutableStep>();
            // Takes the same arguments as the spectrum blank step but builds the query variant,
            // with no user prompt ahead of it.
            var execStep = new ExecutablePhotometricSpectrumCuvetteQueryBlankStep(domainStep, 1, TimeSpan.Zero, _cuvetteWlHasher.Hash, TIMEOUT, SINGLE_CMD_MAX_LENGTH, defaultTimer);

            result.Add(execStep);
            return result;
        }

        private IEnumerable<IExecutableStep> CreatePhotometricQueryBlankingStep(IProtocolStep domainStep, uint defaultTimer)
        {
            var domainMeasurementStep = domainStep as MeasurementStep;
            bool continuousMode = domainMeasurementStep.ContinuousMode;
            var result = new List<IExecutableStep>();

            var multiMeasurementStep = domainStep as PhotometricMultiWavelengthMeasurementStep;
            List<int> waveLengths = multiMeasurementStep.Wavelengths.Select(w => w.Wavelength).ToList();

            // Takes the same wavelength list and single-cycle settings as the photometric blank
            // step; only the step class differs.
            var execStep = new ExecutablePhotometricWavelengthCuvetteQueryBlankStep(domainStep, 1, TimeSpan.Zero, _cuvetteWlHasher.Hash, TIMEOUT, SINGLE_CMD_MAX_LENGTH, defaultTimer, waveLengths);

            result.Add(execStep);
            return result;
        }
        
        private IExecutableStep CreateInitStep(IProtocolStep domainStep, uint defaultTimer)
        {
            return new ExecutableInitStep(domainStep, SINGLE_CMD_MAX_LENGTH, defaultTimer);
        }

        private IExecutableStep CreateProtocolFinalizationStep(IProtocolStep domainStep, uint defaultTimer)
        {
            return new ExecutableProtocolFinalizationStep(domainStep, SINGLE_CMD_MAX_LENGTH, defaultTimer);
        }

        private IExecutableStep CreatePlateInStep(IProtocolStep domainStep, uint defaultTimer)
        {
            return new ExecutablePlateInStep(domainStep, SINGLE_CMD_MAX_LENGTH, defaultTimer);
        }

        private IExecutableStep CreatePlateOutStep(IProtocolStep domainStep, uint defaultTimer)
        {
            return new ExecutablePlateOutStep(domainStep, SINGLE_CMD_MAX_LENGTH, defaultTimer);
        }

        private IExecutableStep CreateShakeStep(IProtocolStep domainStep, uint defaultTimer)
        {
            return new ExecutableShakeStep(domainStep, SINGLE_CMD_MAX_LENGTH, defaultTimer);
        }

        private IExecutableStep CreatePauseStep(IProtocolStep domainStep)
        {
            // The pause maps to the reader user interaction step, built from the domain step alone
            // without the length cap or timer.
            return new Reader.Instrument.ExecutableUserInteractionStep(domainStep);
        }

        private IExecutableStep CreatePhotometricMeasurementStep(IProtocolStep domainStep, uint loopCount, TimeSpan kineticInterval, uint currentIteration, uint defaultTimer)
        {
            // Cuvette layouts get a cuvette step that holds the layout itself. Any other layout is
            // cast to PlateLayoutData, and its current plate dimensions, plate id and area are
            // passed in. A null layout leaves plateLayoutData null and throws.
            if (_layoutData is CuvetteLayoutData)
            {
                CuvetteLayoutData cuvetteData = _layoutData as CuvetteLayoutData;
                return new ExecutablePhotometricWavelengthCuvetteMeasurementStep(domainStep, cuvetteData, loopCount, kineticInterval, SINGLE_CMD_MAX_LENGTH, currentIteration, defaultTimer);
            }
            PlateLayoutData plateLayoutData = _layoutData as PlateLayoutData;
            return new ExecutablePhotometricPlateMeasurementStep(domainStep, plateLayoutData.GetCurrentPlateDimensions(), plateLayoutData.CurrentPlateId, plateLayoutData.CurrentArea, loopCount, kineticInterval, SINGLE_CMD_MAX_LENGTH, currentIteration, defaultTimer);
        }

        private IExecutableStep CreatePhotometricSpectrumPlateMeasurementStep(IProtocolStep domainStep, uint loopCount, TimeSpan kineticInterval, uint currentIteration, uint defaultTimer)
        {
            // Picks the step the same way as the photometric case, but builds spectrum step
            // classes.
            if (_layoutData is CuvetteLayoutData)
            {
                var cuvetteData = _layoutData as CuvetteLayoutData;
                return new ExecutablePhotometricSpectrumCuvetteMeasurementStep(domainStep, cuvetteData, loopCount, kineticInterval, SINGLE_CMD_MAX_LENGTH, currentIteration, defaultTimer);
            }
            PlateLayoutData plateLayoutData = _layoutData as PlateLayoutData;
            return new ExecutablePhotometricSpectrumPlateMeasurementStep(domainStep, plateLayoutData.GetCurrentPlateDimensions(), plateLayoutData.CurrentPlateId, plateLayoutData.CurrentArea, loopCount, kineticInterval, SINGLE_CMD_MAX_LENGTH, currentIteration, defaultTimer);
        }
    }
}
