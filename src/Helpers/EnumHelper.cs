/*
 * Gives a display text for an enum value: the localized text of its Description attribute when
 * there is one, otherwise its name.
 */
using System;
using System.ComponentModel;

namespace alraBex.Helpers
{
    public class EnumHelper
    {
        public static string ToStringEnums(Enum en)
        {
             Type type = en.GetType();
             var memInfo = type.GetMember(en.ToString());

             if (memInfo != null && memInfo.Length > 0)
             {
                 var attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                 if (attrs != null && attrs.Length > 0)
                     return ResourceHelper.GetText(((DescriptionAttribute)attrs[0]).Description);
             }

             // Reached when no member matches, such as a combined flags value, or when the member
             // has no Description.
             return en.ToString();
        }
    }
}
