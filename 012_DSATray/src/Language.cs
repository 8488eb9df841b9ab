/*
 * Holds a language's names and its proxy LanguageSetting value; ToString supplies the display
 * text.
 */
using System.Windows;
using System.Windows.Controls;
using DSACommunicationServiceProxy;

namespace DSATray
{
    public class Language
    {
        public string Name { get; set; }

        public LanguageSetting LanguageEnum { get; set; }

        public string NativeName { get; set; }
        public override string ToString()
        {
            // Example: Name "German" and NativeName "Deutsch" give "German - Deutsch".
            return Name + " - " + NativeName;
        }
    }
}
