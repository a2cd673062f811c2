/*
 * Fixed array of ParameterDescriptor. It is built from existing descriptors, from one type per
 * parameter, or from a single type repeated count times. Count treats a null array as empty.
 */
namespace GrapeCity.Documents.Excel
{
    internal class ParameterList
    {
        private ParameterDescriptor[] items;

        public int Count
        {
            get { return Items == null ? 0 : Items.Length; }
        }

        public ParameterDescriptor[] Items
        {
            get { return items; }
            private set { items = value; }
        }

        /// <summary>
        /// The params array is stored as given, so passing null produces a list whose Count is 0.
        /// </summary>
        public ParameterList(params ParameterDescriptor[] descriptors)
        {
            Items = descriptors;
        }

        public ParameterList(params ExpectedValueTypes[] types)
        {
            Items = new ParameterDescriptor[types.Length];
            for (int i = 0; i < types.Length; i++)
            {
                Items[i] = new ParameterDescriptor(types[i]);
            }
        }

        /// <summary>
        /// count sizes the array, so a negative value throws.
        /// </summary>
        public ParameterList(ExpectedValueTypes type, int count)
        {
            Items = new ParameterDescriptor[count];
            for (int i = 0; i < count; i++)
            {
                Items[i] = new ParameterDescriptor(type);
            }
        }
    }
}
