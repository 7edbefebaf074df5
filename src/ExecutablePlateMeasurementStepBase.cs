using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    /// <summary>
    /// Represents a multiskan GO measurement step 
    /// </summary>
    public abstract class ExecutablePlateMeasurementStepBase : ExecutableMeasurementStepBase
    {
        /// <summary>
        /// Holds the measurement point on the plate
        /// returns a bool array for a full plate
        /// </summary>
        private bool[,] _wellPointGrid;

        /// <summary>
        /// Creates a new instance of ExecutablePlateMeasurementStepBase class.
        /// </summary>
        /// <param name="domainStep">contains protocol IProtocolStep from the step factory.</param>
        /// <param name="dimensions">Contains the plate dimensions.</param>
        /// <param name="currentPlateId">contains the inserted plate ID.</param>
        /// <param name="currentArea">Contains a list of the wells.</param>
        /// <param name="kineticLoopCount">Contains the value of the count of the measurement.</param>
        /// <param name="interval">Contains the value of the interval between measurements.</param>
        /// <param name="singleCmdMaxLength">Contains the value of the max length of a command.</param>
        /// <param name="currentIteration">Contains the value of the current iteration.</param>
        /// <param name="defaultTimer">Contains the value of default timeout.</param>
        public ExecutablePlateMeasurementStepBase(IProtocolStep domainStep,
                                                  PlateDimensions dimensions,
                                                  System.Guid currentPlateId,
                                                  List<Point2D> currentArea,
                                                  uint kineticLoopCount,
                                                  System.TimeSpan interval,
                                                  uint singleCmdMaxLength,
                                                  uint currentIteration,
                                                  uint defaultTimer)
            : base(  domainStep,
                        kineticLoopCount,
                        interval,
                        singleCmdMaxLength,
                        currentIteration,
                        currentPlateId,
                        defaultTimer)
        {
            Dimensions = dimensions;
            CurrentArea = currentArea;
            // Runs after the base constructor, because it reads DomainStep from the base.
            SetWellPointGrid();
        }

        /// <summary>
        /// Creates a new instance of ExecutablePlateMeasurementStepBase class.
        /// </summary>
        /// <param name="domainStep">contains protocol IProtocolStep from the step factory.</param>
        /// <param name="layout">Contains the plate context.</param>
        /// <param name="kineticLoopCount">Contains the value of the count of the measurement.</param>
        /// <param name="interval">Contains the value of the interval between measurements.</param>
        /// <param name="singleCmdMaxLength">Contains the value of the max length of a command.</param>
        /// <param name="currentIteration">Contains the value of the current iteration.</param>
        /// <param name="defaultTimer">Contains the value of default timeout.</param>
        public ExecutablePlateMeasurementStepBase(  IProtocolStep domainStep,
                                                    LayoutData layout,
                                            uint kineticLoopCount, 
                                            System.TimeSpan interval,
                                            uint singleCmdMaxLength,
                                            uint currentIteration,
                                            uint defaultTimer)
            : base(domainStep,
                        kineticLoopCount,
                        interval,
                        singleCmdMaxLength,
                        currentIteration,
                        layout.CurrentPlateId,
                        defaultTimer)
        {
            PlateLayoutData plateLayoutData = layout as PlateLayoutData;
            Dimensions = plateLayoutData.GetCurrentPlateDimensions();
            CurrentArea = plateLayoutData.CurrentArea;
            SetWellPointGrid();
        }

        /// <summary>
        /// Gets the plate dimensions.
        /// </summary>
        protected PlateDimensions Dimensions { get; private set; }

        /// <summary>
        /// Gets the measurement area.
        /// </summary>
        protected List<Point2D> CurrentArea { get; private set; }

        /// <summary>
        /// Returns the WellPoint grid for the current plate
        /// </summary>
        protected bool[,] WellPointGrid
        {
            // Null when the domain step is not a MeasurementStep, because SetWellPointGrid then
            // leaves the field unset.
            get { return _wellPointGrid; }
        }

        /// <summary>
        /// Returns the number of points across the x dimension of a well
        /// </summary>
        protected uint WellXPoints
        {
            // Dimension 0 of the grid is the x count; this throws if the grid was never set.
            get { return (uint)_wellPointGrid.GetLength(0); }
        }

        /// <summary>
        /// Returns the number of points across the y dimension of a well
        /// </summary>
        protected uint WellYPoints
        {
            get { return (uint)_wellPointGrid.GetLength(1); }
        }

        /// <summary>
        /// Gets the group interval.
        /// </summary>
        protected ulong GroupInterval
        {
            get
            {
                // The group interval is given in units of 10ms, so the specified interval is divided by 10.
                return (ulong)((DomainStep as MeasurementStep).GroupInterval.Value.TotalMilliseconds / 10);
            }
        }

        /// <summary>
        /// Creates PLA instructions into a protocol to execute on device.
        /// </summary>
        /// <returns>PLA instruction sequences to return.</returns>
        protected ICommandInformation CreateDefinePlateCmd()
        {
            CommandType commandType;
            string commandString;
            // Sends the plate corner coordinates and the column and row counts; SEL relies on this
            // grid.
            InstrumentCmdParser.ParseCmdDefinePlate(Dimensions.RearLeft,
                                                    Dimensions.RearTop,
                                                    Dimensions.FrontRight,
                                                    Dimensions.FrontBottom,
                                                    Dimensions.Columns,
                                                    Dimensions.Rows,
                                                    out commandType,
                                                    out commandString);

            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        /// <summary>
        /// Creates the SEL instructions to use later when an Instrument Driver instance is handling that specific step.
        /// </summary>
        /// <returns>SEL instruction.</returns>
        protected ICommandInformation CreateSelectMeasurePointsCmd()
        {
            CommandType commandType;
            string commandString;
            // Here true signals overflow, the reverse of the wavelength parser, where false means
            // the command did not fit.
            if ( InstrumentCmdParser.ParseCmdSelectMeasurePoints(   WellPointGrid,
                                                        SingleCmdMaxLength,
                                                        CurrentArea,
                                                        Dimensions.Columns,
                                                        Dimensions.Rows,
                                                        out commandType,
                                                        out commandString))
            {
                throw new System.Exception("Buffer overflow occurred: Could not parse select measure wells (SEL) command");
            }
			
            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        /// <summary>
        /// Converts a measurement point into a well and a point in that well
        /// </summary>
        /// <param name="measurementPointX">Contains the x position of the measurement point.</param>
        /// <param name="measurementPointY">Contains the y position of the measurement point.</param>
        /// <param name="wellX">Contains the x position of the well.</param>
        /// <param name="wellY">Contains the y position of the well.</param>
        /// <param name="wellPointX">Contains the x position of the well measurement point.</param>
        /// <param name="wellPointY">Contains the y position of the well measurement point.</param>
        protected override void GetWellAndWellPoint(uint measurementPointX, uint measurementPointY, out uint wellX, out uint wellY, out uint wellPointX, out uint wellPointY)
        {
            // Splits a global point index into a well index and a point inside the well, using the
            // per-well point counts from the grid.
            BoolArrayToHexMaskConverter.ConvertMeasurePointToCellAndPoint(measurementPointX, 
                                                                            measurementPointY, 
                                                                            WellXPoints, 
                                                                            WellYPoints, 
                                                                            out wellX, 
                                                                            out wellY, 
                                                                            out wellPointX, 
                                                                            out wellPointY);
        }

        /// <summary>
        /// Sets the WellPointGrid based upon the measurement step settings
        /// </summary>
        private void SetWellPointGrid()
        {
            MeasurementStep measurementStep = DomainStep as MeasurementStep;
            // Steps that are not measurement steps leave the grid null instead of failing here.
            if (measurementStep != null)
            {
                _wellPointGrid = measurementStep.GetTwoDimensionalWellPointGrid();
            }
        }
    }
}
