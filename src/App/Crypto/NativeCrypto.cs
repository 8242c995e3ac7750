using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace App.Crypto
{
  /// <summary>
  /// Holds the CryptoAPI imports and the helper that turns a false return into an exception. The
  /// advapi32 imports use CharSet.Auto, so their string arguments are marshalled as Unicode on
  /// current Windows. Each import returns bool and sets the last error. Callers should route these
  /// calls through ThrowOnFailure rather than ignore the return value.
  /// </summary>
  internal static class NativeCrypto
  {
    #region Integration with CAPI SPI

    /// <summary>
    /// The CryptAcquireContext function is used to acquire a handle to a particular key container within a particular cryptographic service provider (CSP). This returned handle is used in calls to CryptoAPI functions that use the selected CSP.
    /// <para>Important: If the function fails, all handles acquired with it before the failure should be released with a call to the CryptReleaseContext function.</para>
    /// </summary>
    /// <param name="phProv">A pointer to the handle of a CSP. This handle is used in subsequent calls to CryptoAPI functions.</param>
    /// <param name="pszContainer">A pointer to a null-terminated string that is the name of a key container.
    /// <para>If this parameter is NULL, the user's login name is used as the key container name. Attempting to specify a key container name for the current user that does not already exist will result in an NTE_BAD_KEYSET error.</para></param>
    /// <param name="pszProvider">A null-terminated string that contains the name of the CSP to be used.
    /// <para>Null indicates that the user's default provider is to be used. If this parameter is NULL, the MS_DEF_PROV function CryptGetDefaultProvider can be called to obtain the default CSP name.</para></param>
    /// <param name="dwProvType">The type of provider to acquire. Possible provider types are listed in Cryptographic Provider Types.</param>
    /// <param name="dwFlags">Flags indicating options for the CSP. For more information, see <see cref="CryptContextFlags" />.</param>
    /// <returns>If the function succeeds, this function returns <c>true</c>. If the function fails, it returns <c>false</c>.</returns>
    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern bool CryptAcquireContext(ref IntPtr phProv, string pszContainer, string pszProvider, int dwProvType, CryptContextFlags dwFlags);

    /// <summary>
    /// Available flags for <see cref="CryptAcquireContext" />.
    /// </summary>
    internal enum CryptContextFlags
    {
      /// <summary>
      /// No flags.
      /// </summary>
      None = 0,
      /// <summary>
      /// The CSP does not display any user interface.
      /// </summary>
      Silent = 64
    }

    /// <summary>
    /// The CryptSetProvParam function customizes the operations of a cryptographic service provider (CSP).
    /// </summary>
    /// <param name="hProv">The CSP's handle.</param>
    /// <param name="dwParam">The parameter that is to be set. This parameter can be one or more of the CSP Parameters.</param>
    /// <param name="pbData">A pointer to the parameter value.</param>
    /// <param name="dwFlags">Flags that specify the way in which to set the parameter.</param>
    /// <returns>If the function succeeds, this function returns <c>true</c>. If the function fails, it returns <c>false</c>.</returns>
    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern bool CryptSetProvParam(IntPtr hProv, ProviderParameter dwParam, [In] byte[] pbData, uint dwFlags);

    /// <summary>
    /// Available parameters for <see cref="CryptSetProvParam" />.
    /// </summary>
    internal enum ProviderParameter
    {
      /// <summary>
      /// No parameter.
      /// </summary>
      None = 0,
      /// <summary>
      /// Password value of the key exchange key
      /// </summary>
      KeyExchangePin = 32
    }

    /// <summary>
    /// The CertSetCertificateContextProperty function persists a property for a certificate context.
    /// </summary>
    /// <param name="pCertContext">A pointer to a CERT_CONTEXT for which the property is to be set.</param>
    /// <param name="dwPropId">
    /// <para>Property identifier of the property to be set.</para>
    /// <para>For a list of property identifiers that can be set, see <see cref="CertificateProperty" />.</para>
    /// </param>
    /// <param name="dwFlags">Flags of the operation.</param>
    /// <param name="pvData">
    /// <para>A pointer to a structure that contains the data for the property to set.</para>
    /// <para>Cryptographic provider (or HCRYPTPROV) handle -- A handle that contains the contents of a valid cryptographic provider handle. This handle prevents the system from having to query the cryptographic provider for the corresponding handle. If a cryptographic provider handle is set, then that handle is released when the certificate context is finally freed.</para></param>
    /// <returns>If the function succeeds, this function returns <c>true</c>. If the function fails, it returns <c>false</c>.</returns>
    [DllImport("CRYPT32.DLL", SetLastError = true)]
    internal static extern bool CertSetCertificateContextProperty(IntPtr pCertContext, CertificateProperty dwPropId, uint dwFlags, IntPtr pvData);

    /// <summary>
    /// Available properties for <see cref="CertSetCertificateContextProperty" />.
    /// </summary>
    internal enum CertificateProperty
    {
      /// <summary>
      /// No property.
      /// </summary>
      None = 0,
      /// <summary>
      /// Associates a cryptographic provider handle (HCRYPTPROV) with a certificate. The system closes the handle when the certificate context is released.
      /// </summary>
      KeyProvHandle = 1
    }

    /// <summary>
    /// Runs the native call and throws a <see cref="Win32Exception"/> with the last error code if it returns <c>false</c>.
    /// </summary>
    /// <exception cref="System.ComponentModel.Win32Exception">Thrown when the call fails.</exception>
    public static void ThrowOnFailure(Func<bool> call)
    {
      // The error code is read straight after the delegate returns, before any other native call
      // can overwrite it. This works only because the imports in this class declare SetLastError =
      // true. The delegate should make the failing native call its last step, so the code reported
      // is that call's error. If the delegate throws instead of returning false, that exception
      // passes through unchanged.
      if (!call()) throw new Win32Exception(Marshal.GetLastWin32Error());
    }

    #endregion
  }
}
