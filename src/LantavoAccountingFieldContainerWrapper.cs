/*
 * Pairs an accounting field container with an integer specifier and, when asked, an items view
 * model created by the view-model locator. The constructor takes the new view model over only once
 * creation succeeds. Cleanup passes the view model back to the locator's clear method. Dispose
 * releases it once.
 */
using System;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.TrackSystem.ViewModel;

using Ninject;

using CommunityToolkit.Mvvm.DependencyInjection;

using LantavoTracer = De.Lantavo.Common.LantavoTracer;

namespace De.Lantavo.TrackSystem
{
    public class LantavoAccountingFieldContainerWrapper : ILantavoCleanup, IDisposable
    {
        private bool _disposed;

        public int Specifier { get; }
        public LantavoAccountingFieldContainer Container { get; }
        public LantavoAccountingItemsViewModel ViewModel { get; }

        public LantavoAccountingFieldContainerWrapper( LantavoAccountingFieldContainer container, int specifier, bool createViewModel )
        {
            Specifier = specifier;
            Container = container ?? throw new ArgumentNullException( "container" );
            if( createViewModel )
            {
                // workViewModel is set to null as soon as ViewModel owns the instance, so the
                // finally block disposes it only when an exception leaves it unowned.
                LantavoAccountingItemsViewModel workViewModel = null;
                try
                {
                    workViewModel = LantavoTrackViewModelLocator.CreateAccountingItemsViewModel( container );
                    ViewModel = workViewModel;
                    workViewModel = null;
                }
                finally
                {
                    workViewModel?.Dispose();
                }
            }
            else
                ViewModel = null;
        }

        public void Cleanup()
        {
            // Cleanup does not dispose anything. It passes ViewModel, which is null when no view
            // model was requested, to the locator.
            LantavoTrackViewModelLocator.ClearAccountingItemsViewModel( ViewModel );
        }

        protected virtual void Dispose( bool disposing )
        {
            // The _disposed flag turns repeated Dispose calls into no-ops, and the view model is
            // disposed only on the explicit path where disposing is true.
            if( !_disposed )
            {
                if( disposing )
                    ViewModel?.Dispose();
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }
    }
}
