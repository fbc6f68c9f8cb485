/*
 * Converts stored strings into typed values chosen by a ParameterItemKind, and turns an ArrayList
 * into a dictionary keyed by position. A bad string fails with the exception of the matching Parse
 * method. A kind with no case throws InvalidOperationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Activities;

namespace WelteNo.Common.Dictionary
{
    public static class DictionaryHelper
    {
        public static object ParseValueById(string item, ParameterItemKind type)
        {
            switch (type)
            {
                case ParameterItemKind.DateTime:
                    {
                        // DateTime.Parse and double.Parse use the current culture, so the same
                        // string can parse differently under other regional settings.
                        return DateTime.Parse(item);
                    }
                case ParameterItemKind.Integer:
                    {
                        return int.Parse(item);
                    }
                case ParameterItemKind.Number:
                    {
                        return double.Parse(item);
                    }
                case ParameterItemKind.String:
                    {
                        // The String kind hands back item unchanged, including null.
                        return item;
                    }
                case ParameterItemKind.Boolean:
                    {
                        return bool.Parse(item);
                    }
                case ParameterItemKind.Dictionary:
                    {
                        return DynamicValue.Parse(item);
                    }
                case ParameterItemKind.Guid:
                    {
                        return Guid.Parse(item);
                    }

                default:
                    {
                        throw new InvalidOperationException(string.Format("Cannot convert an item from 'string' to '{0}'.", type));
                    }
            }
        }

        public static Dictionary<string, object> ToDictionary(ArrayList list)
        {
            var result = new Dictionary<string, object>();
            for (int i = 0; i < list.Count; i++)
            {
                // Keys are element positions as strings, so the list [x, y] becomes {"0": x, "1":
                // y}.
                result.Add(i.ToString(), list[i]);
            }
            return result;
        }
    }
}
