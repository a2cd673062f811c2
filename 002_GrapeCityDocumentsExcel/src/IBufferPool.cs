/*
 * An array pool contract that rents arrays by count and takes them back, plus two option enums
 * whose first members equal zero.
 */
namespace GrapeCity.Documents.Excel
{
    internal interface IBufferPool<T>
    {
        T[] Rent(int count);

        void Return(T[] items);
    }


    internal enum ObjectCreationMode
    {
        Default,



        AllowNonPublicDefaultConstructor = 1,
    }


    internal enum DateFormatHandling
    {



        IsoDateFormat,



        MicrosoftDateFormat,
    }
}
