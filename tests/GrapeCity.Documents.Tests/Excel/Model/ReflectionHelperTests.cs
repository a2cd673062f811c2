/*
 * Checks ReflectionHelper. InvokeGeneric remakes a delegate's generic method for the given type
 * arguments and calls it. CreateGetter turns a property's get method into a typed delegate for
 * classes and structs. GetPropertyValue reads a member by name, with or without the type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Model
{
    // The reflection the range's data import stands on: a generic method made for the items'
    // run-time type, typed getters of class and struct properties, values read by name.
    public class ReflectionHelperTests
    {
        private struct Point
        {
            public int X { get; set; }
        }

        private class Person
        {
            public string Name { get; set; }

            public int Age;
        }

        private static IEnumerable<T> Typed<T>(IEnumerable items) => items.Cast<T>();

        private static int Fail<T>() => throw new InvalidOperationException(typeof(T).Name);

        [Fact]
        public void GenericMethodIsMadeForTheRunTimeType()
        {
            // Typed<object> only supplies the method; typeof(int) replaces object, so the
            // ArrayList comes back cast as IEnumerable<int>.
            object result = ReflectionHelper.InvokeGeneric(new Func<IEnumerable, IEnumerable<object>>(Typed<object>), new[] { typeof(int) }, new object[] { new ArrayList { 1, 2 } });
            Assert.IsAssignableFrom<IEnumerable<int>>(result);
            Assert.Equal(new[] { 1, 2 }, (IEnumerable<int>)result);
            // The method's own exception comes out, not the reflection wrapper.
            InvalidOperationException e = Assert.Throws<InvalidOperationException>(() => ReflectionHelper.InvokeGeneric(new Func<int>(Fail<object>), new[] { typeof(string) }, new object[0]));
            // "String" rather than "Object" shows that the type argument was swapped before the
            // call.
            Assert.Equal("String", e.Message);
        }

        [Fact]
        public void GettersReadClassAndStructPropertiesAndNamedValues()
        {
            var name = ReflectionHelper.CreateGetter<Person, string>(typeof(Person).GetProperty("Name").GetMethod);
            Assert.Equal("Ann", name(new Person { Name = "Ann" }));
            var x = ReflectionHelper.CreateGetter<Point, int>(typeof(Point).GetProperty("X").GetMethod);
            Assert.Equal(7, x(new Point { X = 7 }));
            Person person = new Person { Name = "Bo", Age = 3 };
            // With true, the lower-case "name" still finds Name. With false, it matches nothing
            // and gives null.
            Assert.Equal("Bo", ReflectionHelper.GetPropertyValue(person, null, "name", true));
            Assert.Null(ReflectionHelper.GetPropertyValue(person, null, "name", false));
            // Age is a field, not a property, yet it is read by its exact name when the type is
            // given.
            Assert.Equal(3, ReflectionHelper.GetPropertyValue(person, typeof(Person), "Age", false));
        }
    }
}
