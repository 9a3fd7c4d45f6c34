using System;

namespace ERDDiagram.ViewModel
{
    /// <summary>
    /// One CRM solution in the solution pick list; FriendlyName is what the list shows.
    /// </summary>
    public class SolutionClass
    {
        public SolutionClass(Guid solutionId, string friendlyName)
        {
            SolutionId = solutionId;
            FriendlyName = friendlyName;
        }

        public Guid SolutionId { get; private set; }
        public string FriendlyName { get; private set; }
    }
}
