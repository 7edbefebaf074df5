using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Instrument;
using Brimerel.MIP.Reader.MultiskanGO.Domain;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    /// <summary>
    /// Base class for ExecutablePhotometricWavelengthCuvetteBlankStep and ExecutablePhotometricWavelengthCuvetteQueryBlankStep Which share code
    /// </summary>
    public abstract class ExecutablePhotometricWavelengthCuvetteBlankStepBase : ExecutableCuvetteBlankStepBase
    {
        #region Private Data Members

        private List<int> _waveLengths;

        #endregion

        #region Constructors

        public ExecutablePhotometricWavelengthCuvetteBlankStepBase(IProtocolStep domainStep, uint kineticLoopCount, TimeSpan interval, int ul_tag, int timeOut, uint singleCmdMaxLength, uint defaultTimer, List<int> waveLengths)
            : base(domainStep, kineticLoopCount, interval, ul_tag, timeOut, singleCmdMaxLength, defaultTimer)
        {
            _waveLengths = waveLengths;
        }
        #endregion

        /// <summary>
        /// Builds a new list on each read. Negative wavelengths wrap when cast to uint.
        /// </summary>
        protected IEnumerable<uint> Wavelengths
        {
            get
            {
                List<uint> wavelengthList = new List<uint>();

                foreach (var wav in _waveLengths)
                {
                    wavelengthList.Add((uint)wav);
                }
                return wavelengthList;
            }
        }

        /// <summary>
        /// True if there is only one wavelength in the domain measurement step
        /// </summary>
        protected bool IsSingleWavelengthMeasurement
        {
            get
            {
                // Counts the list rebuilt by Wavelengths; two or more wavelengths select wellwise
                // mode.
                if (Wavelengths.Count() == 1)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Create cmd with measurment parameters like loop count, loop interval, sampling time to set for the execution
        /// </summary>
        /// <returns>Return Cmd class </returns>
        protected ICommandInformation CreateSetMeasurementParametersCmd()
        {
            CommandType cmdType;
            string serializedCmd;

            MeasurementMode mode;
            MultiskanGOSamplingTime samplingTime;
            // Only single-wavelength runs can use platewise modes. Continuous mode trades
            // precision for the fast sampling.
            if (IsSingleWavelengthMeasurement)
            {
                if (IsContinuousMode)
                {
                    mode = MeasurementMode.PlatewiseFastMode;
                    samplingTime = MultiskanGOSamplingTime.FastMeasurement;
                }
                else
                {
                    mode = MeasurementMode.PlatewisePrecisionMode;
                    samplingTime = MultiskanGOSamplingTime.PrecisionMeasurement;
                }
            }
            else
            {
                mode = MeasurementMode.WellwisePrecisionMode;
                samplingTime = MultiskanGOSamplingTime.PrecisionMeasurement;
            }

            // Kinetic loop count and interval come from the base class; the blank factories always
            // pass 1 and zero.
            InstrumentCmdParser.ParseCmdSetMeasureParameters(KineticLoopCount, KineticInterval, samplingTime, mode, out cmdType, out serializedCmd);
            return new CommandInformation { CommandType = cmdType, CommandString = serializedCmd };
        }

        /// <summary>
        /// Create measure filters selection or Wavelength configuration Cmds
        /// </summary>
        /// <returns></returns>
        protected ICommandInformation CreateWavelengthSelectionCmd()
        {
            CommandType cmdType;
            string serializedCmd;

            // Fails when the serialized wavelength list would exceed SingleCmdMaxLength, the
            // capacity limit of one instrument command.
            if (!InstrumentCmdParser.ParseCmdSelectPhotometricWavelengths(Wavelengths, SingleCmdMaxLength, out cmdType, out serializedCmd))
            {
                throw new Exception("Message buffer length exceeded");
            }

            return new CommandInformation { CommandType = cmdType, CommandString = serializedCmd };
        }
    }
}
