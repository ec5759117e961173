/*
 * Holds one process-wide record of whether the camera appears taken by another application.
 * Camera.Activate writes the detected state. The UI can force the reported value to true through
 * an override, and the stored value is kept intact under it.
 */
namespace solrarel
{
    public sealed class CameraAlreadyInUseByOtherApps
    {
        private static CameraAlreadyInUseByOtherApps _instance;

        /// <summary>
        /// The static constructor creates the single instance before first use, so Instance is
        /// never null.
        /// </summary>
        static CameraAlreadyInUseByOtherApps()
        {
            _instance = new CameraAlreadyInUseByOtherApps();
        }

        private CameraAlreadyInUseByOtherApps()
        {
        }


        public static CameraAlreadyInUseByOtherApps Instance
        {
            get
            {
                return _instance;
            }
        }

        private bool isCameraInUseValue = false;

        public bool IsCameraInUse
        {
            get
            {
                // While the override is set, reads always return true; clearing it exposes the
                // last value stored by the setter.
                if (IsCameraInUseUIOverride)
                    return true;
                return isCameraInUseValue;
            }

            set
            {
                isCameraInUseValue = value;
            }
        }

        public bool IsCameraInUseUIOverride { get; set; }
    }
}
