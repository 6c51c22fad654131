/*
 * Holds one gradient stop's offset, color and optional opacity as plain serializable data, which
 * SvgLinearGradient writes out as a stop element.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers.SvgElements
{
    [DataContract]
    public class SvgGradientStop
    {
        [DataMember( Order = 1 )]
        public string Offset { get; set; }

        [DataMember( Order = 2 )]
        [DefaultValue( null )]
        public string Color { get; set; }

        [DataMember( Order = 3 )]
        [DefaultValue( null )]
        public double? Opacity { get; set; }
    }
}
