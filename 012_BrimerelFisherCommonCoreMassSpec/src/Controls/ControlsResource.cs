using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Strongly-typed and parameterized string resources.
    /// </summary>
    [DebuggerNonUserCode()]
    [CompilerGenerated()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    internal class ControlsResource
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal ControlsResource()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager temp = new ResourceManager("BrimerelFisher.CommonCore.MassSpecPlot.Controls.ControlsResource", typeof(ControlsResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Copy to Clipboard.
        /// </summary>
        internal static string CopyToClipboard
        {
            get
            {
                return ResourceManager.GetString("CopyToClipboard", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Extra Mass Label.
        /// </summary>
        internal static string ExtraMassLabel
        {
            get
            {
                return ResourceManager.GetString("ExtraMassLabel", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Neutral Loss Map.
        /// </summary>
        internal static string NeutralLossMap
        {
            get
            {
                return ResourceManager.GetString("NeutralLossMap", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Neutral Mass.
        /// </summary>
        internal static string NeutralMass
        {
            get
            {
                return ResourceManager.GetString("NeutralMass", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to NL.
        /// </summary>
        internal static string NL
        {
            get
            {
                return ResourceManager.GetString("NL", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Precursor Map.
        /// </summary>
        internal static string PrecursorMap
        {
            get
            {
                return ResourceManager.GetString("PrecursorMap", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Precursor Mass.
        /// </summary>
        internal static string PrecursorMass
        {
            get
            {
                return ResourceManager.GetString("PrecursorMass", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Product Mass.
        /// </summary>
        internal static string ProductMass
        {
            get
            {
                return ResourceManager.GetString("ProductMass", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Product Spectrum.
        /// </summary>
        internal static string ProductSpectrum
        {
            get
            {
                return ResourceManager.GetString("ProductSpectrum", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Redo Zoom.
        /// </summary>
        internal static string RedoZoom
        {
            get
            {
                return ResourceManager.GetString("RedoZoom", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Reset Scaling.
        /// </summary>
        internal static string ResetScaling
        {
            get
            {
                return ResourceManager.GetString("ResetScaling", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Undo Zoom.
        /// </summary>
        internal static string UndoZoom
        {
            get
            {
                return ResourceManager.GetString("UndoZoom", resourceCulture);
            }
        }
    }
}
