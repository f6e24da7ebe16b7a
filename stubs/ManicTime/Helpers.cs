// Stand-in for ManicTime's SDK (Finkit.ManicTime.Shared.Helpers), written from the plug-in's calls.
using System;
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared.Helpers
{
    /// <summary>Finds URLs in text.</summary>
    public static class UrlHelper
    {
        /// <summary>Returns the URL that the text holds, with http:// assumed where it names no scheme, or null
        /// when the text is empty or no URL.</summary>
        public static Uri ExtractUrl(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            text = text.Trim();
            Uri url;
            if (!Uri.TryCreate(text.Contains("://") ? text : "http://" + text, UriKind.Absolute, out url)
                || url.Host.Length == 0)
                return null;
            return url;
        }
    }

    /// <summary>Extensions of dictionaries.</summary>
    public static class DictionaryExtensions
    {
        /// <summary>Returns the value of the key, or the default value when the key is missing.</summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }
    }
}
