/*
 * Adapts the generic measurement step to a cuvette. It takes the plate id from the cuvette layout
 * and fixes the device type to Cuvette. It maps instrument measurement-point coordinates to a well
 * and a point within that well, using the size of the domain step's well point grid.
 */
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Instrument;
using Brimerel.MIP.Reader.MultiskanGO.Domain;
using System;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    public abstract class ExecutableCuvetteMeasurementStepBase : ExecutableMeasurementStepBase
    {
        private MeasurementDevice _deviceType;

        /// <summary>
        /// The plate id comes from layout.CurrentPlateId, so the layout must be non-null.
        /// </summary>
        public ExecutableCuvetteMeasurementStepBase(IProtocolStep domainStep, CuvetteLayoutData layout, uint kineticLoopCount, TimeSpan interval, uint singleCmdMaxLength, uint currentIteration,uint defaultTimer)
            : base(domainStep, kineticLoopCount, interval, singleCmdMaxLength, currentIteration, layout.CurrentPlateId, defaultTimer)
        {
            _deviceType = MeasurementDevice.Cuvette;
        }

        protected MeasurementDevice DeviceType { get => _deviceType; set => _deviceType = value; }

        protected bool IsContinuousMode { get { return (DomainStep as MeasurementStep).ContinuousMode; } }

        /// <summary>
        /// X points are the first dimension of WellPointGrid and Y points are the second; both feed
        /// the point-to-well conversion.
        /// </summary>
        protected uint WellXPoints { get { return (uint)(DomainStep as MeasurementStep).WellPointGrid.GetLength(0); } }

        protected uint WellYPoints { get { return (uint)(DomainStep as MeasurementStep).WellPointGrid.GetLength(1); } }

        /// <summary>
        /// Splits an instrument coordinate into a well index and a point inside the well, using the
        /// grid size as the number of points per well.
        /// </summary>
        protected override void GetWellAndWellPoint(uint measurementPointX, uint measurementPointY, out uint wellX, out uint wellY, out uint wellPointX, out uint wellPointY)
        {
            BoolArrayToHexMaskConverter.ConvertMeasurePointToCellAndPoint(measurementPointX, measurementPointY, WellXPoints, WellYPoints, out wellX, out wellY, out wellPointX, out wellPointY);
        }
    }
}
