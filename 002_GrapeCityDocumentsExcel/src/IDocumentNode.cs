/*
 * Contract for a tree node that writes itself to a Stream or to a JsonWriterBase, with writer
 * output split into start, attributes, body, children and end steps. Nodes report children,
 * emptiness, modification and a name; IIndexable adds a settable index.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace GrapeCity.Documents.Excel
{
    internal delegate void NodeEventHandler(JsonWriterBase writer, object value);


    internal interface IDocumentNode
    {
        bool IsContainer { get; }


        List<IDocumentNode> Children { get; }


        void Write(Stream stream);



        void WriteStart(JsonWriterBase writer);


        void WriteEnd(JsonWriterBase writer);


        void Write(JsonWriterBase writer);


        void WriteAttributes(JsonWriterBase writer);


        void WriteBody(JsonWriterBase writer);


        void WriteChildren(JsonWriterBase writer);


        bool IsEmpty { get; }


        string GetName();


        bool IsModified { get; set; }



    }


    internal interface IIndexable
    {
        int Index { get; set; }

    }


    /// <summary>
    /// Unknown is 0, the value of an unset field.
    /// </summary>
    internal enum WorkbookProducer
    {
        Unknown,
        SpreadJS,
        GcExcel,
    }
}
