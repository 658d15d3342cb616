using System;
using System.ComponentModel;
using System.Reflection;
using System.ComponentModel.DataAnnotations;

namespace Ralbevel.ApplicationUtils
{
    /// <summary>
    /// Looks up the field named by the enum value to read its attributes; any failure falls back to
    /// the plain name.
    /// </summary>
    public static class EnumUtils
    {
        public static string GetEnumDescription(Enum enumType)
        {
            try
            {
                // A combined flags value or an undefined number has no matching field, so
                // fieldInfo is null and the catch returns ToString().
                FieldInfo fieldInfo = enumType.GetType().GetField(enumType.ToString());
                
                DescriptionAttribute[] DescriptionArray =
                        (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);

                // Ispit postoji li atribut opisa, ako postoji prikazi opis, ako ne prikazi samo naziv
                return DescriptionArray.Length > 0 ? DescriptionArray[0].Description : enumType.ToString(); 
            }
            catch { return enumType.ToString(); }
        }

        public static string GetEnumDisplayName(Enum enumType)
        {
            try
            {
                FieldInfo fieldInfo = enumType.GetType().GetField(enumType.ToString());

                // Uses only the first DisplayAttribute; its Name may be null when the attribute
                // sets no name.
                DisplayAttribute[] DisplayNameArray =
                        (DisplayAttribute[])fieldInfo.GetCustomAttributes(typeof(DisplayAttribute), false);

                // Ispit postoji li atribut opisa, ako postoji prikazi opis, ako ne prikazi samo naziv
                return DisplayNameArray.Length > 0 ? DisplayNameArray[0].Name : enumType.ToString();
            }
            catch { return enumType.ToString(); }
        }
    }
}
