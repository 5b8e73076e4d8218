namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Anwesenheitsstatus eines Mitarbeiters im Tableau; in der Datenbank als Zahl gespeichert.
    /// </summary>
    public enum AttendanceBoardStatus
    {
        Out = 0
    }
}
