using System.Collections.Generic;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.MultiskanGO.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    /// <summary>
    /// Execution representation of the spectrum plate measurement step.
    /// </summary>
    public class ExecutablePhotometricSpectrumPlateMeasurementStep : ExecutablePlateMeasurementStepBase
    {
        /// <summary>
        /// Creates a new instance of ExecutablePhotometricSpectrumPlateMeasurementStep class.
        /// </summary>
        /// <param name="domainStep">Contains a photometric spectrum plate measurement step.</param>
        /// <param name="dimensions">Contains the value of the plate dimensions.</param>
        /// <param name="currentPlateId">Contains the current plate Id.</param>
        /// <param name="currentArea">Contains the value of the area which contains the measurement wells.</param>
        /// <param name="kineticLoopCount">Contains the value of the count of the measurement.</param>
        /// <param name="interval">Contains the value of the interval between measurements.</param>
        /// <param name="singleCmdMaxLength">Contains the value of the max length of a command.</param>
        /// <param name="currentIteration">Contains the value of the current iteration.</param>
        /// <param name="defaultTimer">Contains the value of default timeout.</param>
        public ExecutablePhotometricSpectrumPlateMeasurementStep(IProtocolStep   domainStep, 
                                                                    PlateDimensions dimensions, 
                                                                    System.Guid currentPlateId, 
                                                                    List<Point2D> currentArea, 
                                                                    uint kineticLoopCount, 
                                                                    System.TimeSpan interval, 
                                                                    uint singleCmdMaxLength, 
                                                                    uint currentIteration,
                                                                    uint defaultTimer)
            : base( domainStep, 
                    dimensions, 
                    currentPlateId, 
                    currentArea, 
                    kineticLoopCount, 
                    interval, 
                    singleCmdMaxLength,
                    currentIteration,
                    defaultTimer)
        {
        }

        /// <summary>
        /// Contains true if the measurement step is in continuous mode
        /// </summary>
        protected bool IsContinuousMode
        {
            get
            {
                // Throws a NullReferenceException if the domain step is not a MeasurementStep.
                return (DomainStep as MeasurementStep).ContinuousMode;
            }
        }

        /// <summary>
        /// Gets the spectrum measurement starting wavelength.
        /// </summary>
        protected uint StartWavelength
        {
            // Requires a spectrum step with StartWavelength set; an empty nullable throws here.
            get { return (uint) (DomainStep as PhotometricSpectrumMeasurementStep).StartWavelength.Value; }
        }

        /// <summary>
        /// Gets the spectrum measurement ending wavelength.
        /// </summary>
        protected uint EndWavelength
        {
            // Requires EndWavelength to be set; the value is cast to uint unchecked.
            get { return (uint) (DomainStep as PhotometricSpectrumMeasurementStep).EndWavelength.Value; }
        }

        /// <summary>
        /// Gets the step size between the starting wavelength and the ending wavelength.
        /// </summary>
        protected uint StepSize
        {
            // Requires StepSize to be set; it is passed on as given, with no check here against
            // zero or the range.
            get { return (uint) (DomainStep as PhotometricSpectrumMeasurementStep).StepSize.Value; }
        }

        /// <summary>
        /// Creates the instructions to be sent during executing Instrument Driver for Photometric Spectrum Plate Measurement Step.
        /// </summary>
        /// <returns>Command sequence list to be returned from instrument driver.</returns>
        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            // Same order as the wavelength plate step, with a spectrum selection (FIL) in place
            // of the discrete wavelength list.
            List<ICommandInformation> commands = new List<ICommandInformation>
            {
                CreateDefinePlateCmd(),
                CreateSelectMeasurePointsCmd(),
                CreateSetMeasurementParametersCmd(),
                CreateWavelengthSelectionCmd(),
                CreateMeasureCmd()
            };
            return commands;
        }

        /// <summary>
        /// Creates MPA instructions into a protocol to execute on device.
        /// </summary>
        /// <returns>MPA instruction sequences to return.</returns>
        protected ICommandInformation CreateSetMeasurementParametersCmd()
        {
            CommandType commandType;
            string commandString;
            MeasurementMode measurementMode;
            MultiskanGOSamplingTime samplingTime;

            // A spectrum is always read wellwise, so each well gets its full scan; continuous mode
            // only chooses fast mode with fast sampling or precision mode with precision sampling.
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

            InstrumentCmdParser.ParseCmdSetMeasureParameters(KineticLoopCount, 
                                                                KineticInterval, 
                                                                samplingTime, 
                                                                measurementMode, 
                                                                out commandType, 
                                                                out commandString);
            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        /// <summary>
        /// Creates a FIL instruction to be sent during executing Instrument Driver for Photometric Spectrum Plate Measurement Step.
        /// </summary>
        /// <returns>The FIL instruction to be returned from instrument driver.</returns>
        protected ICommandInformation CreateWavelengthSelectionCmd()
        {
            CommandType commandType;
            string commandString;

            // Unlike the discrete wavelength selection, no length result is checked here, since
            // the command holds just three numbers.
            InstrumentCmdParser.ParseCmdSelectPhotometricSpectrum(
                StartWavelength,
                EndWavelength,
                StepSize,
                out commandType, 
                out commandString);
            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        /// <summary>
        /// Creates the MEA instruction to use later when an Instrument Driver instance is handling that specific step.
        /// </summary>
        /// <returns>MEA instruction to return.</returns>
        protected override ICommandInformation CreateMeasureCmd()
        {
            CommandType commandType;
            string commandString;

            InstrumentCmdParser.ParseCmdMeasure((uint)MeasurementDevice.Plate, out commandType, out commandString);

            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }
    }
}
