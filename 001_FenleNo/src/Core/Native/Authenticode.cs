/*
 * Checks a file's signature in two stages. WinVerifyTrust first checks the Authenticode signature
 * and its chain with no UI, checking revocation for the whole chain from cache only. Only if that
 * returns zero is the signing certificate read from the file and its subject's single organisation
 * attribute compared ordinally with ExpectedOrganisation. Verify returns null only when both
 * stages pass, and otherwise a short reason. VerifyTrust marshals the file description into
 * unmanaged memory and releases it in a finally block.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace FenleNo.Core.Native;

/// <summary>Whether a file carries a valid Authenticode signature from the expected publisher.</summary>
internal static class Authenticode
{
    /// <summary>
    /// Compared ordinally, so case and spacing must match exactly.
    /// </summary>
    private const string ExpectedOrganisation = "Example Software Corp.";

    /// <summary><c>WTD_UI_NONE</c>: never shows a dialogue.</summary>
    private const uint WTD_UI_NONE = 0x2;

    /// <summary><c>WTD_REVOKE_WHOLECHAIN</c>.</summary>
    private const uint WTD_REVOKE_WHOLECHAIN = 0x1;

    /// <summary><c>WTD_CHOICE_FILE</c>.</summary>
    private const uint WTD_CHOICE_FILE = 0x1;

    /// <summary><c>WTD_STATEACTION_IGNORE</c>: the call that opens no state must close none.</summary>
    private const uint WTD_STATEACTION_IGNORE = 0x0;

    /// <summary><c>WTD_SAFER_FLAG</c>.</summary>
    private const uint WTD_SAFER_FLAG = 0x100;

    /// <summary><c>WTD_CACHE_ONLY_URL_RETRIEVAL</c>: revocation is checked without network retrieval.</summary>
    private const uint WTD_CACHE_ONLY_URL_RETRIEVAL = 0x1000;

    /// <summary>
    /// Passed as the window handle, which tells WinVerifyTrust there is no interactive user.
    /// </summary>
    private static readonly nint INVALID_HANDLE_VALUE = new(-1);
    /// <summary>
    /// Copied to a local before use, so the ref argument never points at this static field.
    /// </summary>
    private static Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

    [DllImport("wintrust.dll")]
    private static extern int WinVerifyTrust(nint hwnd, ref Guid pgActionID, ref WINTRUST_DATA pWVTData);

    /// <summary>
    /// Field order and widths must match the native structure, because the native side reads it by
    /// layout and uses cbStruct to tell its size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct WINTRUST_DATA
    {
        public int cbStruct;
        public nint pPolicyCallbackData;
        public nint pSIPClientData;
        public uint dwUIChoice;
        public uint fdwRevocationChecks;
        public uint dwUnionChoice;
        public nint pFile;
        public uint dwStateAction;
        public nint hWVTStateData;
        public nint pwszURLReference;
        public uint dwProvFlags;
        public uint dwUIContext;
        public nint pSignatureSettings;
    }

    /// <summary>
    /// Unicode, so pcwszFilePath is marshalled as a UTF-16 string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WINTRUST_FILE_INFO
    {
        public int cbStruct;
        [MarshalAs(UnmanagedType.LPWStr)] public string pcwszFilePath;
        public nint hFile;
        public nint pgKnownSubject;
    }

    private const int TRUST_E_NOSIGNATURE = unchecked((int)0x800B0100);

    private const int TRUST_E_BAD_DIGEST = unchecked((int)0x80096010);
    private const int CERT_E_UNTRUSTEDROOT = unchecked((int)0x800B0109);

    /// <summary>Null when the file is signed by the expected publisher, otherwise the reason it is not.</summary>
    public static string? Verify(string path)
    {
        var rc = VerifyTrust(path);
        if (rc != 0)
        {
            var reason = rc switch
            {
                TRUST_E_BAD_DIGEST => "modified after it was signed",
                TRUST_E_NOSIGNATURE => "not signed, or the signature is not valid",
                CERT_E_UNTRUSTEDROOT => "the signing certificate is not trusted",
                _ => "signature check failed",
            };
            // Example: a tampered file gives "modified after it was signed, 0x80096010", since X8
            // prints the negative int as its 32-bit pattern.
            return $"{reason}, 0x{rc:X8}";
        }

        string? organisation;
        try
        {
            // Reads the certificate embedded in the signature; any exception here becomes the
            // returned reason instead of propagating.
            using var cert = X509Certificate.CreateFromSignedFile(path);
            using var cert2 = new X509Certificate2(cert);
            organisation = SingleOrganisation(cert2.SubjectName);
        }
        catch (Exception e)
        {
            return $"could not read the signing certificate ({e.Message})";
        }

        // A null organisation (none found, or more than one) never equals, so it is reported as
        // signed by someone else.
        return string.Equals(organisation, ExpectedOrganisation, StringComparison.Ordinal)
            ? null
            : "the file is signed by someone else";
    }

    /// <summary>The subject's one organisation (O) attribute, or null when it has none or more than one.</summary>
    private static string? SingleOrganisation(X500DistinguishedName name)
    {
        // The OID of the organizationName attribute.
        const string OrganisationOid = "2.5.4.10";
        string? found = null;
        foreach (var rdn in name.EnumerateRelativeDistinguishedNames())
        {
            // Multi-valued RDNs are skipped in either branch, so an O attribute inside one is
            // never counted.
            if (rdn.HasMultipleElements)
            {
                if (rdn.RawData.Length > 0 && name.Format(true).Contains("O=", StringComparison.Ordinal))
                    continue;
                continue;
            }
            if (rdn.GetSingleElementType().Value != OrganisationOid) continue;
            // A second O attribute makes the result null, so an ambiguous subject is rejected.
            if (found is not null) return null;
            found = rdn.GetSingleElementValue();
        }
        return found;
    }

    private static int VerifyTrust(string path)
    {
        // hFile and pgKnownSubject stay zero, so the file is identified by its path alone.
        var info = new WINTRUST_FILE_INFO
        {
            cbStruct = Marshal.SizeOf<WINTRUST_FILE_INFO>(),
            pcwszFilePath = path,
        };
        var infoPtr = Marshal.AllocHGlobal(info.cbStruct);
        try
        {
            // fDeleteOld is false because the block is freshly allocated and holds nothing to
            // free.
            Marshal.StructureToPtr(info, infoPtr, false);

            // Fields not set here stay zero.
            var data = new WINTRUST_DATA
            {
                cbStruct = Marshal.SizeOf<WINTRUST_DATA>(),
                dwUIChoice = WTD_UI_NONE,
                fdwRevocationChecks = WTD_REVOKE_WHOLECHAIN,
                dwUnionChoice = WTD_CHOICE_FILE,
                pFile = infoPtr,
                dwStateAction = WTD_STATEACTION_IGNORE,
                dwProvFlags = WTD_SAFER_FLAG | WTD_CACHE_ONLY_URL_RETRIEVAL,
            };

            var action = WINTRUST_ACTION_GENERIC_VERIFY_V2;
            return WinVerifyTrust(INVALID_HANDLE_VALUE, ref action, ref data);
        }
        finally
        {
            // Frees the marshalled path string inside the block before the block itself, so the
            // string is not left allocated.
            Marshal.DestroyStructure<WINTRUST_FILE_INFO>(infoPtr);
            Marshal.FreeHGlobal(infoPtr);
        }
    }
}
