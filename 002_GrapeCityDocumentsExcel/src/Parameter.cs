/*
 * Describes one argument of a custom function: its value type, its default value, whether it
 * accepts references or custom objects, and a name and description. Every property has a private
 * setter, so a Parameter cannot change after construction. The shorter constructor overloads chain
 * down to the two full constructors, filling the omitted values with null or false.
 */
namespace GrapeCity.Documents.Excel
{
  public class Parameter
  {
    private string name;
    private string description;
    private FunctionValueType valueType;
    /// <summary>
    /// CustomFunction passes this to the ParameterDescriptor it builds for the parameter.
    /// </summary>
    private object defaultValue;
    /// <summary>
    /// AsyncCustomFunction's constructor throws ArgumentException for any parameter that has this
    /// set.
    /// </summary>
    private bool acceptReference;
    /// <summary>
    /// Set only by the overloads that take acceptCustomObjects; every other overload leaves it
    /// false.
    /// </summary>
    private bool acceptCustomObjects;

    public string Name
    {
      get => this.name;
      private set => this.name = value;
    }

    public string Description
    {
      get => this.description;
      private set => this.description = value;
    }

    public FunctionValueType ValueType
    {
      get => this.valueType;
      private set => this.valueType = value;
    }

    public object DefaultValue
    {
      get => this.defaultValue;
      private set => this.defaultValue = value;
    }

    public bool AcceptReference
    {
      get => this.acceptReference;
      private set => this.acceptReference = value;
    }

    public bool AcceptCustomObjects
    {
      get => this.acceptCustomObjects;
      private set => this.acceptCustomObjects = value;
    }

    /// <summary>
    /// Passes a null default through the defaultValue overload, ending at the five-argument
    /// constructor with null name and description and acceptReference false.
    /// </summary>
    public Parameter(FunctionValueType valueType)
      : this(valueType, (object) null)
    {
    }

    public Parameter(FunctionValueType valueType, bool acceptReference)
      : this(valueType, (object) null, acceptReference)
    {
    }

    public Parameter(FunctionValueType valueType, bool acceptReference, bool acceptCustomObjects)
      : this((string) null, (string) null, valueType, (object) null, acceptReference, acceptCustomObjects)
    {
    }

    public Parameter(FunctionValueType valueType, object defaultValue)
      : this((string) null, (string) null, valueType, defaultValue)
    {
    }

    public Parameter(FunctionValueType valueType, object defaultValue, bool acceptReference)
      : this((string) null, (string) null, valueType, defaultValue, acceptReference)
    {
    }

    public Parameter(string name, string description, FunctionValueType valueType, object defaultValue)
      : this(name, description, valueType, defaultValue, false)
    {
    }

    public Parameter(
      string name,
      string description,
      FunctionValueType valueType,
      object defaultValue,
      bool acceptReference)
    {
      this.Name = name;
      this.Description = description;
      this.ValueType = valueType;
      this.DefaultValue = defaultValue;
      this.AcceptReference = acceptReference;
    }

    public Parameter(
      string name,
      string description,
      FunctionValueType valueType,
      object defaultValue,
      bool acceptReference,
      bool acceptCustomObjects)
    {
      this.Name = name;
      this.Description = description;
      this.ValueType = valueType;
      this.DefaultValue = defaultValue;
      this.AcceptReference = acceptReference;
      this.AcceptCustomObjects = acceptCustomObjects;
    }
  }
}
