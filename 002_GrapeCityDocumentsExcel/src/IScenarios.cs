using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a collection of scenarios.
    /// </summary>
    public interface IScenarios : IEnumerable
    {
        /// <summary>
        /// Gets the number of the scenario in this collection.
        /// </summary>
        int Count{ get; }

        /// <summary>
        /// Gets a scenario in this collection by index.
        /// </summary>
        IScenario this[int index] { get; }

        /// <summary>
        /// Gets a scenario in this collection by name.
        /// </summary>
        IScenario this[string name] { get; }

        /// <summary>
        /// Adds a scenario to the end of the collection.
        /// </summary>
        /// <param name="name">The name of the scenario.</param>
        /// <param name="changingCells">The cell that the scenario changes.</param>
        /// <param name="values">The value of changing cell for the scenario.</param>
        /// <param name="comment">The comment of the scenario.</param>
        /// <param name="locked">Whether the new scenario is locked.</param>
        /// <param name="hidden">Whether the new scenario is hidden.</param>
        IScenario Add(string name, IRange changingCells, List<object> values = null, string comment = null, bool locked = true, bool hidden = false);
  }
}
