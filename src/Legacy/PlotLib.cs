namespace PELTELOR.ElreVia.Trace.Legacy
{
    /// <summary>
    /// The kind of informaion to write to PlotSena file
    /// </summary>
    static class PlotLib
    {
        /// <summary>
        /// Tells the writer to leave this item out of the file.
        /// </summary>
        public const int PLLS_DONTWRITE = 0;

        /// <summary>
        /// The kind of the graid
        /// </summary>
        public const int GCGT_NOTYPE                = 0;
        /// <summary>
        /// Graph type codes written to the plot file. They are stored as numbers, so each existing
        /// value must stay unchanged.
        /// </summary>
        public const int GCGT_LINES_DOTS        = 1;
        public const int GCGT_POINTS                = 2;
        public const int GCGT_CURVES                = 3;
        public const int GCGT_STEPS_DOTS        = 4;
        public const int GCGT_DOTS                = 5;
        public const int GCGT_CIRCLEPOINTS      = 6;
        public const int GCGT_BOXPOINTS         = 7;
        public const int GCGT_LINES_NO_POINTS   = 8;
        public const int GCGT_STEPS_NO_POINTS   = 9;
        public const int GCGT_LINES_POINTS      = 10;
        public const int GCGT_STEPS_POINTS      = 11;
    }
}
