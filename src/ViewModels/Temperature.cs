/*
 * Temperature keeps a reading as a short count of tenths of a degree and converts it to and from
 * whole-, half- and tenth-degree units. short.MinValue and short.MaxValue are reserved as the
 * error and disabled markers. UserTemperature wraps the raw device fields and exposes them as
 * Temperature values.
 */
using System;
using alraBex.Helpers;

namespace alraBex.ViewModels
{
    public struct Temperature
    {
        public const short ERR_VALUE = short.MinValue;
        public const short DISABLED_VALUE = short.MaxValue;
        private short tempTenth;
        public Temperature(double value)
        {
            tempTenth = (short)(value * 10);
        }

        public Temperature(TypeEnum type, short value)
        {
            // Scales by 10 / unit, so a half-degree value of 45 becomes 45 * 5 = 225 tenths, shown
            // as 22.5; the product is cast to short with no range check.
            tempTenth = (short)(value * (10 / (byte)type));
        }

        public double toDouble { get => tempTenth / 10.0; }

        public bool isError { get => tempTenth == ERR_VALUE; }

        public bool isDisabled { get => tempTenth == DISABLED_VALUE; }
        public short to(TypeEnum type)
        {
            // Integer division truncates toward zero, so 225 tenths read in whole degrees gives
            // 22.
            return (short)(tempTenth / (10 / (byte)type));
        }

        public override string ToString()
        {
            if (isError) return "--.-";
            if (isDisabled) return "";
            // The sign is written once, before both absolute parts: -15 prints "-1.5" and -5
            // prints "-0.5".
            return string.Format("{0}{1}.{2}", tempTenth < 0 ? "-" : "", Math.Abs(tempTenth / 10), Math.Abs(tempTenth % 10));
        }

        public enum TypeEnum
        {
            degree = 1,
            halfDegree = 2,
            tenthDegree = 10
        }
    }

    public struct UserTemperature
    {
        public short currentTemp;
        public byte setTempHalf;
        public byte setMinHalf;
        public byte setMaxHalf;

        /// <summary>
        /// Tenth-degree scaling multiplies by 1, so a raw short.MaxValue stays exactly the disabled
        /// marker.
        /// </summary>
        public Temperature current { get => new Temperature(Temperature.TypeEnum.tenthDegree, currentTemp); }
        public Temperature set { get => new Temperature(Temperature.TypeEnum.halfDegree, setTempHalf); }
        public Temperature setMin { get => new Temperature(Temperature.TypeEnum.halfDegree, setMinHalf); }
        public Temperature setMax { get => new Temperature(Temperature.TypeEnum.halfDegree, setMaxHalf); }

        /// <summary>
        /// A maximum setpoint of zero marks the setpoint as unavailable.
        /// </summary>
        public bool isSetEnabled { get => setMaxHalf != 0; }
        public bool isTempEnabled { get => !current.isDisabled; }
    }
}
