namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Art eines Ausweismediums; in der Datenbank als Zahl gespeichert.
    /// </summary>
    public enum MediaType
    {
        Transponder = 0
    }
}
