using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using App.Crypto;
namespace Ekyc.MyCertificatePin
{
  public static class X509Certificate2Extension
  {
    /// <summary>
    /// Set the pin for a X509 certificate private key.
    /// </summary>
    /// <remarks>This is an extension method, that can be used as follows: 
    /// <code>X509Certificate2 myCert = new X509Certificate2(...);
    /// myCert.SetPinForPrivateKey(pin);</code></remarks>
    /// <param name="certificate">The certificate that will have its private key pin set.</param>
    /// <param name="pin">The new pin.</param>
    /// <exception cref="System.ArgumentNullException">Certificate is null.</exception>
    /// <exception cref="System.ComponentModel.Win32Exception">Certificate PIN could not be set. See ErrorCode and NativeErrorCode properties.</exception>
    public static void SetPinForPrivateKey(this X509Certificate2 certificate, string pin)
    {
      if (certificate == null) throw new ArgumentNullException(nameof(certificate));
      // The cast throws InvalidCastException when the private key is not an
      // RSACryptoServiceProvider. A certificate without a private key gives null here, and that
      // fails on the next use of rsp.
      RSACryptoServiceProvider rsp = (RSACryptoServiceProvider)certificate.PrivateKey;
      IntPtr prov = IntPtr.Zero;
      // The provider takes the PIN as a zero-terminated ASCII string. Characters outside ASCII
      // become '?'. A null pin becomes "\0", which is an empty PIN.
      byte[] pinBuffer = Encoding.ASCII.GetBytes(pin + "\0");
      // The context is opened on the key's own container and provider. Silent makes it fail rather
      // than show a prompt.
      NativeCrypto.ThrowOnFailure(() => NativeCrypto.CryptAcquireContext(ref prov, rsp.CspKeyContainerInfo.KeyContainerName, rsp.CspKeyContainerInfo.ProviderName, rsp.CspKeyContainerInfo.ProviderType, NativeCrypto.CryptContextFlags.Silent));
      NativeCrypto.ThrowOnFailure(() => NativeCrypto.CryptSetProvParam(prov, NativeCrypto.ProviderParameter.KeyExchangePin, pinBuffer, 0));
      // Attaching the handle to the certificate makes later private-key use through this
      // certificate go through the handle that holds the PIN.
      NativeCrypto.ThrowOnFailure(() => NativeCrypto.CertSetCertificateContextProperty(certificate.Handle, NativeCrypto.CertificateProperty.KeyProvHandle, 0, prov));
    }
  }
}
