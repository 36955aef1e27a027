using System;
using System.Net.NetworkInformation;
using dorviVo.Base.BusinessObjects;

public class TestBO
{
    public int Id { get; set; }
    /// <summary>
    /// Der zum Test gehörende Patient (Referenz).
    /// </summary>
    public PatientBO Patient { get; set; }
    /// <summary>
    /// Der zum Test gehörende Arzt (Referenz).
    /// </summary>
    public UserBO User { get; set; }
    public int Rating { get; set; }
    public string Comment { get; set; }
    public string VideoFilename { get; set; }
    public string PressureDataFilename { get; set; }
    public string AccelerationDataFilename { get; set; }
    public string GyroDataFilename { get; set; }
    public string MagnDataFilename { get; set; }
    public DateTime Date { get; set; }
    public double Distance { get; set; }
    /// <summary>
    /// Die BLE- Adresse des linken Schuhs.
    /// </summary>
    /// <seealso cref="SoleAddressSec"/>
    public PhysicalAddress SoleAddress { get; set; }
    /// <summary>
    /// Die BLE- Adresse des rechten Schuhs.
    /// </summary>
    /// <seealso cref="SoleAddress"/>
    public PhysicalAddress SoleAddressSec { get; set; }
    public Guid Uid { get; set; }

    /// <summary>
    /// Die Startzeit des Videos (Referenz für den Offset).
    /// </summary>
    /// <seealso cref="VideoOffset"/>
    public DateTime? VideoStartTime { get; set; }

    /// <summary>
    /// Der zeitliche Offset des Videos gegenüber den Sensordaten (in Sekunden).
    /// </summary>
    /// <remarks>Offset = <see cref="VideoStartTime"/> - Startzeit der Schuhdaten.</remarks>
    /// <seealso cref="VideoStartTime"/>
    public double VideoOffset { get; set; }
    public string FirmwareVersionLeft { get; set; }
    public string FirmwareVersionRight { get; set; }
    public Aides Aides { get; set; }
    public double VideoPlaybackRatio { get; set; } = 1.0;
}

public enum Aides
{
    NoAides,
    WalkingStickLeft,
    WalkingStickRight,
    WalkingSticks,
    UnderarmCrutchLeft,
    UnderarmCrutchRight,
    UnderarmCrutches,
    AxillaryCrutchLeft,
    AxillaryCrutchRight,
    AxillaryCrutches,
    BarLeft,
    BarRight,
    BarsBothSides,
    WalkingFrame,
    Rollator,
    SeeComment,
}

public enum Way
{
    Unset,
    Forth,
    ForthAndBack,
    Barefoot
}
