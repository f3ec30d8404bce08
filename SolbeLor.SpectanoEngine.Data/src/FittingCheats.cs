using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Common.Assemblies;
namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// With AllowMultiple false an assembly carries this marker at most once, so HasAttribute only
    /// checks whether the returned array is non-empty.
    /// </summary>
    [System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public class DiranaComponentAttribute : System.Attribute
    {
        public static bool HasAttribute(System.Reflection.Assembly assembly)
        {
            if (assembly.GetCustomAttributes(typeof(DiranaComponentAttribute), false).Length > 0)
            {
                // The is-patterns require both attribute arrays to be non-empty before element 0
                // is read.
                if (assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyCompanyAttribute), false)
                    is System.Reflection.AssemblyCompanyAttribute[] companyAttributeArray
                    && assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), false)
                    is System.Reflection.AssemblyCopyrightAttribute[] copyrightAttributeArray
                    && companyAttributeArray.Length > 0 && copyrightAttributeArray.Length > 0)
                {
                    return companyAttributeArray[0].Company.ToUpper().Contains("VELTETO")
                        && copyrightAttributeArray[0].Copyright.ToUpper().Contains("VELTETO");
                }
            }
            return false;
        }
    }
    /// <summary>
    /// The properties below are set where the attribute is applied, and GetAttribute returns them
    /// for a single method.
    /// </summary>
    [System.AttributeUsage(AttributeTargets.Method)]
    public class DiranaTestableAttribute : System.Attribute
    {
        public string Description { get; set; }
        public bool CreateNewObject { get; set; }
        public object[] DefaultParameters { get; set; }
        public string[] ParameterDescription { get; set; }
        public bool ChangesSelectedObject { get; set; }
        public bool InsertResultIntoCollection { get; set; }

        /// <summary>
        /// Only assemblies already loaded when this runs are scanned. Each call builds a new list.
        /// </summary>
        public static IEnumerable<MethodInfo> GetAllTestableMethods()
        {
            List<MethodInfo> methodInfoList = new List<MethodInfo>();
            // Assemblies are filtered with AttributesHelper.HasAssemblyAttribute, not with
            // HasAttribute above.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => AttributesHelper.HasAssemblyAttribute<DiranaComponentAttribute>(a)))
                methodInfoList.AddRange(GetAllTestableMethods(assembly));
            return methodInfoList;
        }

        public static IEnumerable<MethodInfo> GetAllTestableMethods(Assembly assembly)
        {
            return AttributesHelper.GetMethodsWithAttributes(assembly, typeof(DiranaTestableAttribute));
        }

        public static DiranaTestableAttribute GetAttribute(MethodInfo methodInfo)
        {
            return AttributesHelper.GetAttributeValue<DiranaTestableAttribute>(methodInfo);
        }
    }
}
