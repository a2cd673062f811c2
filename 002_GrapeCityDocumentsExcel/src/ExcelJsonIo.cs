/*
 * Defines an abstract JSON writer API and one implementation over a Newtonsoft JsonTextWriter that
 * writes UTF-8 without a byte order mark to a caller-owned stream. Callers drive it as a token
 * stream: begin and end objects or arrays, and write property names followed by values. The order
 * of calls must form valid JSON. String values, including those written through
 * WriteStringProperty, can pass through an optional transform controlled by ApplyTransform, while
 * property names and raw values are written as given.
 */
using System;
using System.IO;
using System.Text;
using GrapeCity.Documents.Excel.AutoIo;
using Newtonsoft.Json;
namespace GrapeCity.Documents.Excel;

/// <summary>
/// Implementations must keep Begin/End calls balanced, and the base Dispose does nothing.
/// </summary>
abstract class JsonWriterBase : IDisposable
{
    public abstract void WriteString(string s);
    public abstract void WriteInt(int v);
    public abstract void WriteLong(long v);
    public abstract void WriteDouble(double v);
    public abstract void WriteBool(bool v);
    public abstract void WriteStringProperty(string n, string? v);
    public abstract void WriteIntProperty(string n, int v);
    public abstract void WriteLongProperty(string n, long v);
    public abstract void WriteDoubleProperty(string n, double v);
    public abstract void WriteBoolProperty(string n, bool v);
    public abstract void WriteBytesProperty(string n, byte[] v);//json : base64
    public abstract void BeginObject();
    public abstract void EndObject();
    public abstract void BeginArray();
    public abstract void EndArray();
    public abstract void WriteNull2();
    public abstract void WriteIntArray(int[]? values);
    public abstract void WriteStringArray(string[]? values);
    public abstract void WriteBoolArray(bool[]? values);
    public abstract bool ApplyTransform { get; set; }
    public abstract void WritePropertyName2(string n);
    public abstract void WriteRawValue2(string s);
    public virtual void Dispose() { }
}//JsonWriterBase

class JsonStreamWriter : JsonWriterBase
{
    /// <summary>
    /// The stream stays owned by the caller and must be writable; output is buffered until Dispose
    /// flushes it.
    /// </summary>
    public JsonStreamWriter(Stream s)
    {
        //closing the json writer closes the StreamWriter, so keep the stream open
        var sw = new StreamWriter(s, new UTF8Encoding(false), 4096, leaveOpen: true);
        _jw = new Newtonsoft.Json.JsonTextWriter(sw);
        _si = GenericParser<string, string, ColorConverter>.b;
    }//ctor

    readonly Newtonsoft.Json.JsonTextWriter _jw;
    readonly ColorConverter _si;

    /// <summary>
    /// Defaults to true, so string values are transformed unless a caller turns this off.
    /// </summary>
    bool _esc = true;
    public override bool ApplyTransform { get => _esc; set => _esc = value; }

    /// <summary>
    /// Flushes buffered output before closing so every written token reaches the stream; the stream
    /// itself stays open.
    /// </summary>
    public override void Dispose()
    {
        _jw.Flush();
        _jw.Close();
    }//Dispose

    public override void WriteIntArray(int[]? values)
    {
        // A null array writes no token at all, not even a JSON null, so a caller that has already
        // written a property name must supply the value itself.
        if (values == null)
            return;
        _jw.WriteStartArray();
        foreach (var v in values)
            _jw.WriteValue(v);
        _jw.WriteEndArray();
    }//WriteIntArray

    public override void WriteStringArray(string[]? values)
    {
        if (values == null)
            return;
        _jw.WriteStartArray();
        foreach (var v in values)
            _jw.WriteValue(v);
        _jw.WriteEndArray();
    }//WriteStringArray

    public override void WriteBoolArray(bool[]? values)
    {
        if (values == null)
            return;
        _jw.WriteStartArray();
        foreach (var v in values)
            _jw.WriteValue(v);
        _jw.WriteEndArray();
    }//WriteBoolArray


    public override void EndArray() => _jw.WriteEndArray();
    public override void EndObject() => _jw.WriteEndObject();
    public override void WriteNull2() => _jw.WriteNull();

    /// <summary>
    /// Routes the value through WriteString so ApplyTransform applies to it, while the name n is
    /// written unchanged.
    /// </summary>
    public override void WriteStringProperty(string n, string v)
    {
        _jw.WritePropertyName(n);
        WriteString(v);
    }//WriteStringProperty
    public override void WriteIntProperty(string n, int v)
    {
        _jw.WritePropertyName(n);
        _jw.WriteValue(v);
    }//WriteIntProperty
    public override void WriteLongProperty(string n, long v)
    {
        _jw.WritePropertyName(n);
        _jw.WriteValue(v);
    }//WriteLongProperty
    public override void WriteDoubleProperty(string n, double v)
    {
        _jw.WritePropertyName(n);
        _jw.WriteValue(v);
    }//WriteDoubleProperty
    public override void WriteBoolProperty(string n, bool v)
    {
        WritePropertyName2(n);
        _jw.WriteValue(v);
    }//WriteBoolProperty
    /// <summary>
    /// The bytes are written directly and skip the string transform.
    /// </summary>
    public override void WriteBytesProperty(string n, byte[] v)
    {
        WritePropertyName2(n);
        _jw.WriteValue(v);
    }
    public override void WritePropertyName2(string n)
    {
        _jw.WritePropertyName(n);
    }//WritePropertyName2

    /// <summary>
    /// Writes s verbatim as one value with no escaping, validation or transform, so s must already
    /// be valid JSON.
    /// </summary>
    public override void WriteRawValue2(string s)
    {
        _jw.WriteRawValue(s);
    }//WriteRawValue2

    public override void BeginArray() => _jw.WriteStartArray();
    public override void BeginObject() => _jw.WriteStartObject();

    /// <summary>
    /// Only this path and WriteStringProperty apply _si.azq; WriteStringArray writes its strings
    /// unchanged.
    /// </summary>
    public override void WriteString(string s)
    {
        if (ApplyTransform)
            s = _si.azq(s);
        _jw.WriteValue(s);
    }//WriteString
    public override void WriteInt(int v)
    {
        _jw.WriteValue(v);
    }//WriteInt
    public override void WriteLong(long v)
    {
        _jw.WriteValue(v);
    }//WriteLong
    public override void WriteDouble(double v)
    {
        _jw.WriteValue(v);
    }//WriteDouble
    public override void WriteBool(bool v)
    {
        _jw.WriteValue(v);
    }//WriteBool

}//class JsonStreamWriter
