/*
 * Error codes with implicit values from 0 upward in declaration order. Inserting or reordering
 * members changes the numbers of the ones after them.
 */
namespace Dordetro.Core.Error.Extras
{
    public enum VCError
    {
        VCUnknown,
        VCNotBootstrapped,
        VCServiceNotRunning,
        VCAuthenticatorNotSetup,
        ParentElementsMissingFromPCLV,
        ChildElementsMissingFromPCLV,
        ParentResolverMissingFromPCLV,
        ChildResolverMissingFromPCLV,
        DNInitialUpdateDownloadFailed,
        DNBrandingDownloadFailed,
        DNBrandingInstallFailed,
        DNVFFCRC32Failed,
        DNVersionUnsupported,
        DNSQLiteInflateError,
        DNCouldNotLocateMatchingManualToVFFFile,
        DNManualInstallFailed,
        VCObjectIsManagedInRealm,
        VCNoActiveConnection,
        VCCouldNotConnectToHost
    }
}
