/*
 * Describes one device event or error record for a list row, deriving its icon, text colour and
 * hex-coded description. SystemMessage fills a localized format string with tokens.
 */
using System;

namespace alraBex.ViewModels
{
    public class SollaVioRecord
    {
        public string Description { get; set; }
        /// <summary>
        /// Value is shown as two uppercase hex digits, so Description "Fan" with Value 10 becomes
        /// "Fan (0x0A)".
        /// </summary>
        public string DescriptionWithCode { get { return Description + " (" + "0x" + Value.ToString("X2") + ")"; } }
        public byte Value { get; set; }
        public RecordTypeEnum RecordType { get; set; }
        public bool IsErrorCritical { get; set; }
        public DateTime TimeStamp { get; set; }
        public string DescriptionColor { get; set; }
        /// <summary>
        /// Reading this also sets DescriptionColor, so that colour stays null until the icon has
        /// been read once. Events are checked first, so IsErrorCritical matters only for non-event
        /// records.
        /// </summary>
        public string TypeImage
        {
            get
            {                
                if (RecordType == RecordTypeEnum.Event)
                {
                    DescriptionColor = "#666666";
                    return "resource://alraBex.Resources.svg_icons.info_events.svg";
                }
                else if (IsErrorCritical)
                {
                    DescriptionColor = "#b2151b";
                    return "resource://alraBex.Resources.svg_icons.error_events.svg";
                }
                else
                {
                    DescriptionColor = "#fbb03b";
                    return "resource://alraBex.Resources.svg_icons.warning_events.svg";
                }
            }
        }
    }

    class SystemMessage
    {

        public string MessageFormat { get; set; }
        public string[] Tokens { get; set; }

        public override string ToString()
        {
            // The format is looked up by key before Tokens fill its placeholders, so the key's
            // text needs as many placeholders as there are tokens.
            return String.Format(ResourceHelper.GetText(MessageFormat), Tokens);
        }
    }
}
