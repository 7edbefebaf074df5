/*
 * Measurement step for a photometric spectrum in a cuvette. It sends three commands: measurement
 * parameters, spectrum wavelength range, and measure. The measure command carries the device type,
 * which is Cuvette unless a subclass changes it. Measure replies are parsed by the inherited
 * HandleReplyData, and the inherited cuvette mapping converts each measurement point to a well and
 * point. The spectrum values are read from the domain step, which must be a
 * PhotometricSpectrumMeasurementStep.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Instrument;
using Brimerel.MIP.Reader.MultiskanGO.Domain;
using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    public class ExecutablePhotometricSpectrumCuvetteMeasurementStep : ExecutableCuvetteMeasurementStepBase
    {
        public ExecutablePhotometricSpectrumCuvetteMeasurementStep(IProtocolStep domainStep, CuvetteLayoutData layout, uint kineticLoopCount, TimeSpan interval, uint singleCmdMaxLength, uint currentIteration, uint defaultTimer)
            : base(domainStep, layout, kineticLoopCount, interval, singleCmdMaxLength, currentIteration, defaultTimer)
        {
        }

        /// <summary>
        /// The domain step must be a PhotometricSpectrumMeasurementStep; each value is cast to
        /// uint.
        /// </summary>
        protected uint StartWavelength { get { return (uint)(DomainStep as PhotometricSpectrumMeasurementStep).StartWavelength; } }

        protected uint EndWavelength { get { return (uint)(DomainStep as PhotometricSpectrumMeasurementStep).EndWavelength; } }

        protected uint StepSize { get { return (uint)(DomainStep as PhotometricSpectrumMeasurementStep).StepSize; } }

        /// <summary>
        /// The measure command goes last, so parameters and wavelength range are set on the
        /// instrument before measuring starts.
        /// </summary>
        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            return new List<ICommandInformation>
            {
                CreateSetMeasurementParametersCmd(),
                CreateWavelengthSelectionCmd(),
                CreateMeasureCmd(),
            };
        }

        /// <summary>
        /// Continuous mode trades accuracy for speed, using the fast wellwise mode with fast
        /// sampling; otherwise precision mode with precision sampling.
        /// </summary>
        protected ICommandInformation CreateSetMeasurementParametersCmd()
        {
            CommandType commandType;
            string commandString;
            MeasurementMode measurementMode;
            MultiskanGOSamplingTime samplingTime;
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
            // The loop count and the interval in centiseconds go into the same command as mode and
            // sampling.
            InstrumentCmdParser.ParseCmdSetMeasureParameters(KineticLoopCount, KineticInterval, samplingTime, measurementMode, out commandType, out commandString);
            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        protected ICommandInformation CreateWavelengthSelectionCmd()
        {
            CommandType commandType;
            string commandString;

            // Start wavelength, end wavelength and step size are passed unchanged.
            InstrumentCmdParser.ParseCmdSelectPhotometricSpectrum(StartWavelength, EndWavelength, StepSize, out commandType, out commandString);

            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        protected override ICommandInformation CreateMeasureCmd()
        {
            CommandType commandType;
            string commandString;

            // The device type enum is sent as its numeric value.
            InstrumentCmdParser.ParseCmdMeasure((uint)DeviceType, out commandType, out commandString);

            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }
    }
}
