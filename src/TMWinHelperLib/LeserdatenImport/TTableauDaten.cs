namespace TMWinHelperLib.LeserdatenImport
{
    /// <summary>
    /// Ein Platz eines Tableaus aus den Leserdaten.
    /// </summary>
    public class TTableauDaten
    {
        public int BoardID { get; set; }

        public int Position { get; set; }

        public int StaffID { get; set; }
    }
}
