namespace ValnoRa.Base.Services.Burning
{
    /// <summary>
    /// One disc burner: its tray, the state of the inserted disc and the burn jobs made on it.
    /// </summary>
    public abstract class Burner
    {
        public abstract void Close();

        public abstract BurnJob CreateBurnJob(string volumeName, bool verifyAtEnd);

        public abstract double GetFreeSpaceInMegaBytes();

        public abstract bool IsDiscBlank();

        public abstract bool IsDiscErasable();

        public abstract bool IsDiscInserted();

        public abstract bool IsDiscWriteable();

        public abstract void TrayClose();

        public abstract void TrayEject();
    }
}
