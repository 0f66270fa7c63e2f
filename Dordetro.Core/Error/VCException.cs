/*
 * Pairs each VCError with a user-facing message and carries optional extra strings beside it. The
 * constructor looks the error up in the static PotentialErrors table to get the exception message.
 * ThrowToUser later rebuilds that message with the formatted extras and shows it in an alert on
 * the main thread instead of throwing. The table is the only source of text, so every error that
 * is constructed needs an entry in it.
 */
using System;
using System.Collections.Generic;
using Dordetro.Core.Error.Extras;
using Xamarin.Essentials;

namespace Dordetro.Core.Error
{
    public class VCException : Exception
    {
        private readonly VCError _error;

        private readonly string[] _extras;

        /// <summary>
        /// PotentialErrors[error] runs before the body, so an error with no table entry makes the
        /// constructor itself throw KeyNotFoundException.
        /// </summary>
        public VCException(VCError error, params string[] extras)
            : base(PotentialErrors[error])
        {
            _error = error;
            _extras = extras;

            var extraFormatted = FormatExtras();
            var potentialError = Resolve() + " " + extraFormatted;
        }

        /// <summary>
        /// Does not throw: it queues an alert on the main thread and returns at once, before the
        /// alert appears, so Application.Current.MainPage must be set by then. The text is the
        /// message, a space, then the extras, or the message with a trailing space when there are
        /// none.
        /// </summary>
        public void ThrowToUser()
        {
            var extrasFormatted = FormatExtras();
            var errorString = Resolve() + " " + extrasFormatted;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", errorString, "Ok");
            });
        }

        private string FormatExtras()
        {
            // No extras gives an empty string; two extras "a" and "b" give "(Extras: a, b)".
            if (_extras.Length == 0)
            {
                return string.Empty;
            }

            return $"(Extras: {string.Join(", ", _extras)})";
        }

        private string Resolve()
        {
            return PotentialErrors[_error];
        }

        /// <summary>
        /// Static lookup from error code to message, read both by the constructor's base call and
        /// by Resolve.
        /// </summary>
        private static readonly Dictionary<VCError, string> PotentialErrors = new Dictionary<VCError, string>
        {
            { VCError.VCUnknown, "An unknown error occurred in Dordetro Core." },
            { VCError.VCNotBootstrapped, "Dordetro Core has not been bootstrapped, please bootstrap for each platform targetted." },
            { VCError.VCServiceNotRunning, "A service in Dordetro Core was not running as expected."},
            { VCError.VCAuthenticatorNotSetup, "The authenticator was not setup correctly, please supply the configuration in the view model."},
            { VCError.ParentElementsMissingFromPCLV, "A PCListView was setup, but no parent elements were supplied." },
            { VCError.ChildElementsMissingFromPCLV, "A PCListView was setup, but no child elements were supplied." },
            { VCError.ParentResolverMissingFromPCLV, "A PCListView was setup, but the parent elements could not be resolved to a string." },
            { VCError.ChildResolverMissingFromPCLV, "A PCListView was setup, but the child elements could not be resolved to a string." },
            { VCError.DNInitialUpdateDownloadFailed, "The initial download for DocuNet failed. Please verify your network connection and try again." },
            { VCError.DNBrandingDownloadFailed, "DocuNet branding was not able to be downloaded. Please verify your network connection and try again." },
            { VCError.DNBrandingInstallFailed, "DocuNet branding was not able to be installed. Please contact support if this persists." },
            { VCError.DNVFFCRC32Failed, "A validity check failed when examining a downloaded file. Please try again or contact support." },
            { VCError.DNVersionUnsupported, "An unsupported version of DocuNet was detected. Please contact support." },
            { VCError.DNSQLiteInflateError, "The downloaded manual was unable to be inflated. Please try another manual." },
            { VCError.DNCouldNotLocateMatchingManualToVFFFile, "A manual could not be matched to the extracted VFF data, has the heap been modified?" },
            { VCError.DNManualInstallFailed, "A manual failed to install, please try again or contact support" },
            { VCError.VCObjectIsManagedInRealm, "An operation could not be performed because the object is managed inside of the the realm." },
            { VCError.VCNoActiveConnection, "An active internet connection was not detected on this device, please connect and try again." },
            { VCError.VCCouldNotConnectToHost, "A connection could not be made to a requested server, please check your proxy settings and try again." },
        };
    }
}
