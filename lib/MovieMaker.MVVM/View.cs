using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using MovieMaker.DependencyInjection;
using MovieMaker.LogFactory.ITF;

namespace MovieMaker.MVVM
{
    /// <summary>
    /// A view whose view model, of type VMType, the container creates before the derived
    /// constructor runs.
    /// </summary>
    public abstract class View : UserControl
    {
        protected ILog m_logger;

        protected abstract Type VMType { get; }

        protected View()
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            m_logger = Application.Current.GetService<ILog>();
            DataContext = ActivatorUtilities.CreateInstance(ServiceLocatorExtensions.Provider, VMType);
        }
    }
}
