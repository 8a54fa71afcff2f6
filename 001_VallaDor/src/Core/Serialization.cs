using System;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Content;

namespace VallaDor.Core
{
    /// <summary>
    /// Restores object properties from the records the writers produce: a property name, the
    /// assembly qualified name of its type and its value as ToString text (or, for generic types,
    /// a content object). Properties are set at once, in the order they are given.
    /// </summary>
    public static class Serialization
    {
        /// <summary>
        /// One "Key:Value" pair of the XNA ToString text, e.g. "X:1" in "{X:1 Y:2 Z:3}".
        /// </summary>
        private static Regex m_KeyValueRegex = new Regex(@"(\w+):([^\s{}]+)");

        /// <summary>
        /// Resolves an assembly qualified type name. Throws when the type cannot be found, because
        /// the caller cannot tell how its value is stored.
        /// </summary>
        public static Type GetTypeFromString(string typeName)
        {
            Type type = Type.GetType(typeName);
            if (type == null)
            {
                throw new System.ApplicationException("Property type: " + typeName + " not found.");
            }
            return type;
        }

        /// <summary>
        /// Sets a property from an already built value (a generic property read as a content
        /// object). A property that is missing, or whose type cannot take the value, is logged and
        /// skipped.
        /// </summary>
        public static void AssignObjectProperty(object target, string propertyName, object value)
        {
            PropertyInfo propInfo = null;
            for (Type t = target.GetType(); t != null && propInfo == null; t = t.BaseType)
            {
                PropertyInfo candidate = t.GetProperty(propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (candidate != null && candidate.CanWrite)
                {
                    if (value == null ? !candidate.PropertyType.IsValueType : candidate.PropertyType.IsInstanceOfType(value))
                    {
                        propInfo = candidate;
                    }
                }
            }

            if (propInfo == null)
            {
                Log.LogWarning("Serialization: property " + propertyName + " not found in " + target.GetType().Name + ".");
                return;
            }

            propInfo.SetValue(target, value, null);
        }

        /// <summary>
        /// Sets a property from its type name and ToString text. The property is looked up by name
        /// and type, most derived first, because a derived class may declare a property of the
        /// same name with another type. Unknown types, missing properties and text that cannot be
        /// parsed are logged and skipped.
        /// </summary>
        public static void AssignObjectProperty(object target, string propertyName, string propertyType, string value)
        {
            Type type = Type.GetType(propertyType);
            if (type == null)
            {
                Log.LogWarning("Serialization: type " + propertyType + " of property " + propertyName + " not found.");
                return;
            }

            PropertyInfo propInfo = null;
            for (Type t = target.GetType(); t != null && propInfo == null; t = t.BaseType)
            {
                PropertyInfo candidate = t.GetProperty(propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (candidate != null && candidate.CanWrite && candidate.PropertyType == type)
                {
                    propInfo = candidate;
                }
            }

            if (propInfo == null)
            {
                Log.LogWarning("Serialization: property " + propertyName + " (" + type.Name + ") not found in " + target.GetType().Name + ".");
                return;
            }

            object propValue;
            if (!ParseValue(type, value, out propValue))
            {
                Log.LogWarning("Serialization: cannot read \"" + value + "\" as " + type.Name + " for property " + propertyName + ".");
                return;
            }

            propInfo.SetValue(target, propValue, null);
        }

        /// <summary>
        /// Reads one property record (name, type name, then the value) and sets it on the target.
        /// As in the level data, a generic type's value is a content object and any other value is
        /// its ToString text.
        /// </summary>
        public static void ReadObjectProperty(ContentReader input, object target)
        {
            string propertyName = input.ReadString();
            string propertyType = input.ReadString();

            Type type = GetTypeFromString(propertyType);
            if (type.IsGenericType)
            {
                object propertyObject = input.ReadObject<object>();
                AssignObjectProperty(target, propertyName, propertyObject);
            }
            else
            {
                string propertyValue = input.ReadString();
                AssignObjectProperty(target, propertyName, propertyType, propertyValue);
            }
        }

        /// <summary>
        /// Rebuilds a value from its ToString text: strings as they are, booleans, enum member
        /// names, numbers (read with the engine culture), the XNA "{Key:Value ...}" text of
        /// vectors, quaternions, colours, rectangles and matrices, and types built from one
        /// string, such as ResourceName.
        /// </summary>
        private static bool ParseValue(Type type, string text, out object value)
        {
            value = null;

            if (type == typeof(string))
            {
                value = text;
                return true;
            }

            if (type == typeof(bool))
            {
                bool b;
                if (bool.TryParse(text.Trim(), out b))
                {
                    value = b;
                    return true;
                }
                return false;
            }

            if (type.IsEnum)
            {
                try
                {
                    value = Enum.Parse(type, text.Trim(), true);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            if (type.IsPrimitive || type == typeof(decimal))
            {
                return ParseNumber(type, text.Trim(), out value);
            }

            string trimmed = text.Trim();
            if (type.IsValueType && trimmed.StartsWith("{") && trimmed.EndsWith("}"))
            {
                object boxed = Activator.CreateInstance(type);
                MatchCollection matches = m_KeyValueRegex.Matches(trimmed);
                if (matches.Count == 0)
                {
                    return false;
                }

                foreach (Match match in matches)
                {
                    string key = match.Groups[1].Value;
                    string valueText = match.Groups[2].Value;

                    FieldInfo field = type.GetField(key, BindingFlags.Public | BindingFlags.Instance);
                    if (field != null)
                    {
                        object memberValue;
                        if (!ParseNumber(field.FieldType, valueText, out memberValue))
                        {
                            return false;
                        }
                        field.SetValue(boxed, memberValue);
                        continue;
                    }

                    PropertyInfo prop = type.GetProperty(key, BindingFlags.Public | BindingFlags.Instance);
                    if (prop != null && prop.CanWrite)
                    {
                        object memberValue;
                        if (!ParseNumber(prop.PropertyType, valueText, out memberValue))
                        {
                            return false;
                        }
                        prop.SetValue(boxed, memberValue, null);
                        continue;
                    }

                    return false;
                }

                value = boxed;
                return true;
            }

            ConstructorInfo ctor = type.GetConstructor(new Type[] { typeof(string) });
            if (ctor != null)
            {
                value = ctor.Invoke(new object[] { text });
                return true;
            }

            return false;
        }

        private static bool ParseNumber(Type type, string text, out object value)
        {
            value = null;
            if (!type.IsPrimitive && type != typeof(decimal))
            {
                return false;
            }

            NumberStyles styles = (type == typeof(float) || type == typeof(double) || type == typeof(decimal)) ? NumberStyles.Float : NumberStyles.Integer;
            try
            {
                value = ParseNumber(type, text, styles, Engine.CultureInfo);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }

        private static object ParseNumber(Type type, string text, NumberStyles styles, IFormatProvider provider)
        {
            if (type == typeof(float)) return float.Parse(text, styles, provider);
            if (type == typeof(double)) return double.Parse(text, styles, provider);
            if (type == typeof(decimal)) return decimal.Parse(text, styles, provider);
            if (type == typeof(int)) return int.Parse(text, styles, provider);
            if (type == typeof(uint)) return uint.Parse(text, styles, provider);
            if (type == typeof(short)) return short.Parse(text, styles, provider);
            if (type == typeof(ushort)) return ushort.Parse(text, styles, provider);
            if (type == typeof(byte)) return byte.Parse(text, styles, provider);
            if (type == typeof(sbyte)) return sbyte.Parse(text, styles, provider);
            if (type == typeof(long)) return long.Parse(text, styles, provider);
            if (type == typeof(ulong)) return ulong.Parse(text, styles, provider);
            if (type == typeof(char)) return char.Parse(text);
            throw new FormatException();
        }
    }
}
