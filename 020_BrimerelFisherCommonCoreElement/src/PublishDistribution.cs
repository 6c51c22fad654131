namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// implement the publish-result structure that evaluates and publishes a list of elements
    /// </summary>
    internal class PublishDistribution
    {
        /// <summary>
        /// Callback that receives each combined term; returning true stops the remaining terms at
        /// the last level.
        /// </summary>
        private readonly PublishGroup _publish;       // ptr to function to call to post the result
        private readonly double _lowLimit;     // the low limit

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="publishGroup">ptr to publish result function</param>
        /// <param name="lowLimit">low limit</param>
        public PublishDistribution(PublishGroup publishGroup, double lowLimit)
        {
            _publish = publishGroup;
            _lowLimit = lowLimit;
        }

        /// <summary>
        /// create the Publish Result lists
        /// </summary>
        /// <param name="list">top of the element list</param>
        public void CreateResults(ElementList list)
        {
            // A single-element list has nothing to combine, so the whole list is passed on at
            // probability 1 and mass 0.
            if (list.Next == null)
            {
                _publish(list, 1.00, 0.0, _lowLimit);
                return;
            }

            RecurseAtomDistPublish(list, 1.00, 0.0);
        }

        /// <summary>
        /// Walks the list depth first, multiplying abundances and adding masses along each path; a
        /// branch is cut once its probability would fall to or below the low limit.
        /// </summary>
        private void RecurseAtomDistPublish(ElementList current, double probabilitySpace, double massToDate)
        {
            double[] abundances = current._abundances;
            double[] masses = current._masses;
            ElementList next = current.Next;
            // Starts from the last allocated entry and works toward index 0, so the tables are
            // expected to hold their largest abundances at the end.
            int total = current._tableElementsAllocated - 1;
            // Scaling the limit by the probability so far lets each abundance be compared
            // directly; for example a limit of 0.001 with 0.5 already spent gives 0.002.
            double testLimit = _lowLimit / probabilitySpace;
            double abundanceValue;

            if (next.Next != null)
            {
                //call down for each
                while (total >= 0 && ((abundanceValue = abundances[total]) > testLimit))
                {
                    RecurseAtomDistPublish(next, probabilitySpace * abundanceValue, massToDate + masses[total--]);
                }
                return;
            }

            //end-of-list call
            while (total >= 0 && ((abundanceValue = abundances[total]) > testLimit))
            {
                // hand the term down the chain to this listelement's publish handler
                if (_publish(next, abundanceValue * probabilitySpace, massToDate + masses[total--], testLimit / abundanceValue))
                    break;
            }
        }
    }
}
