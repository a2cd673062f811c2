using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a collection of styles.
    /// </summary>
    public interface IStyleCollection : IEnumerable<IStyle>
    {
        /// <summary>
        /// Gets the <see langword="int"/> object indicating the number of objects in the specified collection.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the IStyle object with the specified name. 
        /// </summary>
        /// <param name="name">The <see langword="string"/> object indicating the name of the specific style.</param>
        IStyle this[string name]{ get; }

        /// <summary>
        /// Gets the IStyle object with the specified index. 
        /// </summary>
        /// <param name="index">The <see langword="int"/> object indicating the specific style.</param>
        IStyle this[int index]{ get; }

        /// <summary>
        /// Determines Gets whether the IStyle object with the specified name exits. 
        /// </summary>
        /// <param name="name">The <see langword="string"/> object indicating the name of the specific style.</param>
        bool Contains(string name);

        /// <summary>
        /// Adds a <see langword="IStyle"/> object to the collection.
        /// If proceeded, a IStyle object to use for adding a new style is returned.
        /// </summary>
        /// <param name="name">The <see langword="string"/> object indicating the name of the styles.</param>
        /// <param name="baseOn">The <see langword="IRange"/> object indicating the target to get attributes from.</param>
        IStyle Add(string name, IRange baseOn = null);

        /// <summary>
        /// Adds a <see langword="IStyle"/> object to the collection.
        /// If proceeded, a IStyle object to use for adding a new style is returned.
        /// </summary>
        /// <param name="name">The <see langword="string"/> object indicating the name of the styles.</param>
        /// <param name="baseOn">The <see langword="IStyle"/> object indicating the target to get attributes from.</param>
        IStyle Add(string name, IStyle baseOn);
    }
}
