// Plain stand-in for Unity's Localization package: the locales the host lists and the one that is
// selected. Initialization is done at once; yielding it waits one frame.
using System.Collections.Generic;

namespace UnityEngine.Localization
{
    public class Locale : ScriptableObject
    {
        public string LocaleName;

        public static Locale Create(string name)
        {
            return new Locale { name = name, LocaleName = name };
        }

        public override string ToString()
        {
            return LocaleName;
        }
    }
}

namespace UnityEngine.Localization.Settings
{
    public class AvailableLocales
    {
        public List<Locale> Locales { get; } = new List<Locale>();
    }

    public class InitializationOperation : YieldInstruction
    {
    }

    public static class LocalizationSettings
    {
        public static InitializationOperation InitializationOperation { get; } = new InitializationOperation();

        public static AvailableLocales AvailableLocales { get; private set; } = new AvailableLocales();

        public static Locale SelectedLocale { get; set; }

        internal static void Reset()
        {
            AvailableLocales = new AvailableLocales();
            SelectedLocale = null;
        }
    }
}
