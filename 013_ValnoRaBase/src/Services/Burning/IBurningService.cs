using System.Collections.Generic;

namespace ValnoRa.Base.Services.Burning
{
    /// <summary>
    /// Finds the disc burners of the machine; a null name asks for the first one. No burner gives
    /// null and an empty list.
    /// </summary>
    public interface IBurningService
    {
        Burner GetBurnerByName(string name);

        ICollection<string> GetBurnerNames();
    }
}
