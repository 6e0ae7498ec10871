/*
 * Carries one placed image through XML serialization. XmlSerializer writes and reads the six
 * public properties as attributes, and ToType rebuilds a TimeLineItemViewModel from them when a
 * saved line is loaded. The rebuilt item has no Parent, and its image is read from FullName only
 * when it is first shown.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace PixelTuner.ViewModel.Serialization
{
    /// <summary>
    /// One "Item" element of a saved line. The line's DelegatedIList converts it to and from
    /// TimeLineItemViewModel through IConvertible.
    /// </summary>
    public class TimeLineItem : IConvertible
    {
        [XmlAttribute]
        public string FullName { get; set; }

        /// <summary>
        /// XmlSerializer writes DateTime attributes in the xs:dateTime text form; a view model's
        /// null times arrive here as DateTime.MinValue.
        /// </summary>
        [XmlAttribute]
        public DateTime StartTime { get; set; }

        [XmlAttribute]
        public DateTime EndTime { get; set; }

        [XmlAttribute]
        public int Stretching { get; set; }

        [XmlAttribute]
        public byte Brightness { get; set; }

        [XmlAttribute]
        public bool LaserOn { get; set; }

        #region IConvertible Members

        /// <summary>
        /// Only the conversion to TimeLineItemViewModel is supported; every other one throws.
        /// </summary>
        public object ToType(Type conversionType, IFormatProvider provider)
        {
            if (conversionType != typeof(TimeLineItemViewModel))
            {
                throw new InvalidCastException();
            }
            // FileInfo refuses a null or empty FullName with an exception, but it accepts a path
            // to a file that no longer exists; such an item loads with a null image and an
            // ActualHeight of 0. The initializer goes through the view model's setters, so each
            // one raises PropertyChanged on the new object.
            return new TimeLineItemViewModel(new FileInfo(FullName))
            {
                StartTime = StartTime,
                EndTime = EndTime,
                Stretching = Stretching,
                Brightness = Brightness,
                LaserOn = LaserOn
            };
        }

        public TypeCode GetTypeCode() { return TypeCode.Object; }
        public bool ToBoolean(IFormatProvider provider) { throw new InvalidCastException(); }
        public byte ToByte(IFormatProvider provider) { throw new InvalidCastException(); }
        public char ToChar(IFormatProvider provider) { throw new InvalidCastException(); }
        public DateTime ToDateTime(IFormatProvider provider) { throw new InvalidCastException(); }
        public decimal ToDecimal(IFormatProvider provider) { throw new InvalidCastException(); }
        public double ToDouble(IFormatProvider provider) { throw new InvalidCastException(); }
        public short ToInt16(IFormatProvider provider) { throw new InvalidCastException(); }
        public int ToInt32(IFormatProvider provider) { throw new InvalidCastException(); }
        public long ToInt64(IFormatProvider provider) { throw new InvalidCastException(); }
        public sbyte ToSByte(IFormatProvider provider) { throw new InvalidCastException(); }
        public float ToSingle(IFormatProvider provider) { throw new InvalidCastException(); }
        /// <summary>
        /// The only scalar conversion that works: Convert.ToString on an item gives its file path.
        /// </summary>
        public string ToString(IFormatProvider provider) { return FullName; }
        public ushort ToUInt16(IFormatProvider provider) { throw new InvalidCastException(); }
        public uint ToUInt32(IFormatProvider provider) { throw new InvalidCastException(); }
        public ulong ToUInt64(IFormatProvider provider) { throw new InvalidCastException(); }

        #endregion
    }
}
