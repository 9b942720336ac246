/*
 * Supplies a one-way XAML binding to the localization manager's string indexer, keyed by Name, so
 * the bound property shows that entry's text.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace FacebookLivePrinter.Services
{
    [ContentProperty("Name")]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        public string Name { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            Binding binding = new Binding();
            binding.Mode = BindingMode.OneWay;
            // Bracket syntax targets the source's indexer, e.g. Name "Title" yields path
            // "[Title]".
            binding.Path = $"[{Name}]";
            binding.Source = LocalizationResourceManager.Instance;

            return binding;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
