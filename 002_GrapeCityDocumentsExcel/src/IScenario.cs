using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a scenario.
    /// </summary>
    public interface IScenario
    {
        /// <summary>
        /// Gets the index of the scenario.
        /// </summary>
        int Index{ get; }

        /// <summary>
        /// Sets or gets the name of the scenario.
        /// </summary>
        string Name{ get; set; }

        /// <summary>
        /// Sets or gets the comment of the scenario.
        /// </summary>
        string Comment{ get; set; }

        /// <summary>
        /// Sets or gets whether the scenario is hidden.
        /// </summary>
        bool Hidden{ get; set; }

        /// <summary>
        /// Sets or gets whether the scenario is locked.
        /// </summary>
        bool Locked{ get; set; }

        /// <summary>
        /// Gets the changing cells of the scenario.
        /// </summary>
        IRange ChangingCells{ get; }

        /// <summary>
        /// Gets the collection of the content value of scenario in the changed cell.
        /// </summary>
        IList<object> Values{ get; }

        /// <summary>
        /// Deletes the scenario.
        /// </summary>
        void Delete();

        /// <summary>
        /// Displays the scenario on the worksheet.
        /// </summary>
        void Show();

        /// <summary>
        /// Changes the collection of the changed cells of the scenario.
        /// </summary>
        /// <param name="changingCells">The specified ares of the changed cell.</param>
        /// <param name="values">The value of the changed cell.</param>
        void ChangeScenario(IRange changingCells, List<object> values = null);
    }
}
