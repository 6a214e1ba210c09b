namespace ValnoRa.ZenmeNix.AnyCPUTools
{
    static class Program
    {
        static void Main(string[] args)
        {
            FaceCorrection.Run(args[0]);
        }
    }
}
