namespace ValnoRa.Base.Libraries
{
    /// <summary>
    /// One [JOB] of a DPOF order: the image file name and the number of prints.
    /// </summary>
    public class DPOFJob
    {
        public string ImageSource { get; set; }
        public int Quantity { get; set; }
    }
}
