/*
 * Reads one DirectoryEntry attribute as a requested type, converting between single values and
 * arrays where the element types line up. A missing attribute, a null value or any other shape
 * mismatch gives false with default(T) instead of throwing.
 */
using System;
using System.DirectoryServices;

namespace WelteNo.Common.ActiveDirectory
{
    internal static class DirectoryEntryExtension
    {
        public static bool TryGetProperty<T>(this DirectoryEntry de, string attributeName, out T value)
        {
            if ((de.Properties.Contains(attributeName)) && (de.Properties[attributeName].Value != null))
            {
                object propertyValue = de.Properties[attributeName].Value;
                // For an array target, a multi-valued attribute arrives as an array, often
                // object[], and a single-valued one arrives as the bare value.
                if (typeof(T).IsArray)
                {
                    var elementType = typeof(T).GetElementType();
                    Array valueArray;
                    if (propertyValue.GetType().IsArray)
                    {
                        Array propertyValueArray = (Array)propertyValue;
                        if (propertyValueArray.Length == 0)
                        {
                            value = default(T); return false;
                        }

                        if (propertyValue.GetType().GetElementType() == typeof(T).GetElementType())
                        {
                            value = (T)propertyValue; return true;
                        }

                        // Only the first element's type is checked; object[] {"a","b"} read as
                        // string[] is copied into a new string[] {"a","b"}.
                        if (propertyValue.GetType().GetElementType() == typeof(object) && propertyValueArray.GetValue(0).GetType() == elementType)
                        {
                            valueArray = Array.CreateInstance(elementType, propertyValueArray.Length);
                            for (int i = 0; i < propertyValueArray.Length; i++)
                            {
                                valueArray.SetValue(Convert.ChangeType(propertyValueArray.GetValue(i), elementType), i);
                            }

                            value = (T)Convert.ChangeType(valueArray, typeof(T));

                            return true;
                        }
                        else
                        {
                            value = default(T);
                            return false;
                        }
                    }
                    else
                    {
                        // A single value is wrapped, so "a" read as string[] gives {"a"};
                        // Convert.ChangeType throws if the value cannot become the element type.
                        valueArray = Array.CreateInstance(elementType, 1);
                        valueArray.SetValue(Convert.ChangeType(propertyValue, elementType), 0);
                        value = (T)Convert.ChangeType(valueArray, typeof(T));
                        return true;
                    }
                }
                else
                {
                    // A scalar target needs an exact type match without conversion, so an int
                    // value read as long reports false.
                    if (typeof(T) == propertyValue.GetType())
                    {
                        value = (T)propertyValue; return true;
                    }
                    else
                    {
                        // A one-element array unwraps to its item; arrays with more items report
                        // false rather than picking one.
                        if (propertyValue.GetType().IsArray)
                        {
                            Array propertyValueArray = (Array)propertyValue;
                            if (propertyValueArray.Length == 1 && propertyValue.GetType().GetElementType() == typeof(T))
                            {
                                value = (T)propertyValueArray.GetValue(0); return true;
                            }
                            else if (propertyValueArray.Length == 1 && propertyValue.GetType().GetElementType() == typeof(object) && propertyValueArray.GetValue(0).GetType() == typeof(T))
                            {
                                value = (T)propertyValueArray.GetValue(0); return true;
                            }
                        }
                    }
                }
            }

            value = default(T); return false;
        }
    }
}
