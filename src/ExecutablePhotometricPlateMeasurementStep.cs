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
    /// Execution representation of the multiskan GO plate measurement step.
    /// </summary>
    public class ExecutablePhotometricPlateMeasurementStep : ExecutablePlateMeasurementStepBase
	{
        /// <summary>
        /// It's a photometric plate measurement
        /// </summary>
        private MeasurementDevice _deviceType;
        /// <summary>
        /// Creates a new instance of ExecutablePhotometricPlateMeasurementStep class.
        /// </summary>
        /// <param name="domainStep">Contains a plate measurement step.</param>
        /// <param name="dimensions">Contains the value of the plate dimensions.</param>
        /// <param name="currentPlateId">Contains the current plate Id.</param>
        /// <param name="currentArea">Contains the value of the area which contains the measurement wells.</param>
        /// <param name="kineticLoopCount">Contains the value of the count of the measurement.</param>
        /// <param name="interval">Contains the value of the interval between measurements.</param>
        /// <param name="singleCmdMaxLength">Contains the value of the max length of a command.</param>
        /// <param name="currentIteration">Contains the value of the current iteration.</param>
        /// <param name="defaultTimer">Contains the value of default timeout.</param>
        public ExecutablePhotometricPlateMeasurementStep(IProtocolStep domainStep, 
                                                            PlateDimensions dimensions, 
                                                            System.Guid currentPlateId, 
                                                            List<Point2D> currentArea, 
                                                            uint kineticLoopCount, 
                                                            System.TimeSpan interval, 
                                                            uint singleCmdMaxLength, 
                                                            uint currentIteration,
                                                            uint defaultTimer)
            : base(domainStep, 
                   dimensions, 
                   currentPlateId, 
                   currentArea, 
                   kineticLoopCount, 
                   interval, 
                   singleCmdMaxLength,
                   currentIteration,
                   defaultTimer)
        {
            // Fixes the device type used by the MEA command, so this step always measures the
            // plate, never a cuvette.
            _deviceType = MeasurementDevice.Plate;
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
        /// Returns the measurement wavelengths in nanometer.
        /// </summary>
        protected IEnumerable<uint> Wavelengths
        {
            get
            {
                // Null for a step that is not a multi-wavelength step, which makes the loop below
                // throw.
                var photometricMultiWavelengthMeasurementStep = DomainStep as PhotometricMultiWavelengthMeasurementStep;
                List<uint> result = new List<uint>();
                foreach(PhotometricWavelength wavelength in photometricMultiWavelengthMeasurementStep.GetWavelengths())
                {
                    result.Add((uint)wavelength.Wavelength);
                }
                return result;
            }
        }

        /// <summary>
        /// Returns true if the plate measurement step contains one wavelength.
        /// </summary>
        protected bool IsSingleWavelengthMeasurement
        {
            // Rebuilds the list on every call; an empty list is not a single wavelength and takes
            // the wellwise branch.
            get{ return Wavelengths.Count() == 1; }
        }

        /// <summary>
        /// Creates the instructions to be sent during executing Instrument Driver for Photometric Plate Measurement Step.
        /// </summary>
        /// <returns>Command sequence list to be returned from instrument driver.</returns>
        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            // The plate must be defined and its wells selected before parameters, wavelengths and
            // the MEA command, since those act on that selection.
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
        /// Creates the MEA instruction to use later when an Instrument Driver instance is handling that specific step.
        /// </summary>
        /// <returns>MEA instruction to return.</returns>
        protected override ICommandInformation CreateMeasureCmd()
        {
            CommandType commandType;
            string commandString;
            InstrumentCmdParser.ParseCmdMeasure((uint)_deviceType, out commandType, out commandString);
			return new CommandInformation { CommandType = commandType, CommandString = commandString };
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

            // Platewise mode is chosen only for one wavelength; with several wavelengths each well
            // is finished before moving on.
            if (IsSingleWavelengthMeasurement)
            {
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
                // Unlike the cuvette step, a multi-wavelength plate read still honours continuous
                // mode, as wellwise fast mode with the fast sampling time.
                if (IsContinuousMode)
                {
                    measurementMode = MeasurementMode.WellwiseFastMode;
                    samplingTime = MultiskanGOSamplingTime.FastMeasurement;
                }
                else
                {
                    samplingTime = MultiskanGOSamplingTime.PrecisionMeasurement;
                }
            }
            
			InstrumentCmdParser.ParseCmdSetMeasureParameters(KineticLoopCount, 
																KineticInterval, 
																samplingTime
																, measurementMode, 
																out commandType, 
																out commandString);
			return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        /// <summary>
        /// Creates a FIL instruction to be sent on execute Instrument Driver for Photometric Plate Measurement Step.
        /// </summary>
        /// <returns>The FIL instruction to be returned from instrument driver.</returns>
        protected ICommandInformation CreateWavelengthSelectionCmd()
        {
            CommandType commandType;
            string commandString;

            // False means the FIL command would exceed SingleCmdMaxLength; the step fails instead
            // of sending a cut-off wavelength list.
            if (!InstrumentCmdParser.ParseCmdSelectPhotometricWavelengths(Wavelengths, SingleCmdMaxLength, out commandType, out commandString))
            {
                throw new System.Exception("Message buffer length exceeded");
            }

            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }
	}
}
