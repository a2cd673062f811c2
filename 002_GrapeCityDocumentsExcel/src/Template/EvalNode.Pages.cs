namespace GrapeCity.Documents.Excel.Template
{
    internal partial class EvalNode
    {
        /// <summary>The sheets the node's output is written on: one, the writer's own sheet, unless the processor splits it.</summary>
        public int PageCount { get; set; } = 1;

        /// <summary>The printed pages that show a cell of the node (counted by the pages when the sheet is paginated).</summary>
        public int PrintPageCount { get; set; }
    }
}
