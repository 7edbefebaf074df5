/*
 * Blanking step for a photometric spectrum in a cuvette. It selects the wavelength range, sets the
 * measurement parameters, and then issues the cuvette blank command with the blank tag given at
 * construction.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    public class ExecutablePhotometricSpectrumCuvetteBlankStep : ExecutablePhotometricSpectrumCuvetteBlankStepBase
    {
        public ExecutablePhotometricSpectrumCuvetteBlankStep(IProtocolStep domainStep, uint kineticLoopCount, TimeSpan interval, int ul_tag, int timeOut, uint singleCmdMaxLength, uint defaultTimer)
            : base(domainStep, kineticLoopCount, interval, ul_tag, timeOut, singleCmdMaxLength, defaultTimer)
        {
        }

        /// <summary>
        /// Wavelength selection comes before the measurement parameters here, the reverse of the
        /// query and measurement steps.
        /// </summary>
        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            return new List<ICommandInformation>
            {
                CreateWavelengthSelectionCmd(),
                CreateSetMeasurementParametersCmd(),
                CreateCuvetteBlanks(BlankTag),
            };
        }

        /// <summary>
        /// The tag is passed to the parser as the last argument, after the out parameters.
        /// </summary>
        private static ICommandInformation CreateCuvetteBlanks(int ul_tag)
        {
            CommandType commandType;
            string commandString;
            InstrumentCmdParser.ParseCmdCuvetteBlanks(out commandType, out commandString, ul_tag);
            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }
    }
}
