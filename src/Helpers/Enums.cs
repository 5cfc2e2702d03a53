/*
 * Enumerations for hardware types, heating, power and operating modes, burner states, statistics
 * ranges, temperature kinds and user actions, several with byte storage.
 */
using System.ComponentModel;

namespace alraBex.Helpers;

public enum AnimationType
{
    Fade,
    FlipHorizontal,
    FlipVertical,
    Rotate,
    Scale,
    ScaleMultiple,
    Shake
}

public enum DeviceUserEnum
{
    /// <summary>
    /// Confirm has no Description attribute, unlike the other members.
    /// </summary>
    Confirm,
    [Description("Revoke access")]
    RevokeAccess,
    [Description("Set owner")]
    SetOwner,
    [Description("Allow service access")]
    AllowParametersAccess,
    [Description("Remove service access")]
    RemoveParametersAccess
}

/// <summary>
/// Explicit values leave 6 to 9 unused before hwVoltic.
/// </summary>
public enum HWType : byte
{
    hwWifi = 0,
    hwSollaVio = 1,
    hwSollaVioTouch = 2,
    hwDUOMain = 3,
    hwMONO = 4,
    hwGFX = 5,
    hwVoltic = 10
}

public enum HeatingModeEnum
{
    Heating,
    DHW,
    Combined,
    CombinedDHWPriority
}

public enum LogicPowerEnum : byte
{
    off,
    auto,
    on
}

public enum ModeEnum : byte
{
    Off,
    Auto,
    PV,
    AC
}

public enum OpModeEnum : byte
{
    Off,
    Sun,
    Grid,
    Night
}

public enum StateEnum
{
    Off,
    Ignition,
    Kindle,
    Burn,
    Shutdown,
    Clean,
    Wait
}

public enum StatsRangeEnum : byte
{
    Day,
    Month,
    Year
}

/// <summary>
/// Explicit values do not follow declaration order: Water 5 lies between Heater 4 and Room 6.
/// </summary>
public enum TemperatureTypeEnum
{
    Dummmy = 0,
    Heater = 4,
    Room = 6,
    Water = 5
}
