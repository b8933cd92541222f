/*
 * Scans the assemblies loaded in the current application domain for public types and public static
 * methods that carry a given attribute. Each scan copies the domain's assembly array into a list,
 * skips assemblies that IsAssemblyIgnored rejects, and tests every exported type with
 * Attribute.IsDefined. The two-argument GetAttributedMethodList takes its types from
 * GetAttributedTypeList and then filters their methods by a second attribute. The one-argument
 * overload requires the same attribute on both a type and its methods. Nothing is cached, so every
 * call repeats the full scan.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Zalvalin.Basics;

namespace Zalvalin.Basics {
    /// <summary>
    /// Manipulations of assembly attributes
    /// </summary>
    public static class AttributeUtil {

        #region Methods

        /// <summary>
        /// GetAttributedTypeList
        /// </summary>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public static List<Type> GetAttributedTypeList(Type attribute) {
            List<Type> attrList = new List<Type>();
            List<Assembly> asmList = new List<Assembly>();
            // GetAssemblies returns only the assemblies loaded at the moment of the call, so types
            // in assemblies loaded later appear only in a later call.
            Assembly[] asmArray = AppDomain.CurrentDomain.GetAssemblies();

            foreach (Assembly asm in asmArray) {
                asmList.Add(asm);
            }

            foreach (Assembly asm in asmList) {
                if (IsAssemblyIgnored(asm)) continue;

                // GetExportedTypes yields only types visible outside their assembly, so internal
                // or private types are never matched.
                Type[] types = asm.GetExportedTypes();
                for (int t = 0; t < types.Length; t++) {
                    Type type = types[t];
                    if (Attribute.IsDefined(type, attribute)) {
                        attrList.Add(type);
                    }
                }
            }
            return attrList;
        }

        /// <summary>
        /// GetAttributedMethodList
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="methodAttribute"></param>
        /// <returns></returns>
        public static List<MethodInfo> GetAttributedMethodList(Type attribute, Type methodAttribute) {
            List<MethodInfo> methodList = new List<MethodInfo>();
            List<Type> attrList = GetAttributedTypeList(attribute);

            foreach (Type type in attrList) {
                if (!Attribute.IsDefined(type, attribute)) continue;

                // Without FlattenHierarchy, static methods declared on base types are not returned
                // here.
                MethodInfo[] methods = type.GetMethods(BindingFlags.Static | BindingFlags.Public);

                foreach (MethodInfo method in methods) {
                    if (Attribute.IsDefined(method, methodAttribute)) {
                        methodList.Add(method);
                    }
                }
            }

            return methodList;
        }

        /// <summary>
        /// GetAttributedMethodList
        /// </summary>
        /// <param name="methodAttribute"></param>
        /// <returns></returns>
        public static List<MethodInfo> GetAttributedMethodList(Type methodAttribute) {
            List<MethodInfo> methodList = new List<MethodInfo>();
            List<Assembly> asmList = new List<Assembly>();
            Assembly[] asmArray = AppDomain.CurrentDomain.GetAssemblies();

            foreach (Assembly asm in asmArray) {
                asmList.Add(asm);
            }

            foreach (Assembly asm in asmList) {
                if (IsAssemblyIgnored(asm)) continue;
                Type[] types = asm.GetExportedTypes();

                foreach (Type type in types) {
                    // A method marked with the attribute is skipped when its declaring type lacks
                    // it. For example, a marked static method inside an unmarked public class is
                    // not returned.
                    if (!Attribute.IsDefined(type, methodAttribute)) continue;

                    MethodInfo[] methods = type.GetMethods(BindingFlags.Static | BindingFlags.Public);

                    foreach (MethodInfo method in methods) {
                        if (Attribute.IsDefined(method, methodAttribute)) {
                            methodList.Add(method);
                        }
                    }
                }
            }

            return methodList;
        }

        /// <summary>
        /// IsAssemblyIgnored
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public static bool IsAssemblyIgnored(Assembly assembly) {
            // The IsDynamic test comes first, so dynamic assemblies are excluded before any name
            // check. Its reason is that GetExportedTypes, called on each assembly that passes,
            // throws NotSupportedException for a dynamic assembly. The other assemblies are
            // excluded by comparing their full names against the listed prefixes through
            // Zeichen.StartsWith.
            if ((assembly.IsDynamic ||
                 Zeichen.StartsWith(assembly.FullName, "System") ||
                 Zeichen.StartsWith(assembly.FullName, "Microsoft.") ||
                 Zeichen.StartsWith(assembly.FullName, "mscorlib") ||
                 (Zeichen.StartsWith(assembly.FullName, "SMDiagnostics"))) ||
                (Zeichen.StartsWith(assembly.FullName, "Subsembly."))) {
                return true;
            }
            return false;
        }

        #endregion

    }
}
