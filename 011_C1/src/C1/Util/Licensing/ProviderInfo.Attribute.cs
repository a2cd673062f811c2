/*
 * Declares an attribute that attaches a product code and product GUID pair to an assembly or
 * class, possibly several times, and reads back every such pair declared on the executing
 * assembly.
 */
using System;
using System.Reflection;

namespace C1.Util.Licensing
{
    [global::System.AttributeUsage(global::System.AttributeTargets.Assembly | global::System.AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    internal class C1ProductInfoAttribute : Attribute
    {
        private string _productCode;
        private string _productGUID;

        public C1ProductInfoAttribute(string productCode, string productGUID)
        {
            _productCode = productCode;
            _productGUID = productGUID;
        }

        public string ProductCode 
        {
            get { return _productCode; }
        }

        public string ProductGUID
        {
            get { return _productGUID; }
        }

        public static C1ProductInfoAttribute[] GetProductInfoAttributes()
        {
            // Reads only attributes applied at assembly level of the assembly containing this
            // code, not those placed on its classes.
            return Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(C1ProductInfoAttribute), false) as C1ProductInfoAttribute[];
        }
    }
}
