using System;

namespace TMWinHelperLib.LeserdatenImport
{
    /// <summary>
    /// Ein Terminaltext aus den Leserdaten. Tag 0 bedeutet: gilt an jedem Tag.
    /// </summary>
    public class TTerminalText
    {
        public int StaffID { get; set; }

        public uint Tag { get; set; }

        public uint Monat { get; set; }

        public uint Jahr { get; set; }

        public string Text1 { get; set; } = String.Empty;

        public string Text2 { get; set; } = String.Empty;

        public string Text3 { get; set; } = String.Empty;

        public string Text4 { get; set; } = String.Empty;
    }
}
