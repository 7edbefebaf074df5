// Stand-in for the host platform (Brimerel.MIP.Reader.Domain): the reader's protocol steps, plate and
// cuvette layouts and temperature records, as the driver uses them. Not the real platform.
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Domain
{
    public class TemperatureRawData
    {
        /// <summary>
        /// In tenths of a degree.
        /// </summary>
        public float Temperature { get; set; }
        public bool TemperatureBelowRange { get; set; }
        public bool TemperatureOverRange { get; set; }
    }

    public class HeatingElementParameter
    {
        public float Offset { get; set; }
        public float SlopeStart { get; set; }
        public float Slope { get; set; }
        public DateTime LastChange { get; set; }
        public float Temperature { get; set; }
    }

    public enum ShakeSpeed
    {
        SS0Off,
        LowSpeed,
        MedSpeed,
        HighSpeed
    }

    public enum ShakeType
    {
        LinearBackground,
        LinearContinuous,
        LinearOnTime
    }

    public enum ShakeEndType
    {
        OnTimeAtBeginning,
        OnTimeAtEnd
    }

    public class ShakeStep : ProtocolStep
    {
        public ShakeStep() : base(StepType.Shaking)
        {
        }

        public ShakeType ShakeType { get; set; }
        public ShakeEndType ShakeEnd { get; set; }
        public ShakeSpeed? Speed { get; set; }
        public TimeSpan? ShakeDuration { get; set; }
        public TimeSpan? OnTime { get; set; }
        public TimeSpan? OffTime { get; set; }
    }

    public class KineticLoopStep : ProtocolStep
    {
        public KineticLoopStep() : base(StepType.KineticLoop)
        {
        }

        public int? LoopCount { get; set; }
        public TimeSpan? IterationInterval { get; set; }
        public bool? IsContinuousShake { get; set; }
        public ShakeSpeed? ShakeSpeed { get; set; }
        public TimeSpan? ShakeOnTime { get; set; }
        public TimeSpan? ShakeOffTime { get; set; }

        public int GetShakeOnTimeCentiseconds()
        {
            return ShakeOnTime.HasValue ? (int)(ShakeOnTime.Value.TotalMilliseconds / 10) : 0;
        }

        public int GetShakeOffTimeCentiseconds()
        {
            return ShakeOffTime.HasValue ? (int)(ShakeOffTime.Value.TotalMilliseconds / 10) : 0;
        }
    }

    public abstract class MeasurementStep : ProtocolStep
    {
        protected MeasurementStep(StepType type) : base(type)
        {
        }

        public bool ContinuousMode { get; set; }

        /// <summary>
        /// The points measured inside one well, [x, y]; one point by default.
        /// </summary>
        public bool[,] WellPointGrid { get; set; } = new bool[1, 1] { { true } };

        public TimeSpan? GroupInterval { get; set; }

        public bool[,] GetTwoDimensionalWellPointGrid()
        {
            return WellPointGrid;
        }
    }

    public class PhotometricWavelength
    {
        public int Wavelength { get; set; }
    }

    public class PhotometricMultiWavelengthMeasurementStep : MeasurementStep
    {
        public PhotometricMultiWavelengthMeasurementStep() : base(StepType.PhotometricMeasurement)
        {
        }

        public List<PhotometricWavelength> Wavelengths { get; } = new List<PhotometricWavelength>();

        public IEnumerable<PhotometricWavelength> GetWavelengths()
        {
            return Wavelengths;
        }
    }

    public class PhotometricSpectrumMeasurementStep : MeasurementStep
    {
        public PhotometricSpectrumMeasurementStep() : base(StepType.PhotometricSpectrumMeasurement)
        {
        }

        public int? StartWavelength { get; set; }
        public int? EndWavelength { get; set; }
        public int? StepSize { get; set; }
    }

    /// <summary>
    /// Plate geometry in the device's motor coordinates, with the column and row counts.
    /// </summary>
    public class PlateDimensions
    {
        public uint RearLeft { get; set; }
        public uint RearTop { get; set; }
        public uint FrontRight { get; set; }
        public uint FrontBottom { get; set; }
        public uint Columns { get; set; }
        public uint Rows { get; set; }
    }

    public abstract class LayoutData
    {
        public Guid CurrentPlateId { get; set; } = Guid.NewGuid();
    }

    public class PlateLayoutData : LayoutData
    {
        public PlateLayoutData(PlateDimensions dimensions, List<Point2D> area)
        {
            Dimensions = dimensions;
            CurrentArea = area;
        }

        public PlateDimensions Dimensions { get; private set; }

        /// <summary>
        /// The wells to measure.
        /// </summary>
        public List<Point2D> CurrentArea { get; private set; }

        public PlateDimensions GetCurrentPlateDimensions()
        {
            return Dimensions;
        }
    }

    public class CuvetteLayoutData : LayoutData
    {
    }
}
