/*
 * Resolves game types and members by name through reflection and keeps every lookup result, misses
 * included, in four static string-keyed dictionaries that all calls share. FindType, GetProperty,
 * GetField and GetMethod form the lookup layer. The read, write, invoke, probe and traverse
 * methods build on that layer and return a ReflectResult instead of throwing, so a failure carries
 * a reason and, when one was thrown, the exception. Values written to members first pass through
 * Coerce so that loosely typed input can fit the member's type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace RepoManagerMod.Core
{
    internal static class GameReflector
    {
        /// <summary>
        /// Keyed by "T|" plus the candidate name. A null value records a name that was already
        /// searched without success, so FindType skips the assembly scan for that name on later
        /// calls.
        /// </summary>
        private static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>();

        /// <summary>
        /// Keys take the form "P|I|FullName|name" or "P|S|FullName|name" for instance or static
        /// lookups. A null value is cached just like a hit.
        /// </summary>
        private static readonly Dictionary<string, PropertyInfo> PropCache = new Dictionary<string, PropertyInfo>();

        private static readonly Dictionary<string, FieldInfo> FieldCache = new Dictionary<string, FieldInfo>();

        /// <summary>
        /// Method keys add the argument signature, or "*" for a name-only lookup, so each overload
        /// request gets its own entry.
        /// </summary>
        private static readonly Dictionary<string, MethodInfo> MethodCache = new Dictionary<string, MethodInfo>();

        private const BindingFlags AllMembers = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>
        /// Tries the candidates in order and returns the first one that resolves. For example,
        /// FindType("Game.Player", "Player") uses the short name only if the full name fails, and
        /// returns null if every candidate misses.
        /// </summary>
        public static Type FindType(params string[] candidates)
        {
            // Nothing is cached on this path.
            if (candidates == null || candidates.Length == 0)
            {
                return null;
            }
            foreach (string candidate in candidates)
            {
                if (string.IsNullOrWhiteSpace(candidate))
                {
                    continue;
                }
                string key = "T|" + candidate;
                // A cached null moves on to the next candidate without rescanning the assemblies.
                if (TypeCache.TryGetValue(key, out var value))
                {
                    if (value != null)
                    {
                        return value;
                    }
                    continue;
                }
                Type type = null;
                try
                {
                    // A dotted name is first tried as a namespace-qualified name in every loaded
                    // assembly.
                    if (candidate.Contains('.'))
                    {
                        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                        {
                            try
                            {
                                type = assembly.GetType(candidate, throwOnError: false);
                            }
                            catch
                            {
                            }
                            if (type != null)
                            {
                                break;
                            }
                        }
                    }
                    // The fallback matches the simple Name across all loaded types. The first
                    // match in assembly order wins, so when two types share a short name, the one
                    // whose assembly comes first is returned.
                    if (type == null)
                    {
                        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                        {
                            Type[] types;
                            try
                            {
                                // GetTypes can throw for an assembly whose dependencies fail to
                                // load. Such an assembly is skipped as a whole rather than ending
                                // the search.
                                types = assembly.GetTypes();
                            }
                            catch
                            {
                                continue;
                            }
                            foreach (Type loadedType in types)
                            {
                                if (loadedType != null && loadedType.Name == candidate)
                                {
                                    type = loadedType;
                                    break;
                                }
                            }
                            if (type != null)
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn("[反射] 查找类型 “" + candidate + "” 时异常：" + ex.Message);
                }
                // The result is stored even when it is null, including after the exception path.
                // The cache is private and nothing in this class removes entries, so that name is
                // never scanned again.
                TypeCache[key] = type;
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        /// <summary>
        /// The instance flag picks Instance or Static binding, and both public and non-public
        /// members are searched. For the type Game.Player with the name "Level" and instance true,
        /// the cache key is "P|I|Game.Player|Level".
        /// </summary>
        public static PropertyInfo GetProperty(Type type, string name, bool instance)
        {
            if (type == null || string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            string key = $"P|{(instance ? 'I' : 'S')}|{type.FullName}|{name}";
            if (PropCache.TryGetValue(key, out var value))
            {
                return value;
            }
            PropertyInfo property = null;
            try
            {
                BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | (instance ? BindingFlags.Instance : BindingFlags.Static);
                // Type.GetProperty throws AmbiguousMatchException when more than one property
                // matches, for example indexer overloads. That exception is caught and logged, and
                // null is cached.
                property = type.GetProperty(name, bindingFlags);
            }
            catch (Exception ex)
            {
                Log.Warn("[反射] 取属性 " + type.Name + "." + name + " 异常：" + ex.Message);
            }
            PropCache[key] = property;
            return property;
        }

        /// <summary>
        /// Works the same way as GetProperty, with an "F|" key and a FieldInfo result.
        /// </summary>
        public static FieldInfo GetField(Type type, string name, bool instance)
        {
            if (type == null || string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            string key = $"F|{(instance ? 'I' : 'S')}|{type.FullName}|{name}";
            if (FieldCache.TryGetValue(key, out var value))
            {
                return value;
            }
            FieldInfo field = null;
            try
            {
                BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | (instance ? BindingFlags.Instance : BindingFlags.Static);
                field = type.GetField(name, bindingFlags);
            }
            catch (Exception ex)
            {
                Log.Warn("[反射] 取字段 " + type.Name + "." + name + " 异常：" + ex.Message);
            }
            FieldCache[key] = field;
            return field;
        }

        /// <summary>
        /// A null argTypes means the method is matched by name alone. Otherwise an exact
        /// parameter-type match is required.
        /// </summary>
        public static MethodInfo GetMethod(Type type, string name, Type[] argTypes, bool instance)
        {
            if (type == null || string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            // For example, {typeof(int), typeof(string)} becomes "System.Int32,System.String" and
            // a null element becomes "?". An empty array gives "", which is an exact lookup for a
            // parameterless method and is kept apart from null's "*".
            string signature = ((argTypes == null) ? "*" : string.Join(",", Array.ConvertAll(argTypes, (Type t) => t?.FullName ?? "?")));
            string key = $"M|{(instance ? 'I' : 'S')}|{type.FullName}|{name}|{signature}";
            if (MethodCache.TryGetValue(key, out var value))
            {
                return value;
            }
            MethodInfo methodInfo = null;
            try
            {
                BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | (instance ? BindingFlags.Instance : BindingFlags.Static);
                if (argTypes != null)
                {
                    methodInfo = type.GetMethod(name, bindingFlags, null, argTypes, null);
                }
                else
                {
                    // With overloads, the first method in GetMethods order is taken, whatever its
                    // parameter count. InvokeStatic and InvokeInstance use this path, so their
                    // args must fit whichever overload comes back.
                    foreach (MethodInfo candidate in type.GetMethods(bindingFlags))
                    {
                        if (candidate.Name == name)
                        {
                            methodInfo = candidate;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warn("[反射] 取方法 " + type.Name + "." + name + " 异常：" + ex.Message);
            }
            MethodCache[key] = methodInfo;
            return methodInfo;
        }

        /// <summary>
        /// A null type gives a null property from GetProperty, which is why the not-found message
        /// uses type?.Name.
        /// </summary>
        public static ReflectResult TryGetStaticProp(Type type, string name)
        {
            PropertyInfo property = GetProperty(type, name, instance: false);
            if (property == null)
            {
                return ReflectResult.Fail("未找到静态属性 " + type?.Name + "." + name, null);
            }
            try
            {
                return ReflectResult.Ok(property.GetValue(null, null));
            }
            catch (Exception ex)
            {
                return ReflectResult.Fail("读取静态属性 " + type.Name + "." + name + " 抛异常", ex);
            }
        }

        public static ReflectResult SetStaticProp(Type type, string name, object value)
        {
            PropertyInfo property = GetProperty(type, name, instance: false);
            if (property == null)
            {
                return ReflectResult.Fail("未找到静态属性 " + type?.Name + "." + name, null);
            }
            try
            {
                // A read-only property returns Fail with no exception, and the setter is never
                // attempted.
                if (!property.CanWrite)
                {
                    return ReflectResult.Fail("静态属性 " + type.Name + "." + name + " 只读", null);
                }
                // Coerce converts the value to the property's type before SetValue. If no
                // conversion applies, SetValue may throw, and that exception is reported by the
                // catch below.
                property.SetValue(null, Coerce(value, property.PropertyType), null);
                return ReflectResult.Ok(null);
            }
            catch (Exception ex)
            {
                return ReflectResult.Fail("写入静态属性 " + type.Name + "." + name + " 抛异常", ex);
            }
        }

        /// <summary>
        /// Members are looked up on the target's runtime type, property first and then field, so a
        /// name works for either. With these binding flags, private members declared on base
        /// classes are not found.
        /// </summary>
        public static ReflectResult TryGetInstanceProp(object target, string name)
        {
            if (target == null)
            {
                return ReflectResult.Fail("目标对象为 null", null);
            }
            Type type = target.GetType();
            PropertyInfo property = GetProperty(type, name, instance: true);
            if (property != null)
            {
                try
                {
                    return ReflectResult.Ok(property.GetValue(target, null));
                }
                catch (Exception ex)
                {
                    return ReflectResult.Fail("读取属性 " + type.Name + "." + name + " 抛异常", ex);
                }
            }
            FieldInfo field = GetField(type, name, instance: true);
            if (field != null)
            {
                try
                {
                    return ReflectResult.Ok(field.GetValue(target));
                }
                catch (Exception ex)
                {
                    return ReflectResult.Fail("读取字段 " + type.Name + "." + name + " 抛异常", ex);
                }
            }
            return ReflectResult.Fail("未找到实例成员 " + type.Name + "." + name, null);
        }

        /// <summary>
        /// Follows the same property-then-field order as TryGetInstanceProp. A read-only property
        /// returns Fail without trying a field of the same name.
        /// </summary>
        public static ReflectResult SetInstanceProp(object target, string name, object value)
        {
            if (target == null)
            {
                return ReflectResult.Fail("目标对象为 null", null);
            }
            Type type = target.GetType();
            PropertyInfo property = GetProperty(type, name, instance: true);
            if (property != null)
            {
                try
                {
                    if (!property.CanWrite)
                    {
                        return ReflectResult.Fail("属性 " + type.Name + "." + name + " 只读", null);
                    }
                    property.SetValue(target, Coerce(value, property.PropertyType), null);
                    return ReflectResult.Ok(null);
                }
                catch (Exception ex)
                {
                    return ReflectResult.Fail("写入属性 " + type.Name + "." + name + " 抛异常", ex);
                }
            }
            FieldInfo field = GetField(type, name, instance: true);
            if (field != null)
            {
                try
                {
                    field.SetValue(target, Coerce(value, field.FieldType));
                    return ReflectResult.Ok(null);
                }
                catch (Exception ex)
                {
                    return ReflectResult.Fail("写入字段 " + type.Name + "." + name + " 抛异常", ex);
                }
            }
            return ReflectResult.Fail("未找到实例成员 " + type.Name + "." + name, null);
        }

        /// <summary>
        /// Uses the name-only method lookup, and a null args becomes an empty array for a
        /// parameterless call.
        /// </summary>
        public static ReflectResult InvokeStatic(Type type, string name, params object[] args)
        {
            MethodInfo method = GetMethod(type, name, null, instance: false);
            if (method == null)
            {
                return ReflectResult.Fail("未找到静态方法 " + type?.Name + "." + name, null);
            }
            try
            {
                return ReflectResult.Ok(method.Invoke(null, args ?? Array.Empty<object>()));
            }
            catch (Exception ex)
            {
                // MethodBase.Invoke wraps exceptions thrown by the target in
                // TargetInvocationException, so unwrapping reports the method's own exception.
                // Errors raised before the call, such as a wrong argument count, have no inner
                // exception and are kept as they are.
                return ReflectResult.Fail("调用静态方法 " + type.Name + "." + name + " 抛异常", ex.InnerException ?? ex);
            }
        }

        /// <summary>
        /// The method is looked up on the target's runtime type, with the same overload choice and
        /// unwrapping as InvokeStatic.
        /// </summary>
        public static ReflectResult InvokeInstance(object target, string name, params object[] args)
        {
            if (target == null)
            {
                return ReflectResult.Fail("目标对象为 null", null);
            }
            Type type = target.GetType();
            MethodInfo method = GetMethod(type, name, null, instance: true);
            if (method == null)
            {
                return ReflectResult.Fail("未找到实例方法 " + type.Name + "." + name, null);
            }
            try
            {
                return ReflectResult.Ok(method.Invoke(target, args ?? Array.Empty<object>()));
            }
            catch (Exception ex)
            {
                return ReflectResult.Fail("调用实例方法 " + type.Name + "." + name + " 抛异常", ex.InnerException ?? ex);
            }
        }

        /// <summary>
        /// Tries each name through TryGetInstanceProp and returns the first success. If every name
        /// fails, the reason lists all the names, blanks included, followed only by the reason from
        /// the last name that was actually tried. For example, ("hp", "health") with both missing
        /// gives "hp / health" plus the not-found reason for "health".
        /// </summary>
        public static ReflectResult ProbeInstanceMember(object target, params string[] memberNames)
        {
            if (target == null)
            {
                return ReflectResult.Fail("目标对象为 null", null);
            }
            string lastReason = "";
            foreach (string memberName in memberNames)
            {
                if (string.IsNullOrWhiteSpace(memberName))
                {
                    continue;
                }
                ReflectResult reflectResult = TryGetInstanceProp(target, memberName);
                if (reflectResult.Success)
                {
                    return reflectResult;
                }
                lastReason = reflectResult.Reason;
            }
            return ReflectResult.Fail("候选成员均未命中（" + string.Join(" / ", memberNames) + "）；" + lastReason, null);
        }

        /// <summary>
        /// The static counterpart of ProbeInstanceMember, which reads through TryGetStaticProp and
        /// rejects a null type up front.
        /// </summary>
        public static ReflectResult ProbeStaticMember(Type type, params string[] memberNames)
        {
            if (type == null)
            {
                return ReflectResult.Fail("类型为 null", null);
            }
            string lastReason = "";
            foreach (string memberName in memberNames)
            {
                if (string.IsNullOrWhiteSpace(memberName))
                {
                    continue;
                }
                ReflectResult reflectResult = TryGetStaticProp(type, memberName);
                if (reflectResult.Success)
                {
                    return reflectResult;
                }
                lastReason = reflectResult.Reason;
            }
            return ReflectResult.Fail("候选静态成员均未命中（" + string.Join(" / ", memberNames) + "）；" + lastReason, null);
        }

        /// <summary>
        /// Walks the path one segment at a time, and each segment's value becomes the target of the
        /// next. For example, {"A", "B"} reads root.A and then that object's B. Levels in the
        /// messages are zero-based, and the inner reason is copied into the message while its
        /// exception is dropped.
        /// </summary>
        public static ReflectResult Traverse(object root, string[] path)
        {
            if (path == null || path.Length == 0)
            {
                return ReflectResult.Fail("路径为空", null);
            }
            object current = root;
            for (int i = 0; i < path.Length; i++)
            {
                // A null root fails at level 0, and a null intermediate value fails at the level
                // that would have read from it.
                if (current == null)
                {
                    return ReflectResult.Fail($"路径第 {i} 级 “{path[i]}” 之前对象已为 null", null);
                }
                ReflectResult reflectResult = TryGetInstanceProp(current, path[i]);
                if (!reflectResult.Success)
                {
                    return ReflectResult.Fail($"路径第 {i} 级 “{path[i]}” 未命中：{reflectResult.Reason}", null);
                }
                current = reflectResult.Value;
            }
            return ReflectResult.Ok(current);
        }

        /// <summary>
        /// Yields items lazily and drops null elements. A null value or one that is not IEnumerable
        /// yields nothing. A string is IEnumerable, so it yields its characters.
        /// </summary>
        public static IEnumerable<object> SafeEnumerable(object value)
        {
            if (value == null)
            {
                yield break;
            }
            if (!(value is IEnumerable enumerable))
            {
                yield break;
            }
            foreach (object item in enumerable)
            {
                if (item != null)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// A numeric input is true when it is non-zero, so an int 2 gives true. Any other type
        /// falls back to bool.TryParse on ToString(), which accepts "True" or "false" in any letter
        /// case.
        /// </summary>
        public static bool TryAsBool(object value, out bool result)
        {
            result = false;
            if (value == null)
            {
                return false;
            }
            if (value is bool boolValue)
            {
                result = boolValue;
                return true;
            }
            if (value is int intValue)
            {
                result = intValue != 0;
                return true;
            }
            if (value is long longValue)
            {
                result = longValue != 0;
                return true;
            }
            if (value is float floatValue)
            {
                result = floatValue != 0f;
                return true;
            }
            if (bool.TryParse(value.ToString(), out var parsed))
            {
                result = parsed;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Casting long, float or double to int truncates toward zero, so 3.9f gives 3. Other types
        /// are parsed from ToString(), so "42" succeeds and "4.5" fails.
        /// </summary>
        public static bool TryAsInt(object value, out int result)
        {
            result = 0;
            if (value == null)
            {
                return false;
            }
            if (value is int intValue)
            {
                result = intValue;
                return true;
            }
            if (value is long longValue)
            {
                result = (int)longValue;
                return true;
            }
            if (value is float floatValue)
            {
                result = (int)floatValue;
                return true;
            }
            if (value is double doubleValue)
            {
                result = (int)doubleValue;
                return true;
            }
            if (int.TryParse(value.ToString(), out var parsed))
            {
                result = parsed;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the input unchanged whenever no rule applies or a conversion fails, which leaves
        /// SetValue to accept or reject it. Nullable targets are unwrapped first, so an int? member
        /// is handled as int.
        /// </summary>
        private static object Coerce(object value, Type targetType)
        {
            if (value == null || targetType == null)
            {
                return value;
            }
            Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsEnum)
            {
                try
                {
                    // Enum.ToObject turns an integral value into the enum type. If it throws, for
                    // example on a string, the original value is passed through.
                    return Enum.ToObject(type, value);
                }
                catch
                {
                    return value;
                }
            }
            // If the bool conversion fails, control falls through to the final return and the
            // value is left unchanged.
            if (type == typeof(bool))
            {
                if (TryAsBool(value, out var result))
                {
                    return result;
                }
            }
            else if ((type == typeof(float) || type == typeof(double)) && double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out var real))
            {
                // Float and double members keep the fraction: 0.5 or "0.5" is stored as 0.5.
                return type == typeof(float) ? (object)(float)real : real;
            }
            else if (type == typeof(long) && long.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out var wide))
            {
                // A long member takes whole numbers beyond the int range as they are.
                return wide;
            }
            else if ((type == typeof(int) || type == typeof(long) || type == typeof(float) || type == typeof(double)) && TryAsInt(value, out var whole))
            {
                // Any other value goes through TryAsInt and is then widened to the target type.
                // For example, 3.9f written to a long member becomes 3.
                if (type == typeof(int))
                {
                    return whole;
                }
                if (type == typeof(long))
                {
                    return (long)whole;
                }
                if (type == typeof(float))
                {
                    return (float)whole;
                }
                return (double)whole;
            }
            return value;
        }
    }
}
