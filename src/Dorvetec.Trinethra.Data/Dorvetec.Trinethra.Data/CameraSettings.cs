namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Holds a live set and a default set of Parameters for standard fundus and for FA.
    /// </summary>
    public class CameraSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CameraSettings"/> class.
        /// Sets default values for standard fundus and FA parameters.
        /// </summary>
        public CameraSettings()
        {
            // Each property gets its own new Parameters, so editing StdFundus does not change
            // DefaultStdFundus. The public setters can still replace any of them with null.
            StdFundus = new Parameters();
            FA = new Parameters();
            DefaultStdFundus = new Parameters();
            DefaultFA = new Parameters();
        }
        /// <summary>
        /// Gets or sets the standard fundus parameters.
        /// </summary>
        public Parameters StdFundus { get; set; }

        /// <summary>
        /// Gets or sets the FA (Fluorescein Angiography) parameters.
        /// </summary>
        public Parameters FA { get; set; }

        /// <summary>
        /// Gets or sets the default standard fundus parameters.
        /// </summary>
        public Parameters DefaultStdFundus { get; set; }

        /// <summary>
        /// Gets or sets the default FA (Fluorescein Angiography) parameters.
        /// </summary>
        public Parameters DefaultFA { get; set; }
    }
}
