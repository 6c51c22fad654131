/*
 * Settings for an ion map plot: which mass mode it uses (precursor, product or neutral), the three
 * mass values, and whether an extra mass label is shown. Every value can be read and set freely.
 */
using System;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    [AttributeUsage(AttributeTargets.Class|AttributeTargets.Enum|AttributeTargets.Interface|
        AttributeTargets.Delegate)]
    public sealed class IonMapAttribute : Attribute
    {
        public enum SpecMode
        {
            Precursor,
            Product,
            Neutral
        }

        /// <summary>
        /// Mode starts as Product. The masses start at 0 and LabelExtraMass starts as false until
        /// they are assigned.
        /// </summary>
        private SpecMode _mode = SpecMode.Product;
        private double m_precursorMass;
        private double m_neutralMass;
        private double m_productMass;
        private bool m_labelExtraMass;

        public SpecMode Mode { get => _mode; set => _mode = value; }

        public double PrecursorMass { get => m_precursorMass; set => m_precursorMass = value; }

        public double NeutralMass { get => m_neutralMass; set => m_neutralMass = value; }

        public double ProductMass { get => m_productMass; set => m_productMass = value; }

        public bool LabelExtraMass { get => m_labelExtraMass; set => m_labelExtraMass = value; }
    }
}
