/*
 * Declares publisher members: begin with an element list and count, an isotope group, an end call.
 */
namespace BrimerelFisher.CommonCore.Element
{
    internal interface IDistributionPublisher
    {
        PublishGroup PublishIsotope { get; }

        void PublishEnd();

        bool CountRequired { get; }
        void PublishBegin( ElementList list, long count );
    }
}
