using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.MultiskanGO.Domain;
using Brimerel.MIP.Platform.Instrument;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    /// <summary>
    /// Execution representation of the photometric wavelength cuvette measurement step.
    /// </summary>
    public class ExecutablePhotometricWavelengthCuvetteMeasurementStep : ExecutableCuvetteMeasurementStepBase
    {
        /// <summary>
        /// Creates a new instance of ExecutablePhotometricWavelengthCuvetteMeasurementStep class.
        /// </summary>
        /// <param name="domainStep">Contains a photometric wavelength measurement step.</param>
        /// <param name="layout">Contains a cuvette context.</param>
        /// <param name="kineticLoopCount">Contains the value of kinetic loop count.</param>
        /// <param name="interval">Contains the value of kinetic interval.</param>
        /// <param name="singleCmdMaxLength">Contains the value of the maximum message buffer length.</param>
        /// <param name="currentIteration">Contains the value of the current iteration.</param>
        /// <param name="defaultTimer">Contains the value of default timeout.</param>
        public ExecutablePhotometricWavelengthCuvetteMeasurementStep(IProtocolStep domainStep,
                                                                     CuvetteLayoutData layout,
                                                                     uint kineticLoopCount,
                                                                     System.TimeSpan interval,
                                                                     uint singleCmdMaxLength,
                                                                     uint currentIteration, uint defaultTimer)
            : base(domainStep, layout, kineticLoopCount, interval, singleCmdMaxLength, currentIteration, defaultTimer)
        {
        }

        /// <summary>
        /// Returns the measurement wavelengths in nanometer.
        /// </summary>
        protected IEnumerable<uint> Wavelengths
        {
            get
            {
                // Cast with "as", so a step that is not a multi-wavelength step yields null here
                // and fails on the next line rather than at the cast.
                var photometricMultiWavelengthMeasurementStep = DomainStep as PhotometricMultiWavelengthMeasurementStep;
                List<uint> result = new List<uint>();
                // Each wavelength is cast to uint, so the order of the result follows the order
                // GetWavelengths returns, which is the order sent in the FIL command.
                foreach (PhotometricWavelength wavelength in photometricMultiWavelengthMeasurementStep.GetWavelengths())
                {
                    result.Add((uint)wavelength.Wavelength);
                }
                return result;
            }
        }

        /// <summary>
        /// Returns true if the measurement step contains one wavelength.
        /// </summary>
        protected bool IsSingleWavelengthMeasurement
        {
            // Rebuilds the wavelength list on every read; an empty list counts as multi-wavelength
            // here and takes the wellwise branch below.
            get { return Wavelengths.Count() == 1; }
        }

        /// <summary>
        /// Creates COMMANDS to be sent during executing Instrument Driver for Photometric Wavelength Cuvette Measurement Step.
        /// </summary>
        /// <returns>Commands sequence list to be returned from instrument driver.</returns>
        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            // Order matters: measurement parameters and wavelengths are set before the MEA command
            // triggers the reading.
            List<ICommandInformation> commands = new List<ICommandInformation>
            {
                CreateSetMeasurementParametersCmd(),
                CreateWavelengthSelectionCmd(),
                CreateMeasureCmd()
            };

            return commands;
        }

        /// <summary>
        /// Creates a MEA instruction to be sent during executing Instrument Driver for Photometric Wavelength Cuvette Measurement Step.
        /// </summary>
        /// <returns>The MEA instruction to be returned from instrument driver.</returns>
        protected override ICommandInformation CreateMeasureCmd()
        {
            CommandType commandType;
            string commandString;

            // The measure command takes the device type inherited from the cuvette base, so the
            // instrument reads the cuvette rather than a plate.
            InstrumentCmdParser.ParseCmdMeasure((uint)DeviceType, out commandType, out commandString);

            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        /// <summary>
        /// Creates an MPA instruction to be sent during executing Instrument Driver for Photometric Wavelength Cuvette Measurement Step.
        /// </summary>
        /// <returns>The MPA instruction to be returned from instrument driver.</returns>
        protected ICommandInformation CreateSetMeasurementParametersCmd()
        {
            CommandType commandType;
            string commandString;
            MeasurementMode measurementMode;
            MultiskanGOSamplingTime samplingTime;

            // One wavelength allows a platewise read; with several wavelengths the cuvette always
            // uses wellwise precision mode at the precision sampling time, whatever the continuous
            // setting.
            if (IsSingleWavelengthMeasurement)
            {
                // Continuous mode trades precision for speed: fast mode with the fast sampling time
                // instead of precision mode with the precision one.
                if (IsContinuousMode)
                {
                    measurementMode = MeasurementMode.PlatewiseFastMode;
                    samplingTime = MultiskanGOSamplingTime.FastMeasurement;
                }
                else
                {
                    measurementMode = MeasurementMode.PlatewisePrecisionMode;
                    samplingTime = MultiskanGOSamplingTime.PrecisionMeasurement;
                }
            }
            else
            {
                measurementMode = MeasurementMode.WellwisePrecisionMode;
                samplingTime = MultiskanGOSamplingTime.PrecisionMeasurement;
            }

            InstrumentCmdParser.ParseCmdSetMeasureParameters(KineticLoopCount, KineticInterval, samplingTime, measurementMode, out commandType, out commandString);

            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        /// <summary>
        /// Creates a FIL instruction to be sent during executing Instrument Driver for Photometric Wavelength Cuvette Measurement Step.
        /// </summary>
        /// <returns>The FIL instruction to be returned from instrument driver.</returns>
        protected ICommandInformation CreateWavelengthSelectionCmd()
        {
            CommandType commandType;
            string commandString;

            // The parser returns false when the wavelength list does not fit in
            // SingleCmdMaxLength, and the step then fails instead of sending a truncated command.
            if (!InstrumentCmdParser.ParseCmdSelectPhotometricWavelengths(Wavelengths, SingleCmdMaxLength, out commandType, out commandString))
            {
                throw new System.Exception("Message buffer length exceeded");
            }

            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }
    }
}
