/*
 * Builds the two setup commands shared by the spectrum blank and spectrum query steps. One selects
 * the spectrum from the domain step's start wavelength, end wavelength and step size. The other
 * sets the measurement parameters from the kinetic loop count, the interval in centiseconds and
 * the continuous-mode flag. Derived classes choose the order in which these are sent and add the
 * blank or query command.
 */
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Instrument;
using Brimerel.MIP.Reader.MultiskanGO.Domain;
using System;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    public abstract class ExecutablePhotometricSpectrumCuvetteBlankStepBase : ExecutableCuvetteBlankStepBase
    {
        public ExecutablePhotometricSpectrumCuvetteBlankStepBase(IProtocolStep domainStep, uint kineticLoopCount, TimeSpan interval, int ul_tag, int timeOut, uint singleCmdMaxLength, uint defaultTimer)
            : base(domainStep, kineticLoopCount, interval, ul_tag, timeOut, singleCmdMaxLength, defaultTimer)
        {
        }

        /// <summary>
        /// The domain step must be a PhotometricSpectrumMeasurementStep; wavelengths and step size
        /// are cast to uint.
        /// </summary>
        protected uint StartWavelength { get { return (uint)(DomainStep as PhotometricSpectrumMeasurementStep).StartWavelength; } }

        protected uint EndWavelength { get { return (uint)(DomainStep as PhotometricSpectrumMeasurementStep).EndWavelength; } }

        protected uint StepSize { get { return (uint)(DomainStep as PhotometricSpectrumMeasurementStep).StepSize; } }

        protected ICommandInformation CreateSetMeasurementParametersCmd()
        {
            CommandType commandType;
            string commandString;
            MeasurementMode measurementMode;
            MultiskanGOSamplingTime samplingTime;
            // Continuous mode pairs the fast wellwise mode with fast sampling; otherwise precision
            // mode is paired with precision sampling.
            if (IsContinuousMode)
            {
                measurementMode = MeasurementMode.WellwiseFastMode;
                samplingTime = MultiskanGOSamplingTime.FastMeasurement;
            }
            else
            {
                measurementMode = MeasurementMode.WellwisePrecisionMode;
                samplingTime = MultiskanGOSamplingTime.PrecisionMeasurement;
            }
            // KineticInterval is already in centiseconds, e.g. a 1 s interval is sent as 100.
            InstrumentCmdParser.ParseCmdSetMeasureParameters(KineticLoopCount, KineticInterval, samplingTime, measurementMode, out commandType, out commandString);
            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        protected ICommandInformation CreateWavelengthSelectionCmd()
        {
            CommandType commandType;
            string commandString;

            InstrumentCmdParser.ParseCmdSelectPhotometricSpectrum(StartWavelength, EndWavelength, StepSize, out commandType, out commandString);

            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }
    }
}
