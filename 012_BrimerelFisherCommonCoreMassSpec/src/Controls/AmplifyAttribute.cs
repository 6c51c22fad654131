/*
 * Carries amplification settings as an attribute that can be applied to classes, interfaces, enums
 * and delegates: a scale factor that starts at 2.0 and three flags that start false. The type only
 * stores and returns these values through plain properties and does no work with them itself.
 */
namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    using System;

    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Class)]
    public sealed class AmplifyAttribute : Attribute
    {
        private bool _enableAmplifier;
        private bool _clearAllAmplifiers;
        private bool _clearAmplifyRegion;
        /// <summary>
        /// Default factor for any usage that leaves AmplifyFactor unset; the property accepts any
        /// double with no range check.
        /// </summary>
        private double _amplifyFactor = 2.0;

        public double AmplifyFactor
        {
            get
            {
                return this._amplifyFactor;
            }
            set
            {
                this._amplifyFactor = value;
            }
        }

        public bool EnableAmplifier
        {
            get
            {
                return this._enableAmplifier;
            }
            set
            {
                this._enableAmplifier = value;
            }
        }

        public bool ClearAllAmplifiers
        {
            get
            {
                return this._clearAllAmplifiers;
            }
            set
            {
                this._clearAllAmplifiers = value;
            }
        }

        public bool ClearAmplifyRegion
        {
            get
            {
                return this._clearAmplifyRegion;
            }
            set
            {
                this._clearAmplifyRegion = value;
            }
        }
    }
}
