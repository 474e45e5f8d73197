/*
 * Wraps each NavigateToItem in a ShaderlabNavigateToItemDisplay, handing every display the same
 * icon factory and service provider. Disposing this factory disposes that shared icon factory.
 */
using Microsoft.VisualStudio.Language.NavigateTo.Interfaces;
using ShaderlabVSPro.LanguageServices;
using System;

namespace ShaderlabVSPro.Shaderlab
{
    internal sealed class ShaderlabNavigateToItemDisplayFactory : INavigateToItemDisplayFactory
    {
        private ShaderlabNavigateToIconFactory IconFactory;

        private IServiceProvider serviceProvider;

        public ShaderlabNavigateToItemDisplayFactory(ShaderlabNavigateToIconFactory iconFactory, IServiceProvider serviceProvider)
        {
            IconFactory = iconFactory;
            this.serviceProvider = serviceProvider;
        }

        public INavigateToItemDisplay CreateItemDisplay(NavigateToItem item)
        {
            // Tag is cast straight to CodeSymbol, so an item tagged with any other non-null object
            // throws InvalidCastException here.
            return new ShaderlabNavigateToItemDisplay((CodeSymbol)item.Tag, IconFactory, serviceProvider);
        }

        public void Dispose()
        {
            IconFactory.Dispose();
        }
    }
}
