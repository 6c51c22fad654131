using System;

namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Internal class to identify the control
    /// </summary>
    public class ControlIdentification
    {
        /// <summary>
        /// Mutable holder passed with every control event so handlers can tell which control raised
        /// it; all three fields stay default (null, 0, 0) until set.
        /// </summary>
        private string _name;
        private int _id;
        private int _type;

        /// <summary>
        /// Name of the Gui
        /// </summary>
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// Gui id
        /// </summary>
        public int Id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// Gui Type
        /// </summary>
        public int Type
        {
            get => _type;
            set => _type = value;
        }

        /// <summary>
        /// ControlIdentification
        /// </summary>
        public ControlIdentification()
        {
        }

        /// <summary>
        /// ControlIdentification
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        /// <param name="type"></param>
        public ControlIdentification(string name, int id, int type)
        {
            // Values are stored as given; a null name is kept and not replaced.
            _name = name;
            _id = id;
            _type = type;
        }
    }
}
