/*
 * Picks a list item template for a material from its state and returns the template held in the
 * matching settable property; items that are not MaterialModelProxy fall back to the base
 * selector.
 */
using MovieMaker.Models.CustomerListBoxModel;
using System.Windows;
using System.Windows.Controls;

namespace MovieMaker.MaterialModule.CustomControls.Common
{
    public sealed class MaterialItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MaterialDataTemplate { get; set; }

        public DataTemplate NoneDataTemplate { get; set; }

        public DataTemplate ImportDataTemplate { get; set; }

        public DataTemplate DownLoadDataTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var material = item as MaterialModelProxy;

            if (material != null)
            {
                // The checks run in this order, so an item that is not downloaded gets
                // DownLoadDataTemplate even when it is also marked as imported or is the system
                // None entry.
                if (!material.IsDownload)
                {
                    return DownLoadDataTemplate;
                }
                if (material.IsImport)
                {
                    return ImportDataTemplate;
                }

                // The name test ignores case, so "None" and "none" both match, but only for system
                // materials.
                if (material.IsSystem && material.Name.ToUpper() == "NONE")
                {
                    return NoneDataTemplate;
                }
                return MaterialDataTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
