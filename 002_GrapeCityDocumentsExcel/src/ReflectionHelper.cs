using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The reflection the data import (DataImportHelper) uses on the items it is given: a generic
    /// method called with type arguments known only at run time, typed property getters and
    /// property values read by name.
    /// </summary>
    internal static class ReflectionHelper
    {
        /// <summary>
        /// Calls the generic method a delegate stands for with other type arguments (the
        /// delegate's own target, the given arguments); the method's result. An exception the
        /// method throws comes out as it is.
        /// </summary>
        [RequiresUnreferencedCode("The generic method is constructed at run time.")]
        public static object InvokeGeneric(Delegate method, Type[] typeArguments, object[] arguments)
        {
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }
            MethodInfo info = method.Method;
            if (info.IsGenericMethod)
            {
                info = info.GetGenericMethodDefinition().MakeGenericMethod(typeArguments);
            }
            try
            {
                return info.Invoke(info.IsStatic ? null : method.Target, arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// A typed getter of a property (its get method): a delegate bound to the method for a
        /// class, a call through reflection for a struct (whose getter takes the instance by
        /// reference). Null for a property without a getter.
        /// </summary>
        public static Func<TObject, TValue> CreateGetter<TObject, TValue>(MethodInfo getter)
        {
            if (getter == null)
            {
                return null;
            }
            if (!typeof(TObject).IsValueType && getter.ReturnType == typeof(TValue) && !getter.IsStatic)
            {
                return (Func<TObject, TValue>)Delegate.CreateDelegate(typeof(Func<TObject, TValue>), getter);
            }
            return item => (TValue)getter.Invoke(getter.IsStatic ? null : (object)item, null);
        }

        /// <summary>
        /// The value of an item's public property (else public field) of the name, looked up on
        /// the type given (the item's own when null); null when it has none.
        /// </summary>
        [RequiresUnreferencedCode("Members are looked up by name.")]
        public static object GetPropertyValue(object item, Type type, string name, bool ignoreCase)
        {
            if (item == null || string.IsNullOrEmpty(name))
            {
                return null;
            }
            type = type ?? item.GetType();
            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            if (ignoreCase)
            {
                flags |= BindingFlags.IgnoreCase;
            }
            PropertyInfo property = type.GetProperty(name, flags);
            if (property != null && property.GetMethod != null && property.GetIndexParameters().Length == 0)
            {
                return property.GetValue(item);
            }
            FieldInfo field = type.GetField(name, flags);
            return field != null ? field.GetValue(item) : null;
        }
    }
}
