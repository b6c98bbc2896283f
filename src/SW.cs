using System;
using System.Collections.Generic;

namespace GoBD_Importer
{
    static class SW
    {
        // Worked out once: true only when SWReg.Check accepts the registration code of the settings.
        public static readonly bool IsReg = SWReg.Check(Properties.Settings.Default.RegCode, out _, out _, out _);

        static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            { "err.F002", "Die Zahl {0} ist mit Dezimalzeichen '{1}' und Tausendertrennzeichen '{2}' nicht lesbar." },
            { "err.F003", "Der Wert {0} konnte nicht geschrieben werden: {1}" },
            { "err.F004", "Die Datendatei {0} wurde nicht gefunden." },
            { "err.F005", "Das Datumsformat {0} wird nicht unterstützt." },
            { "g.shareware", "Nicht registrierte Version: ab Zeile 21 werden Werte durch DEMO ersetzt." },
        };

        public static string g_Text(string key, params object[] args)
        {
            return String.Format(Texts[key], args);
        }
    }
}
