/*
 * Option enums and contracts for object serialization settings: reference preservation,
 * read-ahead, missing members, unsupported values and null handling. Interfaces here read
 * attributes, resolve a contract per Type, and get or set members by name. The first member of
 * each enum is 0, the value of an unset field.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace GrapeCity.Documents.Excel
{
    internal enum PreserveReferencesMode
    {



        OptOut,



        OptIn,



        Fields,
    }


    internal enum ObjectReadMode
    {
        Default,



        ReadAhead,



        Ignore,
    }


    internal enum MissingMemberMode
    {
        Ignore,



        Error,
    }


    internal enum UnsupportedValueAction
    {
        Error,
        Ignore,
        Serialize,
    }


    internal enum NullSerializationMode
    {
        Default,



        AllowNull,



        Always,


        DisallowNull,
    }


    internal interface IAttributeProvider
    {
        IList<Attribute> GetAttributes(bool inherit);



        IList<Attribute> GetAttributesOfType(Type attributeType, bool inherit);
    }


    internal interface ITypeContractResolver
    {

        asx ResolveContract(Type type);
    }


    /// <summary>
    /// Get and set take the member name as a string; GetMemberName goes the other way, from a value
    /// to a name.
    /// </summary>
    internal interface IMemberAccessor
    {
        object GetMemberValue(object target, string memberName);

        string GetMemberName(object target, object value);

        bool IsMemberEqual(object target, object value);

        void SetMemberValue(object target, string memberName, object value);
    }


    internal delegate void MemberSetter(object target, string memberValue, object value);
}
