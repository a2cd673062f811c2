using GrapeCity.Documents.Pdf.Spec;
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Pdf.Annotations
{
    /// <summary>
    /// Represents a View [PDF 3D] collection.
    /// </summary>
    /// <remarks>[PDF 3D]: ISO-32000-1 13.6.4 3D annotations</remarks>
    public class Model3DViewCollection : Wrappers.PdfCollection<Model3DView>
    {
        #region Construction

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Model3DViewCollection Create(EldeRaDocument doc, IPdfObject dv, bool create)
        {
            return Create<Model3DViewCollection, Model3DView, IPdfDict>(
                doc, dv, create, false, false, Model3DView.FromDict);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static Model3DViewCollection FromNamedArray(EldeRaDocument doc, IPdfDict o, PdfName key)
        {
            return Create<Model3DViewCollection>(doc, o, key, true, Create);
        }

        private protected override Wrappers.PdfCollection<Model3DView> CreateForMerge(MergeDocumentsData data)
        {
            return new Model3DViewCollection();
        }

        #endregion

        #region object model

        /// <summary>
        /// Finds the item in the collection by its name and returns it index number.
        /// The method checks <see cref="Model3DView.Name"/>, and then, if it is empty, <see cref="Model3DView.UIName"/>.
        /// </summary>
        /// <param name="name">is the search criterion.</param>
        /// <returns>
        /// the index of the <see cref="Model3DView"/> with the matching name, or -1 if the item with this name is not found.
        /// </returns>
        public int IndexByName(string name)
        {
            // Linear scan, so with duplicate names the lowest index wins.
            for (int i = 0; i < Count; i++)
            {
                Model3DView view = this[i];
                string actualName = view.Name;
                // Name takes precedence; UIName is used only when Name is null or empty.
                if (string.IsNullOrEmpty(actualName))
                    actualName = view.UIName;

                // Exact, case-sensitive comparison. A null search name matches the first view
                // whose Name is empty or null and whose UIName is null.
                if (actualName == name)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Returns the item in the collection by its name.
        /// The method checks <see cref="Model3DView.Name"/>, and then, if it is empty, <see cref="Model3DView.UIName"/>.
        /// </summary>
        /// <param name="name">is the search criterion.</param>
        /// <returns>the <see cref="Model3DView"/> with the matching name, or <c>null</c> if the item with this name is not found.</returns>
        public Model3DView FindByName(string name)
        {
            int index = IndexByName(name);
            // A missing name gives null rather than an exception.
            if (index < 0)
                return null;

            return this[index];
        }
    }

    #endregion
}
