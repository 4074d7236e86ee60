/*
 * Stand-in for the outside FzLib.Avalonia library (not served by any registry): the enum-values
 * markup extension and the enum description helper.
 */
using System.ComponentModel;
using System.Reflection;
using Avalonia.Markup.Xaml;

namespace FzLib.Avalonia.MarkupExtensions
{
    public class EnumValuesExtension(Type type) : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider) => Enum.GetValues(type);
    }
}

namespace FzLib.Extension
{
    public static class EnumExtension
    {
        public static string GetDescription(this Enum value) =>
            value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description
            ?? value.ToString();
    }
}
