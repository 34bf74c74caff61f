/*
 * A Machine that describes an accelerator host: login credentials, accelerator type and matching
 * settings, each shown in a property grid with Description and Category attributes. Every setter
 * stores its value through SetProperty, so changes raise notifications. The three integer settings
 * check their range first and throw before any event fires. The constructor replaces the base
 * class's OS and CPU thread defaults.
 */
using System.ComponentModel;

namespace Neurotec.ClusterConfigurator.Model
{
    public class AcceleratorMachine : Machine
    {
        #region Constants
        protected const string PasswordDescription = "";
        protected const string UserNameDescription = "";
        protected const string SpareNodesDescription = "";
        protected const string TypeDescription = "";
        protected const string AcceleratedMatchingModeDescription = "Sets MegaMatcher Accelerator matching mode for faster fingerprints, irises and faces matching";
        protected const string FingersMatchingMaximalRotationDescription = "Sets fingerprints rotation angle in degrees. If fingerprints will be rotated more than a specified angle, it will not be matched by MegaMatcher Accelerator.";
        protected const string UseFingersAdaptiveSpeedDescription = "Sets automatically optimal fingerprint matching parameters in the cases when the DB contains templates with mixed number of fingerprints and/or mixed normal template with old template formats";
        protected const string FingersMatchingSpeedLevelDescription = "Sets Accelerator's matching speed for fast fingerprints matching (0 - 8). Higher values increase matching speed but decrease quality (worse ROC)";
        protected const string IrisesMatchingMaximalRotationDescription = "Sets the maximum iris rotation angle in degrees. If irises will be rotated more than a specified angle, it will not be matched by MegaMatcher Accelerator";
        #endregion

        #region Fields
        protected int _spareNodeCount;
        protected int _nodeCount;

        #region Protected Fields
        /// <summary>
        /// UserName and Password both start as "Admin" until a setter replaces them.
        /// </summary>
        protected string _password = "Admin";
        protected string _userName = "Admin";
        protected bool _spareNodes;
        protected AcceleratorType _type = AcceleratorType.Standard;
        protected AcceleratedMatchingMode _acceleratedMatchingMode = AcceleratedMatchingMode.Fingers;
        /// <summary>
        /// The default of 180 is the upper end of the 0 to 180 range the setter accepts.
        /// </summary>
        protected int _fingersMatchingMaximalRotation = 180;
        protected bool _useFingersAdaptiveSpeed = false;
        /// <summary>
        /// The default of 6 lies inside the 0 to 8 range enforced by FingersMatchingSpeedLevel.
        /// </summary>
        protected int _fingersMatchingSpeedLevel = 6;
        /// <summary>
        /// The default of 15 lies inside the 0 to 180 range enforced by
        /// IrisesMatchingMaximalRotation.
        /// </summary>
        protected int _irisesMatchingMaximalRotation = 15;
        #endregion
        #endregion

        public AcceleratorMachine()
        {
            // The Machine field initializers have already run (Win64 and 1 thread), so these
            // assignments replace those values through SetProperty; no handler can be attached
            // yet, so no one observes the events. CPUThreadCount is set to the largest int value.
            OsVersion = OSVersion.Linux64;
            CPUThreadCount = int.MaxValue;
        }

        #region Public Properties
        /// <summary>
        /// The "Login" category groups UserName and Password together in a property grid;
        /// properties without a Category fall into the grid's default group.
        /// </summary>
        [Description(UserNameDescription)]
        [Category("Login")]
        public string UserName
        {
            get { return _userName; }
            set { SetProperty("UserName", ref _userName, value); }
        }

        [Description(PasswordDescription)]
        [Category("Login")]
        public string Password
        {
            get { return _password; }
            set { SetProperty("Password", ref _password, value); }
        }

        [Description(SpareNodesDescription)]
        public bool SpareNodes
        {
            get { return _spareNodes; }
            set { SetProperty("SpareNodes", ref _spareNodes, value); }
        }

        [Description(TypeDescription)]
        public AcceleratorType AcceleratorType
        {
            get { return _type; }
            set { SetProperty("AcceleratorType", ref _type, value); }
        }

        [Description(AcceleratedMatchingModeDescription)]
        public AcceleratedMatchingMode AcceleratedMatchingMode
        {
            get { return _acceleratedMatchingMode; }
            set { SetProperty("AcceleratedMatchingMode", ref _acceleratedMatchingMode, value); }
        }

        [Description(FingersMatchingMaximalRotationDescription)]
        public int FingersMatchingMaximalRotation
        {
            get { return _fingersMatchingMaximalRotation; }
            set
            {
                // The check runs before SetProperty, so an invalid value leaves the field
                // unchanged and raises no events; for example, 181 or -1 throws
                // ArgumentOutOfRangeException with no parameter name, while 0 and 180 are
                // accepted.
                if (value < 0 || value > 180)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                SetProperty("FingersMatchingMaximalRotation", ref _fingersMatchingMaximalRotation, value);
            }
        }

        [Description(UseFingersAdaptiveSpeedDescription)]
        public bool UseFingersAdaptiveSpeed
        {
            get { return _useFingersAdaptiveSpeed; }
            set { SetProperty("UseFingersAdaptiveSpeed", ref _useFingersAdaptiveSpeed, value); }
        }

        [Description(FingersMatchingSpeedLevelDescription)]
        public int FingersMatchingSpeedLevel
        {
            get { return _fingersMatchingSpeedLevel; }
            set
            {
                // Allowed values are 0 to 8 inclusive; 9 throws before the field or any listener
                // is touched.
                if (value < 0 || value > 8)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                SetProperty("FingersMatchingSpeedLevel", ref _fingersMatchingSpeedLevel, value);
            }
        }

        [Description(IrisesMatchingMaximalRotationDescription)]
        public int IrisesMatchingMaximalRotation
        {
            get { return _irisesMatchingMaximalRotation; }
            set
            {
                // Same inclusive 0 to 180 bound as the fingerprint rotation; for example, 200
                // throws and the stored 15 stays.
                if (value < 0 || value > 180)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                SetProperty("IrisesMatchingMaximalRotation", ref _irisesMatchingMaximalRotation, value);
            }
        }
        #endregion
    }
}
