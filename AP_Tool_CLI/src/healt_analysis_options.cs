/*
 * Holds two analysis timing settings as public fields.
 */
namespace AP_Tool_CLI
{
    struct healt_analysis_options
    {
        /// <summary>
        /// Only new() sets these to 1 and 5; default values and array elements skip this
        /// constructor and stay 0.
        /// </summary>
        public healt_analysis_options()
        {
            analysis_duration = 1;
            analysis_interval = 5;
        }

        public int analysis_duration;
        public double analysis_interval;
    }
}
