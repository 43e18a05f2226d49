/*
 * XAML markup extension that turns the key given in markup into a display string by looking it up
 * through AppWords when the markup is evaluated. A null or empty key yields a fixed marker text
 * instead of a lookup.
 */
using System;
using System.Windows.Markup;

namespace RenvaRen.Util
{
    [MarkupExtensionReturnType(typeof(string))]
    public class IDSExtension : MarkupExtension
    {
        private const string StringNotFound = "!!!NotFound!!!";

        private string _key;

        public IDSExtension(string key)
        {
            _key = key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(_key))
            {
                return StringNotFound;
            }

            var str = AppWords.GetString(_key);
            if (str == null)
            {
                return StringNotFound;
            }

            return str;
        }
    }
}
