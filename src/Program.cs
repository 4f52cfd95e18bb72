namespace DollyZoomSample
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (DollyZoomSample game = new DollyZoomSample())
            {
                game.Run();
            }
        }
    }
#endif
}
