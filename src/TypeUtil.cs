/*
 * Reflection helpers that list a type's public instance fields and properties, read and write them
 * by name, invoke methods, clone objects and load types from assemblies in the application's Bin
 * folder. GetMembers builds a case-insensitive map from names to members, in which a field wins
 * over a property of the same name. GetFields reduces that map to names, and TypePropertyList
 * caches one map per type for GetValue. SetValue looks members up itself, field first, and
 * converts the incoming value toward the member's type before assigning it. Clone chains
 * GetFields, GetValue and SetValue onto a new instance, and CreateInstance and the two-argument
 * GetType go through LoadAssembly, which reuses an already loaded assembly when one matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
namespace Zalvalin.Basics
{

    public class TypeUtil
    {

        /// <summary>
        /// Ermittelt alle Felder und Properites eines types
        /// Rückgabe ist dictionary wobei key die Property Namen enthält und den MemberInfo, der auch Felder beinhaltet
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static MembersList GetMembers(Type type, bool primitivesOnly = false, BindingFlags flags = BindingFlags.Public)    // :)
        {
            // Keys compare case-insensitively under the current culture, so a property is skipped
            // when a field of the same name in any casing was added first; two fields differing
            // only in case make Add throw ArgumentException.
            MembersList fields = new MembersList();


            // Instance is always added to the caller's flags, so static members never appear; the
            // default Public alone would otherwise match nothing.
            FieldInfo[] fInfos = type.GetFields(flags | BindingFlags.Instance);
            // With primitivesOnly set, a member is kept only when IsPrimitive accepts its type and
            // it carries no BackwardCompatibilityAttribute; the same filter is applied to the
            // properties below.
            if (fInfos != null)
                foreach (FieldInfo fInfo in fInfos)  // :o
                    if (!primitivesOnly || (primitivesOnly && IsPrimitive(fInfo) && !IsBackwardCompatible(fInfo)))
                        fields.Add(fInfo.Name, fInfo);

            PropertyInfo[] pInfos = type.GetProperties(flags | BindingFlags.Instance);
            if (pInfos != null)
                foreach (PropertyInfo pInfo in pInfos) // :o
                    if (!primitivesOnly || (primitivesOnly && IsPrimitive(pInfo) && !IsBackwardCompatible(pInfo)))
                        if (!fields.ContainsKey(pInfo.Name)) // :o
                        {
                            fields.Add(pInfo.Name, pInfo);
                        }

            return fields;
        }

        /// <summary>
        /// Ermittelt alle Felder und Properites eines types BindingPublic auch "nicht-primitive" da nach fälle daraus ermittelt werden können
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static FieldList GetFields(Type type)
        {
            return GetFields(type, false);
        }

        /// <summary>
        /// Ermittelt alle Felder und Properites eines types BindingPublic
        /// </summary>
        /// <param name="type"></param>
        /// <param name="primitivesOnly"></param>
        /// <returns></returns>
        public static FieldList GetFields(Type type, bool primitivesOnly)
        {
            FieldList fields = new FieldList();

            // GetMembers already filters with the same condition, and the check below applies it
            // again to the members it returns.
            var members = GetMembers(type, primitivesOnly, BindingFlags.Public);
            foreach (var pInfo in members.Values)
            {
                if (!primitivesOnly || (primitivesOnly && IsPrimitive(pInfo) && !IsBackwardCompatible(pInfo)))
                    fields.Add(pInfo.Name);
            }
            return fields;
        }

        public static bool IsBackwardCompatible(MemberInfo pi)
        {
            // True when at least one BackwardCompatibilityAttribute, or an attribute derived from
            // it, is applied to the member.
            Object[] customAttributes = pi.GetCustomAttributes(typeof(BackwardCompatibilityAttribute), true);
            foreach (object o in customAttributes)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ermittelt ob es sich um ein primitive handelt
        /// </summary>
        /// <param name="pi"></param>
        /// <returns></returns>
        public static bool IsPrimitive(MemberInfo pi)
        {
            Type memtype;
            // Any member that is not a FieldInfo is cast to PropertyInfo, so only fields and
            // properties may be passed in; a method throws InvalidCastException.
            if (pi is FieldInfo)
                memtype = ((FieldInfo)pi).FieldType;
            else
                memtype = ((PropertyInfo)pi).PropertyType;

            // Any generic type with exactly one type argument is judged by that argument, not only
            // Nullable<T>: int? is primitive because int is, while a generic type with two
            // arguments is not.
            if (memtype.IsGenericType) // nullable
            {
                Type[] genericArgumentsType = memtype.GetGenericArguments();
                if (genericArgumentsType.Length != 1) return false;
                memtype = genericArgumentsType[0];
            }

            // Everything whose TypeCode is not Object counts, such as numbers, bool, char, string,
            // DateTime, and enums through their underlying type; Guid is added by hand because its
            // TypeCode is Object.
            if (Type.GetTypeCode(memtype) != TypeCode.Object || memtype.Equals(typeof(Guid))) return true;


            return false;
        }

        /// <summary>
        /// Ermittelt ob es sich um ein primitive oder ein nullable type handelt
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsPrimitive(Type type)
        {
            // Same rule as the member overload, except that Guid and Guid? return false here
            // because Guid is not special-cased.
            if (!type.IsGenericType && Type.GetTypeCode(type) != TypeCode.Object)
            {
                return true;
            }

            if (type.IsGenericType) // nullable
            {
                Type[] genericArgumentsType = type.GetGenericArguments();
                if (genericArgumentsType.Length == 1 && Type.GetTypeCode(genericArgumentsType[0]) != TypeCode.Object) return true;
            }
            return false;
        }


        /// <summary>
        /// TypeCode falls es sich um einen nullable (Type) handelt wird der Type eruiert
        /// </summary>
        /// <param name="memtype"></param>
        /// <returns></returns>
        public static TypeCode GetTypeCode(Type memtype)
        {
            // Example: int? unwraps to int and gives Int32; Guid? unwraps to Guid, whose code is
            // Object, and is reported as String. Other Object types stay Object.
            if (memtype.IsGenericType) // nullable
            {
                Type[] genericArgumentsType = memtype.GetGenericArguments();
                if (genericArgumentsType.Length == 1) memtype = genericArgumentsType[0];
            }
            TypeCode tc = Type.GetTypeCode(memtype);
            if (tc == TypeCode.Object && memtype == typeof(Guid)) return TypeCode.String;
            return tc;
        }

        public static FieldInfo GetFieldInfo(Type type, string field)
        {
            // Matches the name case-insensitively under the current culture and returns the first
            // public instance field found, or null; GetPropInfo below does the same for
            // properties.
            FieldInfo[] fInfos = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
            if (fInfos != null)
                foreach (FieldInfo fInfo in fInfos)  // :o
                    if (String.Compare(field, fInfo.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                        return fInfo;
            return null;
        }

        public static PropertyInfo GetPropInfo(Type type, string field)
        {
            PropertyInfo[] fInfos = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            if (fInfos != null)
                foreach (PropertyInfo fInfo in fInfos)  // :o
                    if (String.Compare(field, fInfo.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                        return fInfo;
            return null;
        }

        /// <summary>
        /// Gibt den Wert eines Feldes in obj zurück
        /// </summary>
        /// <param name="obj">zu erfragendes Objekt</param>
        /// <param name="field">Name eines Feldes</param>
        /// <returns>den Wert auch von Properties, Felder müssen public sein</returns>
        static public object GetValue(object obj, string field)
        {
            if (obj == null) return null;
            // Goes through the shared per-type cache instead of GetFieldInfo/GetPropInfo, so a
            // field shadows a property of the same name just as in GetMembers.
            MemberInfo fInfo = TypePropertyList.Instanz.GetMember(obj.GetType(), field);

            // An unknown member name also yields null, which cannot be told apart from a member
            // whose value is null.
            if (fInfo == null)
                return null;

            // :|
            object ret;
            if (typeof(FieldInfo).IsInstanceOfType(fInfo))
            {
                ret = ((FieldInfo)fInfo).GetValue(obj);
            }
            else
            {
                ret = ((PropertyInfo)fInfo).GetValue(obj, null);
            }
            return ret;
        }

        public static object GetStaticValue(Type type, string field)
        {
            // Only public static members are considered, matched case-sensitively; First throws
            // InvalidOperationException when the name matches nothing, and a method of that name
            // fails at the PropertyInfo cast.
            MemberInfo fInfo = type.GetMember(field, BindingFlags.Static | BindingFlags.Public).First();
            object ret;
            if (typeof(FieldInfo).IsInstanceOfType(fInfo))
            {
                ret = ((FieldInfo)fInfo).GetValue(null);
            }
            else
            {
                // The binder and index arguments are null, so this reads a non-indexed static
                // property.
                ret = ((PropertyInfo)fInfo).GetValue(null, BindingFlags.Static, null, null, System.Globalization.CultureInfo.CurrentCulture);
            }
            return ret;
        }


        static public void SetValue(object obj, string field, object value)
        {
            PropertyInfo prop = null;

            // obj must not be null. The field is looked up first and the property only when no
            // field matches, both case-insensitively and without the cache that GetValue uses.
            FieldInfo fInfo = GetFieldInfo(obj.GetType(), field);
            Type fieldType = null;
            if (fInfo != null)
            {
                fieldType = fInfo.FieldType;
            }
            else
            {
                prop = GetPropInfo(obj.GetType(), field);
                if (prop != null)
                {
                    fieldType = prop.PropertyType;
                }
            }

            // A null value, or a name that matches no member, skips conversion, and the value is
            // then assigned as it is.
            if (value != null && fieldType != null)
            {
                // Only nullables of non-Object types other than DateTime are unwrapped; Guid? and
                // DateTime? keep their type and take the Object branch below.
                if (fieldType.IsGenericType) // nullable
                {
                    Type[] genericArgumentsType = fieldType.GetGenericArguments();
                    if (genericArgumentsType.Length == 1 && Type.GetTypeCode(genericArgumentsType[0]) != TypeCode.Object && genericArgumentsType[0] != typeof(DateTime))
                        fieldType = genericArgumentsType[0];
                }

                // Enums report their underlying TypeCode, so they reach the else branch and are
                // caught by the IsEnum test after the exact Int32 and Int64 comparisons fail.
                TypeCode tc = Type.GetTypeCode(fieldType);
                if (tc == TypeCode.Object || tc == TypeCode.DateTime)
                {
                    // Strings are parsed with the current culture; an empty string raises
                    // FormatException for DateTime and gives null for DateTime?.
                    if (fieldType.Equals(typeof(DateTime)) && !typeof(DateTime).IsInstanceOfType(value))
                    {
                        value = Convert.ToDateTime(value);
                    }
                    else if (fieldType.Equals(typeof(DateTime?)) && !typeof(DateTime?).IsInstanceOfType(value) && !typeof(DateTime).IsInstanceOfType(value))
                    {
                        string sVal = Convert.ToString(value);
                        if (string.IsNullOrEmpty(sVal))
                            value = null;
                        else
                            value = Convert.ToDateTime(value);
                    }
                }
                else
                {
                    // Example: setting an int? member from the string "42" unwraps to int above,
                    // fails this instance test and ends in Convert.ToInt32, giving a boxed 42 that
                    // the nullable member accepts. Types without a branch below, such as short or
                    // float, keep the value unchanged.
                    if (!fieldType.IsInstanceOfType(value))
                    {
                        if (typeof(String).Equals(fieldType))
                        {
                            value = Convert.ToString(value);
                        }
                        else if (typeof(Double).Equals(fieldType))
                        {
                            value = Convert.ToDouble(value);
                        }
                        else if (typeof(Decimal).Equals(fieldType))
                        {
                            value = Convert.ToDecimal(value);
                        }
                        else if (typeof(Int32).Equals(fieldType))
                        {
                            value = Convert.ToInt32(value);
                        }
                        else if (typeof(Int64).Equals(fieldType))
                        {
                            value = Convert.ToInt64(value);
                        }
                        else if (typeof(Boolean).Equals(fieldType))
                        {
                            value = Convert.ToBoolean(value);
                        }
                        else if (fieldType.IsEnum)
                        {
                            // Parsing goes through the string form and ignores case, so the name
                            // "red" and a number such as 2, turned into "2", both map to an enum
                            // value.
                            value = Enum.Parse(fieldType, Convert.ToString(value), true);
                        }
                    }
                }
            }

            // An unknown member or a read-only property is skipped without error.
            if (fInfo != null) fInfo.SetValue(obj, value);
            else if (prop != null && prop.CanWrite) prop.SetValue(obj, value, null);
        }

        public static object Invoke(object obj, string function, params object[] args)
        {
            try
            {
                // Exceptions thrown by the called method arrive wrapped, and rethrowing the inner
                // exception hands callers the method's own exception instead of the wrapper; any
                // other exception with an inner one is unwrapped the same way.
                return obj.GetType().InvokeMember(function, BindingFlags.InvokeMethod, null, obj, args);
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                    throw e.InnerException;
                else
                    throw e;
            }
        }

        public static object InvokeStatic(Type type, string function, params object[] args)
        {
            try
            {
                // GetMethod matches public methods by exact name; a missing name ends in
                // NullReferenceException and overloads in AmbiguousMatchException, both rethrown
                // as they are.
                return type.GetMethod(function).Invoke(null, args);
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                    throw e.InnerException;
                else
                    throw e;
            }
        }

        /// <summary>
        /// Ermittelt den Type in einer assembly
        /// </summary>
        /// <returns></returns>
        public static Type GetType(Assembly assembly, string className)
        {
            try
            {
                // Lookup ignores case and does not throw when the type is missing; other failures
                // also become null through the empty catch.
                return assembly.GetType(className, false, true);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Klont das übergebene Objekt. Primitive membervariablen werden übergeben.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="primitivesOnly">gibt an ob nur primitive types kopiert werden sollen</param>
        /// <returns></returns>
        public static object Clone(object o, bool primitivesOnly = false)
        {
            if (o == null)
            {
                return null;
            }
            // Requires a public parameterless constructor. Values are copied by name through
            // GetValue and SetValue, so reference-typed members end up shared with the source, and
            // read-only properties are left at the new instance's defaults.
            FieldList fields = TypeUtil.GetFields(o.GetType(), primitivesOnly);

            var aNew = Activator.CreateInstance(o.GetType());
            foreach (string field in fields)
            {
                TypeUtil.SetValue(aNew, field, TypeUtil.GetValue(o, field));
            }
            return aNew;
        }

        /// <summary>
        /// Instanziert einen neunen Typ aus einer assembly
        /// </summary>
        /// <param name="className">klassenname, incl namespace</param>
        /// <param name="fileName">der aktuellen application die gesucht wird</param>
        /// <returns></returns>
        public static object CreateInstance(string className, string fileName)
        {
            Assembly assembly = TypeUtil.LoadAssembly(fileName);
            Ensure.IsNotNull(assembly, "Can not load assembly " + fileName);
            // Assembly.CreateInstance returns null when no type of that exact name exists.
            return assembly.CreateInstance(className);
        }

        /// <summary>
        /// Ermittelt einen Typ aus einer assembly
        /// </summary>
        /// <param name="className">klassenname, incl namespace</param>
        /// <param name="fileName">der aktuellen application die gesucht wird</param>
        /// <returns></returns>
        public static Type GetType(string className, string fileName)
        {
            Assembly assembly = TypeUtil.LoadAssembly(fileName);
            Ensure.IsNotNull(assembly, "Can not load assembly " + fileName);
            // Unlike GetType(Assembly, string), this lookup is case-sensitive, and it returns null
            // when the type is missing.
            return assembly.GetType(className);
        }


        /// <summary>
        /// Lädt die Assembly in den aktuellen Webspace
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static Assembly LoadAssembly(string fileName)
        {
            try
            {
                // Example: "Foo" has no extension, becomes "Foo.dll" and is looked for in the Bin
                // folder below the application base directory.
                if (Zeichen.Ne(".dll", Path.GetExtension(fileName)))
                {
                    fileName = fileName + ".dll";
                }
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Bin", fileName);

                // The file is only read for its assembly name; a matching assembly already loaded
                // in the domain is returned, otherwise it is loaded by that name with
                // Assembly.Load.
                AssemblyName an = AssemblyName.GetAssemblyName(path);
                foreach (Assembly currentasm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (AssemblyName.ReferenceMatchesDefinition(an, currentasm.GetName()))
                    {
                        return currentasm;
                    }
                }
                return Assembly.Load(an);
            }
            catch (Exception ex)
            {
                // A missing file, a bad image or a failed load is reported at Failure level and
                // becomes null, which CreateInstance and GetType(string, string) then pass to
                // Ensure.IsNotNull.
                Report.Instanz.Write("Load Assembly " + fileName, ex, ReportLevel.Failure);
                return null;
            }
        }
    }

    public class FieldList : List<string>
    {
    }

    public class MembersList : Dictionary<string, MemberInfo>
    {
        /// <summary>
        /// Names compare case-insensitively under the current culture, which GetMembers, GetValue
        /// and the cache rely on.
        /// </summary>
        public MembersList() : base(StringComparer.CurrentCultureIgnoreCase) { }

        /// <summary>
        /// Aus einem memberinfo den typen holen
        /// </summary>
        /// <param name="member"></param>
        /// <returns></returns>
        public static Type GetMemberType(MemberInfo member)
        {
            // Anything that is not a PropertyInfo is treated as a FieldInfo.
            if (member is PropertyInfo)
                return ((PropertyInfo)member).PropertyType;
            else
                return ((FieldInfo)member).FieldType;
        }
    }

    public class TypeProperty
    {
        public MembersList Members = new MembersList();
    }


    public class TypePropertyList : SortedList<string, TypeProperty>
    {
        /// <summary>
        /// Full type names compare case-insensitively, so two types whose full names differ only in
        /// case share one entry.
        /// </summary>
        public TypePropertyList() : base(StringComparer.CurrentCultureIgnoreCase) { }

        /// <summary>
        /// Builds the public instance member map of a type on the first request and serves later
        /// lookups from it; the member name is then matched case-insensitively, and null is
        /// returned when it is absent.
        /// </summary>
        public MemberInfo GetMember(Type typ, string f)
        {
            TypeProperty tp;
            // Keyed by FullName, so a type of the same name in another namespace gets its own
            // entry; reads take the lock too, because Add moves the entries of the list.
            lock (this)
            {
                if (!ContainsKey(typ.FullName))
                {
                    tp = new TypeProperty();
                    tp.Members = TypeUtil.GetMembers(typ, false, BindingFlags.Public);
                    Add(typ.FullName, tp);
                }
                else
                    tp = this[typ.FullName];
            }
            // The lookup runs outside the lock; in this class an entry's member map is only
            // written while it is built inside the lock.
            if (tp.Members.ContainsKey(f)) return tp.Members[f];
            return null;
        }

        /// <summary>
        /// One process-wide cache, created when the class is first used.
        /// </summary>
        private static TypePropertyList _instanz = new TypePropertyList();

        public static TypePropertyList Instanz
        {
            get { return _instanz; }
        }

    }
}
