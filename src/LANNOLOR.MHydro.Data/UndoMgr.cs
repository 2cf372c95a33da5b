namespace LANNOLOR.MHydro.Data
{
    /// <summary>
    /// Undo manager of the data model; a reader that needs no undo disables it.
    /// </summary>
    public class UndoMgr
    {
        public bool Enabled { get; private set; } = true;

        /// <summary>
        /// One way only: no member sets Enabled back to true.
        /// </summary>
        public void Disable()
        {
            Enabled = false;
        }
    }
}
